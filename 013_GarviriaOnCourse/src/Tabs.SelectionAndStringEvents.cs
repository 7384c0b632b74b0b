/*
 * Keeps the tab strip's multi-selection as a sorted list of tab indices, and defines per-tab data
 * and event data for custom text measuring and drawing. TabSelection is bound to one Tabs control.
 * Its public Add, Remove and Clear change the list, then repaint the control and raise its
 * selection-changed event; AddInternal and ClearInternal only change the list. The last selected
 * tab is tracked beside the list and is reported only while it is still selected. The measure and
 * draw event data carry graphics, font, format and text, with Handled (and Size when measuring)
 * left for a handler to set.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Garviria.OnCourse
{
	/// <summary>
	/// Holds the selected indices in ascending order, which the binary search in Add relies on.
	/// Every public change repaints the owning Tabs control and raises its selection-changed event.
	/// </summary>
	public class TabSelection : ICollection
	{
		private Tabs fTabControl;
		private ArrayList fSelection = new ArrayList();
		/// <summary>
		/// -1 when nothing is selected; it may keep an index that has since been removed, and
		/// LastSelection then hides it.
		/// </summary>
		private int fLastSelection = -1;

		public TabSelection(Tabs tabControl)
		{
			fTabControl = tabControl;
		}

		public int LastSelection
		{
			get
			{
				// Returns -1 unless the remembered tab is still selected, for example after Remove
				// took out the only selected tab.
				if (!fSelection.Contains(fLastSelection))
					return -1;
				return fLastSelection;
			}
		}

		public int[] ToArray()
		{
			// The copy is in ascending tab order, not in the order the tabs were selected.
			return (int[])fSelection.ToArray(typeof(int));
		}

		public int this[int index]
		{
			get
			{
				return (int)fSelection[index];
			}
		}

		public void Remove(int tab)
		{
			if (fSelection.Contains(tab))
			{
				fSelection.Remove(tab);
				// When the last-selected tab goes, the lowest remaining index takes its place:
				// removing 5 from [2,5,7] while 5 is last leaves 2 as last. If nothing remains,
				// the field is left unchanged.
				if (tab == fLastSelection && fSelection.Count > 0)
				{
					fLastSelection = (int)fSelection[0];
				}
				fTabControl.Invalidate();
				fTabControl.OnSelectionChanged(fTabControl, new EventArgs());
			}
		}

		public void Add(int tab)
		{
			// The valid range is 0 to Count-1 of the owning control; any other value throws before
			// the selection changes.
			if (tab < 0 || tab >= fTabControl.Count)
			{
				throw new ArgumentException("Tab out of range.", "tab");
			}

			if (!fSelection.Contains(tab))
			{
				// When the tab is not found, BinarySearch returns the complement of the insertion
				// point, so ~index keeps the list sorted: adding 3 to [1,4] gives -2, ~(-2) is 1,
				// and the list becomes [1,3,4].
				int index = fSelection.BinarySearch(tab);
				fSelection.Insert(~index, tab);
				fLastSelection = tab;
				fTabControl.EnsureSelectionVisible();
				fTabControl.Invalidate();
				fTabControl.OnSelectionChanged(fTabControl, new EventArgs());
			}
			else
			{
				// Re-adding a tab that is already selected only moves the last selection to it,
				// but it still scrolls, repaints and raises the event.
				fLastSelection = tab;
				fTabControl.EnsureSelectionVisible();
				fTabControl.Invalidate();
				fTabControl.OnSelectionChanged(fTabControl, new EventArgs());
			}
		}

		/// <summary>
		/// Makes the same list change as Add without scrolling, repainting or raising the event, so
		/// the caller must refresh the control itself.
		/// </summary>
		internal void AddInternal(int tab)
		{
			if (tab < 0 || tab >= fTabControl.Count)
			{
				throw new ArgumentException("Tab out of range.", "tab");
			}

			if (!fSelection.Contains(tab))
			{
				int index = fSelection.BinarySearch(tab);
				fSelection.Insert(~index, tab);
				fLastSelection = tab;
			}
			else if (fLastSelection != tab)
			{
				fLastSelection = tab;
			}
		}

		public bool Contains(int tab)
		{
			return fSelection.Contains(tab);
		}

		public void Clear()
		{
			ClearInternal();
			fTabControl.Invalidate();
			fTabControl.OnSelectionChanged(fTabControl, new EventArgs());
		}

		internal void ClearInternal()
		{
			fSelection.Clear();
			fLastSelection = -1;
		}

		/// <summary>
		/// Returns the position within the sorted selection, not a tab index, or -1 if the tab is
		/// not selected.
		/// </summary>
		public int IndexOf(int tab)
		{
			return fSelection.IndexOf(tab);
		}

		#region ICollection Members

		public bool IsSynchronized
		{
			get
			{
				return fSelection.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return fSelection.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			fSelection.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get
			{
				return fSelection.SyncRoot;
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return fSelection.GetEnumerator();
		}

		#endregion
    }

	/// <summary>
	/// Given to handlers that measure tab text. A handler sets Size and Handled; if none does,
	/// Handled stays false and Size stays Size.Empty.
	/// </summary>
	public class MeasureStringEventArgs
	{
		private Graphics fGraphics;
		private Font fFont;
		private StringFormat fFormat;
		private string fText;
		private bool fHandled = false;
		private Size fSize = Size.Empty;

		public MeasureStringEventArgs(Graphics graphics, Font font, StringFormat format, string text)
		{
			fGraphics = graphics;
			fFont = font;
			fFormat = format;
			fText = text;
		}

		public Graphics Graphics
		{
			get
			{
				return fGraphics;
			}
		}

		public Font Font
		{
			get
			{
				return fFont;
			}
		}

		public StringFormat Format
		{
			get
			{
				return fFormat;
			}
		}

		public string Text
		{
			get
			{
				return fText;
			}
		}

		public bool Handled
		{
			get
			{
				return fHandled;
			}
			set
			{
				fHandled = value;
			}
		}

		public Size Size
		{
			get
			{
				return fSize;
			}
			set
			{
				fSize = value;
			}
		}
	}

	/// <summary>
	/// Carries the graphics, font, brush, format, target rectangle and text for drawing one string.
	/// Only Handled can be changed by a handler.
	/// </summary>
	public class DrawStringEventArgs
	{
		private Graphics fGraphics;
		private Font fFont;
		private StringFormat fFormat;
		private Brush fBrush;
		private RectangleF fRect;
		private string fText;
		private bool fHandled = false;

		public DrawStringEventArgs(Graphics graphics, Font font, Brush brush, RectangleF rect, StringFormat format, string text)
		{
			fGraphics = graphics;
			fFont = font;
			fFormat = format;
			fBrush = brush;
			fRect = rect;
			fText = text;
		}

		public Graphics Graphics
		{
			get
			{
				return fGraphics;
			}
		}

		public Font Font
		{
			get
			{
				return fFont;
			}
		}

		public StringFormat Format
		{
			get
			{
				return fFormat;
			}
		}

		public Brush Brush
		{
			get
			{
				return fBrush;
			}
		}

		public RectangleF Rectangle
		{
			get
			{
				return fRect;
			}
		}

		public string Text
		{
			get
			{
				return fText;
			}
		}

		public bool Handled
		{
			get
			{
				return fHandled;
			}
			set
			{
				fHandled = value;
			}
		}
	}
}
