/*
 * What the grid's and the tree list's columns share (the DevExpress.XtraGrid and
 * DevExpress.XtraTreeList stand-ins build on it): a column names its field, caption, width, place
 * among the visible columns and in-place editor. Its collection finds columns by field name or name,
 * keeps the visible order (set in any order while a designer initializes), lays the visible columns
 * out across a width, finds the column under a point, shows the customization window and opens the
 * registry key of a saved layout. The control base is the double-buffered control both draw on,
 * with a vertical scroll bar on the right, taking the arrow keys and Enter as input. The in-place
 * editor opens a repository item's editor over a cell and closes it on Enter, Escape or leaving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using Microsoft.Win32;

[assembly: InternalsVisibleTo("DevExpress.XtraGrid")]
[assembly: InternalsVisibleTo("DevExpress.XtraTreeList")]

namespace DevExpress.XtraEditors
{
	public abstract class EditorColumn : Component, ISupportInitialize
	{
		private IColumnCollection fCollection;
		private object fOwner;
		private bool fVisible;
		private int fVisibleIndex = -1;
		private int fWidth = 75;
		private AppearanceObject fAppearanceCell = new AppearanceObject();
		private AppearanceObject fAppearanceHeader = new AppearanceObject();
		private RepositoryItem fColumnEdit;

		protected EditorColumn()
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
		public object Tag { get; set; }

		public RepositoryItem ColumnEdit
		{
			get { return fColumnEdit; }
			set { fColumnEdit = value; Changed(); }
		}

		/// <summary>The view or control whose collection holds the column (null while it is in none).</summary>
		internal object Owner
		{
			get { return fOwner; }
		}

		internal void SetCollection(IColumnCollection collection, object owner)
		{
			fCollection = collection;
			fOwner = owner;
		}

		public int AbsoluteIndex
		{
			get { return fCollection == null ? -1 : fCollection.IndexOf(this); }
		}

		public bool Visible
		{
			get { return fVisible; }
			set
			{
				if (fVisible == value) return;
				fVisible = value;
				if (fCollection != null) fCollection.OnColumnVisibilityChanged(this, value ? int.MaxValue : -1);
				Changed();
			}
		}

		public int VisibleIndex
		{
			get { return fVisible ? fVisibleIndex : -1; }
			set
			{
				fVisible = value >= 0;
				if (fCollection != null) fCollection.OnColumnVisibilityChanged(this, value);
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

		public AppearanceObject AppearanceCell
		{
			get { return fAppearanceCell; }
		}

		public AppearanceObject AppearanceHeader
		{
			get { return fAppearanceHeader; }
		}

		/// <summary>Whether the customization window lists the column.</summary>
		internal abstract bool ShowInCustomizationForm { get; }

		public string GetTextCaption()
		{
			return string.IsNullOrEmpty(Caption) ? FieldName : Caption;
		}

		/// <summary>The name the column's layout is saved under.</summary>
		internal string LayoutName
		{
			get { return "Column_" + (string.IsNullOrEmpty(Name) ? FieldName : Name); }
		}

		private void Changed()
		{
			if (fCollection != null) fCollection.LayoutChanged();
		}

		/// <summary>
		/// Draws a cell's text on one line, aligned as the column's cell appearance says; a strike-out
		/// font's line is drawn here, as Mono's text drawing leaves it out.
		/// </summary>
		internal void DrawCellText(Graphics g, Rectangle cell, string text, Color fore, Font font)
		{
			TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
			if (AppearanceCell.TextOptions.HAlignment == HorzAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
			else if (AppearanceCell.TextOptions.HAlignment == HorzAlignment.Far) flags |= TextFormatFlags.Right;
			Rectangle bounds = Rectangle.Inflate(cell, -2, 0);
			TextRenderer.DrawText(g, text ?? "", font, bounds, fore, flags);
			if (font.Strikeout && !string.IsNullOrEmpty(text))
			{
				// The padded width holds the text with a third of its padding on the left.
				int padded = TextRenderer.MeasureText(g, text, font, bounds.Size, flags).Width;
				int textWidth = TextRenderer.MeasureText(g, text, font, bounds.Size, flags | TextFormatFlags.NoPadding).Width;
				int x = ((flags & TextFormatFlags.HorizontalCenter) != 0 ? bounds.X + (bounds.Width - padded) / 2 : (flags & TextFormatFlags.Right) != 0 ? bounds.Right - padded : bounds.X) + (padded - textWidth) / 3;
				int width = Math.Min(textWidth, bounds.Right - x);
				using (Pen pen = new Pen(fore)) g.DrawLine(pen, x, bounds.Y + bounds.Height / 2, x + width - 1, bounds.Y + bounds.Height / 2);
			}
		}

		/// <summary>Compares two cell values as a column sorts them: empty values first, values of one comparable type by their order, others by their text.</summary>
		internal static int CompareValues(object a, object b)
		{
			bool aNull = a == null || a is DBNull;
			bool bNull = b == null || b is DBNull;
			if (aNull || bNull) return aNull == bNull ? 0 : (aNull ? -1 : 1);
			if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
			return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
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

	/// <summary>What a column tells the collection that holds it.</summary>
	internal interface IColumnCollection
	{
		int IndexOf(EditorColumn column);
		void OnColumnVisibilityChanged(EditorColumn column, int visibleIndex);
		void LayoutChanged();
	}

	public abstract class EditorColumnCollection<TColumn> : CollectionBase, IColumnCollection where TColumn : EditorColumn
	{
		private object fOwner;
		private int fInitCount;

		protected EditorColumnCollection(object owner)
		{
			fOwner = owner;
		}

		/// <summary>The column of the given field name (or, failing that, of that name).</summary>
		public TColumn this[string fieldName]
		{
			get { return ColumnByFieldName(fieldName) ?? ColumnByName(fieldName); }
		}

		public TColumn ColumnByFieldName(string fieldName)
		{
			foreach (TColumn column in List)
			{
				if (string.Equals(column.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) return column;
			}
			return null;
		}

		public TColumn ColumnByName(string name)
		{
			foreach (TColumn column in List)
			{
				if (column.Name == name) return column;
			}
			return null;
		}

		public int Add(TColumn column)
		{
			return List.Add(column);
		}

		public void AddRange(TColumn[] columns)
		{
			foreach (TColumn column in columns) Add(column);
		}

		public int IndexOf(TColumn column)
		{
			return List.IndexOf(column);
		}

		int IColumnCollection.IndexOf(EditorColumn column)
		{
			return List.IndexOf(column);
		}

		/// <summary>The visible columns in their order; columns at the same place keep the order they were added in.</summary>
		internal List<TColumn> VisibleColumns
		{
			get
			{
				List<TColumn> columns = new List<TColumn>();
				foreach (TColumn column in List)
				{
					if (column.Visible) columns.Add(column);
				}
				columns.Sort(delegate(TColumn a, TColumn b) { int order = a.RawVisibleIndex.CompareTo(b.RawVisibleIndex); return order != 0 ? order : IndexOf(a).CompareTo(IndexOf(b)); });
				return columns;
			}
		}

		/// <summary>Puts a column at a place among the visible columns (or hides it) and renumbers the others.</summary>
		void IColumnCollection.OnColumnVisibilityChanged(EditorColumn column, int visibleIndex)
		{
			if (fInitCount > 0)
			{
				// A designer sets the places in any order: they are sorted out in EndInit.
				column.RawVisibleIndex = visibleIndex;
				return;
			}
			List<TColumn> visible = VisibleColumns;
			visible.Remove((TColumn)column);
			if (visibleIndex >= 0) visible.Insert(Math.Min(visibleIndex, visible.Count), (TColumn)column);
			else column.RawVisibleIndex = -1;
			for (int i = 0; i < visible.Count; i++) visible[i].RawVisibleIndex = i;
			OnColumnPlaced((TColumn)column, visibleIndex);
		}

		/// <summary>After a column has been shown, moved or hidden: the owner lays itself out again.</summary>
		internal abstract void OnColumnPlaced(TColumn column, int visibleIndex);

		/// <summary>The owner lays itself out again.</summary>
		internal abstract void OnLayoutChanged();

		void IColumnCollection.LayoutChanged()
		{
			OnLayoutChanged();
		}

		internal void BeginInit()
		{
			fInitCount++;
		}

		/// <summary>Ends a designer's initialization: the visible columns are numbered in their order. False while an outer one goes on.</summary>
		internal bool EndInit()
		{
			if (fInitCount > 0) fInitCount--;
			if (fInitCount > 0) return false;
			List<TColumn> visible = VisibleColumns;
			for (int i = 0; i < visible.Count; i++) visible[i].RawVisibleIndex = i;
			return true;
		}

		/// <summary>The left edge and width of each visible column; with autoWidth the columns share the available width.</summary>
		internal List<KeyValuePair<TColumn, Rectangle>> ColumnBounds(int available, bool autoWidth)
		{
			List<KeyValuePair<TColumn, Rectangle>> bounds = new List<KeyValuePair<TColumn, Rectangle>>();
			List<TColumn> visible = VisibleColumns;
			int total = 0;
			foreach (TColumn column in visible) total += column.Width;
			int x = 0;
			for (int i = 0; i < visible.Count; i++)
			{
				int width = visible[i].Width;
				if (autoWidth && total > 0 && available > 0)
				{
					width = i == visible.Count - 1 ? available - x : (int)((long)visible[i].Width * available / total);
				}
				bounds.Add(new KeyValuePair<TColumn, Rectangle>(visible[i], new Rectangle(x, 0, Math.Max(width, 1), 0)));
				x += width;
			}
			return bounds;
		}

		/// <summary>The index in the column bounds of the (last) column under x, or -1.</summary>
		internal static int ColumnAt(List<KeyValuePair<TColumn, Rectangle>> bounds, int x)
		{
			int index = -1;
			for (int i = 0; i < bounds.Count; i++)
			{
				if (x >= bounds[i].Value.Left && x < bounds[i].Value.Right) index = i;
			}
			return index;
		}

		/// <summary>Shows a small window that lists the columns; checking one shows it.</summary>
		internal Form ShowCustomizationForm(Form owner)
		{
			Form form = new Form();
			form.Text = "Customization";
			form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			form.ShowInTaskbar = false;
			form.Size = new Size(180, 240);
			CheckedListBox list = new CheckedListBox();
			list.Dock = DockStyle.Fill;
			list.CheckOnClick = true;
			foreach (TColumn column in List)
			{
				if (column.ShowInCustomizationForm) list.Items.Add(column, column.Visible);
			}
			list.ItemCheck += delegate(object s, ItemCheckEventArgs e) { ((TColumn)list.Items[e.Index]).Visible = e.NewValue == CheckState.Checked; };
			form.Controls.Add(list);
			form.Owner = owner;
			form.Show();
			return form;
		}

		/// <summary>The current user's registry key that a layout is saved under (a leading HKEY_CURRENT_USER is dropped).</summary>
		internal static RegistryKey OpenLayoutKey(string path, bool write)
		{
			string subKey = path ?? "";
			foreach (string prefix in new string[] { "HKEY_CURRENT_USER\\", "HKCU\\" })
			{
				if (subKey.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) subKey = subKey.Substring(prefix.Length);
			}
			return write ? Registry.CurrentUser.CreateSubKey(subKey) : Registry.CurrentUser.OpenSubKey(subKey);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			TColumn column = (TColumn)value;
			column.SetCollection(this, fOwner);
			if (column.RawVisibleIndex >= 0 || column.Visible) ((IColumnCollection)this).OnColumnVisibilityChanged(column, column.RawVisibleIndex >= 0 ? column.RawVisibleIndex : int.MaxValue);
			OnLayoutChanged();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((TColumn)value).SetCollection(null, null);
			OnLayoutChanged();
		}
	}

	/// <summary>
	/// The control a grid or a tree list draws on: double-buffered and painted by its own code, with
	/// a vertical scroll bar on the right that is shown when the rows don't fit.
	/// </summary>
	public abstract class EditorContainerControl : Control
	{
		private VScrollBar fScrollBar = new VScrollBar();

		protected EditorContainerControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			fScrollBar.Dock = DockStyle.Right;
			fScrollBar.Visible = false;
			Controls.Add(fScrollBar);
		}

		internal VScrollBar ScrollBar
		{
			get { return fScrollBar; }
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Enter:
					return true;
			}
			return base.IsInputKey(keyData);
		}
	}

	/// <summary>
	/// The in-place editor of a grid view's or a tree list's focused cell: a repository item's editor
	/// shown over the cell on the control. Enter closes it and posts its value, Escape closes it
	/// without posting, and leaving it closes it and posts.
	/// </summary>
	internal class InPlaceEditor
	{
		private Action fPost;
		private Action fHidden;
		private Control fControl;
		private BaseEdit fEditor;
		private bool fClosing, fLeaving;

		/// <param name="post">Writes the editor's value into its cell.</param>
		/// <param name="hidden">Runs after the editor has been taken off the control and disposed.</param>
		internal InPlaceEditor(Action post, Action hidden)
		{
			fPost = post;
			fHidden = hidden;
		}

		/// <summary>Sees each key pressed in the editor first; what it handles the editor leaves alone.</summary>
		internal KeyEventHandler KeyDown;

		/// <summary>Runs after Enter has closed the editor.</summary>
		internal Action Entered;

		internal BaseEdit Editor
		{
			get { return fEditor; }
		}

		/// <summary>Creates the item's editor holding the value, puts it over the bounds on the control and focuses it.</summary>
		internal BaseEdit Show(RepositoryItem item, object value, Rectangle bounds, Control control, bool selectAll, EventHandler valueChanged)
		{
			BaseEdit editor = item.CreateEditor();
			editor.EditValue = value;
			editor.IsModified = false;
			editor.Bounds = bounds;
			fControl = control;
			fEditor = editor;
			editor.EditValueChanged += valueChanged;
			editor.KeyDown += Editor_KeyDown;
			editor.Leave += delegate(object s, EventArgs e) { if (s == fEditor) { fLeaving = true; Close(true); fLeaving = false; } };
			control.Controls.Add(editor);
			editor.BringToFront();
			editor.Focus();
			if (selectAll) editor.SelectAll();
			return editor;
		}

		private void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			if (KeyDown != null) KeyDown(sender, e);
			if (e.Handled) return;
			if (e.KeyCode == Keys.Enter)
			{
				e.Handled = true;
				Close(true);
				if (Entered != null) Entered();
				fControl.Focus();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				Close(false);
				fControl.Focus();
			}
		}

		/// <summary>Takes the editor off the control, after writing its value back if post is set.</summary>
		internal void Close(bool post)
		{
			if (fEditor == null || fClosing) return;
			fClosing = true;
			try
			{
				if (post) fPost();
				BaseEdit editor = fEditor;
				// As in the library, the focus goes back to the control while the editor is still the active one, so its Leave sees it (unless it is leaving already).
				if (!fLeaving && editor.ContainsFocus) fControl.Focus();
				fEditor = null;
				if (editor.Parent != null) editor.Parent.Controls.Remove(editor);
				editor.Dispose();
				fHidden();
			}
			finally
			{
				fClosing = false;
			}
		}
	}
}
