/*
 * Describes one column of a TreeViewAdv header: its header text, width, visibility and alignment.
 * Setters that change layout ask the attached tree to update its headers, column widths or whole
 * view. Draw paints the header text with a StringFormat the column owns, and Dispose releases that
 * format.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.OnCourse.Tree
{
	public class TreeColumn : IDisposable
	{
		#region Fields

		private StringFormat _headerFormat;
		private TreeViewAdv _treeView;
		private int _index;
		private string _header;
		private int _width;
		private bool _visible = true;
		private HorizontalAlignment _textAlign = HorizontalAlignment.Left;
		
		#endregion // Fields

		#region Properties

		internal TreeViewAdv TreeView
		{
			get { return _treeView; }
			set 
			{ 
				_treeView = value; 
			}
		}

		[Browsable(false)]
        public int Index
		{
			get { return _index; }
			internal set { _index = value; }
		}
		
		[Localizable(true)]
		public string Header
		{
			get { return _header; }
			set 
			{
				_header = value; 
				// With no tree attached yet, the value is just stored.
				if (TreeView != null)
					TreeView.UpdateHeaders();
			}
		}
		
		[Localizable(true)]
		[DefaultValue(50)]
		public int Width
		{
			get { return _width; }
			set 
			{
				// An equal width returns early, so repeating a value neither validates it nor
				// calls ChangeColumnWidth.
				if (_width != value)
				{
					// Zero is allowed; only negative widths are rejected.
					if (value < 0)
						throw new ArgumentOutOfRangeException("value");

					_width = value;
					if (TreeView != null)
						TreeView.ChangeColumnWidth(this);
				}
			}
		}

		[DefaultValue(true)]
		public bool IsVisible
		{
			get { return _visible; }
			set 
			{ 
				_visible = value;
				if (TreeView != null)
					TreeView.FullUpdate();
			}
		}
		
		[DefaultValue(HorizontalAlignment.Left)]
		public HorizontalAlignment TextAlign
		{
			get { return _textAlign; }
			set { _textAlign = value; }
		}

		#endregion

		public TreeColumn() : this(string.Empty, 50) { }

		public TreeColumn(string header, int width)
		{
			_header = header;
			_width = width;
			// The format keeps the header on one line, centres it vertically and cuts overlong
			// text with an ellipsis.
			_headerFormat = new StringFormat(
				StringFormatFlags.MeasureTrailingSpaces |
				StringFormatFlags.NoWrap);
			_headerFormat.LineAlignment = StringAlignment.Center;
			_headerFormat.Trimming = StringTrimming.EllipsisCharacter;
		}

		public override string ToString()
		{
			// A null or empty header gives the type name, "TreeColumn".
			if (string.IsNullOrEmpty(Header))
				return GetType().Name;
			else
				return Header;
		}

		public void Draw(Graphics gr, Rectangle bounds, Font font)
		{
			// Alignment is recomputed on every draw, so a TextAlign change shows at the next
			// paint.
			_headerFormat.Alignment = TextHelper.TranslateAligment(TextAlign);
			gr.DrawString(Header + " ", font, SystemBrushes.WindowText, bounds, _headerFormat);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				_headerFormat.Dispose();
		}

		#endregion
	}
}
