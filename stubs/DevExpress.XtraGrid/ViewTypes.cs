/*
 * Stand-in for the event arguments, delegates, enums and hit information of the DevExpress grid
 * views (DevExpress.XtraGrid.Views.Base, .Views.Grid and .Views.Grid.ViewInfo).
 */
using System;
using System.Drawing;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
	public enum ScrollVisibility
	{
		Never,
		Always,
		Auto
	}

	public enum ShowButtonModeEnum
	{
		Default,
		ShowAlways,
		ShowForFocusedRow,
		ShowForFocusedCell,
		ShowOnlyInEditor
	}

	public class FocusedRowChangedEventArgs : EventArgs
	{
		public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
		{
			PrevFocusedRowHandle = prevFocusedRowHandle;
			FocusedRowHandle = focusedRowHandle;
		}

		public int PrevFocusedRowHandle { get; private set; }
		public int FocusedRowHandle { get; private set; }
	}

	public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

	public class CellValueChangedEventArgs : EventArgs
	{
		public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
		{
			RowHandle = rowHandle;
			Column = column;
			Value = value;
		}

		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public object Value { get; private set; }
	}

	public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

	public class RowObjectEventArgs : EventArgs
	{
		public RowObjectEventArgs(int rowHandle, object row)
		{
			RowHandle = rowHandle;
			Row = row;
		}

		public int RowHandle { get; private set; }
		public object Row { get; private set; }
	}

	public delegate void RowObjectEventHandler(object sender, RowObjectEventArgs e);

	public class CustomColumnSortEventArgs : EventArgs
	{
		public CustomColumnSortEventArgs(GridColumn column, object value1, object value2, int listSourceRowIndex1, int listSourceRowIndex2, int rowHandle1, int rowHandle2, ColumnSortOrder sortOrder)
		{
			RowHandle1 = rowHandle1;
			RowHandle2 = rowHandle2;
			Column = column;
			Value1 = value1;
			Value2 = value2;
			ListSourceRowIndex1 = listSourceRowIndex1;
			ListSourceRowIndex2 = listSourceRowIndex2;
			SortOrder = sortOrder;
		}

		public GridColumn Column { get; private set; }
		public object Value1 { get; private set; }
		public object Value2 { get; private set; }
		public int ListSourceRowIndex1 { get; private set; }
		public int ListSourceRowIndex2 { get; private set; }

		/// <summary>The handles the two rows have while the view sorts; GetRowCellValue reads them.</summary>
		public int RowHandle1 { get; private set; }
		public int RowHandle2 { get; private set; }
		public ColumnSortOrder SortOrder { get; private set; }
		public int Result { get; set; }
		public bool Handled { get; set; }
	}

	public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

	/// <summary>
	/// Unlike the library's arguments, these carry no Cache (GraphicsCache), so a handler here can
	/// draw only through Graphics.
	/// </summary>
	public class RowCellCustomDrawEventArgs : EventArgs
	{
		public RowCellCustomDrawEventArgs(Graphics graphics, Rectangle bounds, AppearanceObject appearance, int rowHandle, GridColumn column, object cellValue, string displayText)
		{
			Graphics = graphics;
			Bounds = bounds;
			Appearance = appearance;
			RowHandle = rowHandle;
			Column = column;
			CellValue = cellValue;
			DisplayText = displayText;
		}

		public Graphics Graphics { get; private set; }
		public Rectangle Bounds { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public object CellValue { get; private set; }
		public string DisplayText { get; set; }
		public bool Handled { get; set; }
	}

	public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public enum NewItemRowPosition
	{
		None,
		Top,
		Bottom
	}

	public enum DrawFocusRectStyle
	{
		None,
		CellFocus,
		RowFocus,
		RowFullFocus
	}

	public class InitNewRowEventArgs : EventArgs
	{
		public InitNewRowEventArgs(int rowHandle)
		{
			RowHandle = rowHandle;
		}

		public int RowHandle { get; private set; }
	}

	public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

	public class RowStyleEventArgs : EventArgs
	{
		public RowStyleEventArgs(int rowHandle, AppearanceObject appearance)
		{
			RowHandle = rowHandle;
			Appearance = appearance;
		}

		public int RowHandle { get; private set; }
		public AppearanceObject Appearance { get; private set; }
	}

	public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

	public class CustomRowCellEditEventArgs : EventArgs
	{
		public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem repositoryItem)
		{
			RowHandle = rowHandle;
			Column = column;
			RepositoryItem = repositoryItem;
		}

		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public RepositoryItem RepositoryItem { get; set; }
	}

	public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
	/// <summary>
	/// The library's GridHitTest has many more kinds than these, such as GroupPanel and HScrollBar,
	/// so the numbers behind these names need not match the library's.
	/// </summary>
	public enum GridHitTest
	{
		None,
		Column,
		ColumnEdge,
		ColumnButton,
		EmptyRow,
		EmptyArea,
		Row,
		RowCell,
		RowIndicator,
		Footer,
		VScrollBar
	}

	public class GridHitInfo
	{
		public GridHitInfo()
		{
			HitTest = GridHitTest.None;
			RowHandle = GridControl.InvalidRowHandle;
		}

		public GridHitTest HitTest { get; set; }
		public int RowHandle { get; set; }
		public GridColumn Column { get; internal set; }
		public Point HitPoint { get; internal set; }

		public bool InRow
		{
			get { return HitTest == GridHitTest.Row || HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator; }
		}

		public bool InRowCell
		{
			get { return HitTest == GridHitTest.RowCell; }
		}

		public bool InColumn
		{
			get { return HitTest == GridHitTest.Column || HitTest == GridHitTest.ColumnEdge || HitTest == GridHitTest.ColumnButton; }
		}

		public bool IsValid
		{
			get { return HitTest != GridHitTest.None; }
		}
	}
}
