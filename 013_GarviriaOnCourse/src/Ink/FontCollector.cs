/*
 * Replays an EMF image record by record. For every font-creation record whose face name ends in
 * .tmp, it reads that file from the temp directory into the shared fonts list, keyed by the
 * lower-cased name. Call Collect after construction, then Dispose to free the metafile; the caller
 * owns the list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.IO;

namespace Garviria.OnCourse.Ink
{
	internal class FontCollector : IDisposable
	{
		private Metafile fMetafile = null;
		private SortedList fFonts = null;

		public FontCollector(byte[] emfBytes, SortedList fonts)
		{
			MemoryStream ms = new MemoryStream(emfBytes);
			fMetafile = new Metafile(ms);
			fFonts = fonts;
		}

		public void Collect()
		{
			Graphics.EnumerateMetafileProc proc = 
				new Graphics.EnumerateMetafileProc(this.OnEnumMetafileForFonts);

			// Enumeration needs a Graphics, and a memory DC compatible with the screen serves for
			// that, so the screen DC is released at once.
			IntPtr dc = Win32.GetDC(IntPtr.Zero);
			IntPtr hDC = Win32.CreateCompatibleDC(dc);
			Win32.ReleaseDC(IntPtr.Zero, dc);

			using (Graphics g = Graphics.FromHdc(hDC)) 
			{
				g.EnumerateMetafile(fMetafile, new Point(0,0), proc);
			}
			Win32.DeleteDC(hDC);
		}

		public void Dispose()
		{
			fMetafile.Dispose();
		}

		private bool OnEnumMetafileForFonts(EmfPlusRecordType recordType, 
			int flags, int dataSize, IntPtr data, PlayRecordCallback callbackData)
		{
			byte[] byteArray = null;
			// Records without data arrive with a null pointer, so no buffer is copied and
			// PlayRecord receives null.
			if(data != IntPtr.Zero)	
			{
				byteArray = new byte[dataSize];
				Marshal.Copy(data, byteArray, 0, dataSize);
			}

			switch (recordType)
			{
				case EmfPlusRecordType.EmfExtCreateFontIndirect :
				{
					Win32.EMREXTCREATEFONTINDIRECT emrExtCreateFontIndirect = 
						(Win32.EMREXTCREATEFONTINDIRECT)Marshal.PtrToStructure(data, typeof(Win32.EMREXTCREATEFONTINDIRECT)); 
					string faceName = emrExtCreateFontIndirect.elfw.elfLogFont.lfFaceName.ToLower(CultureInfo.InvariantCulture);
					if (faceName.EndsWith(".tmp")) 
					{
						// Names already collected are skipped, so each font file is read at most
						// once per list.
						if (fFonts[faceName] == null)
						{
							byte[] bytes = FromTempFile(faceName);
							if (bytes != null) 
							{
								fFonts.Add(faceName, bytes);
							}
						}
					}
					break;
				}
			}
			fMetafile.PlayRecord(recordType, flags, dataSize, byteArray);
			return true;
		}

		private static byte[] FromTempFile(string fileName)
		{
			byte[] buffer = null;
			string basePath = Path.GetFullPath(Path.GetTempPath());
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			// The normalised path must stay under the temp directory, so a face name containing
			// ..\ that leads elsewhere yields null, as does a missing file.
			string path = Path.GetFullPath(Path.Combine(basePath, fileName));
			if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
				return null;

			if (File.Exists(path))
			{
				using (FileStream stream = File.OpenRead(path))
				{
					buffer = new byte[stream.Length];
					stream.Read(buffer, 0, buffer.Length);
					stream.Close();
				}
			}

			return buffer;
		}
	}
}
