/*
 * The grid view's logic that the task grids of 001, 010 and 012 rest on: row handles in the
 * custom sort order over a bound DataTable, the new-item row, selection and deletion, and the
 * layout kept in the registry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Microsoft.Win32;
using Xunit;

namespace Stubs.Tests
{
	/// <summary>
	/// Exercises the stub grid through the same calls the day grids make: row handles that follow a
	/// custom sort, the new-item row, focus and selection, hit tests and a layout kept in the
	/// registry.
	/// </summary>
	public class GridViewTests
	{
		/// <summary>
		/// Builds a grid whose Rank column sorts through its own handler, and binds the table only
		/// after the columns, handler and sort are set; rank is handed back for tests that set its
		/// width or check its index.
		/// </summary>
		private static GridView MakeView(DataTable table, out GridColumn rank)
		{
			GridControl grid = new GridControl();
			GridView view = new GridView();
			grid.MainView = view;
			rank = new GridColumn();
			rank.FieldName = "Rank";
			rank.Name = "Rank";
			rank.Visible = true;
			rank.SortMode = ColumnSortMode.Custom;
			GridColumn subject = new GridColumn();
			subject.FieldName = "Subject";
			subject.Name = "Subject";
			subject.Visible = true;
			view.Columns.AddRange(new GridColumn[] { rank, subject });
			// As the day grids do: compare the ranks by number, reading them through the row handles.
			view.CustomColumnSort += delegate(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnSortEventArgs e)
			{
				// Ranks are strings, so a text sort would give "10", "100", "9"; parsing them
				// gives 9, 10, 100. int.Parse throws on a rank that is not a number.
				e.Result = int.Parse((string)view.GetRowCellValue(e.RowHandle1, "Rank")).CompareTo(int.Parse((string)view.GetRowCellValue(e.RowHandle2, "Rank")));
				e.Handled = true;
			};
			view.SortInfo.AddRange(new GridColumnSortInfo[] { new GridColumnSortInfo(rank, ColumnSortOrder.Ascending) });
			grid.DataSource = table;
			return view;
		}

		/// <summary>
		/// Rows go in as 10, 9, 100, so that table order, text order and numeric order all differ.
		/// </summary>
		private static DataTable MakeTable()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Rank", typeof(string));
			table.Columns.Add("Subject", typeof(string));
			table.Rows.Add("10", "ten");
			table.Rows.Add("9", "nine");
			table.Rows.Add("100", "hundred");
			return table;
		}

		[Fact]
		public void RowHandlesFollowCustomSortAndNewRowsJoinIt()
		{
			GridColumn rank;
			DataTable table = MakeTable();
			GridView view = MakeView(table, out rank);
			// Handle 0 is the "9" row, which is table row 1: handles follow the sort, not the
			// table.
			Assert.Equal(new[] { "nine", "ten", "hundred" }, new[] { view.GetRowCellDisplayText(0, "Subject"), view.GetRowCellDisplayText(1, "Subject"), view.GetRowCellDisplayText(2, "Subject") });
			Assert.Same(table.Rows[1], view.GetDataRow(0));

			List<string> events = new List<string>();
			// InitNewRow gives the new row rank 50, which sorts between 10 and 100, so once
			// committed it takes handle 2.
			view.InitNewRow += delegate(object sender, InitNewRowEventArgs e) { events.Add("init " + e.RowHandle); view.SetRowCellValue(e.RowHandle, rank, "50"); };
			view.RowUpdated += delegate(object sender, DevExpress.XtraGrid.Views.Base.RowObjectEventArgs e) { events.Add("updated " + e.RowHandle); };
			view.AddNewRow();
			Assert.Equal(-999998, view.FocusedRowHandle);
			view.SetRowCellValue(GridControl.NewItemRowHandle, "Subject", "fifty");
			// Until UpdateCurrentRow commits it, the new-item row is not counted among the rows.
			Assert.Equal(3, view.RowCount);
			view.UpdateCurrentRow();
			Assert.Equal(4, table.Rows.Count);
			Assert.Equal(4, view.RowCount);
			Assert.Equal("fifty", view.GetRowCellValue(2, "Subject"));
			Assert.Equal(2, view.FocusedRowHandle);
			// The init event names the new-item handle, while the updated event names the row's
			// sorted handle.
			Assert.Equal(new[] { "init -999998", "updated 2" }, events.ToArray());
		}

		[Fact]
		public void SelectionDeletionAndHitTestsUseCurrentHandles()
		{
			GridColumn rank;
			DataTable table = MakeTable();
			GridView view = MakeView(table, out rank);
			view.GridControl.Size = new System.Drawing.Size(200, 200);
			int[] focus = null;
			view.FocusedRowChanged += delegate(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e) { focus = new[] { e.PrevFocusedRowHandle, e.FocusedRowHandle }; };
			// Focus starts on handle 0. With single selection, the selected row follows focus.
			view.FocusedRowHandle = 2;
			Assert.Equal(new[] { 0, 2 }, focus);
			Assert.Equal(new[] { 2 }, view.GetSelectedRows());

			view.OptionsSelection.MultiSelect = true;
			view.ClearSelection();
			view.SelectRange(0, 1);
			Assert.Equal(new[] { 0, 1 }, view.GetSelectedRows());
			// Deleting nine and ten leaves hundred, now at handle 0.
			view.DeleteSelectedRows();
			Assert.Equal(1, view.RowCount);
			Assert.Equal("hundred", view.GetRowCellValue(0, "Subject"));

			// Below the last row the hit is the empty area with the invalid handle the callers test for.
			DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo below = view.CalcHitInfo(10, 150);
			Assert.Equal(DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.EmptyRow, below.HitTest);
			Assert.Equal(-999999, below.RowHandle);
			// y 25 falls in the one remaining row, and x 10 falls in its first column, Rank.
			DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo cell = view.CalcHitInfo(10, 25);
			Assert.True(cell.InRow);
			Assert.Equal(0, cell.RowHandle);
			Assert.Same(rank, cell.Column);
		}

		[Fact]
		public void LayoutRoundTripsThroughTheRegistry()
		{
			// A fresh key per run keeps layouts from earlier runs out of this test.
			string key = "Software\\NordeRixStubsTests\\Layout" + Guid.NewGuid().ToString("N");
			try
			{
				GridColumn rank;
				GridView saved = MakeView(MakeTable(), out rank);
				rank.Width = 33;
				// Moving Subject first pushes Rank to index 1, which the restore must bring back.
				saved.Columns["Subject"].VisibleIndex = 0;
				saved.SaveLayoutToRegistry("HKEY_CURRENT_USER\\" + key);

				GridView restored = MakeView(MakeTable(), out rank);
				restored.RestoreLayoutFromRegistry("HKEY_CURRENT_USER\\" + key);
				Assert.Equal(33, rank.Width);
				Assert.Equal(0, restored.Columns["Subject"].VisibleIndex);
				Assert.Equal(1, rank.VisibleIndex);
				Assert.Equal(ColumnSortOrder.Ascending, rank.SortOrder);
			}
			finally
			{
				// Deletes the whole parent key; false keeps it from throwing when nothing was
				// written.
				Registry.CurrentUser.DeleteSubKeyTree("Software\\NordeRixStubsTests", false);
			}
		}
	}
}
