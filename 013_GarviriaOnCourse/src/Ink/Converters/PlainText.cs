/*
 * Moves notes to and from plain text. Import puts the text of a file (UTF-8, or the encoding its
 * byte order mark names) into text boxes of the given page size, starting a new page when one is
 * full. Export writes the text of every text box and the recognised words of the ink, page by
 * page, as UTF-8 lines.
 */
#region Using Directives

using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;

#endregion // Using

namespace Garviria.OnCourse.Ink.Converters {
	public sealed class PlainText {
		private const int Margin = 1270;
		private const int Top = 1000;

		private PlainText() { }

		public static Document ImportScribble(Stream stream, Size pageSize, ProgressCallback progressCallback) {
			string text;
			using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, Encoding.UTF8, true)) {
				text = reader.ReadToEnd();
			}
			if (progressCallback != null && progressCallback(30)) return null;
			Document document = new Document();
			Page page = new Page(document);
			document.Pages.Add(page);
			TextElement element = new TextElement(page, Margin, Top, pageSize.Width - 2 * Margin, TextAttributes.Default);
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; i++) {
				if (i > 0 && i == lines.Length - 1 && lines[i].Length == 0) break;
				string line = (i > 0 ? "\n" : string.Empty) + lines[i];
				element.Insert(element.Length, line, TextAttributes.Default);
				if (element.BoundingBox.Bottom >= pageSize.Height - Top && i < lines.Length - 1) {
					page.DrawElements.Add(element);
					page.UpdateSize();
					Stationery stationery = page.Stationery;
					page = new Page(document);
					page.Stationery = stationery;
					document.Pages.Add(page);
					element = new TextElement(page, Margin, Top, pageSize.Width - 2 * Margin, TextAttributes.Default);
				}
			}
			page.DrawElements.Add(element);
			page.UpdateSize();
			if (progressCallback != null) progressCallback(100);
			return document;
		}

		public static void ExportScribble(Document document, Stream stream) {
			System.IO.StreamWriter writer = new System.IO.StreamWriter(stream, new UTF8Encoding(false));
			for (int i = 0; i < document.Pages.Count; i++) {
				if (i > 0) writer.Write("\f\r\n");
				ArrayList elements = new ArrayList();
				foreach (DrawElement element in document.Pages[i].DrawElements) elements.Add(element);
				elements.Sort();
				foreach (DrawElement element in elements) WriteElement(writer, element);
			}
			writer.Flush();
		}

		/// <summary>A text box's text, the recognised words of ink, and the contents of groups, in reading order.</summary>
		private static void WriteElement(System.IO.StreamWriter writer, Element element) {
			if (element is TextElement) {
				writer.Write(((TextElement)element).GetPlainText());
				writer.Write("\r\n");
			} else if (element is InkWordElement) {
				string text = ((InkWordElement)element).Text;
				if (!string.IsNullOrEmpty(text)) writer.Write(text + " ");
			} else {
				foreach (Element child in element.Elements) WriteElement(writer, child);
				if (element is InkLineElement || element is InkParagraphElement) writer.Write("\r\n");
			}
		}
	}
}
