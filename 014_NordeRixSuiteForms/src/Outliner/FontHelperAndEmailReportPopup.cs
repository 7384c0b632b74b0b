/*
 * FontHelper works out the font at a rich-text cursor by copying the box's RTF into a scratch
 * RichTextBox, selecting one character there and scanning that character's RTF for the family
 * name, the \fs size and the style control words. Any exception during that scan makes it return
 * the shared default font. The CreateFont overloads build fonts and fall back to other styles when
 * the requested one cannot be built. EmailReportPopup is a fixed tool-window dialog that shows the
 * task and project names read-only. Its OK and Cancel buttons set DialogResult, and the caller
 * reads the four Checked properties afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NordeRixSuiteForms.Outliner
{
    public class FontHelper
    {
        /// <summary>
        /// Fallback styles, tried in this order when the requested style cannot be built.
        /// </summary>
        private static FontStyle[] fontStyles = {FontStyle.Regular,FontStyle.Italic,FontStyle.Bold,FontStyle.Bold | FontStyle.Italic};

        public FontHelper()
        {
        }

        /// <summary>
        /// Returned by GetFontDetails whenever parsing throws.
        /// </summary>
        private static Font defaultFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));

        public static Font GetFontDetails(RichTextBox richTextBox)
        {
            try
            {
                int selectionStart = richTextBox.SelectionStart;
                int selectionLength = richTextBox.SelectionLength;
                int start = 0;
                // With no selection the character before the caret is read, because that is the
                // formatting typing would continue; at position 0, start stays 0.
                if (selectionLength == 0 && selectionStart > 0)
                {
                    start = selectionStart - 1;
                }
                if (selectionLength > 0)
                {
                    start = selectionStart;
                }

                // Selecting in a copy leaves the user's own selection in the original box
                // untouched.
                string rtf;
                using (RichTextBox temp = new RichTextBox())
                {
                    temp.Rtf = richTextBox.Rtf;
                    temp.Select(start, 1);
                    rtf = temp.SelectedRtf;
                }
                if (rtf == null) rtf = "";

                // The family name is the text after the first "fcharsetN " up to the next
                // semicolon, e.g. "fcharset0 Arial;" gives "Arial".
                int charsetIndex = rtf.IndexOf("fcharset");
                string fontFamilyName = rtf.Substring(rtf.IndexOf(" ", charsetIndex) + 1);
                fontFamilyName = fontFamilyName.Substring(0, fontFamilyName.IndexOf(";"));

                string theSize = rtf.Substring(rtf.IndexOf(@"\fs") + 3);

                // Skips \fs matches that are not followed by a digit by jumping to the next \fs in
                // the remaining text.
                while (!IsNumeric(theSize[0]) && theSize.IndexOf(@"\fs") != -1)
                {
                    theSize = theSize.Substring(theSize.IndexOf(@"\fs") + 3);
                }

                float fontSize = defaultFont.SizeInPoints;
                if (IsNumeric(theSize[0]))
                {
                    // Keeps only the leading digits, so "24\b0 x" becomes "24".
                    int i = 0;
                    for (; i < theSize.Length; i++)
                    {
                        if (!IsNumeric(theSize[i]))
                        {
                            break;
                        }
                    }
                    theSize = theSize.Substring(0, i);
                    fontSize = float.Parse(theSize);
                }

                FontStyle fontStyle = FontStyle.Regular;
                // A word counts only when followed by a backslash or a space, so the switch-off
                // form "\b0" does not add Bold.
                if (rtf.IndexOf(@"\i\") != -1 || rtf.IndexOf(@"\i ") != -1)
                {
                    fontStyle = fontStyle | FontStyle.Italic;
                }
                if (rtf.IndexOf(@"\b\") != -1 || rtf.IndexOf(@"\b ") != -1)
                {
                    fontStyle = fontStyle | FontStyle.Bold;
                }
                if (rtf.IndexOf(@"\strike\") != -1 || rtf.IndexOf(@"\strike ") != -1)
                {
                    fontStyle = fontStyle |FontStyle.Strikeout;
                }
                if (rtf.IndexOf(@"\ul\") != -1 || rtf.IndexOf(@"\ul ") != -1)
                {
                    fontStyle = fontStyle | FontStyle.Underline;
                }

                // RTF gives \fs in half-points, so \fs24 becomes a 12-point font.
                return CreateFont(fontFamilyName, fontSize / 2, fontStyle);
            }
            catch
            {
            }

            return defaultFont;
        }

        public static Font CreateFont(string familyName, float size)
        {
            return CreateFont(familyName, size, FontStyle.Regular);
        }

        /// <summary>
        /// Returns the same Font instance when the family lacks the style, and a new one otherwise.
        /// </summary>
        public static Font CreateFont(Font font, FontStyle style)
        {
            if (font.FontFamily.IsStyleAvailable(style))
            {
                return new Font(font, style);
            }

            return font;
        }

        /// <summary>
        /// Tries the requested style first; if the constructor throws, it tries each entry of
        /// fontStyles and returns the first that builds. Underline and Strikeout are dropped in
        /// that fallback, and null is returned if every attempt fails.
        /// </summary>
        public static Font CreateFont(string familyName, float size, FontStyle style)
        {
            Font theFont = null;
            try
            {
                theFont = new Font(familyName, size, style);
            }
            catch
            {
            }

            if (theFont == null)
            {
                foreach (FontStyle style2 in fontStyles)
                {
                    try
                    {
                        theFont = new Font(familyName, size, style2);
                    }
                    catch
                    {
                    }
                    if (theFont != null)
                    {
                        break;
                    }
                }
            }

            return theFont;
        }

        /// <summary>
        /// Accepts only ASCII '0' to '9', unlike char.IsDigit, which also accepts other Unicode
        /// digits.
        /// </summary>
        private static bool IsNumeric(char mychar)
        {
            if (mychar == '0' || mychar == '1' || mychar == '2' || mychar == '3' || mychar == '4' || mychar == '5' ||
               mychar == '6' || mychar == '7' || mychar == '8' || mychar == '9')
            {
                return true;
            }
            return false;
        }

    }


	/// <summary>
	/// Radio buttons in the same group box exclude each other, so exactly one scope and one report
	/// type are checked. Selected Task and Summary Report start checked.
	/// </summary>
	public class EmailReportPopup : System.Windows.Forms.Form
	{
        private RadioButton rbSelectedTask;
        private RadioButton rbEntireProject;
        private RadioButton rbSummaryReport;
        private RadioButton rbDetailReport;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Label label2;
        private Button button1;
        private Button button2;
        private Panel panel5;
        private Label label3;
        private Label label1;
        private Panel panel1;
        private TextBox selectedTaskTextBox;
        private TextBox entireProjectTextBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		public EmailReportPopup(string taskName, string projectName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Set after InitializeComponent, which fills these boxes with placeholder text.
			selectedTaskTextBox.Text = taskName;
			entireProjectTextBox.Text = projectName;
		}


		/// <summary>
		/// Read after ShowDialog returns, together with DialogResult, to learn the user's choice.
		/// </summary>
		public bool SelectedTaskChecked
		{
		  get{ return rbSelectedTask.Checked;}
		}

		
		public bool EntireProjectChecked
		{
			get{ return rbEntireProject.Checked;}
		}

		public bool SummaryReportChecked
		{
			get{ return rbSummaryReport.Checked;}
		}

		public bool DetailReportChecked
		{
			get{ return rbDetailReport.Checked;}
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
			this.rbSelectedTask = new RadioButton();
            this.rbEntireProject = new RadioButton();
            this.rbSummaryReport = new RadioButton();
            this.rbDetailReport = new RadioButton();
            this.groupBox1 = new GroupBox();
            this.entireProjectTextBox = new TextBox();
            this.selectedTaskTextBox = new TextBox();
            this.groupBox2 = new GroupBox();
            this.label2 = new Label();
            this.button1 = new Button();
            this.button2 = new Button();
            this.panel5 = new Panel();
            this.label3 = new Label();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbSelectedTask
            // 
            this.rbSelectedTask.Checked = true;
            this.rbSelectedTask.Location = new System.Drawing.Point(24, 8);
            this.rbSelectedTask.Name = "rbSelectedTask";
            this.rbSelectedTask.Size = new System.Drawing.Size(120, 24);
            this.rbSelectedTask.TabIndex = 1;
            this.rbSelectedTask.TabStop = true;
            this.rbSelectedTask.Text = "Selected Task";
            // 
            // rbEntireProject
            // 
            this.rbEntireProject.Location = new System.Drawing.Point(24, 48);
            this.rbEntireProject.Name = "rbEntireProject";
            this.rbEntireProject.TabIndex = 2;
            this.rbEntireProject.Text = "Entire Project";
            // 
            // rbSummaryReport
            // 
            this.rbSummaryReport.Checked = true;
            this.rbSummaryReport.Font = new System.Drawing.Font("Arial", 8f);
            this.rbSummaryReport.Location = new System.Drawing.Point(24, 8);
            this.rbSummaryReport.Name = "rbSummaryReport";
            this.rbSummaryReport.Size = new System.Drawing.Size(112, 24);
            this.rbSummaryReport.TabIndex = 4;
            this.rbSummaryReport.TabStop = true;
            this.rbSummaryReport.Text = "Summary Report";
            // 
            // rbDetailReport
            // 
            this.rbDetailReport.Font = new System.Drawing.Font("Arial", 8f);
            this.rbDetailReport.Location = new System.Drawing.Point(24, 32);
            this.rbDetailReport.Name = "rbDetailReport";
            this.rbDetailReport.TabIndex = 5;
            this.rbDetailReport.Text = "Detail Report";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.entireProjectTextBox);
            this.groupBox1.Controls.Add(this.selectedTaskTextBox);
            this.groupBox1.Controls.Add(this.rbEntireProject);
            this.groupBox1.Controls.Add(this.rbSelectedTask);
            this.groupBox1.Location = new System.Drawing.Point(24, 64);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(240, 96);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            // 
            // entireProjectTextBox
            // 
            this.entireProjectTextBox.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(233)), ((System.Byte)(233)), ((System.Byte)(233)));
            this.entireProjectTextBox.BorderStyle = BorderStyle.None;
            this.entireProjectTextBox.Font = new System.Drawing.Font("Arial", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
            this.entireProjectTextBox.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(150)), ((System.Byte)(0)));
            this.entireProjectTextBox.Location = new System.Drawing.Point(40, 72);
            this.entireProjectTextBox.Name = "entireProjectTextBox";
            this.entireProjectTextBox.ReadOnly = true;
            this.entireProjectTextBox.Size = new System.Drawing.Size(192, 13);
            this.entireProjectTextBox.TabIndex = 4;
            this.entireProjectTextBox.Text = "Selected Project";
            // 
            // selectedTaskTextBox
            // 
            this.selectedTaskTextBox.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(233)), ((System.Byte)(233)), ((System.Byte)(233)));
            this.selectedTaskTextBox.BorderStyle = BorderStyle.None;
            this.selectedTaskTextBox.Font = new System.Drawing.Font("Arial", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
            this.selectedTaskTextBox.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(150)), ((System.Byte)(0)));
            this.selectedTaskTextBox.Location = new System.Drawing.Point(40, 32);
            this.selectedTaskTextBox.Name = "selectedTaskTextBox";
            this.selectedTaskTextBox.ReadOnly = true;
            this.selectedTaskTextBox.Size = new System.Drawing.Size(192, 13);
            this.selectedTaskTextBox.TabIndex = 3;
            this.selectedTaskTextBox.Text = "Selected Task";
            this.selectedTaskTextBox.WordWrap = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rbDetailReport);
            this.groupBox2.Controls.Add(this.rbSummaryReport);
            this.groupBox2.Location = new System.Drawing.Point(24, 192);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(240, 64);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Arial", 8f);
            this.label2.Location = new System.Drawing.Point(24, 177);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 16);
            this.label2.TabIndex = 8;
            this.label2.Text = "Report Type";
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(203)), ((System.Byte)(203)), ((System.Byte)(203)));
            this.button1.DialogResult = DialogResult.OK;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(57, 272);
            this.button1.Name = "button1";
            this.button1.TabIndex = 9;
            this.button1.Text = "OK";
            // 
            // button2
            // 
            this.button2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(203)), ((System.Byte)(203)), ((System.Byte)(203)));
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.Location = new System.Drawing.Point(153, 272);
            this.button2.Name = "button2";
            this.button2.TabIndex = 10;
            this.button2.Text = "Cancel";
            // 
            // panel5
            // 
            this.panel5.Anchor = ((System.Windows.Forms.AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.panel5.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(155)), ((System.Byte)(0)));
            this.panel5.Location = new System.Drawing.Point(0, 24);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(284, 3);
            this.panel5.TabIndex = 34;
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(233)), ((System.Byte)(233)), ((System.Byte)(233)));
            this.label3.Font = new System.Drawing.Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
            this.label3.Location = new System.Drawing.Point(16, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 16);
            this.label3.TabIndex = 35;
            this.label3.Text = "Email Report";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 8f);
            this.label1.Location = new System.Drawing.Point(24, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 16);
            this.label1.TabIndex = 36;
            this.label1.Text = "Generate a report for the";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(233)), ((System.Byte)(233)), ((System.Byte)(233)));
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.panel5);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Location = new System.Drawing.Point(4, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(284, 304);
            this.panel1.TabIndex = 37;
            // 
            // EmailReportPopup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(203)), ((System.Byte)(203)), ((System.Byte)(203)));
            this.ClientSize = new System.Drawing.Size(292, 312);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EmailReportPopup";
            this.Opacity = 0.95;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
	}
}
