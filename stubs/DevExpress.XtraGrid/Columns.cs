/*
 * Stand-in for DevExpress.XtraGrid.Columns: a grid column names the data field it shows, its
 * caption, width, place among the visible columns, in-place editor (ColumnEdit) and sort order.
 * The collections find columns by index, by field name or by name. What the tree list's columns
 * share with these is in EditorColumn and EditorColumnCollection (DevExpress.XtraEditors).
 */
using System.Collections;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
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
		/// <summary>
		/// Every filter flag starts false in this stub, so columns offer no filtering. In the
		/// library, AllowFilter and AllowAutoFilter default to true.
		/// </summary>
		public bool AllowAutoFilter { get; set; }
		public bool AllowFilter { get; set; }
		public bool ImmediateUpdateAutoFilter { get; set; }
	}

	public class GridColumn : EditorColumn
	{
		private ColumnSortOrder fSortOrder = ColumnSortOrder.None;
		private OptionsColumn fOptionsColumn = new OptionsColumn();
		private OptionsColumnFilter fOptionsFilter = new OptionsColumnFilter();

		public ColumnSortMode SortMode { get; set; }
		public DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum ShowButtonMode { get; set; }

		public OptionsColumnFilter OptionsFilter
		{
			get { return fOptionsFilter; }
		}

		public GridView View
		{
			get { return (GridView)Owner; }
		}

		public ColumnSortOrder SortOrder
		{
			get { return fSortOrder; }
			set
			{
				if (fSortOrder == value) return;
				fSortOrder = value;
				if (View != null) View.OnColumnSortChanged(this);
			}
		}

		internal void SetSortOrder(ColumnSortOrder order)
		{
			fSortOrder = order;
		}

		/// <summary>
		/// SortIndex is read-only here. The library's GridColumn.SortIndex can also be set, which
		/// places the column among the view's sort keys.
		/// </summary>
		public int SortIndex
		{
			get { return View == null ? -1 : View.SortInfo.IndexOf(this); }
		}

		public OptionsColumn OptionsColumn
		{
			get { return fOptionsColumn; }
		}

		internal override bool ShowInCustomizationForm
		{
			get { return fOptionsColumn.ShowInCustomizationForm; }
		}
	}

	public class GridColumnCollection : EditorColumnCollection<GridColumn>
	{
		private GridView fView;

		public GridColumnCollection(GridView view)
			: base(view)
		{
			fView = view;
		}

		public GridColumn this[int index]
		{
			get { return (GridColumn)List[index]; }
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

		public void Remove(GridColumn column)
		{
			List.Remove(column);
		}

		public bool Contains(GridColumn column)
		{
			return List.Contains(column);
		}

		internal override void OnColumnPlaced(GridColumn column, int visibleIndex)
		{
			fView.OnColumnPlaced(column, visibleIndex);
		}

		internal override void OnLayoutChanged()
		{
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
