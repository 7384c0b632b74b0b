/*
 * The tree list's logic that the goal and project outlines of 012 and 014 rest on: nodes added
 * under parent ids, their values by column, focus and its event, expand and the visible order,
 * moving and re-ordering nodes and the iterator's visit order.
 */
using System.Collections.Generic;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using Xunit;

namespace Stubs.Tests
{
	public class TreeListTests
	{
		private class CollectSubjects : TreeListOperation
		{
			public List<string> Subjects = new List<string>();

			public override void Execute(TreeListNode node)
			{
				Subjects.Add((string)node.GetValue("Subject"));
			}
		}

		[Fact]
		public void NodesKeepValuesFocusOrderAndParents()
		{
			TreeList tree = new TreeList();
			TreeListColumn subject = new TreeListColumn();
			subject.FieldName = "Subject";
			subject.Visible = true;
			TreeListColumn id = new TreeListColumn();
			id.FieldName = "EntryID";
			tree.Columns.AddRange(new TreeListColumn[] { subject, id });
			TreeListNode goal = tree.AppendNode(new object[] { "Goal", "g" }, -1, 0, 0, -1);
			TreeListNode step1 = tree.AppendNode(new object[] { "Step 1", "s1" }, goal.Id, 1, 1, -1);
			TreeListNode step2 = tree.AppendNode(new object[] { "Step 2", "s2" }, goal.Id, 1, 1, -1);
			Assert.Equal("s1", step1.GetValue(id));
			Assert.Same(goal, step2.ParentNode);
			Assert.Same(step1, tree.FindNodeByID(step1.Id));

			// Collapsed children are not shown; focusing one expands its parent.
			Assert.Equal(1, tree.VisibleNodesCount);
			List<string> moves = new List<string>();
			tree.FocusedNodeChanged += delegate(object sender, FocusedNodeChangedEventArgs e) { moves.Add((e.OldNode == null ? "-" : e.OldNode.GetValue(0)) + ">" + e.Node.GetValue(0)); };
			tree.FocusedNode = step2;
			Assert.True(goal.Expanded);
			Assert.Same(step2, tree.GetNodeByVisibleIndex(2));
			Assert.Equal(new[] { "Goal>Step 2" }, moves.ToArray());

			step2.SetValue(subject, "Step two");
			tree.SetNodeIndex(step2, 0);
			Assert.Equal(0, tree.GetNodeIndex(step2));
			tree.MoveNode(step1, null);
			Assert.Null(step1.ParentNode);
			Assert.Equal(1, step1.Level + tree.GetNodeIndex(step1));
			CollectSubjects visit = new CollectSubjects();
			tree.NodesIterator.DoOperation(visit);
			Assert.Equal(new[] { "Goal", "Step two", "Step 1" }, visit.Subjects.ToArray());

			tree.DeleteNode(goal);
			Assert.Same(step1, tree.FocusedNode);
			Assert.Equal(1, tree.AllNodesCount);
		}
	}
}
