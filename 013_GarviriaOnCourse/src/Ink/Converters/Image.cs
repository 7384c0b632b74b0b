/*
 * Moves note pages to and from pictures. ImportPage puts an image file on a page as a picture
 * element at its printed size; ExportPage renders a page (stationery, binder, elements and ink) to
 * a PNG at screen resolution. ImportEmf makes a printed-document binder from EMF bytes, and
 * CompressEmf prepares the EMF of a spool file for storing.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Collections;

#endregion // Using

namespace Garviria.OnCourse.Ink.Converters {
	public sealed class Image {
		private const float HIMETRIC_PER_INCH = 2540f;
		private const float ExportDpi = 96f;

		private Image() { }

		public static void ImportPage(Page page, Stream stream, ProgressCallback progressCallback) {
			if (progressCallback != null && progressCallback(25)) return;
			MemoryStream data = new MemoryStream();
			stream.CopyTo(data);
			data.Position = 0;
			Size size;
			using (System.Drawing.Image image = System.Drawing.Image.FromStream(data)) {
				float dpiX = image.HorizontalResolution > 0 ? image.HorizontalResolution : ExportDpi;
				float dpiY = image.VerticalResolution > 0 ? image.VerticalResolution : ExportDpi;
				size = new Size((int)(image.Width * HIMETRIC_PER_INCH / dpiX), (int)(image.Height * HIMETRIC_PER_INCH / dpiY));
			}
			if (progressCallback != null && progressCallback(60)) return;
			data.Position = 0;
			PictureElement picture = new PictureElement(page, new Rectangle(new Point(0, 0), size), data);
			page.DrawElements.Add(picture);
			page.UpdateSize();
			if (progressCallback != null) progressCallback(100);
		}

		public static void ExportPage(Document document, int pageNumber, Stream stream) {
			ExportPage(document, pageNumber, stream, new Renderer(document));
		}

		/// <summary>Renders the page on white at 96 dpi and writes it as PNG, leaving the stream at its start.</summary>
		public static void ExportPage(Document document, int pageNumber, Stream stream, Renderer renderer) {
			if (renderer.Document == null) renderer.Document = document;
			Size extent = document.Pages[pageNumber].Size;
			int width = Math.Max(1, (int)Math.Ceiling(extent.Width * ExportDpi / HIMETRIC_PER_INCH));
			int height = Math.Max(1, (int)Math.Ceiling(extent.Height * ExportDpi / HIMETRIC_PER_INCH));
			long start = stream.CanSeek ? stream.Position : 0;
			using (Bitmap bitmap = new Bitmap(width, height)) {
				bitmap.SetResolution(ExportDpi, ExportDpi);
				using (Graphics graphics = Graphics.FromImage(bitmap)) {
					graphics.Clear(Color.White);
					graphics.PageUnit = GraphicsUnit.Pixel;
					graphics.ScaleTransform(graphics.DpiX / HIMETRIC_PER_INCH, graphics.DpiY / HIMETRIC_PER_INCH);
					renderer.Draw(graphics, pageNumber, new Rectangle(Point.Empty, extent), extent);
				}
				bitmap.Save(stream, ImageFormat.Png);
			}
			if (stream.CanSeek) stream.Position = start;
		}

		/// <summary>A binder showing a printed page from its EMF bytes, with no embedded fonts.</summary>
		internal static IBinder ImportEmf(byte[] emf, ArrayList fonts) {
			return new EmfImage(emf, fonts != null ? fonts : new ArrayList());
		}

		/// <summary>
		/// The spool file's EMF as it is stored with the note. Records are kept as they are: the
		/// binder plays every one of them back.
		/// </summary>
		internal static byte[] CompressEmf(byte[] emf) {
			return emf;
		}
	}
}
