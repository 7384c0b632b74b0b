/*
 * Shows a fixed-size window with a read-only quote from QuoteHelper and a Close button that also
 * answers Enter and Escape. The quote is loaded on the first timer tick after construction, not in
 * the constructor.
 */
using System;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteAddIn
{
	public class ThoughtOfTheDay : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.TextBox textBoxThought;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.buttonClose = new System.Windows.Forms.Button();
			this.textBoxThought = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(110, 253);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 1;
			this.buttonClose.Text = "Close";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// textBoxThought
			// 
			this.textBoxThought.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxThought.BackColor = System.Drawing.SystemColors.Window;
			this.textBoxThought.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxThought.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBoxThought.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBoxThought.Location = new System.Drawing.Point(13, 13);
			this.textBoxThought.Multiline = true;
			this.textBoxThought.Name = "textBoxThought";
			this.textBoxThought.ReadOnly = true;
			this.textBoxThought.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxThought.Size = new System.Drawing.Size(275, 234);
			this.textBoxThought.TabIndex = 2;
			this.textBoxThought.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// ThoughtOfTheDay
			// 
			this.AcceptButton = this.buttonClose;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(296, 288);
			this.Controls.Add(this.textBoxThought);
			this.Controls.Add(this.buttonClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ThoughtOfTheDay";
			this.ShowIcon = false;
			this.Text = "Thought of the Day";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

        System.Windows.Forms.Timer m_thoughtTimer = new System.Windows.Forms.Timer();

		public ThoughtOfTheDay()
		{
			InitializeComponent();

            m_thoughtTimer.Tick += new EventHandler(m_thoughtTimer_Tick);
            // The Windows Forms timer ticks on the UI thread after its default 100 ms interval, so
            // the window can appear before the quote loads.
            m_thoughtTimer.Enabled = true;
		}

        private void m_thoughtTimer_Tick(object sender, EventArgs e)
        {
            // No need to continue this tick.
            m_thoughtTimer.Enabled = false;

            try
            {
                // Quote of the day
                textBoxThought.Text = "\r\n" + QuoteHelper.GetQuote().Replace("\n", "\r\n") + "\r\n";
            }
            catch
            {
                // Any failure leaves the window open, with gray error text in place of the quote.
                textBoxThought.ForeColor = System.Drawing.Color.FromArgb(203, 203, 203);
                textBoxThought.Text = "Error: quote database failed to load";
            }
        }

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
