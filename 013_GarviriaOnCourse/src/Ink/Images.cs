/*
 * The small button pictures of the page bar (insert space, extend down and right, new page,
 * previous and next page, active content). Those without a resource of their own are 16-pixel
 * tiles of the Images strip, left to right.
 */
using System.Drawing;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Ink
{
	internal static class Images
	{
		private const int TileSize = 16;

		private static Bitmap Tile(int index)
		{
			Bitmap strip = Resources.Images;
			Rectangle tile = new Rectangle(index * TileSize, 0, TileSize, TileSize);
			if (strip == null || tile.Right > strip.Width || tile.Bottom > strip.Height)
			{
				return new Bitmap(TileSize, TileSize);
			}
			return strip.Clone(tile, strip.PixelFormat);
		}

		public static Image InsertSpace
		{
			get { return Resources.insertspace; }
		}

		public static Image ExtendDown
		{
			get { return Tile(0); }
		}

		public static Image ExtendRight
		{
			get { return Tile(1); }
		}

		public static Image Gear
		{
			get { return Tile(2); }
		}

		public static Image New
		{
			get { return Resources.document_add; }
		}

		public static Image PreviousPage
		{
			get { return Resources.arrow_left_blue; }
		}

		public static Image NextPage
		{
			get { return Resources.arrow_right_blue; }
		}
	}
}
