/*
 * Shows a dialog that asks for a page number in a spin box starting at one. Callers set
 * NumberOfPages and then Page before showing it, and read Page after OK. Both setters clamp their
 * input into the spin box range, and the box selects all its text on entry so that typing replaces
 * the number.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse.Dialogs
{
	internal class GoToPage : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button fCancel;
		private System.Windows.Forms.Button fOK;
		private System.Windows.Forms.NumericUpDown fPageNumber;
		private InputScopeProvider fInputScopeProvider;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.ComponentModel.IContainer components;

		public GoToPage()
		{
			InitializeComponent();
			I18N.LocalizeControl(this);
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

		[DefaultValue(100)]
		public int NumberOfPages 
		{ 
			get { return (int) fPageNumber.Maximum; }
			// The range never drops below the minimum of 1, so a value of 0 still leaves the range
			// 1 to 1.
			set { fPageNumber.Maximum = Math.Max(fPageNumber.Minimum, value); }
		}

		[DefaultValue(1)]
		public int Page
		{ 
			get { return (int) fPageNumber.Value; }
			// With 10 pages, 15 becomes 10 and 0 becomes 1.
			set { fPageNumber.Value = Math.Min(
					  fPageNumber.Maximum, Math.Max(fPageNumber.Minimum, value)); }
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoToPage));
			this.fCancel = new System.Windows.Forms.Button();
			this.fOK = new System.Windows.Forms.Button();
			this.fPageNumber = new System.Windows.Forms.NumericUpDown();
			this.fInputScopeProvider = new Garviria.OnCourse.Ink.InputScopeProvider(this.components);
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.fPageNumber)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// fCancel
			// 
			resources.ApplyResources(this.fCancel, "fCancel");
			this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.fCancel.Name = "fCancel";
			// 
			// fOK
			// 
			resources.ApplyResources(this.fOK, "fOK");
			this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.fOK.Name = "fOK";
			// 
			// fPageNumber
			// 
			resources.ApplyResources(this.fPageNumber, "fPageNumber");
			this.fPageNumber.AccessibleRole = System.Windows.Forms.AccessibleRole.SpinButton;
			this.tableLayoutPanel1.SetColumnSpan(this.fPageNumber, 2);
			this.fInputScopeProvider.SetInputScope(this.fPageNumber, Garviria.OnCourse.Ink.InputScope.Number);
			this.fPageNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.fPageNumber.Name = "fPageNumber";
			this.fPageNumber.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.fPageNumber.Enter += new System.EventHandler(this.PageNumber_Enter);
			this.fPageNumber.Leave += new System.EventHandler(this.PageNumber_Leave);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.fPageNumber, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fCancel, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.fOK, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// GoToPage
			// 
			this.AcceptButton = this.fOK;
			resources.ApplyResources(this, "$this");
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.CancelButton = this.fCancel;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GoToPage";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.fPageNumber)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		private void PageNumber_Leave(object sender, System.EventArgs e)
		{
			// Stepping up and then down returns to the same number but leaves the box holding a
			// committed, in-range value. At the maximum the up step cannot move it, so the down
			// step is skipped to keep the value there.
			bool increment = fPageNumber.Value < fPageNumber.Maximum;
			fPageNumber.UpButton();
			if(increment || fPageNumber.Value != fPageNumber.Maximum)
			{
				fPageNumber.DownButton();
			}
		}

		private void PageNumber_Enter(object sender, System.EventArgs e)
		{
			fPageNumber.Select(0,fPageNumber.Text.Length);
		}
	}
}
