/*
 * Shows a clickable picture that launches coaching for the Today page through Connect. The
 * constructor checks access rights first. Without them it switches to the default folder and
 * returns before InitializeComponent, so the control has no picture and no click handler.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;

namespace NordeRixSuiteForms.TodayPageHacks
{
	/// <summary>
	/// Summary description for TodayPageHackLaunchCoachMe.
	/// </summary>
	public class TodayPageHackLaunchCoachMe : System.Windows.Forms.UserControl
	{
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

		public TodayPageHackLaunchCoachMe()
		{
            //Check for valid access rights
            ProductHelper.Product[] prdctAry = new ProductHelper.Product[] { ProductHelper.Product.NordeRixOutlook };
            if( !ProductHelper.CheckAccessRights(prdctAry) )
            {
                //switch to default page 
                Connect.SwitchFolders( Connect.Folder.Inbox);
                return;
            }

            // Only reached with access rights; it builds the picture and wires its Click event to
            // pictureBox1_Click.
            InitializeComponent();
		}

        private void pictureBox1_Click(object sender, System.EventArgs e)
        {
            Connect.LaunchCoachMe("Today");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TodayPageHackLaunchCoachMe));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(39, 50);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// TodayPageHackLaunchCoachMe
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pictureBox1);
			this.Name = "TodayPageHackLaunchCoachMe";
			this.Size = new System.Drawing.Size(39, 50);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
