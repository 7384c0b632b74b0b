/*
 * The date header of the home page: the page's name over the base date header. SetPage picks the
 * name shown; the identifier is relayed unchanged to the base panel, as in the other header
 * panels.
 */
using System;
using System.Windows.Forms;

namespace NordeRixSuiteForms.HeaderPanel
{
	public class NordeRixOutlookHeaderPanel : UserControl, IRegisteredHomePageControl
	{
		/// <summary>
		/// Page names by page number; page 1 is the home page.
		/// </summary>
		private static readonly string[] s_pageNames = { "", "NordeRix Home", "TasksPlus", "ProjectsPlus" };

		private System.ComponentModel.IContainer components = null;
		private BaseHeaderPanel baseHeaderPanel1;
		private Label PageLabel;

		public NordeRixOutlookHeaderPanel()
		{
			InitializeComponent();
		}

		public void SetPage(int page)
		{
			PageLabel.Text = (page > 0 && page < s_pageNames.Length) ? s_pageNames[page] : "";
		}

		public void SetHomePageId(Guid homePageId)
		{
			baseHeaderPanel1.SetHomePageId(homePageId);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.PageLabel = new System.Windows.Forms.Label();
			this.baseHeaderPanel1 = new BaseHeaderPanel();
			this.SuspendLayout();
			// 
			// PageLabel
			// 
			this.PageLabel.BackColor = System.Drawing.SystemColors.Window;
			this.PageLabel.Font = new System.Drawing.Font("Times New Roman", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.PageLabel.ForeColor = System.Drawing.Color.FromArgb(240, 155, 0);
			this.PageLabel.Location = new System.Drawing.Point(3, 10);
			this.PageLabel.Name = "PageLabel";
			this.PageLabel.Size = new System.Drawing.Size(170, 30);
			this.PageLabel.TabIndex = 1;
			this.PageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// baseHeaderPanel1
			// 
			this.baseHeaderPanel1.AutoScroll = true;
			this.baseHeaderPanel1.BackColor = System.Drawing.SystemColors.Window;
			this.baseHeaderPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.baseHeaderPanel1.Location = new System.Drawing.Point(0, 0);
			this.baseHeaderPanel1.Name = "baseHeaderPanel1";
			this.baseHeaderPanel1.Size = new System.Drawing.Size(936, 48);
			this.baseHeaderPanel1.TabIndex = 2;
			// 
			// NordeRixOutlookHeaderPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.PageLabel);
			this.Controls.Add(this.baseHeaderPanel1);
			this.Name = "NordeRixOutlookHeaderPanel";
			this.Size = new System.Drawing.Size(936, 48);
			this.ResumeLayout(false);
		}
	}
}
