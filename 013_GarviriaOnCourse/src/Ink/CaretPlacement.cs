/*
 * A small value type for where and how tall to draw a caret: a location plus an ascent and a
 * descent. Equality compares all four numbers. The hash uses only the location, which stays
 * consistent with Equals because equal placements always share a location.
 */
using System;
using System.Drawing;

namespace Garviria.OnCourse.Ink {
	public struct CaretPlacement {
		Point fLocation;
		int fAscent;
		int fDescent;

		public Point Location {
			get {return fLocation;}
			set {fLocation = value;}
		}

		public int Ascent {
			get {return fAscent;}
			set {fAscent = value;}
		}

		public int Descent {
			get {return fDescent;}
			set {fDescent = value;}
		}

		public CaretPlacement(Point location, int ascent, int descent) {
			this.fLocation = location;
			this.fAscent = ascent;
			this.fDescent = descent;
		}

		public CaretPlacement(int x, int y, int ascent, int descent)
			: this(new Point(x, y), ascent, descent) {}

		public int X {
			get {return fLocation.X;}
			// Writing through fLocation changes the stored field itself. Assigning Location.X
			// would fail to compile, because Point is a struct and the property returns a copy.
			set {fLocation.X = value;}
		}

		public int Y {
			get {return fLocation.Y;}
			set {fLocation.Y = value;}
		}

		public override bool Equals(System.Object obj) {
			if (obj is CaretPlacement) {
				CaretPlacement cp = (CaretPlacement)obj;
				return (this.Location.X == cp.Location.X &&
					this.Location.Y == cp.Location.Y &&
					this.Ascent == cp.Ascent &&
					this.Descent == cp.Descent);
			}
			return false;
		}

		public static bool operator ==(CaretPlacement a, CaretPlacement b) {
			return a.Equals(b);
		}

		public static bool operator !=(CaretPlacement a, CaretPlacement b) {
			return !a.Equals(b);
		}

		/// <summary>
		/// Placements that differ only in ascent or descent collide here. That is allowed, because
		/// Equals still tells them apart.
		/// </summary>
		public override int GetHashCode() {
			return fLocation.GetHashCode();
		}
	}
}
