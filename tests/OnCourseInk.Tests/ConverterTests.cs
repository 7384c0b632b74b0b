/*
 * Builds a one-page note in memory and round-trips it through each converter over MemoryStreams:
 * RTF, plain text, ISF ink and PNG, with an MHTML export checked only for its parts. The note
 * holds one ink stroke and a two-line text element. Each import lands in a fresh document. It is
 * compared by plain text, stroke points or element type.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Ink.Converters;
using Xunit;

namespace OnCourseInk.Tests
{
	/// <summary>
	/// O5: files are imported as notes (text, RTF, image, ink) and notes exported to their formats.
	/// </summary>
	public class ConverterTests
	{
		/// <summary>
		/// Coordinates are in ink units (HIMETRIC, 2540 per inch). UpdateSize runs after both
		/// elements are added, so the page Size covers them; the PNG width check relies on that
		/// Size.
		/// </summary>
		private static Document Note()
		{
			Document document = new Document();
			Page page = new Page(document, Stationery.CreateStockStationery(StationeryStockType.College));
			document.Pages.Add(page);
			page.Ink.CreateStroke(new Point[] { new Point(1000, 1000), new Point(3000, 1500), new Point(5000, 1000) });
			TextElement text = new TextElement(page, 1270, 4000, 0, TextAttributes.Default);
			text.Insert(0, "Minutes\nAll agreed", TextAttributes.Default);
			page.DrawElements.Add(text);
			page.UpdateSize();
			return document;
		}

		/// <summary>
		/// Joins the plain text of the first page's text elements in DrawElements order and skips
		/// other elements. It gives an empty string if there are none.
		/// </summary>
		private static string Text(Document document)
		{
			string text = string.Empty;
			foreach (object element in document.Pages[0].DrawElements)
			{
				if (element is TextElement) text += ((TextElement)element).GetPlainText();
			}
			return text;
		}

		[Fact]
		public void ImportAndExportKeepTheNote()
		{
			Document note = Note();

			MemoryStream rtf = new MemoryStream();
			RichText.ExportScribble(note, rtf);
			Assert.Contains("Minutes", Encoding.ASCII.GetString(rtf.ToArray()));
			// Export leaves the stream at its end, so it is rewound before import.
			rtf.Position = 0;
			Assert.Contains("All agreed", Text(RichText.ImportScribble(rtf, new Size(18850, 25000), null)));

			// Escaped bytes in a Cyrillic, Central European or Arabic font read in its Windows code page.
			byte[] national = Encoding.ASCII.GetBytes(@"{\rtf1\ansi\ansicpg1252{\fonttbl{\f0 Arial;}{\f1\fcharset204 Arial;}{\f2\fcharset238 Arial;}{\f3\fcharset178 Arial;}}"
				+ @"\f1 \'cf\'f0\'e8\'e2\'e5\'f2 \f2 \'a3\'f3d\'9f \f3 \'d3\'e1\'c7\'e3\par}");
			// One expected string spans all three runs. Each font switch must therefore change the
			// code page in mid-paragraph, overriding the document's ansicpg.
			Assert.Contains("\u041f\u0440\u0438\u0432\u0435\u0442 \u0141\u00f3d\u017a \u0633\u0644\u0627\u0645", Text(RichText.ImportScribble(new MemoryStream(national), new Size(18850, 25000), null)));

			MemoryStream txt = new MemoryStream();
			PlainText.ExportScribble(note, txt);
			// A fresh stream over the exported bytes starts at position 0.
			txt = new MemoryStream(txt.ToArray());
			// The text's line break comes back as CRLF. TrimEnd drops any trailing newline added
			// on export.
			Assert.Equal("Minutes\r\nAll agreed", Text(PlainText.ImportScribble(txt, new Size(18850, 25000), null)).TrimEnd());

			MemoryStream isf = new MemoryStream();
			Isf.ExportPage(note, 0, isf);
			isf.Position = 0;
			Document inked = new Document();
			// ImportPage fills a page it is given, so an empty page is added first.
			inked.Pages.Add(new Page(inked));
			Isf.ImportPage(inked.Pages[0], isf, null);
			// Points are compared exactly, so the ISF round trip must not move any point.
			Assert.Equal(note.Pages[0].Ink.Strokes[0].GetPoints(), inked.Pages[0].Ink.Strokes[0].GetPoints());

			MemoryStream png = new MemoryStream();
			Garviria.OnCourse.Ink.Converters.Image.ExportPage(note, 0, png);
			using (Bitmap page = new Bitmap(png))
			{
				// Width is Size.Width converted to 96 DPI pixels, allowing one pixel for integer
				// division.
				Assert.InRange(page.Width, note.Pages[0].Size.Width * 96 / 2540 - 1, note.Pages[0].Size.Width * 96 / 2540 + 1);
				// The ink, drawn black, crosses the middle of its path.
				Color ink = page.GetPixel(3000 * 96 / 2540, 1500 * 96 / 2540);
				Assert.True(ink.R < 128 && ink.G < 128 && ink.B < 128);
			}
			png.Position = 0;
			Document pictured = new Document();
			pictured.Pages.Add(new Page(pictured));
			Garviria.OnCourse.Ink.Converters.Image.ImportPage(pictured.Pages[0], png, null);
			Assert.IsType<PictureElement>(pictured.Pages[0].DrawElements[0]);

			MemoryStream mht = new MemoryStream();
			Mhtml.ExportScribble(note, mht, new MhtmlInformation());
			string archive = Encoding.ASCII.GetString(mht.ToArray());
			Assert.Contains("image/png", archive);
			Assert.Contains("Page_0.png", archive);
		}
	}
}
