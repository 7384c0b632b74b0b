/*
 * Cuts the embedded Flags.png resource into 32-pixel square tiles once, in the static constructor,
 * and serves them by index. Tiles are stored column by column, so index = column * ImagesDown +
 * row, and the class cannot be instantiated.
 */
using System.Drawing;

namespace Garviria.Common {
   public class FlagImages {
	   static FlagImages() {
 		   // Load the flag images
  		Bitmap images = new Bitmap(typeof(FlagImages), "Flags.png");
  		const int flagSize = 32;
  		// Integer division drops any partial tile at the right or bottom edge.
  		fImagesAcross = images.Width / flagSize;
  		fImagesDown = images.Height / flagSize;
  		int imageCount = (fImagesAcross * fImagesDown);
  		fImages = new Image[imageCount];
  		Rectangle r = new Rectangle(0, 0, flagSize, flagSize);
  		for (int x = 0; x < fImagesAcross; x++) {
  			for (int y = 0; y < fImagesDown; y++) {
  				// On a sheet 3 tiles down, column 1, row 2 lands at index 5.
  				fImages[(x * fImagesDown) + y] = images.Clone(r, images.PixelFormat);
  				r.Y += flagSize;
  			}
  			r.X += flagSize;
  			r.Y = 0;
  		}
  	}

  	private FlagImages() {}

  	static Image[] fImages = null;
  	static int fImagesAcross;
  	static int fImagesDown;
  	public static int ImagesAcross {
  		get { return fImagesAcross; }
  	}
  	public static int ImagesDown {
  		get { return fImagesDown; }
  	}
  	public static Image GetImage(int index) {
  		return fImages[index];
  	}
  }
}
