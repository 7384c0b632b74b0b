/*
 * Stand-in for DevExpress.XtraGrid.Columns: a grid column names the data field it shows, its
 * caption, width, place among the visible columns, in-place editor (ColumnEdit) and sort order.
 * The collections find columns by index, by field name or by name.
 */
using System;
using System.Collections;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
	public enum ColumnSortMode
	{
		Default,
		Value,
		DisplayText,
		Custom
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public class OptionsColumn
	{
		public OptionsColumn()
		{
			AllowEdit = true;
			AllowFocus = true;
			AllowMove = true;
			AllowSize = true;
			ShowCaption = true;
			ShowInCustomizationForm = true;
			AllowSort = DefaultBoolean.Default;
			AllowMerge = DefaultBoolean.Default;
		}

		public bool AllowEdit { get; set; }
		public bool AllowFocus { get; set; }
		public bool AllowMove { get; set; }
		public bool AllowSize { get; set; }
		public DefaultBoolean AllowGroup { get; set; }
		public bool AllowIncrementalSearch { get; set; }
		public bool ReadOnly { get; set; }
		public bool FixedWidth { get; set; }
		public bool ShowCaption { get; set; }
		public bool ShowInCustomizationForm { get; set; }
		public DefaultBoolean AllowSort { get; set; }
		public DefaultBoolean AllowMerge { get; set; }
	}

	public class OptionsColumnFilter
	{
		public bool AllowAutoFilter { get; set; }
		public bool AllowFilter { get; set; }
		public bool ImmediateUpdateAutoFilter { get; set; }
	}

	public class GridColumn : Component, ISupportInitialize
	{
		private GridView fView;
		private bool fVisible;
		private int fVisibleIndex = -1;
		private int fWidth = 75;
		private ColumnSortOrder fSortOrder = ColumnSortOrder.None;
		private OptionsColumn fOptionsColumn = new OptionsColumn();
		private AppearanceObject fAppearanceCell = new AppearanceObject();
		private AppearanceObject fAppearanceHeader = new AppearanceObject();
		private RepositoryItem fColumnEdit;

		public GridColumn()
		{
			Name = "";
			Caption = "";
			FieldName = "";
			MinWidth = 10;
		}

		public string Name { get; set; }
		public string Caption { get; set; }
		public string FieldName { get; set; }
		public int MinWidth { get; set; }
		public string ToolTip { get; set; }
		public ColumnSortMode SortMode { get; set; }
		public DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum ShowButtonMode { get; set; }

		private OptionsColumnFilter fOptionsFilter = new OptionsColumnFilter();

		public OptionsColumnFilter OptionsFilter
		{
			get { return fOptionsFilter; }
		}
		public object Tag { get; set; }

		public RepositoryItem ColumnEdit
		{
			get { return fColumnEdit; }
			set { fColumnEdit = value; Changed(); }
		}

		public GridView View
		{
			get { return fView; }
		}

		internal void SetView(GridView view)
		{
			fView = view;
		}

		public int AbsoluteIndex
		{
			get { return fView == null ? -1 : fView.Columns.IndexOf(this); }
		}

		public bool Visible
		{
			get { return fVisible; }
			set
			{
				if (fVisible == value) return;
				fVisible = value;
				if (fView != null) fView.OnColumnVisibilityChanged(this, value ? int.MaxValue : -1);
				Changed();
			}
		}

		public int VisibleIndex
		{
			get { return fVisible ? fVisibleIndex : -1; }
			set
			{
				fVisible = value >= 0;
				if (fView != null) fView.OnColumnVisibilityChanged(this, value);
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

		public ColumnSortOrder SortOrder
		{
			get { return fSortOrder; }
			set
			{
				if (fSortOrder == value) return;
				fSortOrder = value;
				if (fView != null) fView.OnColumnSortChanged(this);
			}
		}

		internal void SetSortOrder(ColumnSortOrder order)
		{
			fSortOrder = order;
		}

		public int SortIndex
		{
			get { return fView == null ? -1 : fView.SortInfo.IndexOf(this); }
		}

		public OptionsColumn OptionsColumn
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

		public string GetTextCaption()
		{
			return string.IsNullOrEmpty(Caption) ? FieldName : Caption;
		}

		private void Changed()
		{
			if (fView != null) fView.LayoutChanged();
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

	public class GridColumnCollection : CollectionBase
	{
		private GridView fView;

		public GridColumnCollection(GridView view)
		{
			fView = view;
		}

		public GridColumn this[int index]
		{
			get { return (GridColumn)List[index]; }
		}

		/// <summary>The column of the given field name (or, failing that, of that name).</summary>
		public GridColumn this[string fieldName]
		{
			get { return ColumnByFieldName(fieldName) ?? ColumnByName(fieldName); }
		}

		public GridColumn ColumnByFieldName(string fieldName)
		{
			foreach (GridColumn column in List)
			{
				if (string.Equals(column.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) return column;
			}
			return null;
		}

		public GridColumn ColumnByName(string name)
		{
			foreach (GridColumn column in List)
			{
				if (column.Name == name) return column;
			}
			return null;
		}

		public int Add(GridColumn column)
		{
			return List.Add(column);
		}

		public GridColumn AddField(string fieldName)
		{
			GridColumn column = new GridColumn();
			column.FieldName = fieldName;
			column.Name = "col" + fieldName;
			Add(column);
			return column;
		}

		public GridColumn AddVisible(string fieldName, string caption)
		{
			GridColumn column = AddField(fieldName);
			column.Caption = caption;
			column.Visible = true;
			return column;
		}

		public void AddRange(GridColumn[] columns)
		{
			foreach (GridColumn column in columns) Add(column);
		}

		public void Remove(GridColumn column)
		{
			List.Remove(column);
		}

		public int IndexOf(GridColumn column)
		{
			return List.IndexOf(column);
		}

		public bool Contains(GridColumn column)
		{
			return List.Contains(column);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			GridColumn column = (GridColumn)value;
			column.SetView(fView);
			if (column.RawVisibleIndex >= 0 || column.Visible) fView.OnColumnVisibilityChanged(column, column.RawVisibleIndex >= 0 ? column.RawVisibleIndex : int.MaxValue);
			fView.LayoutChanged();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((GridColumn)value).SetView(null);
			fView.LayoutChanged();
		}
	}

	public class GridColumnSortInfo
	{
		public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder)
		{
			Column = column;
			SortOrder = sortOrder;
		}

		public GridColumn Column { get; private set; }
		public ColumnSortOrder SortOrder { get; private set; }
	}

	/// <summary>The columns the view sorts by, first key first.</summary>
	public class GridColumnSortInfoCollection : CollectionBase
	{
		private GridView fView;

		public GridColumnSortInfoCollection(GridView view)
		{
			fView = view;
		}

		public GridColumnSortInfo this[int index]
		{
			get { return (GridColumnSortInfo)List[index]; }
		}

		public void Add(GridColumnSortInfo info)
		{
			Remove(info.Column);
			InnerList.Add(info);
			info.Column.SetSortOrder(info.SortOrder);
			fView.OnSortInfoChanged();
		}

		public void AddRange(GridColumnSortInfo[] infos)
		{
			foreach (GridColumnSortInfo info in infos)
			{
				Remove(info.Column);
				InnerList.Add(info);
				info.Column.SetSortOrder(info.SortOrder);
			}
			fView.OnSortInfoChanged();
		}

		public void ClearAndAddRange(GridColumnSortInfo[] infos)
		{
			ClearSorting();
			AddRange(infos);
		}

		public new void Clear()
		{
			ClearSorting();
			fView.OnSortInfoChanged();
		}

		private void ClearSorting()
		{
			foreach (GridColumnSortInfo info in InnerList) info.Column.SetSortOrder(ColumnSortOrder.None);
			InnerList.Clear();
		}

		internal void Remove(GridColumn column)
		{
			for (int i = InnerList.Count - 1; i >= 0; i--)
			{
				if (((GridColumnSortInfo)InnerList[i]).Column == column) InnerList.RemoveAt(i);
			}
		}

		internal void Set(GridColumn column, ColumnSortOrder order)
		{
			int index = IndexOf(column);
			if (order == ColumnSortOrder.None)
			{
				Remove(column);
			}
			else if (index >= 0)
			{
				InnerList[index] = new GridColumnSortInfo(column, order);
			}
			else
			{
				InnerList.Add(new GridColumnSortInfo(column, order));
			}
		}

		public int IndexOf(GridColumn column)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				if (((GridColumnSortInfo)InnerList[i]).Column == column) return i;
			}
			return -1;
		}
	}
}
