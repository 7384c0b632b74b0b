/*
 * Moves a page's ink to and from the ink serialized format. Import reads the whole stream into a
 * byte array and loads it as the page's ink. Export writes the saved bytes.
 */
#region Using Directives

using Microsoft.Ink;
using System.IO;

#endregion // Using

namespace Garviria.OnCourse.Ink.Converters {
	public sealed class Isf {
		private Isf() { }

		public static void ImportPage(Page page, Stream stream, ProgressCallback progressCallback) {
			Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();

			// A true return from the callback cancels the import at 25, 40 or 70 percent and
			// leaves the page unchanged.
			if (progressCallback != null && progressCallback(25)) return;
			byte[] array = new byte[stream.Length];
			int offset = 0;
			while (offset < array.Length) {
				int read = stream.Read(array, offset, array.Length - offset);
				if (read <= 0) break;
				offset += read;
			}

			if (progressCallback != null && progressCallback(40)) return;
			ink.Load(array);

			if (progressCallback != null && progressCallback(70)) return;
			page.Document.StartBackgroundAnalysis();
			page.Ink = ink;
			page.Document.StopBackgroundAnalysis();

			if (progressCallback != null) progressCallback(100);
		}

		public static void ExportPage(Document document, int pageNumber, Stream stream) {
			Microsoft.Ink.Ink ink = document.Pages[pageNumber].Ink;
			byte[] array = ink.Save();
			stream.Write(array, 0, array.Length);
		}
	}
}
