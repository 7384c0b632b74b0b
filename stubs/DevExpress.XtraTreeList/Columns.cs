/*
 * Stand-in for DevExpress.XtraTreeList.Columns: a tree-list column names its field, caption, width,
 * place among the visible columns, in-place editor and sort order. Node values are kept by the
 * column's AbsoluteIndex, the order in which the columns were added.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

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

	public class TreeListColumn : Component, ISupportInitialize
	{
		private TreeList fTreeList;
		private bool fVisible;
		private int fVisibleIndex = -1;
		private int fWidth = 75;
		private SortOrder fSortOrder = SortOrder.None;
		private TreeListOptionsColumn fOptionsColumn = new TreeListOptionsColumn();
		private AppearanceObject fAppearanceCell = new AppearanceObject();
		private AppearanceObject fAppearanceHeader = new AppearanceObject();
		private RepositoryItem fColumnEdit;

		public TreeListColumn()
		{
			Name = "";
			Caption = "";
			FieldName = "";
			MinWidth = 10;
			ImageIndex = -1;
		}

		public string Name { get; set; }
		public string Caption { get; set; }
		public string FieldName { get; set; }
		public int MinWidth { get; set; }
		public int ImageIndex { get; set; }
		public string ToolTip { get; set; }
		public object Tag { get; set; }
		public HorzAlignment ImageAlignment { get; set; }

		public RepositoryItem ColumnEdit
		{
			get { return fColumnEdit; }
			set { fColumnEdit = value; Changed(); }
		}

		public TreeList TreeList
		{
			get { return fTreeList; }
		}

		internal void SetTreeList(TreeList treeList)
		{
			fTreeList = treeList;
		}

		public int AbsoluteIndex
		{
			get { return fTreeList == null ? -1 : fTreeList.Columns.IndexOf(this); }
		}

		public bool Visible
		{
			get { return fVisible; }
			set
			{
				if (fVisible == value) return;
				fVisible = value;
				if (fTreeList != null) fTreeList.OnColumnVisibilityChanged(this, value ? int.MaxValue : -1);
				Changed();
			}
		}

		public int VisibleIndex
		{
			get { return fVisible ? fVisibleIndex : -1; }
			set
			{
				fVisible = value >= 0;
				if (fTreeList != null) fTreeList.OnColumnVisibilityChanged(this, value);
				else fVisibleIndex = value;
				Changed();
			}
		}

		internal int RawVisibleIndex
		{
			get { return fVisibleIndex; }
			set { fVisibleIndex = value; }
		}

		public int Width
		{
			get { return fWidth; }
			set { fWidth = Math.Max(value, 1); Changed(); }
		}

		public SortOrder SortOrder
		{
			get { return fSortOrder; }
			set
			{
				fSortOrder = value;
				if (fTreeList != null) fTreeList.OnColumnSortChanged(this);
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

		public AppearanceObject AppearanceCell
		{
			get { return fAppearanceCell; }
		}

		public AppearanceObject AppearanceHeader
		{
			get { return fAppearanceHeader; }
		}

		/// <summary>The width the column takes on screen (0 when hidden).</summary>
		public int VisibleWidth
		{
			get { return fVisible ? fWidth : 0; }
		}

		public string GetTextCaption()
		{
			return string.IsNullOrEmpty(Caption) ? FieldName : Caption;
		}

		private void Changed()
		{
			if (fTreeList != null) fTreeList.LayoutChanged();
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public override string ToString()
		{
			return GetTextCaption();
		}
	}

	public class TreeListColumnCollection : CollectionBase
	{
		private TreeList fTreeList;

		public TreeListColumnCollection(TreeList treeList)
		{
			fTreeList = treeList;
		}

		public TreeListColumn this[int index]
		{
			get { return index >= 0 && index < List.Count ? (TreeListColumn)List[index] : null; }
		}

		/// <summary>The column of the given field name (or, failing that, of that name).</summary>
		public TreeListColumn this[string fieldName]
		{
			get { return ColumnByFieldName(fieldName) ?? ColumnByName(fieldName); }
		}

		public TreeListColumn ColumnByFieldName(string fieldName)
		{
			foreach (TreeListColumn column in List)
			{
				if (string.Equals(column.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) return column;
			}
			return null;
		}

		public TreeListColumn ColumnByName(string name)
		{
			foreach (TreeListColumn column in List)
			{
				if (column.Name == name) return column;
			}
			return null;
		}

		public int Add(TreeListColumn column)
		{
			return List.Add(column);
		}

		public TreeListColumn Add()
		{
			TreeListColumn column = new TreeListColumn();
			Add(column);
			return column;
		}

		public void AddRange(TreeListColumn[] columns)
		{
			foreach (TreeListColumn column in columns) Add(column);
		}

		public int IndexOf(TreeListColumn column)
		{
			return List.IndexOf(column);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			TreeListColumn column = (TreeListColumn)value;
			column.SetTreeList(fTreeList);
			if (column.RawVisibleIndex >= 0 || column.Visible) fTreeList.OnColumnVisibilityChanged(column, column.RawVisibleIndex >= 0 ? column.RawVisibleIndex : int.MaxValue);
			fTreeList.LayoutChanged();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((TreeListColumn)value).SetTreeList(null);
			fTreeList.LayoutChanged();
		}
	}
}
