/*
 * Holds the state of one column-resize drag in ink text: the text element and column being
 * resized, the x position where the drag began, and the tracked x position and column rectangle,
 * which callers update as the stylus moves.
 */
using System.Drawing;

namespace Garviria.OnCourse.Ink {
	internal class ColumnSizeMode : StylusMode {
		private TextElement fElement = null;
		private int fColumn = -1;
		private int fInitialXPosition = -1;
		private int fTrackingXPosition = -1;
		private Rectangle fColumnRectangle = Rectangle.Empty;

		public ColumnSizeMode(TextElement element, int column, int initialXPosition, Rectangle initialColumnRectangle) : base(true) {
			fElement = element;
			fColumn = column;
			fInitialXPosition = initialXPosition;
			// Tracking starts at the drag's starting point, so before any move the offset from
			// InitialXPosition is zero.
			fTrackingXPosition = initialXPosition;
			fColumnRectangle = initialColumnRectangle;
		}

		public TextElement Element {
			get { return fElement; }
		}

		public int Column {
			get { return fColumn; }
		}

		public int InitialXPosition {
			get { return fInitialXPosition; }
		}

		public int TrackingXPosition {
			get { return fTrackingXPosition; }
			set { fTrackingXPosition = value; }
		}

		public Rectangle ColumnRectangle {
			get { return fColumnRectangle; }
			set { fColumnRectangle = value; }
		}
	}
}
