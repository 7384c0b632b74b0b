/*
 * Shows one task's progress in a side panel and passes the user's edits to the owning project box.
 * Percent complete is held in three places that are kept in step: the track bar, the text box with
 * its trailing %, and the green panel whose width is a share of its white parent.
 * SynchronizePercentComplete reconciles these and reports to the project box only when the value
 * really changed. Work times are typed as numbers with a unit combo and converted to minutes
 * through TaskHelper factors. Each valid edit or unit change ends in the project box saving the
 * preview, and the buttons start or stop its work timer or raise the report event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// Summary description for ProjectPreviewProgressLeaf.
	/// </summary>
	public class ProjectPreviewProgressLeaf : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Takes no arguments, so subscribers must gather the report data themselves.
		/// </summary>
		public delegate void EmailReportDelegate();
		public event EmailReportDelegate EmailReportEvent;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TrackBar percentCompleteBar;
		private System.Windows.Forms.TextBox textPercentComplete;
		private System.Windows.Forms.TextBox textActual;
		private System.Windows.Forms.TextBox textEstimated;
		private System.Windows.Forms.ComboBox comboEstimated;
		private System.Windows.Forms.ComboBox comboActual;
        private Panel panel1;
        private Splitter splitter1;
        private Panel panel2;
        private Button buttonEmail;
        private Panel panelPercentParent;
        private Panel panelPercent;
        private Panel panelPercentFiller;
        private Button buttonStartWork;
        private Button buttonStopWork;
        /// <summary>
        /// Receives every change this panel makes: percent updates, save requests and work timer
        /// start and stop.
        /// </summary>
        private IxdedorProjectBox fProjectBox;
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Defers bar synchronisation so that several ValueChanged events raised while dragging
        /// collapse into one update.
        /// </summary>
        private Timer percentCompleteChangedTimer = new Timer();
		
        public ProjectPreviewProgressLeaf(IxdedorProjectBox projectBox)
		{
            // Stored before InitializeComponent, so it is already set if any handler wired there
            // runs.
            fProjectBox = projectBox;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // With a 1 ms interval the tick arrives on a following pass of the message loop, after
            // the current burst of bar events.
            percentCompleteChangedTimer.Interval = 1;
            percentCompleteChangedTimer.Tick += new EventHandler(percentCompleteChangedTimer_Tick);

            // Setting SelectedIndex in code does not raise SelectionChangeCommitted, so
            // construction triggers no save.
            comboActual.SelectedIndex = 1;
            comboEstimated.SelectedIndex = 1;
        }

        public int PercentComplete
        {
            get
            {
                return percentCompleteBar.Value;
            }
            set
            {
                // The text is written before the bar so that the sync run from the bar's
                // ValueChanged reads the same value as before and after, and does not write it
                // back to the project box. A value outside 0 to 100 makes the TrackBar throw.
                textPercentComplete.Text = value.ToString() + "%";
                percentCompleteBar.Value = value;

                // Integer share of the parent width, e.g. a 198 px parent at 50% gives 99 px.
                int width = panelPercentParent.Width * value / 100;
                panelPercent.Width = width;
            }
        }

        public int ActualWork
        {
            get
            {
                try
                {
                    float work = float.Parse(textActual.Text);
                    // Scales the typed number by the factor for the selected unit and truncates
                    // toward zero when casting. Any parse failure, including empty text, yields 0.
                    int workInMinutes = (int)(work * TaskHelper.GetFactor(comboActual.SelectedIndex));
                    return workInMinutes;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            set
            {
                int minutes = value;
                TaskHelper.WorkUnit unit = TaskHelper.GetWorkUnit(minutes);
                textActual.Text = TaskHelper.GetDisplayWork(minutes, unit).ToString();
                // The WorkUnit value doubles as the combo index, so the enum order must match the
                // item order minutes, hours, days, weeks.
                comboActual.SelectedIndex = (int)unit;
            }
        }
        public int EstimatedWork
        {
            get
            {
                // float.Parse uses the current culture, so the decimal separator follows the
                // user's settings.
                float work = float.Parse(textEstimated.Text);
                int workInMinutes = (int)(work * TaskHelper.GetFactor(comboEstimated.SelectedIndex));
                return workInMinutes;
            }
            set
            {
                int minutes = value;
                TaskHelper.WorkUnit unit = TaskHelper.GetWorkUnit(minutes);
                textEstimated.Text = TaskHelper.GetDisplayWork(minutes, unit).ToString();
                comboEstimated.SelectedIndex = (int)unit;
            }
        }

        public bool StartWorkButtonEnabled
        { 
            get
            {
                return buttonStartWork.Enabled;
            }
            set
            {
                buttonStartWork.Enabled = value;
            }
        }

        public bool StopWorkButtonEnabled
        {
            get
            {
                return buttonStopWork.Enabled;
            }
            set
            {
                buttonStopWork.Enabled = value;
            }
        }

        private void SynchronizePercentComplete(bool barChanged)
        {
            // -1 can never be a bar value, so if the old text cannot be parsed, any new value
            // counts as a change.
            int previousValue = -1;
            int newValue = 0;

            // bar was the thing that changed
            if(barChanged)
            {
                // First, get a previous value
                try
                {
                    // Drops the last character, which is assumed to be the % sign.
                    previousValue = int.Parse(textPercentComplete.Text.Substring(0, 
                        textPercentComplete.Text.Length - 1));
                }
                catch
                {
                }

                newValue = percentCompleteBar.Value;
                textPercentComplete.Text = newValue.ToString() + "%";
            }
            // text was the thing that changed
            else
            {
                // First, get a previous value
                previousValue = percentCompleteBar.Value;

                string text = textPercentComplete.Text;
                if(IsTextPercentCompleteValid(text))
                {
                    // Remove the percent sign if it exists
                    if(text.EndsWith("%"))
                    {
                        newValue = int.Parse(text.Substring(0, text.Length - 1));
                    }
                    else
                    {
                        newValue = int.Parse(text);
                    }
                    // Prevent recursion
                    this.percentCompleteBar.ValueChanged -= new System.EventHandler(this.percentCompleteBar_ValueChanged);
                    percentCompleteBar.Value = newValue;
                    this.percentCompleteBar.ValueChanged += new System.EventHandler(this.percentCompleteBar_ValueChanged);
                }
                else
                {
                    // Invalid text leaves the bar unchanged, and the equal values below skip the
                    // save.
                    newValue = previousValue;
                }
            }

            if(newValue != previousValue)
            {
                int width = panelPercentParent.Width * newValue / 100;
                panelPercent.Width = width;

                // Reached only on a real change, so the project box is not written to for repeated
                // equal values.
                fProjectBox.SetCurrentTaskPercentCompleteProperty(newValue);
            }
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.percentCompleteBar = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.textPercentComplete = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textActual = new System.Windows.Forms.TextBox();
            this.textEstimated = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboEstimated = new System.Windows.Forms.ComboBox();
            this.comboActual = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonStopWork = new System.Windows.Forms.Button();
            this.buttonStartWork = new System.Windows.Forms.Button();
            this.panelPercentParent = new System.Windows.Forms.Panel();
            this.panelPercentFiller = new System.Windows.Forms.Panel();
            this.panelPercent = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel2 = new System.Windows.Forms.Panel();
            this.buttonEmail = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.percentCompleteBar)).BeginInit();
            this.panel1.SuspendLayout();
            this.panelPercentParent.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // percentCompleteBar
            // 
            this.percentCompleteBar.Location = new System.Drawing.Point(-7, 64);
            this.percentCompleteBar.Maximum = 100;
            this.percentCompleteBar.Name = "percentCompleteBar";
            this.percentCompleteBar.Size = new System.Drawing.Size(222, 45);
            this.percentCompleteBar.SmallChange = 5;
            this.percentCompleteBar.TabIndex = 3;
            this.percentCompleteBar.TickFrequency = 5;
            this.percentCompleteBar.ValueChanged += new System.EventHandler(this.percentCompleteBar_ValueChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(6, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "% Complete:";
            // 
            // textPercentComplete
            // 
            this.textPercentComplete.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textPercentComplete.Location = new System.Drawing.Point(84, 8);
            this.textPercentComplete.MaxLength = 4;
            this.textPercentComplete.Name = "textPercentComplete";
            this.textPercentComplete.Size = new System.Drawing.Size(32, 20);
            this.textPercentComplete.TabIndex = 2;
            this.textPercentComplete.Text = "100%";
            this.textPercentComplete.Validated += new System.EventHandler(this.textPercentComplete_Validated);
            this.textPercentComplete.Validating += new System.ComponentModel.CancelEventHandler(this.textPercentComplete_Validating);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(6, 103);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 16);
            this.label2.TabIndex = 3;
            this.label2.Text = "Actual time worked:";
            // 
            // textActual
            // 
            this.textActual.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textActual.Location = new System.Drawing.Point(6, 119);
            this.textActual.Name = "textActual";
            this.textActual.Size = new System.Drawing.Size(48, 20);
            this.textActual.TabIndex = 4;
            this.textActual.Text = "0";
            this.textActual.Validating += new System.ComponentModel.CancelEventHandler(this.textActual_Validating);
            // 
            // textEstimated
            // 
            this.textEstimated.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textEstimated.Location = new System.Drawing.Point(6, 199);
            this.textEstimated.Name = "textEstimated";
            this.textEstimated.Size = new System.Drawing.Size(48, 20);
            this.textEstimated.TabIndex = 6;
            this.textEstimated.Text = "0";
            this.textEstimated.Validating += new System.ComponentModel.CancelEventHandler(this.textEstimated_Validating);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(6, 183);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(144, 16);
            this.label3.TabIndex = 6;
            this.label3.Text = "Estimated time to complete:";
            // 
            // comboEstimated
            // 
            this.comboEstimated.Items.AddRange(new object[] {
            "minutes",
            "hours",
            "days",
            "weeks"});
            this.comboEstimated.Location = new System.Drawing.Point(62, 199);
            this.comboEstimated.MaxDropDownItems = 4;
            this.comboEstimated.MaxLength = 6;
            this.comboEstimated.Name = "comboEstimated";
            this.comboEstimated.Size = new System.Drawing.Size(64, 21);
            this.comboEstimated.TabIndex = 7;
            this.comboEstimated.Text = "hours";
            this.comboEstimated.SelectionChangeCommitted += new System.EventHandler(this.comboEstimated_SelectionChangeCommitted);
            // 
            // comboActual
            // 
            this.comboActual.Items.AddRange(new object[] {
            "minutes",
            "hours",
            "days",
            "weeks"});
            this.comboActual.Location = new System.Drawing.Point(62, 119);
            this.comboActual.MaxDropDownItems = 4;
            this.comboActual.MaxLength = 6;
            this.comboActual.Name = "comboActual";
            this.comboActual.Size = new System.Drawing.Size(64, 21);
            this.comboActual.TabIndex = 5;
            this.comboActual.Text = "hours";
            this.comboActual.SelectionChangeCommitted += new System.EventHandler(this.comboActual_SelectionChangeCommitted);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(233)))), ((int)(((byte)(233)))));
            this.panel1.Controls.Add(this.buttonStopWork);
            this.panel1.Controls.Add(this.buttonStartWork);
            this.panel1.Controls.Add(this.panelPercentParent);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.textPercentComplete);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.textActual);
            this.panel1.Controls.Add(this.textEstimated);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.comboEstimated);
            this.panel1.Controls.Add(this.comboActual);
            this.panel1.Controls.Add(this.percentCompleteBar);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(208, 300);
            this.panel1.TabIndex = 8;
            // 
            // buttonStopWork
            // 
            this.buttonStopWork.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonStopWork.Location = new System.Drawing.Point(99, 146);
            this.buttonStopWork.Name = "buttonStopWork";
            this.buttonStopWork.Size = new System.Drawing.Size(75, 23);
            this.buttonStopWork.TabIndex = 22;
            this.buttonStopWork.Text = "Stop Work";
            this.buttonStopWork.UseVisualStyleBackColor = true;
            this.buttonStopWork.Click += new System.EventHandler(this.buttonStopWork_Click);
            // 
            // buttonStartWork
            // 
            this.buttonStartWork.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonStartWork.Location = new System.Drawing.Point(18, 146);
            this.buttonStartWork.Name = "buttonStartWork";
            this.buttonStartWork.Size = new System.Drawing.Size(75, 23);
            this.buttonStartWork.TabIndex = 21;
            this.buttonStartWork.Text = "Start Work";
            this.buttonStartWork.UseVisualStyleBackColor = true;
            this.buttonStartWork.Click += new System.EventHandler(this.buttonStartWork_Click);
            // 
            // panelPercentParent
            // 
            this.panelPercentParent.BackColor = System.Drawing.Color.White;
            this.panelPercentParent.Controls.Add(this.panelPercentFiller);
            this.panelPercentParent.Controls.Add(this.panelPercent);
            this.panelPercentParent.Location = new System.Drawing.Point(5, 40);
            this.panelPercentParent.Name = "panelPercentParent";
            this.panelPercentParent.Size = new System.Drawing.Size(198, 15);
            this.panelPercentParent.TabIndex = 20;
            // 
            // panelPercentFiller
            // 
            this.panelPercentFiller.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelPercentFiller.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPercentFiller.Location = new System.Drawing.Point(40, 0);
            this.panelPercentFiller.Name = "panelPercentFiller";
            this.panelPercentFiller.Size = new System.Drawing.Size(158, 15);
            this.panelPercentFiller.TabIndex = 1;
            // 
            // panelPercent
            // 
            this.panelPercent.BackColor = System.Drawing.Color.Green;
            this.panelPercent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelPercent.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelPercent.Location = new System.Drawing.Point(0, 0);
            this.panelPercent.Name = "panelPercent";
            this.panelPercent.Size = new System.Drawing.Size(40, 15);
            this.panelPercent.TabIndex = 0;
            // 
            // splitter1
            // 
            this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.Enabled = false;
            this.splitter1.Location = new System.Drawing.Point(0, 267);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(208, 3);
            this.splitter1.TabIndex = 10;
            this.splitter1.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(233)))), ((int)(((byte)(233)))));
            this.panel2.Controls.Add(this.buttonEmail);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 270);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(208, 30);
            this.panel2.TabIndex = 9;
            // 
            // buttonEmail
            // 
            this.buttonEmail.BackColor = System.Drawing.Color.Gainsboro;
            this.buttonEmail.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonEmail.Location = new System.Drawing.Point(0, 8);
            this.buttonEmail.Name = "buttonEmail";
            this.buttonEmail.Size = new System.Drawing.Size(90, 22);
            this.buttonEmail.TabIndex = 0;
            this.buttonEmail.Text = "E-mail Report...";
            this.buttonEmail.UseVisualStyleBackColor = false;
            this.buttonEmail.Click += new System.EventHandler(this.buttonEmail_Click);
            // 
            // ProjectPreviewProgressLeaf
            // 
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "ProjectPreviewProgressLeaf";
            this.Size = new System.Drawing.Size(208, 300);
            ((System.ComponentModel.ISupportInitialize)(this.percentCompleteBar)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelPercentParent.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        private void buttonEmail_Click(object sender, EventArgs e)
        {
            // The null check avoids a NullReferenceException when nobody subscribes.
            if (EmailReportEvent != null)
                EmailReportEvent();
        }

        // Delegate that starts a timer when the percentComplete bar is changed.
        private void percentCompleteBar_ValueChanged(object sender, EventArgs e)
        {
            // To handle the case in which the user is dragging the bar, we 
            // start a timer that will synchronize the percent complete on its next tick.
            percentCompleteChangedTimer.Stop();
            percentCompleteChangedTimer.Start();
        }

        private void percentCompleteChangedTimer_Tick(object sender, EventArgs e)
        {
            percentCompleteChangedTimer.Stop();
            SynchronizePercentComplete(true);
        }

        private void textPercentComplete_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!IsTextPercentCompleteValid(textPercentComplete.Text))
            {
                // Cancelling keeps focus in the box until the text is valid, and Validated does
                // not fire.
                e.Cancel = true;
                return;
            }

            if(!textPercentComplete.Text.EndsWith("%"))
            {
                // Normalises "40" to "40%". MaxLength 4 still fits "100%".
                textPercentComplete.Text = textPercentComplete.Text + "%";
            }
        }

        private void textPercentComplete_Validated(object sender, System.EventArgs e)
        {
            // Runs only after Validating passed, so the text is in its normalised form here.
            SynchronizePercentComplete(false);
        }

        private bool IsTextPercentCompleteValid(string text)
        {
            try
            {
                int percent = 0;

                // Remove the percent sign if it exists
                if(text.EndsWith("%"))
                {
                    text = text.Substring(0, text.Length - 1);
                }

                percent = int.Parse(text);

                if(percent > 100 || percent < 0)
                {
                    percent = 0;

                    // Thrown only to reach the shared catch and its message. A text that is just
                    // "%" fails earlier in int.Parse. The range 0 to 100 is inclusive.
                    throw new Exception("Percent not an integer 0 - 100");
                }
            }
            catch(Exception)
            {
                // Shows the message on every failed check, including checks made from
                // SavePreviewInformation.
                MessageBox.Show(this, "Please enter a number between 0 - 100.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                return false;
            }

            return true;
        }

        private void textActual_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!ValidateNumber(textActual.Text))
            {
                e.Cancel = true;
                return;
            }

            // Validates this box again together with the other two. If another field is invalid,
            // focus moves there and nothing is saved.
            SavePreviewInformation();
        }

        private void textEstimated_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!ValidateNumber(textEstimated.Text))
            {
                e.Cancel = true;
                return;
            }

            SavePreviewInformation();
        }

        private bool ValidateNumber(string text)
        {
            try
            {
                float x = float.Parse(text);
                // Zero is allowed. Only negative values are rejected, with their own message.
                if(x < 0)
                {
                    MessageBox.Show(this, "This value cannot be negative.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            catch(Exception)
            {
                MessageBox.Show(this, "Please enter a valid number.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            return true;
        }

        private void comboActual_SelectionChangeCommitted(object sender, EventArgs e)
        {
            SavePreviewInformation();
        }

        private void comboEstimated_SelectionChangeCommitted(object sender, EventArgs e)
        {
            SavePreviewInformation();
        }

        private void SavePreviewInformation()
        {
            // Checks run in a fixed order. The first invalid field gets focus and a message, and
            // the save is skipped.
            if (!ValidateNumber(textActual.Text))
            {
                textActual.Focus();
                return;
            }

            if (!ValidateNumber(textEstimated.Text))
            {
                textEstimated.Focus();
                return;
            }

            if (!IsTextPercentCompleteValid(textPercentComplete.Text))
            {
                textPercentComplete.Focus();
                return;
            }

            // Reached only when all three boxes hold valid values.
            fProjectBox.SavePreviewInformation();
        }

        private void buttonStartWork_Click(object sender, EventArgs e)
        {
            // The buttons' Enabled state is set from outside through the StartWorkButtonEnabled
            // and StopWorkButtonEnabled properties.
            fProjectBox.StartActualWorkTimer();            
        }

        private void buttonStopWork_Click(object sender, EventArgs e)
        {
            fProjectBox.StopActualWorkTimer();            
        }

    }
}
