/*
 * Stand-in for DevExpress.XtraGrid.GridControl: the Windows Forms control that shows a grid view.
 * It owns the views, the repository items and the data source, passes paint, mouse and key input
 * to its main view and hosts the view's in-place editor and the bars that scroll its rows and
 * columns. The special row handles are the numbers the callers write: -999999 invalid, -999998
 * the new-item row, -999997 the auto-filter row.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
	public class GridControl : EditorContainerControl, ISupportInitialize
	{
		public const int InvalidRowHandle = -999999;
		public const int NewItemRowHandle = -999998;
		public const int AutoFilterRowHandle = -999997;

		private ViewCollection fViews = new ViewCollection();
		private RepositoryItemCollection fRepositoryItems = new RepositoryItemCollection();
		private ControlNavigator fNavigator = new ControlNavigator();
		private BaseView fMainView;
		private object fDataSource;
		private string fDataMember = "";
		private int fUpdateCount;
		private HScrollBar fHScrollBar = new HScrollBar();

		public GridControl()
		{
			ScrollBar.ValueChanged += delegate { if (fMainView is GridView) ((GridView)fMainView).TopRowIndex = ScrollBar.Value; };
			fHScrollBar.Dock = DockStyle.Bottom;
			fHScrollBar.Visible = false;
			fHScrollBar.ValueChanged += delegate { if (fMainView is GridView) ((GridView)fMainView).LeftCoord = fHScrollBar.Value; };
			Controls.Add(fHScrollBar);
		}

		/// <summary>The bar that scrolls the columns when they are wider than the grid.</summary>
		internal HScrollBar HScrollBar
		{
			get { return fHScrollBar; }
		}

		public BaseView MainView
		{
			get { return fMainView; }
			set
			{
				fMainView = value;
				if (value != null)
				{
					if (!fViews.Contains(value)) fViews.Add(value);
					value.AttachGrid(this);
					value.SetDataSource(fDataSource, fDataMember);
				}
				Invalidate();
			}
		}

		public ViewCollection Views
		{
			get { return fViews; }
		}

		public ViewCollection ViewCollection
		{
			get { return fViews; }
		}

		public RepositoryItemCollection RepositoryItems
		{
			get { return fRepositoryItems; }
		}

		public ControlNavigator EmbeddedNavigator
		{
			get { return fNavigator; }
		}

		/// <summary>
		/// This is only stored, and the stub never shows a navigator. When it is true, the library
		/// docks the embedded navigator below the grid's rows.
		/// </summary>
		public bool UseEmbeddedNavigator { get; set; }

		public object DataSource
		{
			get { return fDataSource; }
			set
			{
				fDataSource = value;
				if (fMainView != null) fMainView.SetDataSource(value, fDataMember);
			}
		}

		public string DataMember
		{
			get { return fDataMember; }
			set
			{
				fDataMember = value ?? "";
				if (fMainView != null) fMainView.SetDataSource(fDataSource, fDataMember);
			}
		}

		public GridView FocusedView
		{
			// Here this is always the main view, typed GridView. The library's FocusedView is a
			// BaseView and can be a detail view that holds the focus.
			get { return fMainView as GridView; }
		}

		public void BeginUpdate()
		{
			fUpdateCount++;
		}

		public void EndUpdate()
		{
			if (fUpdateCount > 0) fUpdateCount--;
			if (fUpdateCount == 0) Invalidate();
		}

		public bool IsUpdating
		{
			get { return fUpdateCount > 0; }
		}

		public void RefreshDataSource()
		{
			if (fMainView != null) fMainView.SetDataSource(fDataSource, fDataMember);
		}

		/// <summary>
		/// This does nothing in the stub. The library's ForceInitialize completes the control's
		/// initialization at once, so its views, columns and data are ready before the control is
		/// first shown.
		/// </summary>
		public void ForceInitialize()
		{
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			if (fMainView == null && fViews.Count > 0) MainView = fViews[0];
		}

		public event KeyEventHandler EditorKeyDown;
		public event KeyEventHandler EditorKeyUp;
		public event KeyPressEventHandler EditorKeyPress;

		internal void RaiseEditorKeyDown(KeyEventArgs e)
		{
			if (EditorKeyDown != null) EditorKeyDown(this, e);
		}

		internal void RaiseEditorKeyUp(KeyEventArgs e)
		{
			if (EditorKeyUp != null) EditorKeyUp(this, e);
		}

		internal void RaiseEditorKeyPress(KeyPressEventArgs e)
		{
			if (EditorKeyPress != null) EditorKeyPress(this, e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (fMainView != null && fUpdateCount == 0) fMainView.Draw(e.Graphics);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused && (fMainView == null || !fMainView.IsEditing)) Focus();
			if (fMainView != null) fMainView.BeforeGridMouseDown(e);
			base.OnMouseDown(e);
			if (fMainView != null) fMainView.OnGridMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (fMainView != null) fMainView.OnGridMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (fMainView != null) fMainView.OnGridMouseMove(e);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (fMainView != null) fMainView.OnGridClick(e);
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			if (fMainView != null) fMainView.OnGridDoubleClick(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (fMainView is GridView) ((GridView)fMainView).TopRowIndex -= Math.Sign(e.Delta) * 3;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (fMainView != null && !e.Handled) fMainView.OnGridKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (fMainView != null) fMainView.OnGridKeyUp(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (fMainView != null) fMainView.OnGridKeyPress(e);
		}

		/// <summary>Typed characters are the grid's input (they open the focused cell's editor), not menu or dialog mnemonics.</summary>
		protected override bool IsInputChar(char charCode)
		{
			return !char.IsControl(charCode) || base.IsInputChar(charCode);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (fMainView != null) fMainView.OnGridGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			if (fMainView != null) fMainView.OnGridLostFocus(e);
			Invalidate();
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			if (fMainView != null) fMainView.OnGridLeave();
		}

		/// <summary>Tab while a cell is edited moves the editor to the next (with Shift the previous) column, as in the library.</summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			GridView view = fMainView as GridView;
			if ((keyData & ~Keys.Shift) == Keys.Tab && view != null && view.IsEditing && view.MoveEditorColumn((keyData & Keys.Shift) != 0 ? -1 : 1)) return true;
			return base.ProcessDialogKey(keyData);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (fMainView is GridView) ((GridView)fMainView).LayoutChanged();
		}
	}

	public class ViewCollection : CollectionBase
	{
		public BaseView this[int index]
		{
			get { return (BaseView)List[index]; }
		}

		public int Add(BaseView view)
		{
			return List.Add(view);
		}

		public void AddRange(BaseView[] views)
		{
			foreach (BaseView view in views)
			{
				if (!List.Contains(view)) List.Add(view);
			}
		}

		public bool Contains(BaseView view)
		{
			return List.Contains(view);
		}
	}

	public class RepositoryItemCollection : CollectionBase
	{
		public RepositoryItem this[int index]
		{
			get { return (RepositoryItem)List[index]; }
		}

		public int Add(RepositoryItem item)
		{
			return List.Add(item);
		}

		public void AddRange(RepositoryItem[] items)
		{
			foreach (RepositoryItem item in items) List.Add(item);
		}
	}

	/// <summary>The grid's record navigator; only its settings are kept.</summary>
	public class ControlNavigator
	{
		public string Name { get; set; }
		public bool Visible { get; set; }
	}
}
