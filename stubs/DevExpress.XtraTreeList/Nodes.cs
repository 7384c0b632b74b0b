/*
 * Stand-in for DevExpress.XtraTreeList.Nodes: a tree-list node holds one value per column, an id
 * unique in its tree, images, a Tag, its child nodes and its expanded state. A sorted tree list's
 * node collections are in its sort order. TreeListOperation and the nodes iterator visit the nodes
 * depth first, parents before children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.XtraTreeList.Columns;

namespace DevExpress.XtraTreeList.Nodes
{
	public class TreeListNode
	{
		private TreeList fTreeList;
		private TreeListNodes fNodes;
		private TreeListNodes fOwner;
		private List<object> fValues = new List<object>();
		private bool fExpanded;

		internal TreeListNode(int id, TreeList treeList)
		{
			Id = id;
			fTreeList = treeList;
			fNodes = new TreeListNodes(treeList, this);
			ImageIndex = -1;
			SelectImageIndex = -1;
			StateImageIndex = -1;
		}

		public int Id { get; private set; }
		public object Tag { get; set; }
		public int ImageIndex { get; set; }
		public int SelectImageIndex { get; set; }
		public int StateImageIndex { get; set; }
		public bool Checked { get; set; }

		public TreeList TreeList
		{
			get { return fTreeList; }
		}

		public TreeListNodes Nodes
		{
			get { return fNodes; }
		}

		public TreeListNodes Owner
		{
			get { return fOwner; }
			internal set { fOwner = value; }
		}

		public TreeListNode ParentNode
		{
			get { return fOwner == null ? null : fOwner.ParentNode; }
		}

		public bool HasChildren
		{
			get { return fNodes.Count > 0; }
		}

		public int Level
		{
			get { return ParentNode == null ? 0 : ParentNode.Level + 1; }
		}

		public bool Expanded
		{
			get { return fExpanded; }
			// Here the new state is set at once and only AfterExpand or AfterCollapse follow. The
			// library raises BeforeExpand or BeforeCollapse first, and a handler there can refuse
			// the change.
			set
			{
				if (fExpanded == value) return;
				fExpanded = value;
				if (fTreeList != null) fTreeList.OnNodeExpandedChanged(this);
			}
		}

		public bool Selected
		{
			get { return fTreeList != null && fTreeList.Selection.Contains(this); }
			set
			{
				if (fTreeList == null) return;
				if (value) fTreeList.Selection.Add(this);
				else fTreeList.Selection.Remove(this);
			}
		}

		public bool Focused
		{
			get { return fTreeList != null && fTreeList.FocusedNode == this; }
		}

		public TreeListNode PrevNode
		{
			get
			{
				int index = fOwner == null ? -1 : fOwner.IndexOf(this);
				return index > 0 ? fOwner[index - 1] : null;
			}
		}

		public TreeListNode NextNode
		{
			get
			{
				int index = fOwner == null ? -1 : fOwner.IndexOf(this);
				return index >= 0 && index < fOwner.Count - 1 ? fOwner[index + 1] : null;
			}
		}

		public TreeListNode FirstNode
		{
			get { return fNodes.FirstNode; }
		}

		public TreeListNode LastNode
		{
			get { return fNodes.LastNode; }
		}

		public bool IsVisible
		{
			get
			{
				for (TreeListNode parent = ParentNode; parent != null; parent = parent.ParentNode)
				{
					if (!parent.Expanded) return false;
				}
				return true;
			}
		}

		internal void SetValues(object nodeData)
		{
			fValues.Clear();
			if (nodeData is object[]) fValues.AddRange((object[])nodeData);
			else if (nodeData is IEnumerable && !(nodeData is string)) foreach (object value in (IEnumerable)nodeData) fValues.Add(value);
			else if (nodeData != null) fValues.Add(nodeData);
		}

		internal object[] GetValues()
		{
			return fValues.ToArray();
		}

		/// <summary>The value of a column (given as a TreeListColumn, its index or its field name).</summary>
		public object GetValue(object column)
		{
			int index = fTreeList == null ? -1 : fTreeList.ColumnIndex(column);
			return index >= 0 && index < fValues.Count ? fValues[index] : null;
		}

		public string GetDisplayText(object column)
		{
			object value = GetValue(column);
			TreeListColumn treeColumn = fTreeList == null ? null : fTreeList.ColumnOf(column);
			if (treeColumn != null && treeColumn.ColumnEdit != null) return treeColumn.ColumnEdit.GetDisplayText(value);
			return value == null || value is DBNull ? "" : value.ToString();
		}

		public void SetValue(object column, object value)
		{
			int index = fTreeList == null ? -1 : fTreeList.ColumnIndex(column);
			if (index < 0) return;
			while (fValues.Count <= index) fValues.Add(null);
			fValues[index] = value;
			fTreeList.OnNodeValueChanged(this, fTreeList.ColumnOf(column), value);
		}

		public object this[object column]
		{
			get { return GetValue(column); }
			set { SetValue(column, value); }
		}

		public void ExpandAll()
		{
			Expanded = true;
			foreach (TreeListNode child in fNodes) child.ExpandAll();
		}

		public override string ToString()
		{
			return "Node " + Id;
		}
	}

	public class TreeListNodes : IEnumerable
	{
		private List<TreeListNode> fList = new List<TreeListNode>();
		private TreeList fTreeList;
		private TreeListNode fParentNode;
		private int fSortStamp = -1;

		internal TreeListNodes(TreeList treeList, TreeListNode parentNode)
		{
			fTreeList = treeList;
			fParentNode = parentNode;
		}

		public TreeListNode this[int index]
		{
			get { return Items[index]; }
		}

		public int Count
		{
			get { return fList.Count; }
		}

		/// <summary>The nodes in the tree list's sort order, sorted again after each change to the tree.</summary>
		private List<TreeListNode> Items
		{
			get
			{
				if (fTreeList != null && fSortStamp != fTreeList.SortStamp)
				{
					fSortStamp = fTreeList.SortStamp;
					fTreeList.SortNodes(fList);
				}
				return fList;
			}
		}

		public TreeListNode ParentNode
		{
			get { return fParentNode; }
		}

		public TreeList TreeList
		{
			get { return fTreeList; }
		}

		public TreeListNode FirstNode
		{
			get { return fList.Count > 0 ? Items[0] : null; }
		}

		public TreeListNode LastNode
		{
			get { return fList.Count > 0 ? Items[fList.Count - 1] : null; }
		}

		public int IndexOf(TreeListNode node)
		{
			return Items.IndexOf(node);
		}

		public bool Contains(TreeListNode node)
		{
			return fList.Contains(node);
		}

		public TreeListNode Add(object nodeData)
		{
			return fTreeList.AppendNode(nodeData, fParentNode);
		}

		public void Remove(TreeListNode node)
		{
			fTreeList.DeleteNode(node);
		}

		public void Clear()
		{
			while (fList.Count > 0) fTreeList.DeleteNode(fList[fList.Count - 1]);
		}

		internal void InsertInternal(int index, TreeListNode node)
		{
			Items.Insert(Math.Max(0, Math.Min(index, fList.Count)), node);
			node.Owner = this;
		}

		internal void RemoveInternal(TreeListNode node)
		{
			fList.Remove(node);
			node.Owner = null;
		}

		public IEnumerator GetEnumerator()
		{
			return Items.ToArray().GetEnumerator();
		}
	}

	public class TreeListMultiSelection : IEnumerable
	{
		private List<TreeListNode> fList = new List<TreeListNode>();
		private TreeList fTreeList;

		internal TreeListMultiSelection(TreeList treeList)
		{
			fTreeList = treeList;
		}

		public TreeListNode this[int index]
		{
			get { return fList[index]; }
		}

		public int Count
		{
			get { return fList.Count; }
		}

		public bool Contains(TreeListNode node)
		{
			return fList.Contains(node);
		}

		public int IndexOf(TreeListNode node)
		{
			return fList.IndexOf(node);
		}

		public void Add(TreeListNode node)
		{
			if (node == null || fList.Contains(node)) return;
			fList.Add(node);
			fTreeList.OnSelectionChanged();
		}

		public void Add(IEnumerable nodes)
		{
			foreach (TreeListNode node in nodes)
			{
				if (!fList.Contains(node)) fList.Add(node);
			}
			fTreeList.OnSelectionChanged();
		}

		public void Remove(TreeListNode node)
		{
			if (fList.Remove(node)) fTreeList.OnSelectionChanged();
		}

		public void Clear()
		{
			if (fList.Count == 0) return;
			fList.Clear();
			fTreeList.OnSelectionChanged();
		}

		public void Set(TreeListNode node)
		{
			fList.Clear();
			if (node != null) fList.Add(node);
			fTreeList.OnSelectionChanged();
		}

		internal void RemoveQuiet(TreeListNode node)
		{
			fList.Remove(node);
		}

		public IEnumerator GetEnumerator()
		{
			return fList.ToArray().GetEnumerator();
		}
	}
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
	/// <summary>Work done on each node a TreeList's NodesIterator visits.</summary>
	public abstract class TreeListOperation
	{
		public abstract void Execute(TreeListNode node);

		public virtual bool NeedsVisitChildren(TreeListNode node)
		{
			return true;
		}

		public virtual bool CanContinueIteration(TreeListNode node)
		{
			return true;
		}

		public virtual void FinalizeOperation()
		{
		}
	}

	public class TreeListNodesIterator
	{
		private TreeList fTreeList;

		internal TreeListNodesIterator(TreeList treeList)
		{
			fTreeList = treeList;
		}

		/// <summary>Visits every node of the tree, depth first.</summary>
		public void DoOperation(TreeListOperation operation)
		{
			Visit(fTreeList.Nodes, operation);
			operation.FinalizeOperation();
		}

		/// <summary>Visits the given nodes and their children.</summary>
		public void DoLocalOperation(TreeListOperation operation, TreeListNodes nodes)
		{
			Visit(nodes, operation);
			operation.FinalizeOperation();
		}

		/// <summary>
		/// This walk always enters collapsed branches too and asks only NeedsVisitChildren. The
		/// library's TreeListOperation also has NeedsFullIteration, which can limit a walk to
		/// expanded nodes.
		/// </summary>
		private static bool Visit(TreeListNodes nodes, TreeListOperation operation)
		{
			foreach (TreeListNode node in nodes)
			{
				if (!operation.CanContinueIteration(node)) return false;
				operation.Execute(node);
				if (node.HasChildren && operation.NeedsVisitChildren(node))
				{
					if (!Visit(node.Nodes, operation)) return false;
				}
			}
			return true;
		}
	}
}
