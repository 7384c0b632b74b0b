/*
 * Shows the progress of a project or of an outline heading in the preview panel: percent
 * complete, remaining and scheduled work and duration, start and due dates, how many of its tasks
 * are not started, in progress and complete, and those tasks in a tree under the three headings.
 * The project box fills it through the setters and the Add...Task methods, and clears the tree
 * before each refill. The report button raises EmailReportEvent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Images;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
	/// Each setter stores its value in a field and rebuilds only the label that shows it. The work
	/// and duration labels each show a pair of fields, so setting either one of a pair rewrites
	/// both numbers. The three heading nodes live in fields that ClearTasksTree replaces with new
	/// nodes; the constructor calls it so AddTask always has a parent. Because a clear resets the
	/// heading texts, SetTaskSummaryNumbers must come after the clear, or its counts are lost.
	/// </summary>
	public class ProjectPreviewProgressInternalNode : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Takes no arguments, so subscribers must gather the report data themselves.
		/// </summary>
		public delegate void EmailReportDelegate();
		public event EmailReportDelegate EmailReportEvent;

		private Label labelPercent;
		private Panel panelPercentParent;
		private Panel panelPercent;
		private Label labelWork;
		private Label labelDuration;
		private Label labelDates;
		private Label labelSummary;
		private TreeView treeTasks;
		private Button buttonEmail;
		private TreeNode fNotStartedNode;
		private TreeNode fInProgressNode;
		private TreeNode fCompleteNode;
		private int fPercentComplete;
		private int fRemainingWork;
		private int fScheduledWork;
		private decimal fRemainingDuration;
		private decimal fScheduledDuration;
		/// <summary>
		/// NULL_DATE stands for "no date": FormatDate shows it as "None" and AddTask leaves it out
		/// of the line.
		/// </summary>
		private DateTime fStartDate = OutlookHelper.NULL_DATE;
		private DateTime fDueDate = OutlookHelper.NULL_DATE;
		private System.ComponentModel.Container components = null;

		public ProjectPreviewProgressInternalNode()
		{
			InitializeComponent();
			treeTasks.ImageList = ToolbarImages.SmallImages;
			ClearTasksTree();
		}

		public int PercentComplete
		{
			get { return fPercentComplete; }
			set
			{
				fPercentComplete = value;
				labelPercent.Text = "% Complete: " + value.ToString() + "%";
				// The value is clamped to 0..100 before scaling, while the label above shows the
				// raw value. With a 200 px track, 45 gives 200*45/100 = 90 px and 150 gives the
				// full 200 px. Multiplying before dividing matters: 45/100 in integers is 0.
				panelPercent.Width = panelPercentParent.Width * Math.Max(0, Math.Min(100, value)) / 100;
			}
		}

		/// <summary>
		/// Work is in minutes, shown in the unit TaskHelper picks for it.
		/// </summary>
		public int RemainingWork
		{
			get { return fRemainingWork; }
			set { fRemainingWork = value; ShowWork(); }
		}

		public int ScheduledWork
		{
			get { return fScheduledWork; }
			set { fScheduledWork = value; ShowWork(); }
		}

		/// <summary>
		/// Durations are in days.
		/// </summary>
		public decimal RemainingDuration
		{
			get { return fRemainingDuration; }
			set { fRemainingDuration = value; ShowDuration(); }
		}

		public decimal ScheduledDuration
		{
			get { return fScheduledDuration; }
			set { fScheduledDuration = value; ShowDuration(); }
		}

		public DateTime StartDate
		{
			get { return fStartDate; }
			set { fStartDate = value; ShowDates(); }
		}

		public DateTime DueDate
		{
			get { return fDueDate; }
			set { fDueDate = value; ShowDates(); }
		}

		public void SetTaskSummaryNumbers(int notStarted, int inProgress, int complete)
		{
			labelSummary.Text = string.Format("Not started: {0}   In progress: {1}   Complete: {2}", notStarted, inProgress, complete);
			// These heading nodes are the ones made by the latest ClearTasksTree.
			fNotStartedNode.Text = string.Format("Not Started ({0})", notStarted);
			fInProgressNode.Text = string.Format("In Progress ({0})", inProgress);
			fCompleteNode.Text = string.Format("Complete ({0})", complete);
		}

		public void ClearTasksTree()
		{
			treeTasks.Nodes.Clear();
			fNotStartedNode = treeTasks.Nodes.Add("Not Started");
			fInProgressNode = treeTasks.Nodes.Add("In Progress");
			fCompleteNode = treeTasks.Nodes.Add("Complete");
			// At this point the tree holds only the three headings, so each of them gets the
			// projects image.
			foreach (TreeNode node in treeTasks.Nodes)
			{
				node.ImageIndex = node.SelectedImageIndex = (int)ToolbarImages.ImageIndex.ImgProjects;
			}
		}

		public void AddNotStartedTask(ToolbarImages.ImageIndex imageIndex, string subject, DateTime date, string senderName)
		{
			AddTask(fNotStartedNode, imageIndex, subject, date, senderName);
		}

		public void AddInProgressTask(ToolbarImages.ImageIndex imageIndex, string subject, DateTime date, string senderName)
		{
			AddTask(fInProgressNode, imageIndex, subject, date, senderName);
		}

		public void AddCompleteTask(ToolbarImages.ImageIndex imageIndex, string subject, DateTime date, string senderName)
		{
			AddTask(fCompleteNode, imageIndex, subject, date, senderName);
		}

		/// <summary>
		/// One line a task: subject, then the date and the sender when they are set.
		/// </summary>
		private void AddTask(TreeNode parent, ToolbarImages.ImageIndex imageIndex, string subject, DateTime date, string senderName)
		{
			string text = subject;
			// An unset date adds nothing, so the line is just the subject, plus the sender if
			// there is one.
			if (date != OutlookHelper.NULL_DATE)
				text += "  " + date.ToShortDateString();
			// A null or empty sender adds no empty parentheses.
			if (senderName != null && senderName.Length > 0)
				text += "  (" + senderName + ")";
			TreeNode node = parent.Nodes.Add(text);
			node.ImageIndex = node.SelectedImageIndex = (int)imageIndex;
			// The heading is expanded on every add so that new tasks show without a click.
			// Expanding a heading that is already open changes nothing.
			parent.Expand();
		}

		private void ShowWork()
		{
			// Each amount picks its own unit, so the two halves of the label can use different
			// units.
			labelWork.Text = "Work remaining: " + FormatWork(fRemainingWork) + " of " + FormatWork(fScheduledWork);
		}

		private static string FormatWork(int minutes)
		{
			TaskHelper.WorkUnit unit = TaskHelper.GetWorkUnit(minutes);
			// The unit name comes from the enum member, lowercased for display.
			return TaskHelper.GetDisplayWork(minutes, unit).ToString() + " " + unit.ToString().ToLower();
		}

		private void ShowDuration()
		{
			labelDuration.Text = string.Format("Days remaining: {0} of {1}", fRemainingDuration, fScheduledDuration);
		}

		private void ShowDates()
		{
			labelDates.Text = "Start: " + FormatDate(fStartDate) + "   Due: " + FormatDate(fDueDate);
		}

		private static string FormatDate(DateTime date)
		{
			return date == OutlookHelper.NULL_DATE ? "None" : date.ToShortDateString();
		}

		private void buttonEmail_Click(object sender, EventArgs e)
		{
			// The event is null when nothing has subscribed, so the click does nothing in that
			// case.
			if (EmailReportEvent != null)
				EmailReportEvent();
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
			this.labelPercent = new System.Windows.Forms.Label();
			this.panelPercentParent = new System.Windows.Forms.Panel();
			this.panelPercent = new System.Windows.Forms.Panel();
			this.labelWork = new System.Windows.Forms.Label();
			this.labelDuration = new System.Windows.Forms.Label();
			this.labelDates = new System.Windows.Forms.Label();
			this.labelSummary = new System.Windows.Forms.Label();
			this.treeTasks = new System.Windows.Forms.TreeView();
			this.buttonEmail = new System.Windows.Forms.Button();
			this.panelPercentParent.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelPercent
			// 
			this.labelPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelPercent.Location = new System.Drawing.Point(6, 8);
			this.labelPercent.Name = "labelPercent";
			this.labelPercent.Size = new System.Drawing.Size(200, 16);
			this.labelPercent.TabIndex = 0;
			// 
			// panelPercentParent
			// 
			this.panelPercentParent.BackColor = System.Drawing.Color.White;
			this.panelPercentParent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelPercentParent.Controls.Add(this.panelPercent);
			this.panelPercentParent.Location = new System.Drawing.Point(6, 28);
			this.panelPercentParent.Name = "panelPercentParent";
			this.panelPercentParent.Size = new System.Drawing.Size(200, 10);
			this.panelPercentParent.TabIndex = 1;
			// 
			// panelPercent
			// 
			this.panelPercent.BackColor = System.Drawing.Color.LimeGreen;
			this.panelPercent.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelPercent.Name = "panelPercent";
			this.panelPercent.Size = new System.Drawing.Size(0, 8);
			this.panelPercent.TabIndex = 0;
			// 
			// labelWork
			// 
			this.labelWork.Location = new System.Drawing.Point(6, 46);
			this.labelWork.Name = "labelWork";
			this.labelWork.Size = new System.Drawing.Size(260, 16);
			this.labelWork.TabIndex = 2;
			// 
			// labelDuration
			// 
			this.labelDuration.Location = new System.Drawing.Point(6, 64);
			this.labelDuration.Name = "labelDuration";
			this.labelDuration.Size = new System.Drawing.Size(260, 16);
			this.labelDuration.TabIndex = 3;
			// 
			// labelDates
			// 
			this.labelDates.Location = new System.Drawing.Point(6, 82);
			this.labelDates.Name = "labelDates";
			this.labelDates.Size = new System.Drawing.Size(260, 16);
			this.labelDates.TabIndex = 4;
			// 
			// labelSummary
			// 
			this.labelSummary.Location = new System.Drawing.Point(6, 100);
			this.labelSummary.Name = "labelSummary";
			this.labelSummary.Size = new System.Drawing.Size(300, 16);
			this.labelSummary.TabIndex = 5;
			// 
			// treeTasks
			// 
			this.treeTasks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.treeTasks.Location = new System.Drawing.Point(6, 120);
			this.treeTasks.Name = "treeTasks";
			this.treeTasks.Size = new System.Drawing.Size(288, 140);
			this.treeTasks.TabIndex = 6;
			// 
			// buttonEmail
			// 
			this.buttonEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonEmail.Location = new System.Drawing.Point(6, 266);
			this.buttonEmail.Name = "buttonEmail";
			this.buttonEmail.Size = new System.Drawing.Size(120, 23);
			this.buttonEmail.TabIndex = 7;
			this.buttonEmail.Text = "E-mail Report...";
			this.buttonEmail.Click += new System.EventHandler(this.buttonEmail_Click);
			// 
			// ProjectPreviewProgressInternalNode
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.labelPercent);
			this.Controls.Add(this.panelPercentParent);
			this.Controls.Add(this.labelWork);
			this.Controls.Add(this.labelDuration);
			this.Controls.Add(this.labelDates);
			this.Controls.Add(this.labelSummary);
			this.Controls.Add(this.treeTasks);
			this.Controls.Add(this.buttonEmail);
			this.Name = "ProjectPreviewProgressInternalNode";
			this.Size = new System.Drawing.Size(300, 296);
			this.panelPercentParent.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
