/*
 * Drives the goals page's outline through its toolbar buttons and checks both the tree and the
 * Goals folder behind it. The helpers focus a node, type into its Subject editor, click a toolbar
 * button fetched by name through reflection, and pump the message loop after each step so the
 * page's handlers run before the next assertion. Each test builds a goal with steps and reorders
 * them. It then restarts Outlook on the same store and reopens the page, so what it asserts after
 * the restart comes from saved items, not from the tree in memory.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using WeeklyPlanning.WeeklyPlanningControls;
using WeeklyPlanning.WeeklyPlanningPages;
using Xunit;

namespace WeeklyPlanning.Tests
{
	/// <summary>The goals folder's page: a goal with intermediate steps, indented and moved.</summary>
	[Collection("Registry")]
	public class GoalsTests
	{
		/// <summary>
		/// Edits through the tree's own editor instead of setting the node value, so the page sees
		/// the same edit events that typing raises; CloseEditor commits the text and the short pump
		/// lets the page store it.
		/// </summary>
		private static void Type(TreeList tree, TreeListNode node, string text)
		{
			tree.FocusedNode = node;
			tree.FocusedColumn = tree.Columns["Subject"];
			tree.ShowEditor();
			tree.ActiveEditor.Text = text;
			tree.CloseEditor();
			Planner.Pump(100);
		}

		/// <summary>
		/// Depth-first search of the whole outline by Subject, a node's children before its later
		/// siblings; returns the first match, or null when none matches.
		/// </summary>
		private static TreeListNode Node(TreeListNodes nodes, string subject)
		{
			foreach (TreeListNode node in nodes)
			{
				// Equals is called on the wanted string, so a node whose Subject is null is
				// skipped instead of throwing.
				if (subject.Equals(node.GetValue("Subject"))) return node;
				TreeListNode found = Node(node.Nodes, subject);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// Buttons are private fields of the page; PerformClick raises Click as a user's click
		/// would, and the pump lets the page finish any work the click posted.
		/// </summary>
		private static void Click(Control page, string button)
		{
			Planner.Field<ToolStripButton>(page, button).PerformClick();
			Planner.Pump(200);
		}

		private static int ToolStripsShown(Control parent)
		{
			// Counts visible tool strips anywhere below parent by recursing into every child;
			// parent itself is never counted.
			return parent.Controls.Cast<Control>().Sum(c => (c is ToolStrip && c.Visible ? 1 : 0) + ToolStripsShown(c));
		}

		[Fact]
		public void GoalWithStepsIsIndentedMovedAndKept()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningGoalsPage page = planner.Open<WeeklyPlanningGoalsPage>(Connect.Folder.Goals);
				TreeList tree = Planner.Field<TreeList>(Planner.Field<usrGoals>(page, "usrGoals1"), "treeListGoals");

				// One toolbar, the page's (the outline shows its tree alone), whose week label fits.
				Assert.Equal(1, ToolStripsShown(page));
				ToolStripLabel week = Planner.Field<ToolStripLabel>(page, "tsbLabel");
				// The label's text, measured in its own font, must fit its width; the failure
				// message shows the text and the font.
				Assert.True(TextRenderer.MeasureText(week.Text, week.Font).Width <= week.Width, week.Text + " in " + week.Font);

				Click(page, "tsbAddGoal");
				// Add Goal appends a root node, so the last root node is the one to name.
				Type(tree, tree.Nodes.LastNode, "Run a marathon");
				TreeListNode goal = Node(tree.Nodes, "Run a marathon");
				// Add Step adds under the focused node and the new step becomes the goal's last
				// child, so the goal must be focused first.
				tree.FocusedNode = goal;
				Click(page, "tsbAddStep");
				Type(tree, goal.Nodes.LastNode, "Buy shoes");
				Click(page, "tsbAddStep");
				Type(tree, goal.Nodes.LastNode, "Train");
				Assert.Equal(new[] { "Buy shoes", "Train" }, goal.Nodes.Cast<TreeListNode>().Select(n => n.GetValue("Subject")).ToArray());

				// Indent "Train" under "Buy shoes", then outdent it again and move it up.
				tree.FocusedNode = Node(tree.Nodes, "Train");
				// Right makes Train a child of its previous sibling, Buy shoes.
				Click(page, "tsbRight");
				Assert.Equal("Buy shoes", Node(tree.Nodes, "Train").ParentNode.GetValue("Subject"));
				// Focus is set again before each button, so each button acts on Train wherever the
				// last move left it.
				tree.FocusedNode = Node(tree.Nodes, "Train");
				Click(page, "tsbLeft");
				Assert.Equal("Run a marathon", Node(tree.Nodes, "Train").ParentNode.GetValue("Subject"));
				tree.FocusedNode = Node(tree.Nodes, "Train");
				// Up swaps Train with its previous sibling, giving Train, Buy shoes.
				Click(page, "tsbUp");
				Assert.Equal(new[] { "Train", "Buy shoes" }, Node(tree.Nodes, "Run a marathon").Nodes.Cast<TreeListNode>().Select(n => n.GetValue("Subject")).ToArray());
				Assert.Empty(planner.Errors);

				// Each goal and step is stored as its own task. Items with an empty Subject are
				// left out, and the rest are sorted so that the check doesn't depend on item
				// order.
				Assert.Equal(new[] { "Buy shoes", "Run a marathon", "Train" },
					planner.Items(planner.ProductFolder("Goals")).Cast<TaskItem>().Select(t => t.Subject).Where(s => s.Length > 0).OrderBy(s => s).ToArray());

				// After the restart the page is rebuilt from the store, so the order Train, Buy
				// shoes must have been saved and not only shown.
				planner.Restart();
				page = planner.Open<WeeklyPlanningGoalsPage>(Connect.Folder.Goals);
				tree = Planner.Field<TreeList>(Planner.Field<usrGoals>(page, "usrGoals1"), "treeListGoals");
				Assert.Equal(new[] { "Train", "Buy shoes" }, Node(tree.Nodes, "Run a marathon").Nodes.Cast<TreeListNode>().Select(n => n.GetValue("Subject")).ToArray());
			}
		}

		[Fact]
		public void StepMovedDownIsKeptAndAGoalIsDeletedWithAllItsSteps()
		{
			using (Planner planner = new Planner())
			{
				WeeklyPlanningGoalsPage page = planner.Open<WeeklyPlanningGoalsPage>(Connect.Folder.Goals);
				TreeList tree = Planner.Field<TreeList>(Planner.Field<usrGoals>(page, "usrGoals1"), "treeListGoals");
				Click(page, "tsbAddGoal");
				Type(tree, tree.Nodes.LastNode, "Learn Spanish");
				// Focus goes back to the goal before each Add Step, because Type leaves focus on
				// the step it just named.
				foreach (string step in new[] { "Book a course", "Read a novel", "Travel" })
				{
					tree.FocusedNode = Node(tree.Nodes, "Learn Spanish");
					Click(page, "tsbAddStep");
					Type(tree, Node(tree.Nodes, "Learn Spanish").Nodes.LastNode, step);
				}
				tree.FocusedNode = Node(tree.Nodes, "Book a course");
				// Down moves Book a course past Read a novel, giving Read a novel, Book a course,
				// Travel.
				Click(page, "tsbDown");

				planner.Restart();
				page = planner.Open<WeeklyPlanningGoalsPage>(Connect.Folder.Goals);
				tree = Planner.Field<TreeList>(Planner.Field<usrGoals>(page, "usrGoals1"), "treeListGoals");
				Assert.Equal(new[] { "Read a novel", "Book a course", "Travel" }, Node(tree.Nodes, "Learn Spanish").Nodes.Cast<TreeListNode>().Select(n => n.GetValue("Subject")).ToArray());

				tree.FocusedNode = Node(tree.Nodes, "Learn Spanish");
				// Deleting the focused goal must also remove its three steps, leaving no item at
				// all in the Goals folder.
				Click(page, "tsbDelete");
				Assert.Empty(planner.Items(planner.ProductFolder("Goals")));
				Assert.Empty(planner.Errors);
			}
		}
	}
}
