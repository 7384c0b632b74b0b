/*
 * Records a position found in ink content: the page, an element on it, a rectangle, a cursor range
 * and a set of stroke ids. The constructors differ only in how many of these they fill, and every
 * property can be reassigned afterwards.
 */
using System;
using System.Drawing;

namespace Garviria.OnCourse.Ink
{
	#region FindCursor
	public class FindCursor
	{
		public FindCursor()
		{
		}

		public FindCursor( Page page )
		{
			fPage = page;
			// Builds a fresh StrokeIds from the page's ink ids, so page must not be null.
			fStrokeIds = new StrokeIds( page.InkIds );
		}

		public FindCursor( Page page, Element element )
		{
			fPage = page;
			fStrokeIds = new StrokeIds( page.InkIds );
			fElement = element;
			// The box is copied from the element's bounding box, so element must not be null.
			fBox = element.BoundingBox;
		}

		public FindCursor( Page page, Element element, Rectangle box )
		{
			fPage = page;
			fStrokeIds = new StrokeIds( page.InkIds );
			fElement = element;
			fBox = box;
		}

		public FindCursor( Page page, Element element, Rectangle box, CursorRange range )
		{
			fPage = page;
			fStrokeIds = new StrokeIds( page.InkIds );
			fElement = element;
			fBox = box;
			fRange = range;
		}

		public FindCursor( Page page, Element element, Rectangle box, StrokeIds strokeIds )
		{
			fPage = page;
			fElement = element;
			fBox = box;
			// Uses the given stroke ids as they are instead of building them from the page, so
			// this constructor also accepts a null page.
			fStrokeIds = strokeIds;
		}

		private Page fPage = null;
		private Element fElement = null;
		private Rectangle fBox = Rectangle.Empty;
		/// <summary>
		/// Defaults to an empty range starting at zero.
		/// </summary>
		private CursorRange fRange = new CursorRange( 0, 0 );
		private StrokeIds fStrokeIds = null;

		public Page Page {
			get { return fPage; }
			set { fPage = value; }
		}

		public Element Element {
			get { return fElement; }
			set { fElement = value; }
		}

		public Rectangle Box {
			get { return fBox; }
			set { fBox = value; }
		}

		public CursorRange Range {
			get { return fRange; }
			set { fRange = value; }
		}

		public StrokeIds StrokeIds {
			get { return fStrokeIds; }
			set { fStrokeIds = value; }
		}
	}
	#endregion

}
