/*
 * Snapshots a set of notebook pages for the clipboard and builds each offered format only when
 * GetDelayedData asks for it. The constructor deep-copies every page through an XML save and load
 * into a snapshot document of their own, and records each source page's position in its document.
 * GetDelayedData returns the copies
 * serialized to a string, a TIFF with one frame per page, or one bitmap with every page image
 * stacked top to bottom on white. GetPageBounds gives each page's size, and GetPageImage renders
 * one page copy through a GDI memory bitmap, with the title only where its recorded index is 0.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Globalization;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink
{
	internal class PageData : Data
	{
		/// <summary>
		/// Deep copies made in the constructor, kept parallel to fPageIndexes so that entry i of
		/// both lists describes the same page.
		/// </summary>
		private Page[] fPages = null;
		/// <summary>
		/// Boxed ints holding the index each source page had in its document's page list when it
		/// was copied.
		/// </summary>
		private ArrayList fPageIndexes = new ArrayList();

		public PageData(Page[] pages)
		{
			ArrayList copies = new ArrayList();
			Document snapshot = new Document();
			foreach (Page page in pages)
			{
				// The same one-item list is passed to both Save and Load, so the copy is written
				// and read against the page's own stationery.
				ArrayList stationeries = new ArrayList();
				stationeries.Add(page.Stationery);

				// The round trip through an invariant-culture string yields a separate Page object
				// bound to the snapshot, which later edits of the document leave as it was.
				TextWriter writer = new StringWriter(CultureInfo.InvariantCulture);
				XmlWriter xmlWriter = new XmlTextWriter(writer);
				page.Save(xmlWriter, stationeries);

				TextReader reader = new StringReader(writer.ToString());
				XmlReader xmlReader = new XmlTextReader(reader);
				Page newPage = new Page(snapshot);
				xmlReader.MoveToContent();
				// If the serialized root is empty or is not a page element, the blank new Page is
				// still added, so fPages and fPageIndexes stay the same length.
				if (!xmlReader.IsEmptyElement && (xmlReader.Name == "page"))
				{
					newPage.Load(xmlReader, stationeries);
				}
			
				copies.Add(newPage);
				snapshot.Pages.Add(newPage);
				snapshot.Date = page.Document.Date;
				fPageIndexes.Add(page.Document.Pages.IndexOf(page));
			}
			
			fPages = (Page[])copies.ToArray(typeof(Page));
			
			// These three formats are offered here, and their data is produced later in
			// GetDelayedData.
			AddFormat(ClipboardFormat.Name);
			AddFormat(DataFormats.Bitmap);
			AddFormat(DataFormats.Tiff);
		}
		
		public static DataFormats.Format ClipboardFormat
		{
			// GetFormat registers the name on first use and returns the same format on later
			// calls.
			get { return DataFormats.GetFormat("Garviria.OnCourse.Ink.Page"); }
		}

		public override object GetDelayedData(string format, bool autoConvert)
		{
			if (format == ClipboardFormat.Name)
			{
				TextWriter textWriter = new StringWriter(CultureInfo.InvariantCulture);
				Ink.EditOperations.EditPages.SerializePages(textWriter, fPages);
				return textWriter.ToString();
			}
			else if (format == DataFormats.Tiff)
			{	
				// When several encoders report the TIFF MIME type, the last one in the list is
				// used.
				ImageCodecInfo codec = null;
				ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
				foreach (ImageCodecInfo testCodec in codecs)
				{
					if (testCodec.MimeType == "image/tiff")
						codec = testCodec;
				}

				EncoderParameters parameters = new EncoderParameters(1);
				// The first Save opens a multi-frame file, each later page is appended as a new
				// page frame with SaveAdd, and the Flush at the end closes the file.
				parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.MultiFrame);

				Image firstImage = null;
				Stream tiffStream = new MemoryStream();
				for (int index = 0; index < fPages.Length; index++)
				{
					Page page = fPages[index];
					Image pageImage = GetPageImage(page, (int)fPageIndexes[index]);
					if (firstImage == null)
					{
						firstImage = pageImage;
						firstImage.Save(tiffStream, codec, parameters);
					}
					else
					{
						parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
						firstImage.SaveAdd(pageImage, parameters);
						pageImage.Dispose();
					}
				}

				// With no pages nothing is written, and an empty stream is returned.
				if (firstImage != null)
				{
					parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, (long)EncoderValue.Flush);
					firstImage.SaveAdd(parameters);
					firstImage.Dispose();
				}
	
				return tiffStream;
			}
			else if (format == DataFormats.Bitmap)
			{
				// The canvas is as wide as the widest page and as tall as all pages together; e.g.
				// pages of 20320x25400 and 21000x30000 give 21000x55400, in page units.
				Rectangle bitmapSize = Rectangle.Empty;
				foreach (Page page in fPages)
				{
					Rectangle pageBounds = GetPageBounds(page);
					// The first page fills the empty rectangle, and later pages only widen it and
					// add to its height.
					if (bitmapSize.IsEmpty)
					{
						bitmapSize = pageBounds;
					}
					else
					{
						bitmapSize.Width = Math.Max(bitmapSize.Width, pageBounds.Width);
						bitmapSize.Height += pageBounds.Height;
					}
				}

				using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
				{
					RectangleMap map = new RectangleMap(graphics);
					Rectangle viewBounds = map.H2P(bitmapSize);
					Bitmap bitmap = new Bitmap(viewBounds.Width, viewBounds.Height, graphics);
					using (Graphics offscreenGraphics = Graphics.FromImage(bitmap))
					{
						offscreenGraphics.FillRectangle(Brushes.White, viewBounds);

						// Each page is drawn at the running sum of the image heights above it, and
						// narrower pages leave white on their right.
						int top = 0;
						for (int index = 0; index < fPages.Length; index++)
						{
							Page page = fPages[index];
							Image pageImage = GetPageImage(page, (int)fPageIndexes[index]);
							offscreenGraphics.DrawImage(pageImage, 0, top, pageImage.Width, pageImage.Height);
	
							top += pageImage.Height;
							pageImage.Dispose();
						}
					}

					return bitmap;
				}
			}
			
			// Any other format yields null.
			return null;
		}

		private Rectangle GetPageBounds(Page page)
		{
			Rectangle bounds = Rectangle.Empty;
			// A stationery minimum of zero or less is replaced by a fixed floor; e.g. a 15000-wide
			// page on such stationery is widened to 20320.
			if (page.Stationery.MinWidth <= 0)
			{
				bounds.Width = Math.Max(page.Width, 20320);
			}
			else
			{
				bounds.Width = Math.Max(page.Width, page.Stationery.MinWidth);
			}

			// The height follows the same rule, with its own fallback floor.
			if (page.Stationery.MinHeight <= 0)
			{
				bounds.Height = Math.Max(page.Height, 25400);
			}
			else
			{
				bounds.Height = Math.Max(page.Height, page.Stationery.MinHeight);
			}

			return bounds;
		}

		private Image GetPageImage(Page page, int pageIndex)
		{
			Rectangle bounds = GetPageBounds(page);

			Size size;
			using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				// Page units are converted to whole pixels on each axis using the screen Graphics.
				size = new Size(new PixelMapX(graphics, 1).H2P(bounds.Width),
								new PixelMapY(graphics, 1).H2P(bounds.Height));
			}

			// A GDI bitmap compatible with the desktop DC is selected into a memory DC, so GDI+
			// can draw into it through Graphics.FromHdc.
			IntPtr desktopDC = Win32.GetDC(IntPtr.Zero);
			IntPtr bitmapDC = Win32.CreateCompatibleDC(desktopDC);
			IntPtr bitmapHandle = Win32.CreateCompatibleBitmap(desktopDC, size.Width, size.Height);
			Win32.ReleaseDC(IntPtr.Zero, desktopDC);
			// SelectObject returns the bitmap it replaces, so bitmapHandle holds the memory DC's
			// original bitmap until the swap back below.
			bitmapHandle = Win32.SelectObject(bitmapDC, bitmapHandle);
			
			Bitmap image;
			try
			{
				try
				{
					using (Graphics bitmapGraphics = Graphics.FromHdc(bitmapDC))
					{
						Matrix oldTransform = bitmapGraphics.Transform;
						bitmapGraphics.FillRectangle(Brushes.White, 0, 0, size.Width, size.Height);
						// Scales both axes by DPI/2540, so the renderer's page-unit coordinates land on
						// the bitmap's pixels.
						bitmapGraphics.ScaleTransform(bitmapGraphics.DpiX / 2540.0f, bitmapGraphics.DpiY / 2540.0f);
						Matrix newTransform = bitmapGraphics.Transform;
						bitmapGraphics.SmoothingMode = SmoothingMode.AntiAlias;
						bitmapGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

						Renderer renderer = new Renderer(page.Document);
						// Draws the copy from the snapshot, with the title only for the document's
						// first page, passing the page bounds both as the area and as the size.
						renderer.RenderStationeryTitle = (pageIndex == 0);
						renderer.Draw(bitmapGraphics, page.Document.Pages.IndexOf(page), bounds, bounds.Size);
					}
				}
				finally
				{
					// Selecting the original bitmap back returns ours and detaches it from the DC, so it
					// can be copied and deleted.
					bitmapHandle = Win32.SelectObject(bitmapDC, bitmapHandle);
				}
				// FromHbitmap makes a GDI+ copy, which is why the GDI bitmap and the memory DC can be
				// deleted right after.
				image = Bitmap.FromHbitmap(bitmapHandle);
			}
			finally
			{
				Win32.DeleteObject(bitmapHandle);
				Win32.DeleteDC(bitmapDC);
			}

			return image;
		}
	}
}
