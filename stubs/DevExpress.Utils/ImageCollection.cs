/*
 * Stand-in for DevExpress.Utils.ImageCollection: a component holding a list of images of one size.
 * ImageStream takes the designer's serialized strip (ImageCollectionStreamer) and splits it into
 * images of ImageSize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.Utils
{
	public class ImageCollection : Component, ISupportInitialize
	{
		private List<Image> fImages = new List<Image>();
		private Size fImageSize = new Size(16, 16);

		public ImageCollection()
		{
		}

		public ImageCollection(IContainer container)
		{
			if (container != null) container.Add(this);
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public List<Image> Images
		{
			get { return fImages; }
		}

		public Size ImageSize
		{
			get { return fImageSize; }
			set { fImageSize = value; }
		}

		public ImageCollectionStreamer ImageStream
		{
			get { return new ImageCollectionStreamer(this); }
			set
			{
				if (value == null || value.Strip == null) return;
				fImages.Clear();
				Bitmap strip = value.Strip;
				int width = fImageSize.Width > 0 ? fImageSize.Width : strip.Height;
				for (int x = 0; x + width <= strip.Width; x += width)
				{
					fImages.Add(strip.Clone(new Rectangle(x, 0, width, Math.Min(fImageSize.Height, strip.Height)), strip.PixelFormat));
				}
			}
		}

		public void AddImage(Image image)
		{
			fImages.Add(image);
		}
	}

	/// <summary>The images of an ImageCollection as one horizontal strip, as a designer stores them.
	/// A resource may also give the strip as an image file (a file reference builds it from the file's stream).</summary>
	public class ImageCollectionStreamer
	{
		private Bitmap fStrip;

		public ImageCollectionStreamer(System.IO.Stream stream)
		{
			using (Bitmap image = new Bitmap(stream))
			{
				fStrip = new Bitmap(image);
			}
		}

		public ImageCollectionStreamer(ImageCollection collection)
		{
			if (collection.Images.Count == 0) return;
			Size size = collection.ImageSize;
			fStrip = new Bitmap(size.Width * collection.Images.Count, size.Height);
			using (Graphics g = Graphics.FromImage(fStrip))
			{
				for (int i = 0; i < collection.Images.Count; i++)
				{
					g.DrawImage(collection.Images[i], new Rectangle(i * size.Width, 0, size.Width, size.Height));
				}
			}
		}

		public Bitmap Strip
		{
			get { return fStrip; }
		}
	}
}
