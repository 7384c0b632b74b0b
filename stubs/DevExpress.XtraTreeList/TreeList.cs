/*
 * Stand-in for DevExpress.XtraTreeList.TreeList: a Windows Forms control holding a tree of nodes in
 * unbound mode (AppendNode), with columns, one focused node and column, a multi-selection, expand
 * and collapse, sorting by a column (CompareNodeValues may decide; the nodes are kept in the sort
 * order), the in-place editor of the focused cell taken from the column's repository item, hit
 * testing and node drag. It draws plain rows: indent, tree lines, expand buttons, node images and
 * cell text, raising CustomDrawNodeImages and CustomDrawNodeCell with the real bounds. Layouts are
 * kept in the current user's registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using Microsoft.Win32;

namespace DevExpress.XtraTreeList
{
	public class TreeList : EditorContainerControl, ISupportInitialize
	{
		private const int HeaderHeight = 20;
		private const int ButtonSize = 9;

		private TreeListColumnCollection fColumns;
		private TreeListNodes fNodes;
		private TreeListMultiSelection fSelection;
		private TreeListNodesIterator fIterator;
		private TreeListAppearanceCollection fAppearance = new TreeListAppearanceCollection();
		private TreeListOptionsView fOptionsView = new TreeListOptionsView();
		private TreeListOptionsBehavior fOptionsBehavior = new TreeListOptionsBehavior();
		private TreeListOptionsSelection fOptionsSelection = new TreeListOptionsSelection();
		private TreeListOptionsMenu fOptionsMenu = new TreeListOptionsMenu();
		private TreeListViewInfo fViewInfo;
		private List<RepositoryItem> fRepositoryItems = new List<RepositoryItem>();
		private int fNextId;
		private TreeListNode fFocusedNode;
		private TreeListColumn fFocusedColumn;
		private int fTopVisibleIndex;
		private int fUpdateCount;
		private List<TreeListNode> fVisibleNodes;
		private InPlaceEditor fInPlaceEditor;
		private TreeListNode fEditorNode;
		private TreeListColumn fEditorColumn;
		private Form fCustomizationForm;
		private Point fMouseDownPoint;
		private TreeListNode fMouseDownNode;

		public TreeList()
		{
			fColumns = new TreeListColumnCollection(this);
			fNodes = new TreeListNodes(this, null);
			fSelection = new TreeListMultiSelection(this);
			fIterator = new TreeListNodesIterator(this);
			fViewInfo = new TreeListViewInfo(this);
			TreeLevelWidth = 18;
			RowHeight = 18;
			TreeLineStyle = LineStyle.Percent50;
			ScrollBar.ValueChanged += delegate { TopVisibleNodeIndex = ScrollBar.Value; };
			fInPlaceEditor = new InPlaceEditor(PostEditor, delegate { if (HiddenEditor != null) HiddenEditor(this, EventArgs.Empty); Invalidate(); });
		}

		public TreeList(IContainer container)
			: this()
		{
		}

		public TreeListColumnCollection Columns { get { return fColumns; } }
		public TreeListNodes Nodes { get { return fNodes; } }
		public TreeListMultiSelection Selection { get { return fSelection; } }
		public TreeListNodesIterator NodesIterator { get { return fIterator; } }
		public TreeListAppearanceCollection Appearance { get { return fAppearance; } }
		public TreeListOptionsView OptionsView { get { return fOptionsView; } }
		public TreeListOptionsBehavior OptionsBehavior { get { return fOptionsBehavior; } }
		public TreeListOptionsSelection OptionsSelection { get { return fOptionsSelection; } }
		public TreeListOptionsMenu OptionsMenu { get { return fOptionsMenu; } }
		public TreeListViewInfo ViewInfo { get { return fViewInfo; } }
		public List<RepositoryItem> RepositoryItems { get { return fRepositoryItems; } }

		public int TreeLevelWidth { get; set; }
		public int RowHeight { get; set; }
		public LineStyle TreeLineStyle { get; set; }
		public object SelectImageList { get; set; }
		public object StateImageList { get; set; }
		public object ColumnsImageList { get; set; }
		public int CustomizationRowCount { get; set; }
		public int FixedLineWidth { get; set; }
		public DevExpress.XtraEditors.Controls.BorderStyles BorderStyle { get; set; }
		/// <summary>
		/// KeyFieldName and ParentFieldName are only stored. This stub has no data source, so no
		/// tree is built from them as the library does in bound mode, and nodes come only from
		/// AppendNode.
		/// </summary>
		public string KeyFieldName { get; set; }
		public string ParentFieldName { get; set; }

		public event FocusedNodeChangedEventHandler FocusedNodeChanged;
		public event ColumnChangedEventHandler FocusedColumnChanged;
		public event CellValueChangedEventHandler CellValueChanged;
		public event CellValueChangedEventHandler CellValueChanging;
		public event NodeClickEventHandler StateImageClick;
		public event NodeClickEventHandler SelectImageClick;
		public event BeforeDragNodeEventHandler BeforeDragNode;
		public event CalcNodeDragImageIndexEventHandler CalcNodeDragImageIndex;
		public event CustomDrawNodeImagesEventHandler CustomDrawNodeImages;
		public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
		public event ColumnChangedEventHandler ColumnChanged;
		public event GetCustomNodeCellEditEventHandler CustomNodeCellEdit;
		public event CompareNodeValuesEventHandler CompareNodeValues;
		public event EventHandler SelectionChanged;
		public event EventHandler LayoutUpdated;
		public event CancelEventHandler ShowingEditor;
		public event EventHandler ShownEditor;
		public event EventHandler HiddenEditor;
		public event NodeEventHandler AfterExpand;
		public event NodeEventHandler AfterCollapse;

		// ---- columns ----

		internal int ColumnIndex(object column)
		{
			TreeListColumn treeColumn = ColumnOf(column);
			if (treeColumn != null) return fColumns.IndexOf(treeColumn);
			if (column is int) return (int)column;
			return -1;
		}

		internal TreeListColumn ColumnOf(object column)
		{
			if (column is TreeListColumn) return (TreeListColumn)column;
			if (column is int) return fColumns[(int)column];
			if (column is string) return fColumns[(string)column];
			return null;
		}

		public List<TreeListColumn> VisibleColumns
		{
			get { return fColumns.VisibleColumns; }
		}

		public int VisibleColumnCount
		{
			get { return VisibleColumns.Count; }
		}

		/// <summary>After a column has been shown, moved or hidden.</summary>
		internal void OnColumnPlaced(TreeListColumn column)
		{
			if (ColumnChanged != null) ColumnChanged(this, new ColumnChangedEventArgs(column));
			LayoutChanged();
		}

		internal void OnColumnSortChanged(TreeListColumn column)
		{
			// Giving one column a sort order clears it on all the others, so at most one column
			// sorts here. The library keeps several sorted columns at once, ordered by their
			// SortIndex.
			if (column.SortOrder != SortOrder.None)
			{
				foreach (TreeListColumn other in fColumns)
				{
					if (other != column) other.SetSortOrder(SortOrder.None);
				}
			}
			LayoutChanged();
		}

		public TreeListColumn GetSortColumn(int index)
		{
			int found = 0;
			foreach (TreeListColumn column in fColumns)
			{
				if (column.SortOrder == SortOrder.None) continue;
				if (found++ == index) return column;
			}
			return null;
		}

		public int SortedColumnCount
		{
			// This is always 0 or 1 here, because only one column can sort at a time; the
			// library's count can be higher.
			get { return GetSortColumn(0) == null ? 0 : 1; }
		}

		// ---- nodes ----

		public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
		{
			return AppendNode(nodeData, parentNode, -1, -1, -1);
		}

		public TreeListNode AppendNode(object nodeData, int parentNodeId)
		{
			return AppendNode(nodeData, FindNodeByID(parentNodeId));
		}

		public TreeListNode AppendNode(object nodeData, int parentNodeId, int imageIndex, int selectImageIndex, int stateImageIndex)
		{
			return AppendNode(nodeData, FindNodeByID(parentNodeId), imageIndex, selectImageIndex, stateImageIndex);
		}

		public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, int imageIndex, int selectImageIndex, int stateImageIndex)
		{
			return AppendNode(nodeData, parentNode, imageIndex, selectImageIndex, stateImageIndex, null);
		}

		public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, int imageIndex, int selectImageIndex, int stateImageIndex, object tag)
		{
			TreeListNode node = new TreeListNode(fNextId++, this);
			node.SetValues(nodeData);
			node.ImageIndex = imageIndex;
			node.SelectImageIndex = selectImageIndex;
			node.StateImageIndex = stateImageIndex;
			node.Tag = tag;
			TreeListNodes owner = parentNode == null ? fNodes : parentNode.Nodes;
			owner.InsertInternal(owner.Count, node);
			NodesChanged();
			if (fOptionsBehavior.AutoFocusNewNode) FocusedNode = node;
			return node;
		}

		public void DeleteNode(TreeListNode node)
		{
			if (node == null || node.Owner == null) return;
			if (fFocusedNode != null && (fFocusedNode == node || IsDescendant(fFocusedNode, node)))
			{
				CloseEditor();
				TreeListNode next = node.NextNode ?? node.PrevNode ?? node.ParentNode;
				node.Owner.RemoveInternal(node);
				ForgetSelection(node);
				NodesChanged();
				FocusedNode = next;
				return;
			}
			node.Owner.RemoveInternal(node);
			ForgetSelection(node);
			NodesChanged();
		}

		private void ForgetSelection(TreeListNode node)
		{
			fSelection.RemoveQuiet(node);
			foreach (TreeListNode child in node.Nodes) ForgetSelection(child);
		}

		private static bool IsDescendant(TreeListNode node, TreeListNode ancestor)
		{
			for (TreeListNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
			{
				if (parent == ancestor) return true;
			}
			return false;
		}

		public void ClearNodes()
		{
			CloseEditor();
			TreeListNode old = fFocusedNode;
			foreach (TreeListNode node in fNodes) fNodes.RemoveInternal(node);
			fSelection.Clear();
			fFocusedNode = null;
			NodesChanged();
			if (old != null && FocusedNodeChanged != null) FocusedNodeChanged(this, new FocusedNodeChangedEventArgs(old, null));
		}

		/// <summary>Moves a node (with its children) to the end of another parent's children; null means the root.</summary>
		public void MoveNode(TreeListNode sourceNode, TreeListNode destinationNode)
		{
			MoveNode(sourceNode, destinationNode, false);
		}

		public void MoveNode(TreeListNode sourceNode, TreeListNode destinationNode, bool modifySource)
		{
			// modifySource is ignored. In the library it decides whether the moved node's
			// parent-field value changes, which has no meaning here without a data source.
			if (sourceNode == null || sourceNode == destinationNode || (destinationNode != null && IsDescendant(destinationNode, sourceNode))) return;
			sourceNode.Owner.RemoveInternal(sourceNode);
			TreeListNodes owner = destinationNode == null ? fNodes : destinationNode.Nodes;
			owner.InsertInternal(owner.Count, sourceNode);
			NodesChanged();
		}

		public int GetNodeIndex(TreeListNode node)
		{
			return node == null || node.Owner == null ? -1 : node.Owner.IndexOf(node);
		}

		/// <summary>Puts a node at the given place among its siblings.</summary>
		public void SetNodeIndex(TreeListNode node, int index)
		{
			if (node == null || node.Owner == null) return;
			TreeListNodes owner = node.Owner;
			owner.RemoveInternal(node);
			owner.InsertInternal(index, node);
			NodesChanged();
		}

		public TreeListNode FindNodeByID(int id)
		{
			return FindNodeByID(fNodes, id);
		}

		private static TreeListNode FindNodeByID(TreeListNodes nodes, int id)
		{
			foreach (TreeListNode node in nodes)
			{
				if (node.Id == id) return node;
				TreeListNode found = FindNodeByID(node.Nodes, id);
				if (found != null) return found;
			}
			return null;
		}

		public TreeListNode FindNodeByFieldValue(string fieldName, object value)
		{
			foreach (TreeListNode node in AllNodes(fNodes))
			{
				if (Equals(node.GetValue(fieldName), value)) return node;
			}
			return null;
		}

		private static IEnumerable<TreeListNode> AllNodes(TreeListNodes nodes)
		{
			foreach (TreeListNode node in nodes)
			{
				yield return node;
				foreach (TreeListNode child in AllNodes(node.Nodes)) yield return child;
			}
		}

		public int AllNodesCount
		{
			get
			{
				int count = 0;
				foreach (TreeListNode node in AllNodes(fNodes)) count++;
				return count;
			}
		}

		/// <summary>The nodes shown, top to bottom: each expanded node's children follow it, in sort order.</summary>
		private List<TreeListNode> VisibleNodes
		{
			get
			{
				if (fVisibleNodes == null)
				{
					fVisibleNodes = new List<TreeListNode>();
					AddVisible(fNodes, fVisibleNodes);
				}
				return fVisibleNodes;
			}
		}

		private void AddVisible(TreeListNodes nodes, List<TreeListNode> list)
		{
			foreach (TreeListNode node in nodes)
			{
				list.Add(node);
				if (node.Expanded) AddVisible(node.Nodes, list);
			}
		}

		/// <summary>Changes with every change that can move a node in the sort order; a node collection sorts itself again on its next read.</summary>
		internal int SortStamp { get; private set; }

		/// <summary>Puts sibling nodes in the sort order (by the sort column, CompareNodeValues deciding); equal ones keep their order.</summary>
		internal void SortNodes(List<TreeListNode> list)
		{
			TreeListColumn sortColumn = GetSortColumn(0);
			if (sortColumn == null) return;
			List<TreeListNode> original = new List<TreeListNode>(list);
			list.Sort(delegate(TreeListNode a, TreeListNode b)
			{
				int result;
				object va = a.GetValue(sortColumn);
				object vb = b.GetValue(sortColumn);
				if (CompareNodeValues != null)
				{
					CompareNodeValuesEventArgs e = new CompareNodeValuesEventArgs(a, b, va, vb, sortColumn, sortColumn.SortOrder);
					e.Result = EditorColumn.CompareValues(va, vb);
					CompareNodeValues(this, e);
					result = e.Result;
				}
				else
				{
					result = EditorColumn.CompareValues(va, vb);
				}
				if (sortColumn.SortOrder == SortOrder.Descending) result = -result;
				return result != 0 ? result : original.IndexOf(a).CompareTo(original.IndexOf(b));
			});
		}

		public int VisibleNodesCount
		{
			get { return VisibleNodes.Count; }
		}

		public TreeListNode GetNodeByVisibleIndex(int visibleIndex)
		{
			List<TreeListNode> visible = VisibleNodes;
			return visibleIndex >= 0 && visibleIndex < visible.Count ? visible[visibleIndex] : null;
		}

		public int GetVisibleIndexByNode(TreeListNode node)
		{
			return node == null ? -1 : VisibleNodes.IndexOf(node);
		}

		internal void OnNodeExpandedChanged(TreeListNode node)
		{
			if (!node.Expanded && fFocusedNode != null && IsDescendant(fFocusedNode, node)) FocusedNode = node;
			NodesChanged();
			if (node.Expanded && AfterExpand != null) AfterExpand(this, new NodeEventArgs(node));
			if (!node.Expanded && AfterCollapse != null) AfterCollapse(this, new NodeEventArgs(node));
		}

		/// <summary>A changed value moves its node in the sort order at once, or at EndUpdate while an update is open.</summary>
		internal void OnNodeValueChanged(TreeListNode node, TreeListColumn column, object value)
		{
			if (fUpdateCount == 0) SortStamp++;
			fVisibleNodes = null;
			if (CellValueChanged != null && column != null) CellValueChanged(this, new CellValueChangedEventArgs(node, column, value));
			Invalidate();
		}

		/// <summary>After nodes are added, moved or removed: the first node takes the focus when none has it.</summary>
		private void NodesChanged()
		{
			SortStamp++;
			fVisibleNodes = null;
			if (fUpdateCount > 0) return;
			if (fFocusedNode == null && fNodes.Count > 0)
			{
				SetFocusedNodeCore(fNodes[0]);
				fSelection.Set(fNodes[0]);
			}
			LayoutChanged();
		}

		public void ExpandAll()
		{
			foreach (TreeListNode node in AllNodes(fNodes)) node.Expanded = true;
		}

		public void CollapseAll()
		{
			foreach (TreeListNode node in AllNodes(fNodes)) node.Expanded = false;
		}

		public void BeginUpdate()
		{
			fUpdateCount++;
		}

		public void EndUpdate()
		{
			if (fUpdateCount > 0) fUpdateCount--;
			if (fUpdateCount == 0) NodesChanged();
		}

		public void BeginUnboundLoad()
		{
			BeginUpdate();
		}

		public void EndUnboundLoad()
		{
			EndUpdate();
		}

		// ---- focus and selection ----

		public TreeListNode FocusedNode
		{
			get { return fFocusedNode; }
			set
			{
				// No BeforeFocusNode event is raised, so no handler can refuse the new focus as
				// one can in the library.
				if (value == fFocusedNode) return;
				CloseEditor();
				SetFocusedNodeCore(value);
				if (!fOptionsSelection.MultiSelect || (Control.ModifierKeys & (Keys.Control | Keys.Shift)) == 0) fSelection.Set(value);
			}
		}

		private void SetFocusedNodeCore(TreeListNode node)
		{
			TreeListNode old = fFocusedNode;
			fFocusedNode = node;
			if (node != null)
			{
				for (TreeListNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
				{
					if (!parent.Expanded) parent.Expanded = true;
				}
				MakeNodeVisible(node);
			}
			if (FocusedNodeChanged != null) FocusedNodeChanged(this, new FocusedNodeChangedEventArgs(old, node));
			Invalidate();
		}

		public void SetFocusedNode(TreeListNode node)
		{
			FocusedNode = node;
		}

		/// <summary>The first shown column until another is focused.</summary>
		public TreeListColumn FocusedColumn
		{
			get
			{
				if (fFocusedColumn == null && VisibleColumns.Count > 0) fFocusedColumn = VisibleColumns[0];
				return fFocusedColumn;
			}
			set
			{
				if (value == fFocusedColumn) return;
				CloseEditor();
				fFocusedColumn = value;
				if (FocusedColumnChanged != null) FocusedColumnChanged(this, new ColumnChangedEventArgs(value));
				Invalidate();
			}
		}

		public void MoveFirst()
		{
			FocusedNode = GetNodeByVisibleIndex(0);
		}

		/// <summary>Focuses the last shown node and returns it.</summary>
		public TreeListNode MoveLastVisible()
		{
			FocusedNode = GetNodeByVisibleIndex(VisibleNodes.Count - 1);
			return fFocusedNode;
		}

		/// <summary>Focuses the next shown node, if any, and returns the focused node.</summary>
		public TreeListNode MoveNextVisible()
		{
			TreeListNode next = GetNodeByVisibleIndex(GetVisibleIndexByNode(fFocusedNode) + 1);
			if (next != null) FocusedNode = next;
			return fFocusedNode;
		}

		public TreeListNode MovePrevVisible()
		{
			int index = GetVisibleIndexByNode(fFocusedNode);
			if (index > 0) FocusedNode = GetNodeByVisibleIndex(index - 1);
			return fFocusedNode;
		}

		internal void OnSelectionChanged()
		{
			if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
			Invalidate();
		}

		// ---- layout and hit testing ----

		private int HeaderBottom
		{
			// The header height is a fixed 20 pixels whatever the font, while the library sizes
			// headers to their content.
			get { return fOptionsView.ShowColumns ? HeaderHeight : 0; }
		}

		private int ClientWidth
		{
			get { return ClientSize.Width - (ScrollBar.Visible ? ScrollBar.Width : 0); }
		}

		internal int VisibleRowCapacity
		{
			get { return Math.Max(1, (ClientSize.Height - HeaderBottom) / RowHeight); }
		}

		public int TopVisibleNodeIndex
		{
			get { return fTopVisibleIndex; }
			set
			{
				int top = Math.Max(0, Math.Min(value, VisibleNodes.Count - VisibleRowCapacity));
				if (top == fTopVisibleIndex) return;
				fTopVisibleIndex = top;
				CloseEditor();
				UpdateScrollBar();
				Invalidate();
			}
		}

		public void MakeNodeVisible(TreeListNode node)
		{
			int index = GetVisibleIndexByNode(node);
			if (index < 0) return;
			if (index < fTopVisibleIndex) TopVisibleNodeIndex = index;
			else if (index >= fTopVisibleIndex + VisibleRowCapacity) TopVisibleNodeIndex = index - VisibleRowCapacity + 1;
		}

		private void UpdateScrollBar()
		{
			int count = VisibleNodes.Count;
			bool needed = count > VisibleRowCapacity;
			if (ScrollBar.Visible != needed) ScrollBar.Visible = needed;
			if (!needed)
			{
				fTopVisibleIndex = 0;
				return;
			}
			ScrollBar.Maximum = Math.Max(0, count - 1);
			ScrollBar.LargeChange = VisibleRowCapacity;
			if (fTopVisibleIndex > count - VisibleRowCapacity) fTopVisibleIndex = Math.Max(0, count - VisibleRowCapacity);
			if (ScrollBar.Value != fTopVisibleIndex) ScrollBar.Value = Math.Min(fTopVisibleIndex, ScrollBar.Maximum);
		}

		private List<KeyValuePair<TreeListColumn, Rectangle>> ColumnBounds()
		{
			// This stub has no horizontal scroll bar. The library lets the user scroll to columns
			// wider than the view when AutoWidth is off.
			return fColumns.ColumnBounds(ClientWidth, fOptionsView.AutoWidth);
		}

		private Rectangle RowBounds(int visibleIndex)
		{
			return new Rectangle(0, HeaderBottom + (visibleIndex - fTopVisibleIndex) * RowHeight, ClientWidth, RowHeight);
		}

		private int IndentWidth(TreeListNode node)
		{
			int levels = node.Level + (fOptionsView.ShowRoot ? 1 : 0);
			return levels * TreeLevelWidth;
		}

		private Size ImageSize(object images)
		{
			if (images is ImageList) return ((ImageList)images).ImageSize;
			if (images is ImageCollection) return ((ImageCollection)images).ImageSize;
			return Size.Empty;
		}

		private static Image GetImage(object images, int index)
		{
			if (index < 0) return null;
			if (images is ImageList)
			{
				ImageList list = (ImageList)images;
				return index < list.Images.Count ? list.Images[index] : null;
			}
			if (images is ImageCollection)
			{
				ImageCollection collection = (ImageCollection)images;
				return index < collection.Images.Count ? collection.Images[index] : null;
			}
			return null;
		}

		/// <summary>The parts of a row's first cell: expand button, state image, select image and the text area.</summary>
		private void FirstCellParts(TreeListNode node, Rectangle cell, out Rectangle button, out Rectangle stateRect, out Rectangle selectRect, out Rectangle text)
		{
			int x = cell.X + IndentWidth(node);
			button = new Rectangle(x - TreeLevelWidth + (TreeLevelWidth - ButtonSize) / 2, cell.Y + (cell.Height - ButtonSize) / 2, ButtonSize, ButtonSize);
			Size stateSize = StateImageList == null ? Size.Empty : ImageSize(StateImageList);
			stateRect = new Rectangle(x, cell.Y + (cell.Height - stateSize.Height) / 2, stateSize.Width, stateSize.Height);
			x += stateSize.Width;
			Size selectSize = SelectImageList == null ? Size.Empty : ImageSize(SelectImageList);
			selectRect = new Rectangle(x, cell.Y + (cell.Height - selectSize.Height) / 2, selectSize.Width, selectSize.Height);
			x += selectSize.Width;
			text = new Rectangle(x, cell.Y, Math.Max(0, cell.Right - x), cell.Height);
		}

		private Rectangle CellBounds(TreeListNode node, TreeListColumn column, bool textOnly)
		{
			int index = GetVisibleIndexByNode(node);
			if (index < 0) return Rectangle.Empty;
			Rectangle row = RowBounds(index);
			List<KeyValuePair<TreeListColumn, Rectangle>> columns = ColumnBounds();
			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i].Key != column) continue;
				Rectangle cell = new Rectangle(columns[i].Value.X, row.Y, columns[i].Value.Width, row.Height);
				if (i == 0 && textOnly)
				{
					Rectangle button, stateRect, selectRect, text;
					FirstCellParts(node, cell, out button, out stateRect, out selectRect, out text);
					return text;
				}
				return cell;
			}
			return Rectangle.Empty;
		}

		public TreeListHitInfo CalcHitInfo(Point point)
		{
			TreeListHitInfo info = new TreeListHitInfo();
			info.MousePoint = point;
			if (!ClientRectangle.Contains(point))
			{
				return info;
			}
			if (point.X >= ClientWidth)
			{
				info.HitInfoType = HitInfoType.VScrollBar;
				return info;
			}
			List<KeyValuePair<TreeListColumn, Rectangle>> columns = ColumnBounds();
			int columnIndex = TreeListColumnCollection.ColumnAt(columns, point.X);
			info.Column = columnIndex >= 0 ? columns[columnIndex].Key : null;
			if (point.Y < HeaderBottom)
			{
				info.HitInfoType = info.Column != null ? HitInfoType.Column : HitInfoType.None;
				return info;
			}
			int visibleIndex = fTopVisibleIndex + (point.Y - HeaderBottom) / RowHeight;
			Rectangle row = RowBounds(visibleIndex);
			if (visibleIndex >= VisibleNodes.Count)
			{
				info.HitInfoType = HitInfoType.Empty;
				info.Column = null;
				return info;
			}
			TreeListNode node = VisibleNodes[visibleIndex];
			info.Node = node;
			info.Bounds = row;
			if (columnIndex < 0)
			{
				info.HitInfoType = HitInfoType.Row;
				return info;
			}
			Rectangle cell = new Rectangle(columns[columnIndex].Value.X, row.Y, columns[columnIndex].Value.Width, row.Height);
			info.HitInfoType = HitInfoType.Cell;
			info.Bounds = cell;
			if (columnIndex == 0)
			{
				Rectangle button, stateRect, selectRect, text;
				FirstCellParts(node, cell, out button, out stateRect, out selectRect, out text);
				Rectangle buttonArea = Rectangle.Inflate(button, 3, 3);
				if (node.HasChildren && fOptionsView.ShowButtons && buttonArea.Contains(point)) info.HitInfoType = HitInfoType.Button;
				else if (point.X < stateRect.X) info.HitInfoType = HitInfoType.RowIndent;
				else if (stateRect.Width > 0 && point.X < stateRect.Right) info.HitInfoType = HitInfoType.StateImage;
				else if (selectRect.Width > 0 && point.X >= selectRect.X && point.X < selectRect.Right) info.HitInfoType = HitInfoType.SelectImage;
				else info.Bounds = text;
			}
			return info;
		}

		public void LayoutChanged()
		{
			SortStamp++;
			fVisibleNodes = null;
			UpdateScrollBar();
			if (ActiveEditor != null) ActiveEditor.Bounds = CellBounds(fEditorNode, fEditorColumn, true);
			Invalidate();
			if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty);
		}

		public void InvalidateNode(TreeListNode node)
		{
			int index = GetVisibleIndexByNode(node);
			if (index >= 0) Invalidate(RowBounds(index));
		}

		public void RefreshNode(TreeListNode node)
		{
			InvalidateNode(node);
		}

		// ---- drawing ----

		protected override void OnPaint(PaintEventArgs e)
		{
			// Only headers and rows are drawn. There is no row indicator column whatever
			// OptionsView.ShowIndicator says, and no footer, preview or border, all of which the
			// library draws when their options are on.
			base.OnPaint(e);
			if (fUpdateCount > 0) return;
			Graphics g = e.Graphics;
			List<KeyValuePair<TreeListColumn, Rectangle>> columns = ColumnBounds();
			if (fOptionsView.ShowColumns)
			{
				foreach (KeyValuePair<TreeListColumn, Rectangle> pair in columns)
				{
					Rectangle header = new Rectangle(pair.Value.X, 0, pair.Value.Width, HeaderHeight);
					ControlPaint.DrawButton(g, header, ButtonState.Normal);
					TextRenderer.DrawText(g, pair.Key.GetTextCaption(), Font, Rectangle.Inflate(header, -3, 0), SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				}
			}
			using (GraphicsCache cache = new GraphicsCache(g))
			{
				List<TreeListNode> visible = VisibleNodes;
				for (int i = fTopVisibleIndex; i < visible.Count; i++)
				{
					Rectangle row = RowBounds(i);
					if (row.Top > ClientSize.Height) break;
					DrawNode(cache, visible[i], row, columns);
				}
			}
		}

		private void DrawNode(GraphicsCache cache, TreeListNode node, Rectangle row, List<KeyValuePair<TreeListColumn, Rectangle>> columns)
		{
			Graphics g = cache.Graphics;
			bool focused = node == fFocusedNode;
			bool selected = fSelection.Contains(node) || focused;
			// Only the selected, focused and hidden-selection appearances and each column's
			// AppearanceCell are applied. Appearance.Row, EvenRow, OddRow, FocusedCell and the
			// other entries are never used here, though the library applies them.
			AppearanceObject rowAppearance = new AppearanceObject();
			if (selected)
			{
				if (!ContainsFocus) rowAppearance.Assign(fAppearance.HideSelectionRow);
				else rowAppearance.Assign(focused ? fAppearance.FocusedRow : fAppearance.SelectedRow);
				if (!rowAppearance.Options.UseBackColor) rowAppearance.BackColor = ContainsFocus ? SystemColors.Highlight : SystemColors.Control;
				if (!rowAppearance.Options.UseForeColor) rowAppearance.ForeColor = ContainsFocus ? SystemColors.HighlightText : SystemColors.ControlText;
			}
			for (int i = 0; i < columns.Count; i++)
			{
				TreeListColumn column = columns[i].Key;
				Rectangle cell = new Rectangle(columns[i].Value.X, row.Y, columns[i].Value.Width, row.Height);
				Rectangle textRect = cell;
				if (i == 0)
				{
					Rectangle button, stateRect, selectRect, text;
					FirstCellParts(node, cell, out button, out stateRect, out selectRect, out text);
					using (SolidBrush brush = new SolidBrush(BackColor)) g.FillRectangle(brush, new Rectangle(cell.X, cell.Y, text.X - cell.X, cell.Height));
					DrawTreeLines(g, node, cell, button);
					int selectIndex = focused && node.SelectImageIndex >= 0 ? node.SelectImageIndex : node.ImageIndex;
					CustomDrawNodeImagesEventArgs images = new CustomDrawNodeImagesEventArgs(cache, new Rectangle(stateRect.X, cell.Y, text.X - stateRect.X, cell.Height), rowAppearance, node, selectRect, stateRect, selectIndex, node.StateImageIndex);
					if (CustomDrawNodeImages != null) CustomDrawNodeImages(this, images);
					if (!images.Handled)
					{
						Image state = GetImage(StateImageList, images.StateImageIndex);
						if (state != null) g.DrawImage(state, stateRect);
						Image select = GetImage(SelectImageList, images.SelectImageIndex);
						if (select != null) g.DrawImage(select, selectRect);
					}
					textRect = text;
				}
				AppearanceObject appearance = new AppearanceObject();
				appearance.Assign(column.AppearanceCell);
				if (rowAppearance.Options.UseBackColor) appearance.BackColor = rowAppearance.BackColor;
				if (rowAppearance.Options.UseForeColor) appearance.ForeColor = rowAppearance.ForeColor;
				if (rowAppearance.Options.UseFont) appearance.Font = rowAppearance.Font;
				object value = node.GetValue(column);
				CustomDrawNodeCellEventArgs e = new CustomDrawNodeCellEventArgs(cache, textRect, appearance, node, column, value, node.GetDisplayText(column), focused && column == fFocusedColumn);
				if (CustomDrawNodeCell != null) CustomDrawNodeCell(this, e);
				if (!e.Handled)
				{
					Color back = BackColor;
					Color fore = ForeColor;
					Font font = Font;
					appearance.Combine(ref back, ref fore, ref font);
					using (SolidBrush brush = new SolidBrush(back)) g.FillRectangle(brush, textRect);
					DrawCellContent(g, textRect, column, value, e.CellText, fore, font);
				}
				if (fOptionsView.ShowVertLines)
				{
					g.DrawLine(SystemPens.ControlLight, cell.Right - 1, cell.Top, cell.Right - 1, cell.Bottom - 1);
				}
			}
			if (fOptionsView.ShowHorzLines) g.DrawLine(SystemPens.ControlLight, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
			if (focused && fOptionsView.ShowFocusedFrame && Focused) ControlPaint.DrawFocusRectangle(g, row);
		}

		private void DrawTreeLines(Graphics g, TreeListNode node, Rectangle cell, Rectangle button)
		{
			int centerX = button.X + ButtonSize / 2;
			int centerY = cell.Y + cell.Height / 2;
			if (TreeLineStyle != LineStyle.None && (node.Level > 0 || fOptionsView.ShowRoot))
			{
				using (Pen pen = new Pen(SystemColors.ControlDark))
				{
					if (TreeLineStyle == LineStyle.Percent50 || TreeLineStyle == LineStyle.Light) pen.DashStyle = DashStyle.Dot;
					g.DrawLine(pen, centerX, centerY, centerX + TreeLevelWidth / 2, centerY);
					g.DrawLine(pen, centerX, cell.Top, centerX, node.NextNode != null ? cell.Bottom : centerY);
					int x = centerX;
					for (TreeListNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
					{
						x -= TreeLevelWidth;
						if (parent.NextNode != null && (parent.Level > 0 || fOptionsView.ShowRoot)) g.DrawLine(pen, x, cell.Top, x, cell.Bottom);
					}
				}
			}
			if (node.HasChildren && fOptionsView.ShowButtons && (node.Level > 0 || fOptionsView.ShowRoot))
			{
				g.FillRectangle(SystemBrushes.Window, button);
				g.DrawRectangle(SystemPens.ControlDark, button);
				g.DrawLine(SystemPens.ControlText, button.X + 2, centerY, button.Right - 2, centerY);
				if (!node.Expanded) g.DrawLine(SystemPens.ControlText, centerX, button.Y + 2, centerX, button.Bottom - 2);
			}
		}

		private static void DrawCellContent(Graphics g, Rectangle cell, TreeListColumn column, object value, string text, Color fore, Font font)
		{
			// Check editors and Image values are drawn specially and everything else as text. The
			// library draws each cell with its repository item's own painter, so editors such as
			// progress bars look different here.
			RepositoryItemCheckEdit check = column.ColumnEdit as RepositoryItemCheckEdit;
			if (check != null)
			{
				CheckState state = check.GetCheckState(value);
				Rectangle box = new Rectangle(cell.X + (cell.Width - 13) / 2, cell.Y + (cell.Height - 13) / 2, 13, 13);
				ControlPaint.DrawCheckBox(g, box, state == CheckState.Checked ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
				return;
			}
			if (value is Image)
			{
				Image image = (Image)value;
				g.DrawImage(image, cell.X, cell.Y + Math.Max(0, (cell.Height - image.Height) / 2), Math.Min(image.Width, cell.Width), Math.Min(image.Height, cell.Height));
				return;
			}
			column.DrawCellText(g, cell, text, fore, font);
		}

		// ---- editing ----

		public BaseEdit ActiveEditor
		{
			get { return fInPlaceEditor.Editor; }
		}

		public bool HasFocus
		{
			get { return ContainsFocus; }
		}

		public bool IsEditing
		{
			get { return ActiveEditor != null; }
		}

		public object EditingValue
		{
			get { return ActiveEditor == null ? null : ActiveEditor.EditValue; }
			set { if (ActiveEditor != null) ActiveEditor.EditValue = value; }
		}

		/// <summary>Opens the focused column's editor over the focused node's cell, unless ShowingEditor cancels.</summary>
		public void ShowEditor()
		{
			if (ActiveEditor != null || fFocusedNode == null || FocusedColumn == null) return;
			if (!fOptionsBehavior.Editable || !fFocusedColumn.OptionsColumn.AllowEdit || fFocusedColumn.OptionsColumn.ReadOnly) return;
			CancelEventArgs showing = new CancelEventArgs();
			if (ShowingEditor != null) ShowingEditor(this, showing);
			if (showing.Cancel) return;
			RepositoryItem item = fFocusedColumn.ColumnEdit ?? new RepositoryItemTextEdit();
			GetCustomNodeCellEditEventArgs custom = new GetCustomNodeCellEditEventArgs(fFocusedNode, fFocusedColumn, item);
			if (CustomNodeCellEdit != null) CustomNodeCellEdit(this, custom);
			fEditorNode = fFocusedNode;
			fEditorColumn = fFocusedColumn;
			fInPlaceEditor.Show(custom.RepositoryItem ?? item, fFocusedNode.GetValue(fFocusedColumn), CellBounds(fEditorNode, fEditorColumn, true), this, fOptionsBehavior.AutoSelectAllInEditor, delegate(object s, EventArgs e)
			{
				if (CellValueChanging != null && s == ActiveEditor) CellValueChanging(this, new CellValueChangedEventArgs(fEditorNode, fEditorColumn, ActiveEditor.EditValue));
			});
			if (ShownEditor != null) ShownEditor(this, EventArgs.Empty);
		}

		/// <summary>Writes the editor's value into its node, if the user changed it.</summary>
		public void PostEditor()
		{
			if (ActiveEditor == null || !ActiveEditor.IsModified) return;
			ActiveEditor.IsModified = false;
			fEditorNode.SetValue(fEditorColumn, ActiveEditor.EditValue);
		}

		public void CloseEditor()
		{
			fInPlaceEditor.Close(true);
		}

		public void HideEditor()
		{
			fInPlaceEditor.Close(false);
		}

		// ---- input ----

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (ActiveEditor == null) Focus();
			base.OnMouseDown(e);
			fMouseDownNode = null;
			TreeListHitInfo info = CalcHitInfo(e.Location);
			if (info.HitInfoType == HitInfoType.Column && e.Button == MouseButtons.Left && info.Column.OptionsColumn.AllowSort && fOptionsBehavior.AllowSort)
			{
				info.Column.SortOrder = info.Column.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
				return;
			}
			if (info.Node == null) return;
			CloseEditor();
			if (info.HitInfoType == HitInfoType.Button)
			{
				info.Node.Expanded = !info.Node.Expanded;
				return;
			}
			bool wasFocused = info.Node == fFocusedNode && info.Column == fFocusedColumn;
			if (fOptionsSelection.MultiSelect && (Control.ModifierKeys & Keys.Control) != 0)
			{
				if (fSelection.Contains(info.Node)) fSelection.Remove(info.Node);
				else fSelection.Add(info.Node);
				SetFocusedNodeCore(info.Node);
				return;
			}
			if (fOptionsSelection.MultiSelect && (Control.ModifierKeys & Keys.Shift) != 0 && fFocusedNode != null)
			{
				int from = GetVisibleIndexByNode(fFocusedNode);
				int to = GetVisibleIndexByNode(info.Node);
				List<TreeListNode> range = new List<TreeListNode>();
				for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++) range.Add(GetNodeByVisibleIndex(i));
				SetFocusedNodeCore(info.Node);
				fSelection.Set(null);
				fSelection.Add(range);
				return;
			}
			if (e.Button == MouseButtons.Left || !fSelection.Contains(info.Node)) FocusedNode = info.Node;
			if (info.Column != null && info.Column.OptionsColumn.AllowFocus) FocusedColumn = info.Column;
			if (info.HitInfoType == HitInfoType.StateImage && StateImageClick != null) StateImageClick(this, new NodeClickEventArgs(info.Node, e.Location));
			if (info.HitInfoType == HitInfoType.SelectImage && SelectImageClick != null) SelectImageClick(this, new NodeClickEventArgs(info.Node, e.Location));
			if (e.Button != MouseButtons.Left) return;
			fMouseDownNode = info.Node;
			fMouseDownPoint = e.Location;
			if (info.HitInfoType == HitInfoType.Cell && wasFocused && !fOptionsBehavior.ShowEditorOnMouseUp) ShowEditor();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			TreeListNode downNode = fMouseDownNode;
			fMouseDownNode = null;
			if (e.Button != MouseButtons.Left || !fOptionsBehavior.ShowEditorOnMouseUp || ActiveEditor != null) return;
			TreeListHitInfo info = CalcHitInfo(e.Location);
			if (info.HitInfoType == HitInfoType.Cell && info.Node == downNode && info.Node == fFocusedNode && info.Column == fFocusedColumn) ShowEditor();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (fMouseDownNode == null || e.Button != MouseButtons.Left || !fOptionsBehavior.DragNodes) return;
			Size drag = SystemInformation.DragSize;
			if (Math.Abs(e.X - fMouseDownPoint.X) < drag.Width && Math.Abs(e.Y - fMouseDownPoint.Y) < drag.Height) return;
			TreeListNode node = fMouseDownNode;
			fMouseDownNode = null;
			BeforeDragNodeEventArgs before = new BeforeDragNodeEventArgs(node, node.ImageIndex);
			if (BeforeDragNode != null) BeforeDragNode(this, before);
			if (before.CanDrag) DoDragDrop(node, DragDropEffects.Move | DragDropEffects.Copy);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			if (CalcNodeDragImageIndex == null) return;
			Point point = PointToClient(new Point(e.X, e.Y));
			TreeListHitInfo info = CalcHitInfo(point);
			if (info.Node != null) CalcNodeDragImageIndex(this, new CalcNodeDragImageIndexEventArgs(info.Node, -1, point, e));
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			TreeListHitInfo info = CalcHitInfo(PointToClient(Control.MousePosition));
			if (info.Node != null && info.Node.HasChildren && fOptionsBehavior.AllowExpandOnDblClick && info.HitInfoType != HitInfoType.Button) info.Node.Expanded = !info.Node.Expanded;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			TopVisibleNodeIndex -= Math.Sign(e.Delta) * 3;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled || ActiveEditor != null) return;
			// Only the arrow keys, Enter and F2 are handled. The library also moves with Home,
			// End, PageUp and PageDown, which do nothing in this stub.
			switch (e.KeyCode)
			{
				case Keys.Up:
					MovePrevVisible();
					e.Handled = true;
					break;
				case Keys.Down:
					MoveNextVisible();
					e.Handled = true;
					break;
				case Keys.Left:
					if (fFocusedNode != null && fFocusedNode.Expanded) fFocusedNode.Expanded = false;
					else if (fFocusedNode != null && fFocusedNode.ParentNode != null) FocusedNode = fFocusedNode.ParentNode;
					e.Handled = true;
					break;
				case Keys.Right:
					if (fFocusedNode != null && fFocusedNode.HasChildren) fFocusedNode.Expanded = true;
					e.Handled = true;
					break;
				case Keys.Enter:
				case Keys.F2:
					ShowEditor();
					e.Handled = true;
					break;
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutChanged();
		}

		// ---- customization and layout ----

		public Form CustomizationForm
		{
			get { return fCustomizationForm; }
		}

		/// <summary>Shows a small window listing the columns; checking one shows it.</summary>
		public void ColumnsCustomization()
		{
			DestroyCustomization();
			fCustomizationForm = fColumns.ShowCustomizationForm(FindForm());
			if (ShowCustomizationForm != null) ShowCustomizationForm(this, EventArgs.Empty);
		}

		/// <summary>Raised when the customization window has been shown.</summary>
		public event EventHandler ShowCustomizationForm;

		public void DestroyCustomization()
		{
			if (fCustomizationForm != null) fCustomizationForm.Close();
			fCustomizationForm = null;
		}

		/// <summary>Saves each column's visibility, place, width and sort order under the registry key.</summary>
		public void SaveLayoutToRegistry(string path)
		{
			// This stub keeps only each column's visible index, width and sort order as one text
			// value named by its LayoutName, which is less than the library saves in its layout.
			using (RegistryKey key = TreeListColumnCollection.OpenLayoutKey(path, true))
			{
				if (key == null) return;
				foreach (TreeListColumn column in fColumns)
				{
					key.SetValue(column.LayoutName, string.Format("{0};{1};{2}", column.VisibleIndex, column.Width, (int)column.SortOrder));
				}
			}
		}

		public void RestoreLayoutFromRegistry(string path)
		{
			using (RegistryKey key = TreeListColumnCollection.OpenLayoutKey(path, false))
			{
				if (key == null) return;
				List<KeyValuePair<int, TreeListColumn>> visible = new List<KeyValuePair<int, TreeListColumn>>();
				foreach (TreeListColumn column in fColumns)
				{
					string text = key.GetValue(column.LayoutName) as string;
					if (text == null) continue;
					string[] parts = text.Split(';');
					int visibleIndex, width, sortOrder;
					if (parts.Length < 3 || !int.TryParse(parts[0], out visibleIndex) || !int.TryParse(parts[1], out width) || !int.TryParse(parts[2], out sortOrder)) continue;
					column.Width = width;
					column.Visible = false;
					column.SetSortOrder((SortOrder)sortOrder);
					if (visibleIndex >= 0) visible.Add(new KeyValuePair<int, TreeListColumn>(visibleIndex, column));
				}
				visible.Sort(delegate(KeyValuePair<int, TreeListColumn> a, KeyValuePair<int, TreeListColumn> b) { return a.Key.CompareTo(b.Key); });
				foreach (KeyValuePair<int, TreeListColumn> pair in visible) pair.Value.VisibleIndex = pair.Key;
				LayoutChanged();
			}
		}

		public void BeginInit()
		{
			fColumns.BeginInit();
		}

		public void EndInit()
		{
			if (fColumns.EndInit()) LayoutChanged();
		}
	}

	public class TreeListViewInfo
	{
		private TreeList fTreeList;

		internal TreeListViewInfo(TreeList treeList)
		{
			fTreeList = treeList;
		}

		public int RowHeight
		{
			get { return fTreeList.RowHeight; }
		}

		public int VisibleRowCount
		{
			get { return Math.Min(fTreeList.VisibleRowCapacity, fTreeList.VisibleNodesCount); }
		}
	}

	public class TreeListAppearanceCollection
	{
		public TreeListAppearanceCollection()
		{
			Row = new AppearanceObject();
			Empty = new AppearanceObject();
			FocusedRow = new AppearanceObject();
			FocusedCell = new AppearanceObject();
			SelectedRow = new AppearanceObject();
			HideSelectionRow = new AppearanceObject();
			HeaderPanel = new AppearanceObject();
			VertLine = new AppearanceObject();
			HorzLine = new AppearanceObject();
			TreeLine = new AppearanceObject();
			EvenRow = new AppearanceObject();
			OddRow = new AppearanceObject();
			Preview = new AppearanceObject();
		}

		public AppearanceObject Row { get; private set; }
		public AppearanceObject Empty { get; private set; }
		public AppearanceObject FocusedRow { get; private set; }
		public AppearanceObject FocusedCell { get; private set; }
		public AppearanceObject SelectedRow { get; private set; }
		public AppearanceObject HideSelectionRow { get; private set; }
		public AppearanceObject HeaderPanel { get; private set; }
		public AppearanceObject VertLine { get; private set; }
		public AppearanceObject HorzLine { get; private set; }
		public AppearanceObject TreeLine { get; private set; }
		public AppearanceObject EvenRow { get; private set; }
		public AppearanceObject OddRow { get; private set; }
		public AppearanceObject Preview { get; private set; }
	}

	public class TreeListOptionsView
	{
		public TreeListOptionsView()
		{
			ShowButtons = true;
			ShowColumns = true;
			ShowIndicator = true;
			ShowRoot = true;
			ShowVertLines = true;
			ShowHorzLines = true;
			ShowFocusedFrame = true;
			AutoWidth = true;
		}

		public bool ShowButtons { get; set; }
		public bool ShowColumns { get; set; }
		public bool ShowIndicator { get; set; }
		public bool ShowRoot { get; set; }
		public bool ShowVertLines { get; set; }
		public bool ShowHorzLines { get; set; }
		public bool ShowFocusedFrame { get; set; }
		public bool ShowIndentAsRowStyle { get; set; }
		public bool ShowPreview { get; set; }
		public bool ShowSummaryFooter { get; set; }
		public bool AutoWidth { get; set; }
		public bool EnableAppearanceEvenRow { get; set; }
		public bool EnableAppearanceOddRow { get; set; }
	}

	/// <summary>
	/// Of these flags this control reads only Editable, AllowSort, DragNodes, ShowEditorOnMouseUp,
	/// AutoSelectAllInEditor, AutoFocusNewNode and AllowExpandOnDblClick. The rest, such as
	/// ImmediateEditor, EnterMovesNextColumn or AllowIncrementalSearch, are kept but change nothing
	/// in TreeList here, unlike in the library.
	/// </summary>
	public class TreeListOptionsBehavior
	{
		public TreeListOptionsBehavior()
		{
			Editable = true;
			AllowSort = true;
			AllowExpandOnDblClick = true;
			AutoChangeParent = true;
			PopulateServiceColumns = false;
		}

		public bool Editable { get; set; }
		public bool AllowSort { get; set; }
		public bool DragNodes { get; set; }
		public bool ShowEditorOnMouseUp { get; set; }
		public bool AutoSelectAllInEditor { get; set; }
		public bool SmartMouseHover { get; set; }
		public bool PopulateServiceColumns { get; set; }
		public bool AutoNodeHeight { get; set; }
		public bool AutoFocusNewNode { get; set; }
		public bool AutoChangeParent { get; set; }
		public bool AllowExpandOnDblClick { get; set; }
		public bool AllowIncrementalSearch { get; set; }
		public bool CloseEditorOnLostFocus { get; set; }
		public bool ImmediateEditor { get; set; }
		public bool KeepSelectedOnClick { get; set; }
		public bool ResizeNodes { get; set; }
		public bool MoveOnEdit { get; set; }
		public bool EnterMovesNextColumn { get; set; }
	}

	/// <summary>
	/// This control reads only MultiSelect. The appearance, invert-selection and indicator flags
	/// have no effect here, though the library honours them.
	/// </summary>
	public class TreeListOptionsSelection
	{
		public TreeListOptionsSelection()
		{
			EnableAppearanceFocusedRow = true;
			EnableAppearanceFocusedCell = true;
		}

		public bool MultiSelect { get; set; }
		public bool EnableAppearanceFocusedRow { get; set; }
		public bool EnableAppearanceFocusedCell { get; set; }
		public bool InvertSelection { get; set; }
		public bool UseIndicatorForSelection { get; set; }
	}

	/// <summary>
	/// No column or footer menu is shown here whatever these flags say, whereas the library shows
	/// such menus when they are enabled.
	/// </summary>
	public class TreeListOptionsMenu
	{
		public bool EnableColumnMenu { get; set; }
		public bool EnableFooterMenu { get; set; }
	}
}
