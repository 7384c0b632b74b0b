/*
 * Stand-in for DevExpress.XtraGrid.Views.Grid.GridView: a table view over a bound list (a DataTable,
 * a DataView or any IList). Rows are addressed by row handles: 0..RowCount-1 in the view's sort
 * order, plus the new-item row (GridControl.NewItemRowHandle) while a row is being added. The view
 * keeps the focused row and column, the selected rows, the sort (with CustomColumnSort for custom
 * columns), opens the column's repository editor in the focused cell (a typed character opens it
 * holding that character; Tab and the arrow keys move it on), answers hit tests and draws plain
 * text cells, raising RowStyle and CustomDrawCell with the real cell bounds; columns wider than
 * the view scroll. Layouts are saved to and restored from the current user's registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Microsoft.Win32;

namespace DevExpress.XtraGrid.Views.Grid
{
	public class GridView : BaseView
	{
		private const int HeaderHeight = 20;
		private const int DefaultRowHeight = 18;

		private GridColumnCollection fColumns;
		private GridColumnSortInfoCollection fSortInfo;
		private GridViewAppearances fAppearance = new GridViewAppearances();
		private GridOptionsView fOptionsView = new GridOptionsView();
		private GridOptionsSelection fOptionsSelection = new GridOptionsSelection();
		private GridOptionsBehavior fOptionsBehavior = new GridOptionsBehavior();
		private GridOptionsCustomization fOptionsCustomization = new GridOptionsCustomization();
		private GridOptionsHint fOptionsHint = new GridOptionsHint();
		private GridOptionsLayout fOptionsLayout = new GridOptionsLayout();
		private GridOptionsMenu fOptionsMenu = new GridOptionsMenu();
		private GridOptionsNavigation fOptionsNavigation = new GridOptionsNavigation();
		private GridOptionsFilter fOptionsFilter = new GridOptionsFilter();

		private IList fList;
		private List<object> fRows = new List<object>();
		private List<object> fSelection = new List<object>();
		private object fNewRow;
		private int fFocusedRowHandle = GridControl.InvalidRowHandle;
		private GridColumn fFocusedColumn;
		private int fTopRowIndex;
		private int fLeftCoord;
		private bool fRowModified;
		private int fDataUpdateCount;
		private bool fSortSuspended;
		private Dictionary<object, Dictionary<string, object>> fUnboundValues = new Dictionary<object, Dictionary<string, object>>();

		private InPlaceEditor fInPlaceEditor;
		private int fEditorRowHandle;
		private GridColumn fEditorColumn;
		private bool fPressOnFocusedCell;
		private Form fCustomization;

		public GridView()
		{
			fColumns = new GridColumnCollection(this);
			fSortInfo = new GridColumnSortInfoCollection(this);
			NewItemRowText = "";
			HorzScrollStep = 3;
			RowHeight = -1;
			fInPlaceEditor = new InPlaceEditor(delegate { PostEditor(); }, delegate { if (HiddenEditor != null) HiddenEditor(this, EventArgs.Empty); Invalidate(); });
			fInPlaceEditor.KeyDown = delegate(object s, KeyEventArgs e) { if (GridControl != null) GridControl.RaiseEditorKeyDown(e); if (!e.Handled) e.Handled = NavigateFromEditor(e.KeyCode); };
			fInPlaceEditor.Entered = delegate { UpdateCurrentRow(); };
		}

		public GridView(GridControl grid)
			: this()
		{
			GridControl = grid;
		}

		public GridColumnCollection Columns { get { return fColumns; } }
		public GridColumnSortInfoCollection SortInfo { get { return fSortInfo; } }
		public GridViewAppearances Appearance { get { return fAppearance; } }
		public GridOptionsView OptionsView { get { return fOptionsView; } }
		public GridOptionsSelection OptionsSelection { get { return fOptionsSelection; } }
		public GridOptionsBehavior OptionsBehavior { get { return fOptionsBehavior; } }
		public GridOptionsCustomization OptionsCustomization { get { return fOptionsCustomization; } }
		public GridOptionsHint OptionsHint { get { return fOptionsHint; } }
		public GridOptionsLayout OptionsLayout { get { return fOptionsLayout; } }
		public GridOptionsMenu OptionsMenu { get { return fOptionsMenu; } }
		public GridOptionsNavigation OptionsNavigation { get { return fOptionsNavigation; } }
		public GridOptionsFilter OptionsFilter { get { return fOptionsFilter; } }

		public string NewItemRowText { get; set; }
		public ScrollVisibility HorzScrollVisibility { get; set; }
		public ScrollVisibility VertScrollVisibility { get; set; }
		public int HorzScrollStep { get; set; }
		public DrawFocusRectStyle FocusRectStyle { get; set; }
		public int RowHeight { get; set; }

		public event FocusedRowChangedEventHandler FocusedRowChanged;
		/// <summary>
		/// This is a plain EventHandler, so handlers get neither the previous nor the new column.
		/// The library's FocusedColumnChanged passes FocusedColumnChangedEventArgs carrying both.
		/// </summary>
		public event EventHandler FocusedColumnChanged;
		public event CellValueChangedEventHandler CellValueChanged;
		public event CellValueChangedEventHandler CellValueChanging;
		public event CustomColumnSortEventHandler CustomColumnSort;
		public event RowCellCustomDrawEventHandler CustomDrawCell;
		public event RowStyleEventHandler RowStyle;
		public event InitNewRowEventHandler InitNewRow;
		public event RowObjectEventHandler RowUpdated;
		public event CancelEventHandler ShowingEditor;
		public event EventHandler ShownEditor;
		public event EventHandler HiddenEditor;
		/// <summary>
		/// This event is never raised in the stub, so a handler cannot give a cell its own editor
		/// for display. The library raises it for each cell to pick the editor that draws and edits
		/// it. Here only CustomRowCellEditForEditing is raised, when an editor opens.
		/// </summary>
		public event CustomRowCellEditEventHandler CustomRowCellEdit;
		public event CustomRowCellEditEventHandler CustomRowCellEditForEditing;
		/// <summary>
		/// This is a plain EventHandler with no action or row handle. The library's
		/// SelectionChanged passes SelectionChangedEventArgs telling which rows were added or
		/// removed.
		/// </summary>
		public event EventHandler SelectionChanged;

		// ---- data ----

		internal override void SetDataSource(object dataSource, string dataMember)
		{
			CloseEditor();
			if (fList is IBindingList) ((IBindingList)fList).ListChanged -= List_ListChanged;
			fList = ResolveList(dataSource, dataMember);
			if (fList is IBindingList) ((IBindingList)fList).ListChanged += List_ListChanged;
			fNewRow = null;
			fSelection.Clear();
			fUnboundValues.Clear();
			fTopRowIndex = 0;
			Rebuild();
			int previous = fFocusedRowHandle;
			fFocusedRowHandle = fRows.Count > 0 ? 0 : GridControl.InvalidRowHandle;
			if (previous != fFocusedRowHandle) RaiseFocusedRowChanged(previous, fFocusedRowHandle);
			LayoutChanged();
		}

		private static IList ResolveList(object dataSource, string dataMember)
		{
			if (dataSource == null) return null;
			if (dataSource is DataSet)
			{
				DataSet set = (DataSet)dataSource;
				DataTable table = string.IsNullOrEmpty(dataMember) ? (set.Tables.Count > 0 ? set.Tables[0] : null) : set.Tables[dataMember];
				return table == null ? null : table.DefaultView;
			}
			if (dataSource is DataTable) return ((DataTable)dataSource).DefaultView;
			if (dataSource is IListSource) return ((IListSource)dataSource).GetList();
			return dataSource as IList;
		}

		private void List_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (fDataUpdateCount > 0) return;
			if (e.ListChangedType == ListChangedType.ItemChanged)
			{
				Invalidate();
				return;
			}
			if (fNewRow != null && e.ListChangedType == ListChangedType.ItemAdded) return;
			Resync();
		}

		/// <summary>Reads the rows again from the list, sorts them and keeps focus on the same row where it stays.</summary>
		private void Resync()
		{
			object focused = fFocusedRowHandle >= 0 && fFocusedRowHandle < fRows.Count ? RowKey(fRows[fFocusedRowHandle]) : null;
			int previous = fFocusedRowHandle;
			Rebuild();
			if (fFocusedRowHandle != GridControl.NewItemRowHandle)
			{
				int handle = focused == null ? -1 : FindRowByKey(focused);
				if (handle < 0) handle = fRows.Count == 0 ? GridControl.InvalidRowHandle : Math.Min(Math.Max(previous, 0), fRows.Count - 1);
				fFocusedRowHandle = handle;
				if (handle != previous) RaiseFocusedRowChanged(previous, handle);
			}
			LayoutChanged();
		}

		private void Rebuild()
		{
			fRows.Clear();
			if (fList != null)
			{
				foreach (object item in fList)
				{
					if (item == fNewRow) continue;
					if (item is DataRowView && ((DataRowView)item).IsNew) continue;
					fRows.Add(item);
				}
			}
			List<object> kept = new List<object>();
			foreach (object item in fSelection)
			{
				if (FindRowByKey(RowKey(item)) >= 0) kept.Add(item);
			}
			fSelection = kept;
			Sort();
		}

		private static object RowKey(object item)
		{
			return item is DataRowView ? ((DataRowView)item).Row : item;
		}

		private int FindRowByKey(object key)
		{
			for (int i = 0; i < fRows.Count; i++)
			{
				if (RowKey(fRows[i]) == key) return i;
			}
			return -1;
		}

		private void Sort()
		{
			if (fSortInfo.Count == 0 || fSortSuspended) return;
			List<object> order = new List<object>(fRows);
			Dictionary<object, int> listIndex = new Dictionary<object, int>();
			for (int i = 0; i < order.Count; i++) listIndex[RowKey(order[i])] = i;
			Dictionary<object, int> sourceIndex = new Dictionary<object, int>();
			for (int i = 0; fList != null && i < fList.Count; i++) sourceIndex[RowKey(fList[i])] = i;
			order.Sort(delegate(object a, object b)
			{
				foreach (GridColumnSortInfo info in fSortInfo)
				{
					int result = CompareValues(info.Column, info.SortOrder, a, b, SourceIndex(sourceIndex, a), SourceIndex(sourceIndex, b), listIndex[RowKey(a)], listIndex[RowKey(b)]);
					if (result != 0) return info.SortOrder == ColumnSortOrder.Descending ? -result : result;
				}
				return listIndex[RowKey(a)].CompareTo(listIndex[RowKey(b)]);
			});
			fRows = order;
		}

		private static int SourceIndex(Dictionary<object, int> sourceIndex, object row)
		{
			int index;
			return sourceIndex.TryGetValue(RowKey(row), out index) ? index : -1;
		}

		private int CompareValues(GridColumn column, ColumnSortOrder order, object rowA, object rowB, int indexA, int indexB, int handleA, int handleB)
		{
			object a = GetValue(rowA, column);
			object b = GetValue(rowB, column);
			if (column.SortMode == ColumnSortMode.Custom && CustomColumnSort != null)
			{
				CustomColumnSortEventArgs e = new CustomColumnSortEventArgs(column, a, b, indexA, indexB, handleA, handleB, order);
				CustomColumnSort(this, e);
				if (e.Handled) return e.Result;
			}
			if (column.SortMode == ColumnSortMode.DisplayText)
			{
				return string.Compare(GetDisplayText(column, a), GetDisplayText(column, b), StringComparison.CurrentCulture);
			}
			return EditorColumn.CompareValues(a, b);
		}

		internal void OnSortInfoChanged()
		{
			if (fList == null) return;
			Resync();
		}

		internal void OnColumnSortChanged(GridColumn column)
		{
			fSortInfo.Set(column, column.SortOrder);
			OnSortInfoChanged();
		}

		public void BeginSort()
		{
			fSortSuspended = true;
		}

		public void EndSort()
		{
			fSortSuspended = false;
			OnSortInfoChanged();
		}

		public void BeginDataUpdate()
		{
			fDataUpdateCount++;
		}

		public void EndDataUpdate()
		{
			if (fDataUpdateCount > 0) fDataUpdateCount--;
			if (fDataUpdateCount == 0 && fList != null) Resync();
		}

		public void BeginUpdate()
		{
			if (GridControl != null) GridControl.BeginUpdate();
		}

		public void EndUpdate()
		{
			if (GridControl != null) GridControl.EndUpdate();
		}

		public void RefreshData()
		{
			if (fList != null) Resync();
		}

		public override int RowCount
		{
			get { return fRows.Count; }
		}

		public int DataRowCount
		{
			// The stub has no grouping, so this always equals RowCount. In the library, RowCount
			// also counts group rows, which DataRowCount leaves out.
			get { return fRows.Count; }
		}

		public bool IsValidRowHandle(int rowHandle)
		{
			return (rowHandle >= 0 && rowHandle < fRows.Count) || (rowHandle == GridControl.NewItemRowHandle && fNewRow != null);
		}

		public bool IsNewItemRow(int rowHandle)
		{
			return rowHandle == GridControl.NewItemRowHandle;
		}

		public override object GetRow(int rowHandle)
		{
			if (rowHandle == GridControl.NewItemRowHandle) return fNewRow;
			return rowHandle >= 0 && rowHandle < fRows.Count ? fRows[rowHandle] : null;
		}

		public DataRow GetDataRow(int rowHandle)
		{
			DataRowView view = GetRow(rowHandle) as DataRowView;
			return view == null ? null : view.Row;
		}

		public int GetRowHandle(int dataSourceIndex)
		{
			if (fList == null || dataSourceIndex < 0 || dataSourceIndex >= fList.Count) return GridControl.InvalidRowHandle;
			int handle = FindRowByKey(RowKey(fList[dataSourceIndex]));
			return handle >= 0 ? handle : GridControl.InvalidRowHandle;
		}

		public int GetDataSourceRowIndex(int rowHandle)
		{
			object row = GetRow(rowHandle);
			return row == null || fList == null ? -1 : fList.IndexOf(row);
		}

		private object GetValue(object row, GridColumn column)
		{
			return column == null ? null : GetValue(row, column.FieldName);
		}

		private object GetValue(object row, string fieldName)
		{
			if (row == null || string.IsNullOrEmpty(fieldName)) return null;
			if (row is DataRowView)
			{
				DataRowView view = (DataRowView)row;
				if (view.Row.Table.Columns.Contains(fieldName))
				{
					if (view.Row.RowState == DataRowState.Detached || view.Row.RowState == DataRowState.Deleted) return view.Row.HasVersion(DataRowVersion.Proposed) ? view.Row[fieldName, DataRowVersion.Proposed] : null;
					return view[fieldName];
				}
			}
			else
			{
				PropertyDescriptor property = TypeDescriptor.GetProperties(row).Find(fieldName, true);
				if (property != null) return property.GetValue(row);
			}
			Dictionary<string, object> unbound;
			object value;
			if (fUnboundValues.TryGetValue(RowKey(row), out unbound) && unbound.TryGetValue(fieldName, out value)) return value;
			return null;
		}

		private void SetValue(object row, string fieldName, object value)
		{
			if (row is DataRowView)
			{
				DataRowView view = (DataRowView)row;
				if (view.Row.Table.Columns.Contains(fieldName))
				{
					DataColumn column = view.Row.Table.Columns[fieldName];
					view[fieldName] = ConvertTo(value, column.DataType);
					return;
				}
			}
			else
			{
				PropertyDescriptor property = TypeDescriptor.GetProperties(row).Find(fieldName, true);
				if (property != null && !property.IsReadOnly)
				{
					property.SetValue(row, ConvertTo(value, property.PropertyType));
					return;
				}
			}
			Dictionary<string, object> unbound;
			if (!fUnboundValues.TryGetValue(RowKey(row), out unbound))
			{
				unbound = new Dictionary<string, object>();
				fUnboundValues[RowKey(row)] = unbound;
			}
			unbound[fieldName] = value;
		}

		private static object ConvertTo(object value, Type type)
		{
			if (value == null || value is DBNull) return DBNull.Value;
			if (type.IsInstanceOfType(value)) return value;
			if (value is string && ((string)value).Length == 0 && type != typeof(string)) return DBNull.Value;
			try
			{
				return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
			}
			catch (Exception)
			{
				return value;
			}
		}

		public object GetRowCellValue(int rowHandle, GridColumn column)
		{
			return GetValue(GetRow(rowHandle), column);
		}

		public object GetRowCellValue(int rowHandle, string fieldName)
		{
			return GetValue(GetRow(rowHandle), fieldName);
		}

		public void SetRowCellValue(int rowHandle, GridColumn column, object value)
		{
			if (column != null) SetRowCellValue(rowHandle, column.FieldName, value);
		}

		public void SetRowCellValue(int rowHandle, string fieldName, object value)
		{
			object row = GetRow(rowHandle);
			if (row == null) return;
			SetValue(row, fieldName, value);
			if (rowHandle == fFocusedRowHandle) fRowModified = true;
			if (CellValueChanged != null) CellValueChanged(this, new CellValueChangedEventArgs(rowHandle, fColumns.ColumnByFieldName(fieldName), value));
			Invalidate();
		}

		public string GetRowCellDisplayText(int rowHandle, GridColumn column)
		{
			return column == null ? "" : GetDisplayText(column, GetRowCellValue(rowHandle, column));
		}

		public string GetRowCellDisplayText(int rowHandle, string fieldName)
		{
			return GetRowCellDisplayText(rowHandle, fColumns.ColumnByFieldName(fieldName));
		}

		/// <summary>A cell's text: the editor's text, or for a bool value (shown as a check box) "Checked"/"Unchecked".</summary>
		private string GetDisplayText(GridColumn column, object value)
		{
			if (column.ColumnEdit != null) return column.ColumnEdit.GetDisplayText(value);
			if (value is bool) return (bool)value ? "Checked" : "Unchecked";
			if (value == null || value is DBNull) return "";
			return value.ToString();
		}

		public object GetFocusedRow()
		{
			return GetRow(fFocusedRowHandle);
		}

		public DataRow GetFocusedDataRow()
		{
			return GetDataRow(fFocusedRowHandle);
		}

		public object GetFocusedRowCellValue(GridColumn column)
		{
			return GetRowCellValue(fFocusedRowHandle, column);
		}

		public object GetFocusedRowCellValue(string fieldName)
		{
			return GetRowCellValue(fFocusedRowHandle, fieldName);
		}

		public string GetFocusedDisplayText()
		{
			return GetRowCellDisplayText(fFocusedRowHandle, FocusedColumn);
		}

		public object FocusedValue
		{
			get { return GetRowCellValue(fFocusedRowHandle, FocusedColumn); }
		}

		public void SetFocusedValue(object value)
		{
			SetRowCellValue(fFocusedRowHandle, FocusedColumn, value);
		}

		public void SetFocusedRowCellValue(GridColumn column, object value)
		{
			SetRowCellValue(fFocusedRowHandle, column, value);
		}

		public void SetFocusedRowCellValue(string fieldName, object value)
		{
			SetRowCellValue(fFocusedRowHandle, fieldName, value);
		}

		/// <summary>Adds a row to the bound list, focuses it as the new-item row and raises InitNewRow.</summary>
		public void AddNewRow()
		{
			CloseEditor();
			UpdateCurrentRow();
			IBindingList list = fList as IBindingList;
			if (list == null || !list.AllowNew) return;
			fNewRow = list.AddNew();
			int previous = fFocusedRowHandle;
			fFocusedRowHandle = GridControl.NewItemRowHandle;
			if (InitNewRow != null) InitNewRow(this, new InitNewRowEventArgs(GridControl.NewItemRowHandle));
			RaiseFocusedRowChanged(previous, fFocusedRowHandle);
			Invalidate();
		}

		/// <summary>Ends the edit of the focused row: a new row joins the list; RowUpdated is raised for a changed row.</summary>
		public bool UpdateCurrentRow()
		{
			// This method always reports success, since the stub has no ValidateRow step. The
			// library's UpdateCurrentRow returns false and keeps the row focused when row
			// validation fails.
			PostEditor();
			if (fNewRow != null)
			{
				object row = fNewRow;
				fNewRow = null;
				if (row is IEditableObject) ((IEditableObject)row).EndEdit();
				fRowModified = false;
				Rebuild();
				int handle = FindRowByKey(RowKey(row));
				int previous = fFocusedRowHandle;
				fFocusedRowHandle = handle >= 0 ? handle : (fRows.Count > 0 ? 0 : GridControl.InvalidRowHandle);
				if (RowUpdated != null) RowUpdated(this, new RowObjectEventArgs(fFocusedRowHandle, row));
				if (previous != fFocusedRowHandle) RaiseFocusedRowChanged(previous, fFocusedRowHandle);
				LayoutChanged();
				return true;
			}
			if (fRowModified)
			{
				fRowModified = false;
				object row = GetRow(fFocusedRowHandle);
				if (row is IEditableObject) ((IEditableObject)row).EndEdit();
				if (RowUpdated != null) RowUpdated(this, new RowObjectEventArgs(fFocusedRowHandle, row));
			}
			return true;
		}

		public void CancelUpdateCurrentRow()
		{
			HideEditor();
			if (fNewRow != null)
			{
				object row = fNewRow;
				fNewRow = null;
				if (row is IEditableObject) ((IEditableObject)row).CancelEdit();
				int previous = fFocusedRowHandle;
				fFocusedRowHandle = fRows.Count > 0 ? 0 : GridControl.InvalidRowHandle;
				RaiseFocusedRowChanged(previous, fFocusedRowHandle);
			}
			// For a row already in the list, only the modified flag is dropped; values already
			// written are not rolled back. The library's CancelUpdateCurrentRow restores the
			// focused row's values from before the edit.
			fRowModified = false;
			Invalidate();
		}

		public void DeleteRow(int rowHandle)
		{
			object row = GetRow(rowHandle);
			if (row == null) return;
			if (rowHandle == GridControl.NewItemRowHandle)
			{
				CancelUpdateCurrentRow();
				return;
			}
			HideEditor();
			fSelection.Remove(row);
			if (row is DataRowView) ((DataRowView)row).Delete();
			else if (fList != null && !fList.IsReadOnly && !fList.IsFixedSize) fList.Remove(row);
			if (fDataUpdateCount > 0 || !(fList is IBindingList)) Resync();
		}

		public void DeleteSelectedRows()
		{
			List<object> rows = new List<object>();
			foreach (int handle in GetSelectedRows()) rows.Add(GetRow(handle));
			foreach (object row in rows)
			{
				int handle = FindRowByKey(RowKey(row));
				if (handle >= 0) DeleteRow(handle);
			}
		}

		// ---- focus and selection ----

		public int FocusedRowHandle
		{
			get { return fFocusedRowHandle; }
			set
			{
				if (value != GridControl.NewItemRowHandle && value != GridControl.InvalidRowHandle && value != GridControl.AutoFilterRowHandle)
				{
					if (fRows.Count == 0) value = GridControl.InvalidRowHandle;
					else value = Math.Max(0, Math.Min(value, fRows.Count - 1));
				}
				if (value == fFocusedRowHandle) return;
				CloseEditor();
				if (fFocusedRowHandle == GridControl.NewItemRowHandle && fNewRow != null) UpdateCurrentRow();
				else UpdateCurrentRow();
				int previous = fFocusedRowHandle;
				fFocusedRowHandle = value;
				if (!fOptionsSelection.MultiSelect) fSelection.Clear();
				MakeRowVisible(value);
				RaiseFocusedRowChanged(previous, value);
				Invalidate();
			}
		}

		private void RaiseFocusedRowChanged(int previous, int current)
		{
			if (FocusedRowChanged != null) FocusedRowChanged(this, new FocusedRowChangedEventArgs(previous, current));
		}

		/// <summary>The focused column; as in the library, a view with visible columns always has one (the first until another is focused).</summary>
		public GridColumn FocusedColumn
		{
			get { return fFocusedColumn ?? GetVisibleColumn(0); }
			set
			{
				if (fFocusedColumn == value) return;
				CloseEditor();
				fFocusedColumn = value;
				if (FocusedColumnChanged != null) FocusedColumnChanged(this, EventArgs.Empty);
				Invalidate();
			}
		}

		public bool IsRowSelected(int rowHandle)
		{
			if (!fOptionsSelection.MultiSelect) return rowHandle == fFocusedRowHandle && rowHandle != GridControl.InvalidRowHandle;
			object row = GetRow(rowHandle);
			return row != null && fSelection.Contains(row);
		}

		public int SelectedRowsCount
		{
			get { return GetSelectedRows().Length; }
		}

		/// <summary>The handles of the selected rows; with single selection, the focused row.</summary>
		public int[] GetSelectedRows()
		{
			List<int> handles = new List<int>();
			if (!fOptionsSelection.MultiSelect)
			{
				if (IsValidRowHandle(fFocusedRowHandle)) handles.Add(fFocusedRowHandle);
				return handles.ToArray();
			}
			for (int i = 0; i < fRows.Count; i++)
			{
				if (fSelection.Contains(fRows[i])) handles.Add(i);
			}
			return handles.ToArray();
		}

		public void SelectRow(int rowHandle)
		{
			object row = GetRow(rowHandle);
			if (row == null || fSelection.Contains(row)) return;
			if (!fOptionsSelection.MultiSelect)
			{
				FocusedRowHandle = rowHandle;
				return;
			}
			fSelection.Add(row);
			RaiseSelectionChanged();
		}

		public void UnselectRow(int rowHandle)
		{
			if (fSelection.Remove(GetRow(rowHandle))) RaiseSelectionChanged();
		}

		public void SelectRange(int startRowHandle, int endRowHandle)
		{
			if (!fOptionsSelection.MultiSelect) return;
			int from = Math.Max(0, Math.Min(startRowHandle, endRowHandle));
			int to = Math.Min(fRows.Count - 1, Math.Max(startRowHandle, endRowHandle));
			for (int i = from; i <= to; i++)
			{
				if (!fSelection.Contains(fRows[i])) fSelection.Add(fRows[i]);
			}
			RaiseSelectionChanged();
		}

		public void SelectAll()
		{
			SelectRange(0, fRows.Count - 1);
		}

		public void ClearSelection()
		{
			fSelection.Clear();
			RaiseSelectionChanged();
		}

		private void RaiseSelectionChanged()
		{
			if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
			Invalidate();
		}

		public void MoveFirst()
		{
			FocusedRowHandle = 0;
		}

		public void MoveLast()
		{
			FocusedRowHandle = fRows.Count - 1;
		}

		public void MoveNext()
		{
			FocusedRowHandle = fFocusedRowHandle + 1;
		}

		public void MovePrev()
		{
			FocusedRowHandle = fFocusedRowHandle - 1;
		}

		/// <summary>The handle of the first row whose column holds the value, or InvalidRowHandle.</summary>
		public int LocateByValue(int startRowHandle, GridColumn column, object value)
		{
			for (int i = Math.Max(startRowHandle, 0); i < fRows.Count; i++)
			{
				if (Equals(GetRowCellValue(i, column), value) || (value != null && Equals(Convert.ToString(GetRowCellValue(i, column)), value.ToString()))) return i;
			}
			return GridControl.InvalidRowHandle;
		}

		// ---- columns ----

		public List<GridColumn> VisibleColumns
		{
			get { return fColumns.VisibleColumns; }
		}

		/// <summary>After a column has been shown, moved or hidden: a hidden focused column loses the focus.</summary>
		internal void OnColumnPlaced(GridColumn column, int visibleIndex)
		{
			if (fFocusedColumn == column && visibleIndex < 0) fFocusedColumn = null;
			LayoutChanged();
		}

		public GridColumn GetVisibleColumn(int visibleIndex)
		{
			List<GridColumn> visible = VisibleColumns;
			return visibleIndex >= 0 && visibleIndex < visible.Count ? visible[visibleIndex] : null;
		}

		public void PopulateColumns()
		{
			// Only an ITypedList source, such as a DataView, yields columns here. The library's
			// PopulateColumns also builds columns from the public properties of items in other
			// lists.
			PropertyDescriptorCollection properties = fList is ITypedList ? ((ITypedList)fList).GetItemProperties(null) : null;
			if (properties == null) return;
			foreach (PropertyDescriptor property in properties)
			{
				if (fColumns.ColumnByFieldName(property.Name) == null) fColumns.AddVisible(property.Name, property.Name);
			}
		}

		// ---- layout and hit testing ----

		private int ActualRowHeight
		{
			// With RowHeight at -1, rows are a fixed 18 pixels here and the header a fixed 20,
			// whatever the font. The library computes automatic heights from the appearance fonts
			// and the column editors.
			get { return RowHeight > 0 ? RowHeight : DefaultRowHeight; }
		}

		private int HeaderBottom
		{
			get { return fOptionsView.ShowColumnHeaders ? HeaderHeight : 0; }
		}

		private bool ShowNewItemRowTop
		{
			get { return fOptionsView.NewItemRowPosition == NewItemRowPosition.Top; }
		}

		private int RowsTop
		{
			get { return HeaderBottom + (ShowNewItemRowTop ? ActualRowHeight : 0); }
		}

		private int ClientWidth
		{
			get
			{
				if (GridControl == null) return 0;
				return GridControl.ClientSize.Width - (GridControl.ScrollBar.Visible ? GridControl.ScrollBar.Width : 0);
			}
		}

		private int VisibleRowCapacity
		{
			get { return GridControl == null ? 0 : Math.Max(1, (GridControl.ClientSize.Height - (GridControl.HScrollBar.Visible ? GridControl.HScrollBar.Height : 0) - RowsTop) / ActualRowHeight); }
		}

		private int ColumnsWidth
		{
			get
			{
				int width = 0;
				foreach (GridColumn column in VisibleColumns) width += column.Width;
				return width;
			}
		}

		/// <summary>How far the columns are scrolled to the left, in pixels; without ColumnAutoWidth they keep their widths and may not all fit.</summary>
		public int LeftCoord
		{
			get { return fLeftCoord; }
			set
			{
				int left = fOptionsView.ColumnAutoWidth ? 0 : Math.Max(0, Math.Min(value, ColumnsWidth - ClientWidth));
				if (left == fLeftCoord) return;
				fLeftCoord = left;
				LayoutChanged();
			}
		}

		/// <summary>Scrolls the columns so that the column shows (its left part when it is wider than the view).</summary>
		public void MakeColumnVisible(GridColumn column)
		{
			foreach (KeyValuePair<GridColumn, Rectangle> pair in fColumns.ColumnBounds(ClientWidth, fOptionsView.ColumnAutoWidth))
			{
				if (pair.Key != column) continue;
				if (pair.Value.Left < fLeftCoord || pair.Value.Width > ClientWidth) LeftCoord = pair.Value.Left;
				else if (pair.Value.Right > fLeftCoord + ClientWidth) LeftCoord = pair.Value.Right - ClientWidth;
			}
		}

		public int TopRowIndex
		{
			get { return fTopRowIndex; }
			set
			{
				int top = Math.Max(0, Math.Min(value, fRows.Count - VisibleRowCapacity));
				if (top == fTopRowIndex) return;
				fTopRowIndex = top;
				CloseEditor();
				UpdateScrollBar();
				Invalidate();
			}
		}

		public void MakeRowVisible(int rowHandle)
		{
			if (rowHandle < 0) return;
			if (rowHandle < fTopRowIndex) TopRowIndex = rowHandle;
			else if (rowHandle >= fTopRowIndex + VisibleRowCapacity) TopRowIndex = rowHandle - VisibleRowCapacity + 1;
		}

		private void UpdateScrollBar()
		{
			if (GridControl == null) return;
			HScrollBar columnsBar = GridControl.HScrollBar;
			bool scrolls = !fOptionsView.ColumnAutoWidth && (HorzScrollVisibility == ScrollVisibility.Always || ColumnsWidth > ClientWidth);
			if (columnsBar.Visible != scrolls) columnsBar.Visible = scrolls;
			if (scrolls)
			{
				columnsBar.Maximum = Math.Max(0, ColumnsWidth - 1);
				columnsBar.LargeChange = Math.Max(1, ClientWidth);
				if (columnsBar.Value != fLeftCoord) columnsBar.Value = Math.Min(fLeftCoord, columnsBar.Maximum);
			}
			VScrollBar bar = GridControl.ScrollBar;
			int capacity = VisibleRowCapacity;
			bool needed = fRows.Count > capacity;
			if (bar.Visible != needed) bar.Visible = needed;
			if (!needed) return;
			bar.Minimum = 0;
			bar.Maximum = Math.Max(0, fRows.Count - 1);
			bar.LargeChange = Math.Max(1, capacity);
			if (bar.Value != fTopRowIndex) bar.Value = Math.Min(fTopRowIndex, bar.Maximum);
		}

		/// <summary>The left edge and width of each visible column; with ColumnAutoWidth the columns share the width.</summary>
		private List<KeyValuePair<GridColumn, Rectangle>> ColumnBounds()
		{
			List<KeyValuePair<GridColumn, Rectangle>> bounds = fColumns.ColumnBounds(ClientWidth, fOptionsView.ColumnAutoWidth);
			if (fOptionsView.ColumnAutoWidth || fLeftCoord == 0) return bounds;
			return bounds.ConvertAll(delegate(KeyValuePair<GridColumn, Rectangle> pair) { return new KeyValuePair<GridColumn, Rectangle>(pair.Key, new Rectangle(pair.Value.X - fLeftCoord, 0, pair.Value.Width, 0)); });
		}

		private Rectangle RowBounds(int rowHandle)
		{
			// Only the top position gets bounds. With NewItemRowPosition.Bottom, which the library
			// draws after the last row, the new-item row has no place and is never drawn here.
			if (rowHandle == GridControl.NewItemRowHandle && ShowNewItemRowTop) return new Rectangle(0, HeaderBottom, ClientWidth, ActualRowHeight);
			if (rowHandle < 0) return Rectangle.Empty;
			return new Rectangle(0, RowsTop + (rowHandle - fTopRowIndex) * ActualRowHeight, ClientWidth, ActualRowHeight);
		}

		/// <summary>The bounds of a cell in the grid control's client coordinates.</summary>
		public Rectangle GetCellBounds(int rowHandle, GridColumn column)
		{
			Rectangle row = RowBounds(rowHandle);
			foreach (KeyValuePair<GridColumn, Rectangle> pair in ColumnBounds())
			{
				if (pair.Key == column) return new Rectangle(pair.Value.X, row.Y, pair.Value.Width, row.Height);
			}
			return Rectangle.Empty;
		}

		public GridHitInfo CalcHitInfo(int x, int y)
		{
			return CalcHitInfo(new Point(x, y));
		}

		public GridHitInfo CalcHitInfo(Point point)
		{
			GridHitInfo info = new GridHitInfo();
			info.HitPoint = point;
			if (GridControl == null || !GridControl.ClientRectangle.Contains(point)) return info;
			if (point.X >= ClientWidth)
			{
				info.HitTest = GridHitTest.VScrollBar;
				return info;
			}
			List<KeyValuePair<GridColumn, Rectangle>> columns = ColumnBounds();
			int index = GridColumnCollection.ColumnAt(columns, point.X);
			GridColumn column = index >= 0 ? columns[index].Key : null;
			info.Column = column;
			if (point.Y < HeaderBottom)
			{
				info.HitTest = column != null ? GridHitTest.Column : GridHitTest.None;
				return info;
			}
			int handle;
			if (ShowNewItemRowTop && point.Y < RowsTop)
			{
				handle = GridControl.NewItemRowHandle;
			}
			else
			{
				handle = fTopRowIndex + (point.Y - RowsTop) / ActualRowHeight;
				if (handle >= fRows.Count)
				{
					info.HitTest = GridHitTest.EmptyRow;
					info.Column = null;
					return info;
				}
			}
			info.RowHandle = handle;
			info.HitTest = column != null ? GridHitTest.RowCell : GridHitTest.Row;
			return info;
		}

		public override void LayoutChanged()
		{
			UpdateScrollBar();
			if (ActiveEditor != null) ActiveEditor.Bounds = GetCellBounds(fEditorRowHandle, fEditorColumn);
			base.LayoutChanged();
		}

		// ---- drawing ----

		internal override void Draw(Graphics g)
		{
			// Only headers, a top new-item row and data rows are drawn. The indicator, group
			// panel, footer and auto-filter row, which the library shows when their options are
			// on, never appear here. The EvenRow and OddRow appearances are never applied either.
			Color gridLine = SystemColors.ControlLight;
			List<KeyValuePair<GridColumn, Rectangle>> columns = ColumnBounds();
			Font font = GridControl.Font;
			if (fOptionsView.ShowColumnHeaders)
			{
				foreach (KeyValuePair<GridColumn, Rectangle> pair in columns)
				{
					Rectangle header = new Rectangle(pair.Value.X, 0, pair.Value.Width, HeaderHeight);
					ControlPaint.DrawButton(g, header, ButtonState.Normal);
					string caption = pair.Key.OptionsColumn.ShowCaption ? pair.Key.GetTextCaption() : "";
					if (pair.Key.SortOrder != ColumnSortOrder.None) caption += pair.Key.SortOrder == ColumnSortOrder.Ascending ? " \u25B2" : " \u25BC";
					TextRenderer.DrawText(g, caption, font, Rectangle.Inflate(header, -3, 0), SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				}
			}
			if (ShowNewItemRowTop)
			{
				Rectangle newRow = RowBounds(GridControl.NewItemRowHandle);
				if (fNewRow != null) DrawRow(g, GridControl.NewItemRowHandle, newRow, columns, font, gridLine);
				else TextRenderer.DrawText(g, NewItemRowText, font, Rectangle.Inflate(newRow, -3, 0), SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
				g.DrawLine(SystemPens.ControlDark, 0, newRow.Bottom - 1, newRow.Right, newRow.Bottom - 1);
			}
			for (int handle = fTopRowIndex; handle < fRows.Count; handle++)
			{
				Rectangle row = RowBounds(handle);
				if (row.Top > GridControl.ClientSize.Height) break;
				DrawRow(g, handle, row, columns, font, gridLine);
			}
		}

		private void DrawRow(Graphics g, int handle, Rectangle row, List<KeyValuePair<GridColumn, Rectangle>> columns, Font font, Color gridLine)
		{
			bool focused = handle == fFocusedRowHandle;
			bool selected = IsRowSelected(handle);
			bool hasFocus = GridControl.ContainsFocus;
			AppearanceObject appearance = new AppearanceObject();
			appearance.Assign(fAppearance.Row);
			if (selected || (focused && fOptionsSelection.EnableAppearanceFocusedRow))
			{
				if (!hasFocus && fOptionsSelection.EnableAppearanceHideSelection) appearance.Assign(fAppearance.HideSelectionRow);
				else if (focused && fOptionsSelection.EnableAppearanceFocusedRow) appearance.Assign(fAppearance.FocusedRow);
				else appearance.Assign(fAppearance.SelectedRow);
				if (!appearance.Options.UseBackColor) appearance.BackColor = SystemColors.Highlight;
				if (!appearance.Options.UseForeColor) appearance.ForeColor = SystemColors.HighlightText;
			}
			if (RowStyle != null) RowStyle(this, new RowStyleEventArgs(handle, appearance));
			foreach (KeyValuePair<GridColumn, Rectangle> pair in columns)
			{
				GridColumn column = pair.Key;
				Rectangle cell = new Rectangle(pair.Value.X, row.Y, pair.Value.Width, row.Height);
				Color back = GridControl.BackColor;
				Color fore = GridControl.ForeColor;
				Font cellFont = font;
				AppearanceObject cellAppearance = new AppearanceObject();
				cellAppearance.Assign(column.AppearanceCell);
				if (appearance.Options.UseBackColor) cellAppearance.BackColor = appearance.BackColor;
				if (appearance.Options.UseForeColor) cellAppearance.ForeColor = appearance.ForeColor;
				if (appearance.Options.UseFont) cellAppearance.Font = appearance.Font;
				// Appearance.FocusedCell is never read, so the focused cell keeps the column's and
				// the row's appearance. The library paints it with FocusedCell when
				// EnableAppearanceFocusedCell is on.
				if (focused && column == FocusedColumn && fOptionsSelection.EnableAppearanceFocusedCell) cellAppearance.Combine(ref back, ref fore, ref cellFont);
				object value = GetRowCellValue(handle, column);
				RowCellCustomDrawEventArgs e = new RowCellCustomDrawEventArgs(g, cell, cellAppearance, handle, column, value, GetDisplayText(column, value));
				if (CustomDrawCell != null) CustomDrawCell(this, e);
				if (!e.Handled)
				{
					cellAppearance.Combine(ref back, ref fore, ref cellFont);
					using (SolidBrush brush = new SolidBrush(back)) g.FillRectangle(brush, cell);
					DrawCellContent(g, cell, column, value, e.DisplayText, fore, cellFont);
				}
				if (fOptionsView.ShowVertLines)
				{
					using (Pen pen = new Pen(gridLine)) g.DrawLine(pen, cell.Right - 1, cell.Top, cell.Right - 1, cell.Bottom - 1);
				}
			}
			if (fOptionsView.ShowHorzLines)
			{
				using (Pen pen = new Pen(gridLine)) g.DrawLine(pen, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
			}
			if (focused && FocusRectStyle != DrawFocusRectStyle.None && GridControl.Focused) ControlPaint.DrawFocusRectangle(g, row);
		}

		private static void DrawCellContent(Graphics g, Rectangle cell, GridColumn column, object value, string text, Color fore, Font font)
		{
			RepositoryItemCheckEdit check = column.ColumnEdit as RepositoryItemCheckEdit;
			if (check == null && column.ColumnEdit == null && value is bool) check = new RepositoryItemCheckEdit();
			if (check != null)
			{
				CheckState state = check.GetCheckState(value);
				Rectangle box = new Rectangle(cell.X + (cell.Width - 13) / 2, cell.Y + (cell.Height - 13) / 2, 13, 13);
				ControlPaint.DrawCheckBox(g, box, state == CheckState.Checked ? ButtonState.Checked | ButtonState.Flat : (state == CheckState.Indeterminate ? ButtonState.Inactive | ButtonState.Flat : ButtonState.Flat));
				return;
			}
			if (value is Image)
			{
				Image image = (Image)value;
				g.DrawImage(image, cell.X + Math.Max(0, (cell.Width - image.Width) / 2), cell.Y + Math.Max(0, (cell.Height - image.Height) / 2), Math.Min(image.Width, cell.Width), Math.Min(image.Height, cell.Height));
				return;
			}
			column.DrawCellText(g, cell, text, fore, font);
		}

		// ---- editing ----

		public BaseEdit ActiveEditor
		{
			get { return fInPlaceEditor.Editor; }
		}

		public override bool IsEditing
		{
			get { return ActiveEditor != null; }
		}

		public object EditingValue
		{
			get { return ActiveEditor == null ? null : ActiveEditor.EditValue; }
			set { if (ActiveEditor != null) ActiveEditor.EditValue = value; }
		}

		private bool CanEdit(GridColumn column)
		{
			return column != null && fOptionsBehavior.Editable && column.OptionsColumn.AllowEdit && !column.OptionsColumn.ReadOnly && !fOptionsBehavior.ReadOnly;
		}

		/// <summary>Opens the focused column's editor in the focused cell, unless ShowingEditor cancels.</summary>
		public void ShowEditor()
		{
			if (GridControl == null || ActiveEditor != null || !CanEdit(FocusedColumn)) return;
			int handle = fFocusedRowHandle;
			if (handle == GridControl.NewItemRowHandle && fNewRow == null)
			{
				AddNewRow();
				handle = fFocusedRowHandle;
				if (handle != GridControl.NewItemRowHandle) return;
			}
			if (!IsValidRowHandle(handle)) return;
			CancelEventArgs showing = new CancelEventArgs();
			if (ShowingEditor != null) ShowingEditor(this, showing);
			if (showing.Cancel) return;
			RepositoryItem item = FocusedColumn.ColumnEdit ?? new RepositoryItemTextEdit();
			CustomRowCellEditEventArgs custom = new CustomRowCellEditEventArgs(handle, FocusedColumn, item);
			if (CustomRowCellEditForEditing != null) CustomRowCellEditForEditing(this, custom);
			MakeColumnVisible(FocusedColumn);
			fEditorRowHandle = handle;
			fEditorColumn = FocusedColumn;
			BaseEdit editor = fInPlaceEditor.Show(custom.RepositoryItem ?? item, GetRowCellValue(handle, FocusedColumn), GetCellBounds(handle, FocusedColumn), GridControl, true, Editor_EditValueChanged);
			editor.KeyUp += delegate(object s, KeyEventArgs e) { if (GridControl != null) GridControl.RaiseEditorKeyUp(e); };
			editor.KeyPress += delegate(object s, KeyPressEventArgs e) { if (GridControl != null) GridControl.RaiseEditorKeyPress(e); };
			if (ShownEditor != null) ShownEditor(this, EventArgs.Empty);
		}

		private void Editor_EditValueChanged(object sender, EventArgs e)
		{
			if (CellValueChanging != null && sender == ActiveEditor) CellValueChanging(this, new CellValueChangedEventArgs(fEditorRowHandle, fEditorColumn, ActiveEditor.EditValue));
		}

		/// <summary>Writes the editor's value into its cell, if the user changed it.</summary>
		public bool PostEditor()
		{
			// This always returns true, because no ValidatingEditor step exists here. The
			// library's PostEditor returns false and keeps the editor open when the editor's value
			// fails validation.
			if (ActiveEditor == null || !ActiveEditor.IsModified) return true;
			ActiveEditor.IsModified = false;
			SetRowCellValue(fEditorRowHandle, fEditorColumn, ActiveEditor.EditValue);
			if (fEditorRowHandle == fFocusedRowHandle) fRowModified = true;
			return true;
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

		/// <summary>EditorShowMode.Click opens the editor only when the press was on the cell already focused, before the press's handlers move the focus.</summary>
		internal override void BeforeGridMouseDown(MouseEventArgs e)
		{
			GridHitInfo info = CalcHitInfo(e.Location);
			fPressOnFocusedCell = e.Button == MouseButtons.Left && info.InRowCell && info.RowHandle == fFocusedRowHandle && info.Column == FocusedColumn;
		}

		internal override void OnGridMouseDown(MouseEventArgs e)
		{
			base.OnGridMouseDown(e);
			GridHitInfo info = CalcHitInfo(e.Location);
			if (info.InColumn && e.Button == MouseButtons.Left)
			{
				ToggleSort(info.Column);
				return;
			}
			if (!info.InRow) return;
			CloseEditor();
			if ((Control.ModifierKeys & Keys.Control) != 0 && fOptionsSelection.MultiSelect && info.RowHandle >= 0)
			{
				object row = GetRow(info.RowHandle);
				if (!fSelection.Remove(row)) fSelection.Add(row);
				FocusedRowHandle = info.RowHandle;
				RaiseSelectionChanged();
				return;
			}
			if ((Control.ModifierKeys & Keys.Shift) != 0 && fOptionsSelection.MultiSelect && info.RowHandle >= 0 && fFocusedRowHandle >= 0)
			{
				int anchor = fFocusedRowHandle;
				fSelection.Clear();
				FocusedRowHandle = info.RowHandle;
				SelectRange(anchor, info.RowHandle);
				return;
			}
			bool wasFocused = info.RowHandle == fFocusedRowHandle && info.Column == FocusedColumn;
			if (e.Button == MouseButtons.Left || !IsRowSelected(info.RowHandle))
			{
				if (fOptionsSelection.MultiSelect)
				{
					fSelection.Clear();
					if (info.RowHandle >= 0) fSelection.Add(GetRow(info.RowHandle));
				}
				FocusedRowHandle = info.RowHandle;
				if (fOptionsSelection.MultiSelect) RaiseSelectionChanged();
			}
			if (info.Column != null && info.Column.OptionsColumn.AllowFocus) FocusedColumn = info.Column;
			if (e.Button != MouseButtons.Left || info.Column != FocusedColumn) return;
			EditorShowMode mode = fOptionsBehavior.EditorShowMode;
			if (mode == EditorShowMode.MouseDown || (mode == EditorShowMode.Default && (wasFocused || info.Column.ColumnEdit is RepositoryItemCheckEdit)) || (mode == EditorShowMode.MouseDownFocused && wasFocused))
			{
				ShowEditor();
				ToggleCheckEditor();
			}
		}

		internal override void OnGridMouseUp(MouseEventArgs e)
		{
			base.OnGridMouseUp(e);
			if (e.Button != MouseButtons.Left || ActiveEditor != null) return;
			GridHitInfo info = CalcHitInfo(e.Location);
			if (info.InRowCell && info.RowHandle == fFocusedRowHandle && info.Column == FocusedColumn && fOptionsBehavior.EditorShowMode == EditorShowMode.MouseUp)
			{
				ShowEditor();
				ToggleCheckEditor();
			}
		}

		internal override void OnGridClick(EventArgs e)
		{
			base.OnGridClick(e);
			if (ActiveEditor != null || fOptionsBehavior.EditorShowMode != EditorShowMode.Click || GridControl == null) return;
			GridHitInfo info = CalcHitInfo(GridControl.PointToClient(Control.MousePosition));
			if (info.InRowCell && info.Column == FocusedColumn && fPressOnFocusedCell)
			{
				ShowEditor();
				ToggleCheckEditor();
			}
		}

		private void ToggleCheckEditor()
		{
			CheckEdit check = ActiveEditor as CheckEdit;
			if (check != null) check.Toggle();
		}

		private void ToggleSort(GridColumn column)
		{
			if (column == null || column.OptionsColumn.AllowSort == DefaultBoolean.False || !fOptionsCustomization.AllowSort) return;
			CloseEditor();
			ColumnSortOrder order = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
			// A header click always makes the column the only sort key, switching between
			// Ascending and Descending. In the library, Shift+click adds the column to the
			// existing sort and Ctrl+click removes it.
			fSortInfo.ClearAndAddRange(new GridColumnSortInfo[] { new GridColumnSortInfo(column, order) });
		}

		internal override void OnGridKeyDown(KeyEventArgs e)
		{
			base.OnGridKeyDown(e);
			if (e.Handled) return;
			// Page Up and Page Down, which scroll a page in the library, are left unhandled here.
			// Enter always opens the editor, even when OptionsNavigation.EnterMoveNextColumn is
			// set, although the library then moves to the next column instead.
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
					MoveFocusedRow(e.KeyCode == Keys.Up ? -1 : 1);
					e.Handled = true;
					break;
				case Keys.Home:
					MoveFirst();
					e.Handled = true;
					break;
				case Keys.End:
					MoveLast();
					e.Handled = true;
					break;
				case Keys.Left:
				case Keys.Right:
					MoveFocusedColumn(e.KeyCode == Keys.Left ? -1 : 1);
					e.Handled = true;
					break;
				case Keys.Enter:
				case Keys.F2:
					ShowEditor();
					e.Handled = true;
					break;
			}
		}

		/// <summary>A character typed on the focused cell, unhandled by KeyPress, opens its editor with that character in it, as in the library.</summary>
		internal override void OnGridKeyPress(KeyPressEventArgs e)
		{
			base.OnGridKeyPress(e);
			if (e.Handled || char.IsControl(e.KeyChar) || IsEditing) return;
			ShowEditor();
			TextEdit text = ActiveEditor as TextEdit;
			if (text != null) text.SelectedText = e.KeyChar.ToString();
		}

		/// <summary>Moves the focus a row up or down; with multiple selection, as in the library, the row moved to becomes the selection.</summary>
		private void MoveFocusedRow(int step)
		{
			int previous = fFocusedRowHandle;
			if (step < 0 && fFocusedRowHandle > 0) FocusedRowHandle = fFocusedRowHandle - 1;
			else if (step < 0 && fFocusedRowHandle == 0 && ShowNewItemRowTop) FocusedRowHandle = GridControl.NewItemRowHandle;
			else if (step > 0 && fFocusedRowHandle == GridControl.NewItemRowHandle) FocusedRowHandle = 0;
			else if (step > 0 && fFocusedRowHandle < fRows.Count - 1) FocusedRowHandle = fFocusedRowHandle + 1;
			if (!fOptionsSelection.MultiSelect || fFocusedRowHandle == previous) return;
			fSelection.Clear();
			if (fFocusedRowHandle >= 0) fSelection.Add(GetRow(fFocusedRowHandle));
			RaiseSelectionChanged();
		}

		/// <summary>The next column in the step's direction that can take the focus, or null.</summary>
		private GridColumn NextFocusableColumn(int step)
		{
			List<GridColumn> visible = VisibleColumns;
			for (int i = visible.IndexOf(FocusedColumn) + step; i >= 0 && i < visible.Count; i += step)
			{
				if (visible[i].OptionsColumn.AllowFocus) return visible[i];
			}
			return null;
		}

		private void MoveFocusedColumn(int step)
		{
			GridColumn next = NextFocusableColumn(step);
			if (next == null) return;
			FocusedColumn = next;
			MakeColumnVisible(next);
		}

		/// <summary>
		/// While a cell is edited, moves to the next focusable column in the step's direction and
		/// opens its editor, as Tab does in the library; false when there is none.
		/// </summary>
		internal bool MoveEditorColumn(int step)
		{
			if (GridControl == null || NextFocusableColumn(step) == null) return false;
			// Focus goes back to the grid first: the editor's leave closes it, and focus stays in the grid.
			GridControl.Focus();
			CloseEditor();
			MoveFocusedColumn(step);
			ShowEditor();
			return true;
		}

		/// <summary>
		/// A key that the editor has no use for moves in the view, as in the library: Up and Down to
		/// the row above or below (which ends the edit of the new row), Left and Right past the ends
		/// of the text to the next column, whose editor opens.
		/// </summary>
		private bool NavigateFromEditor(Keys key)
		{
			TextEdit text = ActiveEditor as TextEdit;
			if (text == null || text is PopupBaseEdit || GridControl == null) return false;
			if (key == Keys.Up || key == Keys.Down)
			{
				GridControl.Focus();
				CloseEditor();
				MoveFocusedRow(key == Keys.Up ? -1 : 1);
				return true;
			}
			bool atEnd = text.SelectionLength == 0 && text.SelectionStart == (key == Keys.Left ? 0 : text.Text.Length);
			return (key == Keys.Left || key == Keys.Right) && atEnd && MoveEditorColumn(key == Keys.Left ? -1 : 1);
		}

		internal override void OnGridLostFocus(EventArgs e)
		{
			if (GridControl != null && GridControl.ContainsFocus) return;
			base.OnGridLostFocus(e);
		}

		/// <summary>Focus left the grid and its editor: the edited row is ended.</summary>
		internal override void OnGridLeave()
		{
			CloseEditor();
			UpdateCurrentRow();
		}

		public override void BeginInit()
		{
			fColumns.BeginInit();
		}

		public override void EndInit()
		{
			if (fColumns.EndInit()) LayoutChanged();
		}

		// ---- customization and layout ----

		/// <summary>Shows a small window that lists the columns; checking one shows it.</summary>
		public void ColumnsCustomization()
		{
			DestroyCustomization();
			fCustomization = fColumns.ShowCustomizationForm(GridControl == null ? null : GridControl.FindForm());
		}

		public void DestroyCustomization()
		{
			if (fCustomization != null) fCustomization.Close();
			fCustomization = null;
		}

		public Form CustomizationForm
		{
			get { return fCustomization; }
		}

		/// <summary>Saves each column's visibility, place, width and sort order under the registry key.</summary>
		public void SaveLayoutToRegistry(string path)
		{
			using (RegistryKey key = GridColumnCollection.OpenLayoutKey(path, true))
			{
				if (key == null) return;
				foreach (GridColumn column in fColumns)
				{
					key.SetValue(column.LayoutName, string.Format("{0};{1};{2};{3}", column.VisibleIndex, column.Width, (int)column.SortOrder, column.SortIndex));
				}
			}
		}

		public void RestoreLayoutFromRegistry(string path)
		{
			using (RegistryKey key = GridColumnCollection.OpenLayoutKey(path, false))
			{
				if (key == null) return;
				List<KeyValuePair<int, GridColumn>> visible = new List<KeyValuePair<int, GridColumn>>();
				List<KeyValuePair<int, GridColumnSortInfo>> sorts = new List<KeyValuePair<int, GridColumnSortInfo>>();
				foreach (GridColumn column in fColumns)
				{
					string text = key.GetValue(column.LayoutName) as string;
					if (text == null) continue;
					string[] parts = text.Split(';');
					int visibleIndex, width, sortOrder, sortIndex;
					if (parts.Length < 4 || !int.TryParse(parts[0], out visibleIndex) || !int.TryParse(parts[1], out width) || !int.TryParse(parts[2], out sortOrder) || !int.TryParse(parts[3], out sortIndex)) continue;
					column.Width = width;
					column.Visible = false;
					if (visibleIndex >= 0) visible.Add(new KeyValuePair<int, GridColumn>(visibleIndex, column));
					if (sortOrder != 0) sorts.Add(new KeyValuePair<int, GridColumnSortInfo>(sortIndex, new GridColumnSortInfo(column, (ColumnSortOrder)sortOrder)));
				}
				visible.Sort(delegate(KeyValuePair<int, GridColumn> a, KeyValuePair<int, GridColumn> b) { return a.Key.CompareTo(b.Key); });
				foreach (KeyValuePair<int, GridColumn> pair in visible) pair.Value.VisibleIndex = pair.Key;
				if (sorts.Count > 0)
				{
					sorts.Sort(delegate(KeyValuePair<int, GridColumnSortInfo> a, KeyValuePair<int, GridColumnSortInfo> b) { return a.Key.CompareTo(b.Key); });
					List<GridColumnSortInfo> infos = new List<GridColumnSortInfo>();
					foreach (KeyValuePair<int, GridColumnSortInfo> pair in sorts) infos.Add(pair.Value);
					fSortInfo.ClearAndAddRange(infos.ToArray());
				}
			}
		}
	}

	public class GridViewAppearances
	{
		public GridViewAppearances()
		{
			Row = new AppearanceObject();
			Empty = new AppearanceObject();
			FocusedRow = new AppearanceObject();
			FocusedCell = new AppearanceObject();
			SelectedRow = new AppearanceObject();
			HideSelectionRow = new AppearanceObject();
			HeaderPanel = new AppearanceObject();
			ColumnFilterButton = new AppearanceObject();
			ColumnFilterButtonActive = new AppearanceObject();
			VertLine = new AppearanceObject();
			HorzLine = new AppearanceObject();
			EvenRow = new AppearanceObject();
			OddRow = new AppearanceObject();
			GroupRow = new AppearanceObject();
			GroupPanel = new AppearanceObject();
			FooterPanel = new AppearanceObject();
			Preview = new AppearanceObject();
		}

		public AppearanceObject Row { get; private set; }
		public AppearanceObject Empty { get; private set; }
		public AppearanceObject FocusedRow { get; private set; }
		public AppearanceObject FocusedCell { get; private set; }
		public AppearanceObject SelectedRow { get; private set; }
		public AppearanceObject HideSelectionRow { get; private set; }
		public AppearanceObject HeaderPanel { get; private set; }
		public AppearanceObject ColumnFilterButton { get; private set; }
		public AppearanceObject ColumnFilterButtonActive { get; private set; }
		public AppearanceObject VertLine { get; private set; }
		public AppearanceObject HorzLine { get; private set; }
		public AppearanceObject EvenRow { get; private set; }
		public AppearanceObject OddRow { get; private set; }
		public AppearanceObject GroupRow { get; private set; }
		public AppearanceObject GroupPanel { get; private set; }
		public AppearanceObject FooterPanel { get; private set; }
		public AppearanceObject Preview { get; private set; }
	}

	public class GridOptionsView
	{
		public GridOptionsView()
		{
			ShowGroupPanel = true;
			ShowIndicator = true;
			ColumnAutoWidth = true;
			ShowVertLines = true;
			ShowHorzLines = true;
			ShowColumnHeaders = true;
			ShowDetailButtons = true;
		}

		public bool ShowGroupPanel { get; set; }
		public bool ShowIndicator { get; set; }
		public bool ColumnAutoWidth { get; set; }
		public bool ShowVertLines { get; set; }
		public bool ShowHorzLines { get; set; }
		public bool ShowColumnHeaders { get; set; }
		public bool ShowDetailButtons { get; set; }
		public bool ShowFooter { get; set; }
		public bool ShowAutoFilterRow { get; set; }
		public bool EnableAppearanceEvenRow { get; set; }
		public bool EnableAppearanceOddRow { get; set; }
		public NewItemRowPosition NewItemRowPosition { get; set; }
	}

	public class GridOptionsSelection
	{
		public GridOptionsSelection()
		{
			EnableAppearanceFocusedRow = true;
			EnableAppearanceFocusedCell = true;
			EnableAppearanceHideSelection = true;
			UseIndicatorForSelection = true;
		}

		public bool MultiSelect { get; set; }
		public bool EnableAppearanceFocusedRow { get; set; }
		public bool EnableAppearanceFocusedCell { get; set; }
		public bool EnableAppearanceHideSelection { get; set; }
		public bool UseIndicatorForSelection { get; set; }
		public bool InvertSelection { get; set; }
	}

	public class GridOptionsBehavior
	{
		public GridOptionsBehavior()
		{
			Editable = true;
			AutoUpdateTotalSummary = true;
			KeepFocusedRowOnUpdate = true;
		}

		public bool Editable { get; set; }
		public bool ReadOnly { get; set; }
		public EditorShowMode EditorShowMode { get; set; }
		public bool AutoUpdateTotalSummary { get; set; }
		public bool KeepFocusedRowOnUpdate { get; set; }
		public bool KeepGroupExpandedOnSorting { get; set; }
		public bool FocusLeaveOnTab { get; set; }
		public bool AllowIncrementalSearch { get; set; }
		public bool ImmediateUpdateRowPosition { get; set; }
	}

	public class GridOptionsCustomization
	{
		public GridOptionsCustomization()
		{
			AllowGroup = true;
			AllowFilter = true;
			AllowSort = true;
			AllowColumnMoving = true;
			AllowColumnResizing = true;
		}

		public bool AllowGroup { get; set; }
		public bool AllowFilter { get; set; }
		public bool AllowSort { get; set; }
		public bool AllowColumnMoving { get; set; }
		public bool AllowColumnResizing { get; set; }
	}

	public class GridOptionsHint
	{
		public bool ShowCellHints { get; set; }
		public bool ShowColumnHeaderHints { get; set; }
	}

	public class OptionsColumnLayout
	{
		public bool RemoveOldColumns { get; set; }
		public bool AddNewColumns { get; set; }
		public bool StoreAppearance { get; set; }
		public bool StoreLayout { get; set; }
	}

	public class GridOptionsLayout
	{
		private OptionsColumnLayout fColumns = new OptionsColumnLayout();

		public OptionsColumnLayout Columns
		{
			get { return fColumns; }
		}

		public bool StoreAllOptions { get; set; }
		public bool StoreAppearance { get; set; }
		public bool StoreDataSettings { get; set; }
		public bool StoreVisualOptions { get; set; }
	}

	public class GridOptionsMenu
	{
		public bool EnableColumnMenu { get; set; }
		public bool EnableFooterMenu { get; set; }
		public bool EnableGroupPanelMenu { get; set; }
	}

	public class GridOptionsNavigation
	{
		public bool AutoFocusNewRow { get; set; }
		public bool EnterMoveNextColumn { get; set; }
		public bool AutoMoveRowFocus { get; set; }
	}

	public class GridOptionsFilter
	{
		public bool AllowMRUFilterList { get; set; }
		public bool AllowFilterEditor { get; set; }
		public bool AllowColumnMRUFilterList { get; set; }
	}
}
