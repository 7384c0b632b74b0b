/*
 * Event data classes for ink input. Each one carries what an ink event reports to its handlers: a
 * single stroke, a stroke collection, lasso points, eraser rectangles or a recognized gesture.
 * Only StrokeEventArgs lets a handler replace its payload. The gesture arguments add two flags
 * that handlers can set.
 */
using System;
using System.Drawing;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink {
	public class StrokeEventArgs : EventArgs {
		private Stroke fStroke;

		public Stroke Stroke {
			get {
				return fStroke;
			}
			// Unlike the other payloads in this file, this one has a setter, so a handler can
			// replace the stroke this object carries.
			set {
				fStroke = value;
			}
		}

		public StrokeEventArgs(Stroke stroke) {
			fStroke = stroke;
		}
	}

	public class StrokesEventArgs : EventArgs {
		private Strokes fStrokes;

		public Strokes Strokes {
			get {
				return fStrokes;
			}
		}

		public StrokesEventArgs(Strokes strokes) {
			fStrokes = strokes;
		}
	}

	public class LassoEventArgs : EventArgs {
		private Point[] fPoints;

		public Point[] Points {
			get {
				return fPoints;
			}
		}

		public LassoEventArgs(Point[] points) {
			fPoints = points;
		}
	}

	public class EraserEventArgs : EventArgs {
		private Rectangle[] fRectangles;

		public Rectangle[] Rectangles {
			get {
				return fRectangles;
			}
		}

		public EraserEventArgs(Rectangle[] rectangles) {
			fRectangles = rectangles;
		}
	}

	public class ApplicationGestureEventArgs : EventArgs {
		private ApplicationGesture fGesture;
		private RecognitionConfidence fConfidence;
		private Strokes fStrokes;
		/// <summary>
		/// Both flags start false, so a gesture that no handler touches reads as not handled, with
		/// DeleteStrokes off.
		/// </summary>
		private bool fHandled = false;
		private bool fDeleteStrokes = false;

		public ApplicationGestureEventArgs(ApplicationGesture gesture, RecognitionConfidence confidence, Strokes strokes) {
			fGesture = gesture;
			fConfidence = confidence;
			fStrokes = strokes;
		}

		public ApplicationGesture Gesture {
			get {
				return fGesture;
			}
		}

		public RecognitionConfidence Confidence {
			get {
				return fConfidence;
			}
		}

		public Strokes Strokes {
			get {
				return fStrokes;
			}
		}

		public bool Handled {
			get {
				return fHandled;
			}
			set {
				fHandled = value;
			}
		}

		public bool DeleteStrokes {
			get {
				return fDeleteStrokes;
			}
			set {
				fDeleteStrokes = value;
			}
		}
	}
	/// <summary>A rectangle in ink space that the notes control is about to show or has shown.</summary>
	public class RectangleEventArgs : EventArgs {
		private Rectangle fRectangle;

		public Rectangle Rectangle {
			get {
				return fRectangle;
			}
		}

		public RectangleEventArgs(Rectangle rectangle) {
			fRectangle = rectangle;
		}
	}

	/// <summary>A hyperlink about to be launched; a handler sets Cancel to stop it.</summary>
	public class HyperlinkCancelEventArgs : System.ComponentModel.CancelEventArgs {
		private string fUrl;

		public string Url {
			get {
				return fUrl;
			}
		}

		public HyperlinkCancelEventArgs(string url) {
			fUrl = url;
		}
	}
}
