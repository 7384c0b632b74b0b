/*
 * Asks for a product key in a dialog whose OK and Cancel buttons set its DialogResult. The
 * constructor sets the texts from the product and the trial days. For one product, two radio
 * buttons swap between two overlapping panels: one has four six-character boxes, the other has two
 * boxes. Every box's TextChanged handler calls one shared routine that uppercases the text and
 * moves focus as boxes fill or empty, and ProductKey reads whichever boxes are selected.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteAddIn.Licensing
{
	/// <summary>
	/// Summary description for OldLicenseForm.
	/// </summary>
	public class OldLicenseForm : System.Windows.Forms.Form
	{
        private TextBox textBox1;
        private TextBox textBox2;
        private TextBox textBox3;
        private TextBox textBox4;
        private Label label12;
        private Label label13;
        private Label label14;
        private Button btnOK;
        private Button btnCancel;
        private Label label1;
        private Label label2;
        private Panel panelPPO2And3;
        private Panel panelPPO1;
        private TextBox textBox5;
        private TextBox textBox6;
        private Label label3;
        private RadioButton radioButton1;
        private RadioButton radioButton2;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public OldLicenseForm(NordeRixSuiteAddIn.HelperClasses.ProductHelper.Product product, int trialDays)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// Setting this raises CheckedChanged, which shows the four-box panel; otherwise both
			// overlapping panels stay visible with no option chosen and ProductKey returns an
			// empty string.
			radioButton1.Checked = true;

			// Zero trial days gives a plain cancel button; any other value relabels it to continue
			// the trial and widens it.
			if(trialDays == 0)
			{
				btnCancel.Text = NordeRixSuiteAddIn.Properties.Resources.Cancel;
				btnCancel.Width = 75;
			}
			else
			{
				btnCancel.Text = NordeRixSuiteAddIn.Properties.Resources.ContinueTrial;
				btnCancel.Width = 93;
			}

			//
			// Add any constructor code after InitializeComponent call
			//

			this.Text = NordeRixSuiteAddIn.HelperClasses.ProductHelper.GetProductName(product);
			btnOK.Text = NordeRixSuiteAddIn.Properties.Resources.OK;
			label1.Text = string.Format(NordeRixSuiteAddIn.Properties.Resources.OldLicenseFormCouldNotFindPreviousKey, NordeRixSuiteAddIn.HelperClasses.ProductHelper.GetFullProductName(product));

			if(product == NordeRixSuiteAddIn.HelperClasses.ProductHelper.Product.NordeRixOutlook)
			{
				label2.Text = NordeRixSuiteAddIn.Properties.Resources.OldLicenseFormPleaseEnterKeyHereNordeRixOutlook;
				radioButton1.Text = NordeRixSuiteAddIn.Properties.Resources.OldLicenseFormVersions234OrTasksPlusOrProjectsPlus;
				radioButton2.Text = NordeRixSuiteAddIn.Properties.Resources.OldLicenseFormVersion1;
			}
			else
			{
				label2.Text = string.Format(NordeRixSuiteAddIn.Properties.Resources.OldLicenseFormPleaseEnterKeyHere, NordeRixSuiteAddIn.HelperClasses.ProductHelper.GetProductName(product));
				// Hidden radios leave radioButton1 checked, so other products always use the
				// four-box layout.
				radioButton1.Visible = false;
				radioButton2.Visible = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Reentrancy flag per box, indexed by box number minus one: TextBoxChanged rewrites Text,
		/// which raises TextChanged again, and the flag ends that nested call at once.
		/// </summary>
		private bool[] inBox = new bool[6];

		/// <summary>
		/// Joins the selected boxes without the dash labels and uppercases them, so four full boxes
		/// give a 24-character key.
		/// </summary>
		public string ProductKey
		{
			get
			{
				string key = "";

				if(radioButton1.Checked)
				{
					key = textBox1.Text + textBox2.Text + textBox3.Text + textBox4.Text;
				}
				else if(radioButton2.Checked)
				{
					key = textBox5.Text + textBox6.Text;
				}

				return key.ToUpper();
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.textBox4 = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panelPPO2And3 = new System.Windows.Forms.Panel();
            this.panelPPO1 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox6 = new System.Windows.Forms.TextBox();
            this.textBox5 = new System.Windows.Forms.TextBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.panelPPO2And3.SuspendLayout();
            this.panelPPO1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(28, 8);
            this.textBox1.MaxLength = 6;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(72, 20);
            this.textBox1.TabIndex = 14;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(116, 8);
            this.textBox2.MaxLength = 6;
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(72, 20);
            this.textBox2.TabIndex = 15;
            this.textBox2.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(204, 8);
            this.textBox3.MaxLength = 6;
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(72, 20);
            this.textBox3.TabIndex = 16;
            this.textBox3.TextChanged += new System.EventHandler(this.textBox3_TextChanged);
            // 
            // textBox4
            // 
            this.textBox4.Location = new System.Drawing.Point(292, 8);
            this.textBox4.MaxLength = 6;
            this.textBox4.Name = "textBox4";
            this.textBox4.Size = new System.Drawing.Size(72, 20);
            this.textBox4.TabIndex = 17;
            this.textBox4.TextChanged += new System.EventHandler(this.textBox4_TextChanged);
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(104, 10);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(8, 16);
            this.label12.TabIndex = 18;
            this.label12.Text = "-";
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(192, 10);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(8, 16);
            this.label13.TabIndex = 19;
            this.label13.Text = "-";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(280, 10);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(8, 16);
            this.label14.TabIndex = 20;
            this.label14.Text = "-";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(148, 198);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 21;
            this.btnOK.Text = "btnOK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(236, 198);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(92, 23);
            this.btnCancel.TabIndex = 22;
            this.btnCancel.Text = "btnCancel";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(455, 40);
            this.label1.TabIndex = 23;
            this.label1.Text = "label1";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(455, 24);
            this.label2.TabIndex = 24;
            this.label2.Text = "label2";
            // 
            // panelPPO2And3
            // 
            this.panelPPO2And3.Controls.Add(this.textBox1);
            this.panelPPO2And3.Controls.Add(this.label12);
            this.panelPPO2And3.Controls.Add(this.label13);
            this.panelPPO2And3.Controls.Add(this.label14);
            this.panelPPO2And3.Controls.Add(this.textBox2);
            this.panelPPO2And3.Controls.Add(this.textBox3);
            this.panelPPO2And3.Controls.Add(this.textBox4);
            this.panelPPO2And3.Location = new System.Drawing.Point(44, 142);
            this.panelPPO2And3.Name = "panelPPO2And3";
            this.panelPPO2And3.Size = new System.Drawing.Size(392, 40);
            this.panelPPO2And3.TabIndex = 25;
            // 
            // panelPPO1
            // 
            this.panelPPO1.Controls.Add(this.label3);
            this.panelPPO1.Controls.Add(this.textBox6);
            this.panelPPO1.Controls.Add(this.textBox5);
            this.panelPPO1.Location = new System.Drawing.Point(44, 142);
            this.panelPPO1.Name = "panelPPO1";
            this.panelPPO1.Size = new System.Drawing.Size(392, 40);
            this.panelPPO1.TabIndex = 26;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(164, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(8, 16);
            this.label3.TabIndex = 20;
            this.label3.Text = "-";
            // 
            // textBox6
            // 
            this.textBox6.Location = new System.Drawing.Point(176, 8);
            this.textBox6.Name = "textBox6";
            this.textBox6.Size = new System.Drawing.Size(96, 20);
            this.textBox6.TabIndex = 1;
            this.textBox6.TextChanged += new System.EventHandler(this.textBox6_TextChanged);
            // 
            // textBox5
            // 
            this.textBox5.Location = new System.Drawing.Point(80, 8);
            this.textBox5.MaxLength = 6;
            this.textBox5.Name = "textBox5";
            this.textBox5.Size = new System.Drawing.Size(80, 20);
            this.textBox5.TabIndex = 0;
            this.textBox5.TextChanged += new System.EventHandler(this.textBox5_TextChanged);
            // 
            // radioButton1
            // 
            this.radioButton1.Location = new System.Drawing.Point(104, 90);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(367, 24);
            this.radioButton1.TabIndex = 27;
            this.radioButton1.Text = "radioButton1";
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.Location = new System.Drawing.Point(104, 120);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(367, 24);
            this.radioButton2.TabIndex = 28;
            this.radioButton2.Text = "radioButton2";
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // OldLicenseForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(483, 244);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.panelPPO2And3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.panelPPO1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OldLicenseForm";
            this.ShowInTaskbar = false;
            this.Text = "OldLicenseForm";
            this.panelPPO2And3.ResumeLayout(false);
            this.panelPPO2And3.PerformLayout();
            this.panelPPO1.ResumeLayout(false);
            this.panelPPO1.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion

		#region EventHandlers

		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
			TextBoxChanged(1);
		}

		private void textBox2_TextChanged(object sender, System.EventArgs e)
		{
			TextBoxChanged(2);
		}

		private void textBox3_TextChanged(object sender, System.EventArgs e)
		{
			TextBoxChanged(3);
		}

		private void textBox4_TextChanged(object sender, System.EventArgs e)
		{
			TextBoxChanged(4);
		}

		private void TextBoxChanged(int box)
		{
			int index = box - 1;
			if(inBox[index])
				return;
			inBox[index] = true;

			TextBox tb = null;			// this box
			TextBox prev = null;		// previous box
			Control next = null;	// next box

			switch(box)
			{
				case 1:
					tb = textBox1; prev = textBox1; next = textBox2; break;
				case 2:
					tb = textBox2; prev = textBox1; next = textBox3; break;
				case 3:
					tb = textBox3; prev = textBox2; next = textBox4; break;
				case 4:
					tb = textBox4; prev = textBox3; next = btnOK; break;
				case 5:
					tb = textBox5; prev = textBox5; next = textBox6; break;
				case 6:
					tb = textBox6; prev = textBox5; next = btnOK; break;
			}

			if(tb != null)
			{
				// Length is read before uppercasing, and the caret is saved and restored because
				// assigning Text moves it.
				int len = tb.Text.Length;
				int idx = tb.SelectionStart;
				tb.Text = tb.Text.ToUpper();
				tb.Select(idx, 0);
				// An emptied box sends focus to the end of the previous one; boxes 1 and 5 are
				// their own previous, so they keep focus.
				if(len == 0 && prev != null)
				{
					prev.Focus();
					prev.Select(prev.Text.Length, 0);
				}
				// Boxes 1 to 5 advance at six characters, box 6 at eight: typing the sixth
				// character in textBox2 focuses textBox3 and selects its text so new typing
				// replaces it; boxes 4 and 6 move on to OK.
				if((box >= 1 && box <= 5 && len == 6) || (box == 6 && len == 8))
				{
					if(next != null)
					{
						next.Focus();
						if(next is System.Windows.Forms.TextBox)
						{
							TextBox tb2 = (System.Windows.Forms.TextBox) next;
							tb2.Select(0, tb2.Text.Length);
						}
					}
				}
			}

			inBox[index] = false;
		}


		private void textBox5_TextChanged(object sender, System.EventArgs e)
		{
			TextBoxChanged(5);
		}

		private void textBox6_TextChanged(object sender, System.EventArgs e)
		{
			TextBoxChanged(6);
		}

		private void radioButton1_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioStateChanged();
		}

		private void radioButton2_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioStateChanged();
		}

		#endregion

		#region Utility Methods

		/// <summary>
		/// Both panels share one location and size, so one is hidden and sent back while the other
		/// is shown in front.
		/// </summary>
		private void RadioStateChanged()
		{
			if(radioButton1.Checked)
			{
				panelPPO1.SendToBack();
				panelPPO1.Visible = false;
				panelPPO2And3.Visible = true;
				panelPPO2And3.BringToFront();
			}
			else
			{
				panelPPO2And3.SendToBack();
				panelPPO2And3.Visible = false;
				panelPPO1.Visible = true;
				panelPPO1.BringToFront();
			}
		}

		#endregion
	}
}
