namespace Garviria.OnCourse.Dialogs
{
  partial class RenameDialog
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose( bool disposing )
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( RenameDialog ) );
      this.fCancel = new System.Windows.Forms.Button();
      this.fOK = new System.Windows.Forms.Button();
      this.fValue = new System.Windows.Forms.TextBox();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.tableLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // fCancel
      // 
      resources.ApplyResources( this.fCancel, "fCancel" );
      this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.fCancel.Name = "fCancel";
      this.fCancel.UseVisualStyleBackColor = true;
      // 
      // fOK
      // 
      resources.ApplyResources( this.fOK, "fOK" );
      this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.fOK.Name = "fOK";
      this.fOK.UseVisualStyleBackColor = true;
      this.fOK.Click += new System.EventHandler( this.OK_Click );
      // 
      // fValue
      // 
      resources.ApplyResources( this.fValue, "fValue" );
      this.fValue.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
      this.tableLayoutPanel1.SetColumnSpan( this.fValue, 2 );
      this.fValue.Name = "fValue";
      this.fValue.TextChanged += new System.EventHandler( this.Value_TextChanged );
      // 
      // tableLayoutPanel1
      // 
      resources.ApplyResources( this.tableLayoutPanel1, "tableLayoutPanel1" );
      this.tableLayoutPanel1.Controls.Add( this.fValue, 0, 0 );
      this.tableLayoutPanel1.Controls.Add( this.fCancel, 1, 1 );
      this.tableLayoutPanel1.Controls.Add( this.fOK, 0, 1 );
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // RenameDialog
      // 
      this.AcceptButton = this.fOK;
      resources.ApplyResources( this, "$this" );
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.fCancel;
      this.Controls.Add( this.tableLayoutPanel1 );
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "RenameDialog";
      this.ShowInTaskbar = false;
      this.tableLayoutPanel1.ResumeLayout( false );
      this.tableLayoutPanel1.PerformLayout();
      this.ResumeLayout( false );
    }

    private System.Windows.Forms.Button fCancel;
    private System.Windows.Forms.Button fOK;
    private System.Windows.Forms.TextBox fValue;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
  }
}
