/*
 * A fixed-size dialog that shows read-only technical error text and lets the user type the steps
 * that recreate the problem. The caller fills the technical text with SetTechnicalData, shows the
 * dialog, and reads GetRecreationSteps afterwards. Send closes it with DialogResult.OK and also
 * answers the Enter key, while Don't Send closes it with Cancel. A Details button shows or hides
 * the group that holds both text boxes.
 */
using System;
using System.Windows.Forms;

namespace NordeRixSuiteAddIn
{
  public class ErrorReportingForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label label1;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox textBoxRecreationSteps;
    private System.Windows.Forms.TextBox textBoxTechnicalData;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button buttonSend;
    private System.Windows.Forms.Button buttonDontSend;
    private System.Windows.Forms.GroupBox groupBoxAdditionalDetails;
    private System.Windows.Forms.Button buttonDetails;
    /// <summary>
    /// True while the additional details group is visible; ShowDetails keeps the flag and the group
    /// in step so that each click flips to the other state.
    /// </summary>
    private bool m_DetailsShowing;
    private System.Windows.Forms.GroupBox groupBoxSendOptions;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.PictureBox fProductIcon;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label label6;

    public ErrorReportingForm()
    {
      InitializeComponent();

      // The dialog opens with the details group hidden, so the first Details click shows it.
      ShowDetails(false);
    }

    public void SetTechnicalData(string data)
    {
      this.textBoxTechnicalData.Text = data;
    }

    public string GetRecreationSteps()
    {
      return this.textBoxRecreationSteps.Text;
    }

    private void buttonDetails_Click(object sender, System.EventArgs e)
    {
      ShowDetails(!m_DetailsShowing);
    }

    private void ShowDetails(bool show)
    {
      m_DetailsShowing = show;
      this.groupBoxAdditionalDetails.Visible = show;
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorReportingForm));
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxRecreationSteps = new System.Windows.Forms.TextBox();
            this.textBoxTechnicalData = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonSend = new System.Windows.Forms.Button();
            this.buttonDontSend = new System.Windows.Forms.Button();
            this.groupBoxAdditionalDetails = new System.Windows.Forms.GroupBox();
            this.buttonDetails = new System.Windows.Forms.Button();
            this.groupBoxSendOptions = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.fProductIcon = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBoxAdditionalDetails.SuspendLayout();
            this.groupBoxSendOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fProductIcon)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBoxRecreationSteps
            // 
            this.textBoxRecreationSteps.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxRecreationSteps, "textBoxRecreationSteps");
            this.textBoxRecreationSteps.Name = "textBoxRecreationSteps";
            // 
            // textBoxTechnicalData
            // 
            resources.ApplyResources(this.textBoxTechnicalData, "textBoxTechnicalData");
            this.textBoxTechnicalData.Name = "textBoxTechnicalData";
            this.textBoxTechnicalData.ReadOnly = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // buttonSend
            // 
            this.buttonSend.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonSend, "buttonSend");
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.UseVisualStyleBackColor = true;
            // 
            // buttonDontSend
            // 
            this.buttonDontSend.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonDontSend, "buttonDontSend");
            this.buttonDontSend.Name = "buttonDontSend";
            this.buttonDontSend.UseVisualStyleBackColor = true;
            // 
            // groupBoxAdditionalDetails
            // 
            this.groupBoxAdditionalDetails.Controls.Add(this.label2);
            this.groupBoxAdditionalDetails.Controls.Add(this.textBoxRecreationSteps);
            this.groupBoxAdditionalDetails.Controls.Add(this.textBoxTechnicalData);
            this.groupBoxAdditionalDetails.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBoxAdditionalDetails, "groupBoxAdditionalDetails");
            this.groupBoxAdditionalDetails.Name = "groupBoxAdditionalDetails";
            this.groupBoxAdditionalDetails.TabStop = false;
            // 
            // buttonDetails
            // 
            resources.ApplyResources(this.buttonDetails, "buttonDetails");
            this.buttonDetails.Name = "buttonDetails";
            this.buttonDetails.UseVisualStyleBackColor = true;
            this.buttonDetails.Click += new System.EventHandler(this.buttonDetails_Click);
            // 
            // groupBoxSendOptions
            // 
            this.groupBoxSendOptions.Controls.Add(this.label5);
            this.groupBoxSendOptions.Controls.Add(this.buttonSend);
            this.groupBoxSendOptions.Controls.Add(this.buttonDontSend);
            resources.ApplyResources(this.groupBoxSendOptions, "groupBoxSendOptions");
            this.groupBoxSendOptions.Name = "groupBoxSendOptions";
            this.groupBoxSendOptions.TabStop = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // fProductIcon
            // 
            resources.ApplyResources(this.fProductIcon, "fProductIcon");
            this.fProductIcon.Name = "fProductIcon";
            this.fProductIcon.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonDetails);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // ErrorReportingForm
            // 
            this.AcceptButton = this.buttonSend;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label6);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.fProductIcon);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.groupBoxSendOptions);
            this.Controls.Add(this.groupBoxAdditionalDetails);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorReportingForm";
            this.groupBoxAdditionalDetails.ResumeLayout(false);
            this.groupBoxAdditionalDetails.PerformLayout();
            this.groupBoxSendOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fProductIcon)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    #endregion
  }
}
