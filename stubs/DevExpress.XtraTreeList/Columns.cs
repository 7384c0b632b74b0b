/*
 * Stand-in for DevExpress.XtraTreeList.Columns: a tree-list column names its field, caption, width,
 * place among the visible columns, in-place editor and sort order. Node values are kept by the
 * column's AbsoluteIndex, the order in which the columns were added. What the grid's columns share
 * with these is in EditorColumn and EditorColumnCollection (DevExpress.XtraEditors).
 */
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace DevExpress.XtraTreeList.Columns
{
	public class TreeListOptionsColumn
	{
		public TreeListOptionsColumn()
		{
			AllowEdit = true;
			AllowFocus = true;
			AllowMove = true;
			AllowSize = true;
			AllowSort = true;
			ShowInCustomizationForm = true;
		}

		public bool AllowEdit { get; set; }
		public bool AllowFocus { get; set; }
		public bool AllowMove { get; set; }
		public bool AllowSize { get; set; }
		public bool AllowSort { get; set; }
		public bool AllowMoveToCustomizationForm { get; set; }
		public bool ReadOnly { get; set; }
		public bool FixedWidth { get; set; }
		public bool ShowInCustomizationForm { get; set; }
	}

	public class TreeListColumn : EditorColumn
	{
		private SortOrder fSortOrder = SortOrder.None;
		private TreeListOptionsColumn fOptionsColumn = new TreeListOptionsColumn();

		public TreeListColumn()
		{
			ImageIndex = -1;
		}

		public int ImageIndex { get; set; }
		public HorzAlignment ImageAlignment { get; set; }

		public TreeList TreeList
		{
			get { return (TreeList)Owner; }
		}

		public SortOrder SortOrder
		{
			get { return fSortOrder; }
			set
			{
				fSortOrder = value;
				if (TreeList != null) TreeList.OnColumnSortChanged(this);
			}
		}

		internal void SetSortOrder(SortOrder order)
		{
			fSortOrder = order;
		}

		public TreeListOptionsColumn OptionsColumn
		{
			get { return fOptionsColumn; }
		}

		/// <summary>The width the column takes on screen (0 when hidden).</summary>
		public int VisibleWidth
		{
			get { return Visible ? Width : 0; }
		}

		internal override bool ShowInCustomizationForm
		{
			get { return fOptionsColumn.ShowInCustomizationForm; }
		}
	}

	public class TreeListColumnCollection : EditorColumnCollection<TreeListColumn>
	{
		private TreeList fTreeList;

		public TreeListColumnCollection(TreeList treeList)
			: base(treeList)
		{
			fTreeList = treeList;
		}

		public TreeListColumn this[int index]
		{
			get { return index >= 0 && index < List.Count ? (TreeListColumn)List[index] : null; }
		}

		public TreeListColumn Add()
		{
			TreeListColumn column = new TreeListColumn();
			Add(column);
			return column;
		}

		internal override void OnColumnPlaced(TreeListColumn column, int visibleIndex)
		{
			fTreeList.OnColumnPlaced(column);
		}

		internal override void OnLayoutChanged()
		{
			fTreeList.LayoutChanged();
		}
	}
}
