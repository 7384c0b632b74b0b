/*
 * A serializable snapshot of a note page's view: scroll position, page index, zoom (default 100)
 * and caret location.
 */
using System;
using Garviria.OnCourse.Ink;
using System.Drawing;

namespace Garviria.OnCourse.Notes {
	[Serializable()]
	class NotePageState {
		public Point ScrollPosition = Point.Empty;
		public int PageIndex = 0;
		public float Zoom = 100;
		public Point CaretLocation = Point.Empty;
		public NotePageState(Point scrollPosition, int pageIndex, float zoom, ScribbleSelection selection) {
			ScrollPosition = scrollPosition;
			PageIndex = pageIndex;
			Zoom = zoom;
			// The selection must not be null; only its caret location is kept.
			this.CaretLocation = selection.CaretLocation;
		}
	}
}
