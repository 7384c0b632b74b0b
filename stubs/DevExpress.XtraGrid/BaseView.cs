/*
 * Stand-in for DevExpress.XtraGrid.Views.Base.BaseView: what every view of a GridControl has, its
 * grid, name and the mouse, key and focus events that it raises from its grid's input.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;

namespace DevExpress.XtraGrid.Views.Base
{
	public abstract class BaseView : Component, ISupportInitialize
	{
		private GridControl fGridControl;

		public string Name { get; set; }
		public BorderStyles BorderStyle { get; set; }
		public TabHeaderLocation DetailTabHeaderLocation { get; set; }
		public string ViewCaption { get; set; }
		public object Tag { get; set; }

		public GridControl GridControl
		{
			get { return fGridControl; }
			set
			{
				fGridControl = value;
				if (value != null && value.MainView == null) value.MainView = this;
			}
		}

		internal void AttachGrid(GridControl grid)
		{
			fGridControl = grid;
		}

		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseUp;
		public event MouseEventHandler MouseMove;
		public event EventHandler Click;
		public event EventHandler DoubleClick;
		public event KeyEventHandler KeyDown;
		public event KeyEventHandler KeyUp;
		public event KeyPressEventHandler KeyPress;
		public event EventHandler GotFocus;
		public event EventHandler LostFocus;

		public abstract bool IsEditing { get; }
		public abstract int RowCount { get; }
		public abstract object GetRow(int rowHandle);
		internal abstract void SetDataSource(object dataSource, string dataMember);
		internal abstract void Draw(Graphics graphics);

		/// <summary>A press on the grid, before its MouseDown handlers run.</summary>
		internal virtual void BeforeGridMouseDown(MouseEventArgs e)
		{
		}

		internal virtual void OnGridMouseDown(MouseEventArgs e)
		{
			if (MouseDown != null) MouseDown(this, e);
		}

		internal virtual void OnGridMouseUp(MouseEventArgs e)
		{
			if (MouseUp != null) MouseUp(this, e);
		}

		internal virtual void OnGridMouseMove(MouseEventArgs e)
		{
			if (MouseMove != null) MouseMove(this, e);
		}

		internal virtual void OnGridClick(EventArgs e)
		{
			if (Click != null) Click(this, e);
		}

		internal virtual void OnGridDoubleClick(EventArgs e)
		{
			if (DoubleClick != null) DoubleClick(this, e);
		}

		internal virtual void OnGridKeyDown(KeyEventArgs e)
		{
			if (KeyDown != null) KeyDown(this, e);
		}

		internal virtual void OnGridKeyUp(KeyEventArgs e)
		{
			if (KeyUp != null) KeyUp(this, e);
		}

		internal virtual void OnGridKeyPress(KeyPressEventArgs e)
		{
			if (KeyPress != null) KeyPress(this, e);
		}

		internal virtual void OnGridGotFocus(EventArgs e)
		{
			if (GotFocus != null) GotFocus(this, e);
		}

		internal virtual void OnGridLostFocus(EventArgs e)
		{
			if (LostFocus != null) LostFocus(this, e);
		}

		internal virtual void OnGridLeave()
		{
		}

		/// <summary>
		/// Only repaints the grid here, while the library's LayoutChanged also recalculates the
		/// view's layout before painting.
		/// </summary>
		public virtual void LayoutChanged()
		{
			if (fGridControl != null) fGridControl.Invalidate();
		}

		public void Invalidate()
		{
			if (fGridControl != null) fGridControl.Invalidate();
		}

		public void Focus()
		{
			if (fGridControl != null) fGridControl.Focus();
		}

		public bool IsFocusedView
		{
			get { return fGridControl != null && fGridControl.ContainsFocus; }
		}

		public virtual void BeginInit()
		{
		}

		public virtual void EndInit()
		{
		}
	}
}
