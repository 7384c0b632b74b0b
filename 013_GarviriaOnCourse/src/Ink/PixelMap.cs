/*
 * Converts lengths between screen pixels and himetric units (hundredths of a millimetre, 2540 to
 * the inch) along one axis at a time. A PixelMap reads the DPI and page scale for its axis from a
 * Graphics once, at construction, and keeps them. PixelMapX and PixelMapY only choose the axis.
 * PointMap and RectangleMap pair one of each, sending X and width through the X map and Y and
 * height through the Y map, so unequal horizontal and vertical DPI are handled.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;

namespace Garviria.OnCourse.Ink {
	/* ---------------------PIXEL MAP CLASSES -----------------------
	  
		Conversions between pixels sizes and natural sizes
		Note: Height is always the second coordinate of a pair of (width,height) 
		for example in a Size(100,200), height is 200, don't confuse height 
		with depth which isn't used here.

	   --------------------------------------------------------- */

	/// <summary>
	/// A class to do the translation between logical/himetric and pixels. This class handles the X-capability.
	/// (LOGPIXELSX: Number of pixels per logical inch along the screen width. 
	/// In a system with multiple display monitors, this value is the same for
	/// all monitors.)
	/// 
	/// From Platform docs:
	/// The himetric units are used by OLE to provide a device independent unit of
	/// measure. The actual units are described as hundredths of a millimeter. This is
	/// different from the docs, but is defacto standard.
	/// </summary>
	internal class PixelMap {
		/// <summary>
		/// These serve only as axis selectors: _UnitsFromGraphic compares against them to pick DpiX
		/// or DpiY.
		/// </summary>
		internal const int LOGPIXELSX = 88;
		internal const int LOGPIXELSY = 90;
		private const int CMM_PER_INCH = 2540;
		private const int POINTS_PER_INCH = 72;
		private const int displayDpiX = 100;
		private const int displayDpiY = 100;
		int fPixels;

		// For the general case there is a scale amount of which
		// currently defaults to 1
		float fScale;

		protected PixelMap(int logPixels, Graphics graphics) {
			_UnitsFromGraphic(out fPixels, out fScale, graphics, logPixels);
		}
		protected PixelMap(int logPixels, Graphics graphics, float scale) {
			_UnitsFromGraphic(out fPixels, out fScale, graphics, logPixels);
			// The caller's scale replaces the Graphics page scale, keeping any fractional DPI compensation.
			fScale = scale * (fScale / graphics.PageScale);
		}

		/// <summary>
		/// The result is pixels = himetric * scale * dpi / 2540, rounded; for example, 2540 at
		/// scale 1 and 96 dpi gives 96. The product is computed in float, so large inputs lose
		/// precision rather than overflow.
		/// </summary>
		public int H2P(int n) {
			return (int)Math.Round(((n * fScale) * fPixels) / CMM_PER_INCH);
		}
		public int H2P(float flt) {
			return (int)Math.Round(((flt * fScale) * fPixels) / CMM_PER_INCH);
		}
		/// <summary>
		/// The inverse of H2P: himetric = pixels / scale / dpi * 2540, rounded. For example, 96
		/// pixels at 96 dpi and scale 1 give 2540.
		/// </summary>
		public int P2H(int n) {
			return (int)Math.Round(((n / fScale) / fPixels) * CMM_PER_INCH);
		}
		public int P2H(float flt) {
			return (int)Math.Round(((flt / fScale) / fPixels) * CMM_PER_INCH);
		}

		/// <summary>
		/// This equals the real DPI only for whole-number resolutions; for a fractional DPI it is
		/// 1000 times larger, as set by _UnitsFromGraphic.
		/// </summary>
		public int Dpi {
			get {
				return fPixels;
			}
		}
		public float Scale {
			get {
				return fScale;
			}
		}

		/// <summary>
		/// Gets logical units per inch for a Graphics, along the requested index
		/// </summary>
		/// <param name="units">units</param>
		/// <param name="scale">scale for document</param>
		/// <param name="grfx">Graphics object to use</param>
		/// <param name="devCapsIndex">which dimension are you requesting</param>
		private void _UnitsFromGraphic(out int units, out float scale, Graphics grfx, int devCapsIndex) {
			Debug.Assert(devCapsIndex == LOGPIXELSX || devCapsIndex == LOGPIXELSY);

			// Get the scale from the graphics
			scale = grfx.PageScale;

			// Now get the dpi from the graphics object
			units = 1;  // just in case something fails
			float flt = devCapsIndex == LOGPIXELSX ? grfx.DpiX : grfx.DpiY;

			// If resolution is non-integral, increase by 1000 times
			if ((flt - Math.Floor(flt)) != 0.0) {
				units = (int)(flt * 1000f);
				scale = (scale / 1000f);
			} else {
				units = (int)flt;
			}
		}
	}

	internal class PixelMapX : PixelMap {
		public PixelMapX(Graphics graphics) : base(LOGPIXELSX, graphics) {
		}
		public PixelMapX(Graphics graphics, float scale) : base(LOGPIXELSX, graphics, scale) {
		}
	}

	internal class PixelMapY : PixelMap {
		public PixelMapY(Graphics graphics) : base(LOGPIXELSY, graphics) {
		}
		public PixelMapY(Graphics graphics, float scale) : base(LOGPIXELSY, graphics, scale) {
		}
	}

	internal class PointMap {
		private PixelMapX fMapX;
		private PixelMapY fMapY;

		public PointMap(Graphics graphics) : this(graphics, 1f) {
		}
		public PointMap(Graphics graphics, float scale) {
			fMapX = new PixelMapX(graphics, scale);
			fMapY = new PixelMapY(graphics, scale);
		}

		public Point P2H(Point point) {
			return new Point(fMapX.P2H(point.X), fMapY.P2H(point.Y));
		}
		public Point H2P(Point point) {
			return new Point(fMapX.H2P(point.X), fMapY.H2P(point.Y));
		}
	}

	internal class RectangleMap {
		private PixelMapX fMapX;
		private PixelMapY fMapY;
		public RectangleMap(Graphics graphics) : this(graphics, 1f) {
		}
		public RectangleMap(Graphics graphics, float scale) {
			fMapX = new PixelMapX(graphics, scale);
			fMapY = new PixelMapY(graphics, scale);
		}

		public Rectangle P2H(Rectangle rectangle) {
			return new Rectangle(fMapX.P2H(rectangle.X), fMapY.P2H(rectangle.Y),
				fMapX.P2H(rectangle.Width), fMapY.P2H(rectangle.Height));
		}

		public Rectangle H2P(Rectangle rectangle) {
			return new Rectangle(fMapX.H2P(rectangle.X), fMapY.H2P(rectangle.Y),
				fMapX.H2P(rectangle.Width), fMapY.H2P(rectangle.Height));
		}
	}
}
