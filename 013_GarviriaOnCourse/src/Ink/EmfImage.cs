/*
 * Loads embedded image bytes into a GDI+ image on first use and plays a metafile back record by
 * record through two callbacks. These callbacks share the per-pass state held in the meta* fields.
 * Draw and GetSelectionInfo reset that state and enumerate with OnEnumMetafileBeautify, which can
 * rewrite font records, redraw selected text in selection colours and collect the selected text
 * with its rectangles. LoadTerms enumerates once with OnEnumMetafileForTerms into a memory DC,
 * building the token rectangles behind GetTokenizer and the hit highlights. LoadImage must run
 * before any of these, because it registers the embedded fonts and creates fImage and fMetafile.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Globalization;
using Garviria.Win32;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Binder image containing an embedded emf image.
	/// </summary>
	internal class EmfImage : IBinder, IDisposable
	{
		/// <summary>
		/// Read only by the fFsl field initializer, so a change applies to images constructed
		/// afterwards and leaves existing instances untouched.
		/// </summary>
		public static FontSwapLevel DefaultFontSwapLevel
		{
			get { return sDefaultFontSwapLevel; }
			set { sDefaultFontSwapLevel = value; }
		}

		/// <summary>
		/// Read only by the fForceFontName initializer, so existing instances keep the name they
		/// were created with.
		/// </summary>
		public static string DefaultForceFontName
		{
			get { return sForceFontName; }
			set { sForceFontName = value; }
		}

		/// <summary>
		/// Builds a new string on each call, so callers cannot alter the shared delimiter array.
		/// </summary>
		public static string Delimiters
		{
			get { return new string(sDelimiters); }
		}

		/// <summary>
		/// Read each time a selected text record is replayed, so a change shows on every instance
		/// at its next Draw or GetSelectionInfo.
		/// </summary>
		public static Color SelectBackgroundColor
		{
			get { return sSelectBackgroundColor; }
			set { sSelectBackgroundColor = value; }
		}

		public static Color SelectForegroundColor
		{
			get { return sSelectForegroundColor; }
			set { sSelectForegroundColor = value; }
		}

		/// <summary>
		/// DrawHighlights blends this colour at alpha 64 of 255, so the text under a hit stays
		/// visible.
		/// </summary>
		public static Color HighlightHitsColor
		{
			get { return sHighlightHitsColor; }
			set { sHighlightHitsColor = value; }
		}

		/// <summary>
		/// Font wrappers that LoadImage registers once before decoding and that Dispose
		/// unregisters; OnEnumMetafileBeautify matches their file names against face names ending
		/// in ".tmp".
		/// </summary>
		ArrayList fFonts = new ArrayList();
		/// <summary>
		/// Raw image bytes; they are decoded lazily by LoadImage and written back as base64 by
		/// Save.
		/// </summary>
		byte[] fEmfBytes = new byte[0];
		/// <summary>
		/// Null until LoadImage runs; fMetafile is the same object cast to Metafile, and it stays
		/// null when the bytes decode to a raster image, which sends Draw to its DrawImage branch.
		/// </summary>
		Image fImage = null;
		Metafile fMetafile = null;
		/// <summary>
		/// Guards font registration so LoadImage registers at most once and Dispose unregisters
		/// only after a registration.
		/// </summary>
		bool fRegistered = false;
		FontSwapLevel fFsl = DefaultFontSwapLevel;
		string fForceFontName = DefaultForceFontName;

		/// <summary>
		/// Pixels times 2540 divided by DPI gives units of 1/2540 inch; for example, 96 pixels at
		/// 96 dpi becomes 2540.
		/// </summary>
		const int s_iHundredthInches = 2540;
		const double s_dHundredthInches = 2540d;

		/// <summary>
		/// None makes OnEnumMetafileBeautify skip font rewriting entirely.
		/// </summary>
		static FontSwapLevel sDefaultFontSwapLevel = FontSwapLevel.None;
		static string sForceFontName = "Times New Roman";
		static char[] sDelimiters = new char[] {
			' ', //32
			'~', //126
			'`', //96
			'!', //33
			'#', //35
			'$', //36
			'%', //37
			'^', //94
			'&', //38
			'*', //42
			'(', //40
			')', //41
			'-', //45
			'+', //43
			'=', //61
			'{', //123
			'}', //125
			'[', //91
			']', //93
			':', //58
			';', //59
			'"', //34
			'\'', //39
			'|', //124
			'\\', //92
			'<', //60
			',', //44
			'>', //62
			'.', //46
			'?', //63
			'/' //47
		};
		static Color sSelectBackgroundColor = Color.DarkBlue;
		static Color sSelectForegroundColor = Color.White;
		static Color sHighlightHitsColor = Color.Gold;
		/// <summary>
		/// Filled once during type initialisation with the LOGFONT of every ANSI-charset family
		/// reported by GDI; FindNearMatch searches this list.
		/// </summary>
		static ArrayList sSystemFonts = LoadSystemFonts();

		/// <summary>
		/// This function serializes the given object to an unmanaged global memory and returns it in a byte array.
		/// </summary>
		internal static byte[] RawSerialize(object anything)
		{
			// Marshals through a temporary unmanaged buffer sized by Marshal.SizeOf, so the
			// returned array is exactly the marshalled size of the structure. The buffer is fresh,
			// so no old contents need freeing before StructureToPtr.
			int rawsize = Marshal.SizeOf(anything);
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			Marshal.StructureToPtr(anything, buffer, false);
			byte[] rawdatas = new byte[rawsize];
			Marshal.Copy(buffer, rawdatas, 0, rawsize);
			Marshal.FreeHGlobal(buffer);
			return rawdatas;
		}

		/// <summary>
		/// Writes at the stream's current position; font substitution uses this to overwrite the
		/// start of a record buffer in place.
		/// </summary>
		internal static void RawSerialize(object anything, Stream stream)
		{
			byte[] bytes = RawSerialize(anything);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// This function returns an object, initialized with bytes provided in the rawdatas byte array.
		/// </summary>
		/// <param name="rawdatas">rawdatas byte array</param>
		/// <param name="anytype">type for returned object</param>
		internal static object RawDeserialize(byte[] rawdatas, Type anytype)
		{
			// Returns null instead of reading past the array when the input is shorter than the
			// marshalled size of the type.
			int rawsize = Marshal.SizeOf(anytype);
			if (rawsize > rawdatas.Length)
				return null;
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			Marshal.Copy(rawdatas, 0, buffer, rawsize);
			object retobj = Marshal.PtrToStructure(buffer, anytype);
			Marshal.FreeHGlobal(buffer);
			return retobj;
		}

		/// <summary>
		/// The array always has the full marshalled size, so if Read returns fewer bytes the tail
		/// stays zero and a structure is still built from it.
		/// </summary>
		internal static object RawDeserialize(Stream stream, Type anytype)
		{
			byte[] bytes = new byte[Marshal.SizeOf(anytype)];
			stream.Read(bytes, 0, bytes.Length);
			return RawDeserialize(bytes, anytype);
		}

		/// <summary>
		/// Keeps characters in order and drops every occurrence of any listed one; for example,
		/// "Times New-Roman" with ' ' and '-' becomes "TimesNewRoman".
		/// </summary>
		internal static string StripChars(string str, char[] strippers)
		{
			StringBuilder buf = new StringBuilder(str.Length);
			foreach (char ch in str)
			{
				bool strip = false;
				foreach (char stripper in strippers)
				{
					if (ch == stripper)
					{
						strip = true;
						break;
					}
				}
				if (!strip)
				{
					buf.Append(ch);
				}
			}
			return buf.ToString();
		}

		/// <summary>
		/// Decodes with the ASCII encoding, whose default fallback turns bytes above 0x7F into '?'.
		/// </summary>
		internal static string ReadAsciiString(Stream stream, int length)
		{
			System.IO.BinaryReader br = new System.IO.BinaryReader(stream, System.Text.Encoding.ASCII);
			Char[] chars = br.ReadChars(length);
			return new String(chars);
		}

		/// <summary>
		/// Returns how many elements of the given size, starting at offset, lie within a record of dataSize bytes.
		/// </summary>
		private static int CountInRecord(int offset, int count, int elementSize, int dataSize)
		{
			// Counts only whole elements that fit between offset and dataSize. For example, offset
			// 8, count 10, size 2 and dataSize 20 gives min(10, 12 / 2) = 6. A negative or
			// out-of-range offset, or a non-positive count, yields 0.
			if (offset < 0 || count <= 0 || offset >= dataSize)
				return 0;
			return Math.Min(count, (dataSize - offset) / elementSize);
		}

		private static bool IsInRecord(int offset, int count, int elementSize, int dataSize)
		{
			// True only when every requested element fits. A count of 0 returns true, because
			// CountInRecord then yields 0.
			return count >= 0 && CountInRecord(offset, count, elementSize, dataSize) == count;
		}

		/// <summary>
		/// Runs from the static initializer of sSystemFonts. A GCHandle to the list travels through
		/// lParam so the static callback can reach it, and the finally block releases the screen DC
		/// and frees the handle even if enumeration throws.
		/// </summary>
		static ArrayList LoadSystemFonts()
		{
			sSystemFonts = new ArrayList();

			Win32.EnumFontFamiliesExProc proc = new Win32.EnumFontFamiliesExProc(OnEnumFontFamilies);
			Win32.LOGFONT logFont = new Win32.LOGFONT();

			// With the default character set and an empty face name, EnumFontFamiliesEx reports
			// every family in every character set, so OnEnumFontFamilies filters the entries.
			logFont.lfCharSet = (byte)Win32.CharSet.Default;

			GCHandle gch = GCHandle.Alloc(sSystemFonts);
			IntPtr hDesktopDC = Win32.GetDC((IntPtr)0);

			try
			{
				Win32.EnumFontFamiliesExW(hDesktopDC, ref logFont, proc, (IntPtr)gch, 0);
			}
			finally
			{
				Win32.ReleaseDC((IntPtr)0, hDesktopDC);
				gch.Free();
			}
		
			return sSystemFonts;
		}

		/// <summary>
		/// Keeps only ANSI-charset entries, recovering the target list from the GCHandle passed as
		/// lParam. Returning 1 asks GDI to continue the enumeration.
		/// </summary>
		static int OnEnumFontFamilies(IntPtr lpelfe, IntPtr lpntme, int fontType, IntPtr lParam)
		{
			Win32.ENUMLOGFONTEX logFont = (Win32.ENUMLOGFONTEX)Marshal.PtrToStructure(lpelfe, typeof(Win32.ENUMLOGFONTEX));
			Win32.NEWTEXTMETRIC phyFont = (Win32.NEWTEXTMETRIC)Marshal.PtrToStructure(lpntme, typeof(Win32.NEWTEXTMETRIC));
			if (logFont.elfLogFont.lfCharSet == (byte)Win32.CharSet.Ansi)
			{
				GCHandle gch = (GCHandle)lParam;
				ArrayList list = (ArrayList)gch.Target;
				list.Add(logFont.elfLogFont);
			}
			return 1;
		}
		
		/// <summary>
		/// Per-pass playback state shared between the entry points and the enumeration callbacks;
		/// Draw, GetSelectionInfo and LoadTerms reset it before each enumeration.
		/// </summary>
		IntPtr metaHdc;
		Point metaWindowExt;
		Point metaWindowOrg;
		Point metaViewportExt;
		Point metaViewportOrg;
		int metaDpiX;
		int metaDpiY;
		double metaWidth;
		double metaHeight;
		/// <summary>
		/// The mode from the last SetTextAlign record; small text records mask it into horizontal
		/// and vertical parts to place their rectangle.
		/// </summary>
		uint metaMaskTextAlignment;
		/// <summary>
		/// Null until an EmfHeader record starts a Beautify pass, which replaces it with an empty
		/// list; GetSelectionInfo treats null as "nothing collected".
		/// </summary>
		ArrayList metaRectAndText = null;
		/// <summary>
		/// An empty rectangle turns off all selection handling in OnEnumMetafileBeautify.
		/// </summary>
		Rectangle metaSelection;
		bool metaFontSwapped = false;
		/// <summary>
		/// Maps a font object handle index to whether its creation record was rewritten;
		/// SelectObject records read it to set metaFontSwapped.
		/// </summary>
		Hashtable metaHandleSwapList = new Hashtable();

		/// <summary>
		/// Indexes into fTermNRects set by HighlightTerms; an empty array skips the highlight pass
		/// in Draw.
		/// </summary>
		int[] fHitTermOffsets = new int[0];
		/// <summary>
		/// Built lazily by LoadTerms; null means it has not been built yet.
		/// </summary>
		ArrayList fTermNRects = null;

		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
		private struct PDF_ACSII_MAP_TO_UNICODE
		{
			public char wcPdf;
			public char wcUnicode;
			public PDF_ACSII_MAP_TO_UNICODE(int pdf, int unicode)
			{
				wcPdf = (char)pdf;
				wcUnicode = (char)unicode;
			}
		}

		static char[] s_wAsciiTable = (" !\"#$%&'()*+, -./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~").ToCharArray();

		/// <summary>
		/// Entries are sorted ascending by wcPdf, and MapPdfAsciiToUnicode relies on that order to
		/// stop scanning early.
		/// </summary>
		static PDF_ACSII_MAP_TO_UNICODE[] s_AsciiMapToUnicodeTable = new PDF_ACSII_MAP_TO_UNICODE[]
		{
			new PDF_ACSII_MAP_TO_UNICODE(128,8364),
			new PDF_ACSII_MAP_TO_UNICODE(130,8218),
			new PDF_ACSII_MAP_TO_UNICODE(131,402),
			new PDF_ACSII_MAP_TO_UNICODE(132,8222),
			new PDF_ACSII_MAP_TO_UNICODE(133,8230),
			new PDF_ACSII_MAP_TO_UNICODE(134,8224),
			new PDF_ACSII_MAP_TO_UNICODE(135,8225),
			new PDF_ACSII_MAP_TO_UNICODE(136,710),
			new PDF_ACSII_MAP_TO_UNICODE(137,8240),
			new PDF_ACSII_MAP_TO_UNICODE(138,352),
			new PDF_ACSII_MAP_TO_UNICODE(139,8249),
			new PDF_ACSII_MAP_TO_UNICODE(140,338),
			new PDF_ACSII_MAP_TO_UNICODE(141,8220),
			new PDF_ACSII_MAP_TO_UNICODE(142,8221),
			new PDF_ACSII_MAP_TO_UNICODE(144,8217),
			new PDF_ACSII_MAP_TO_UNICODE(145,8216),
			new PDF_ACSII_MAP_TO_UNICODE(146,8217),
			new PDF_ACSII_MAP_TO_UNICODE(147,8220),
			new PDF_ACSII_MAP_TO_UNICODE(148,8221),
			new PDF_ACSII_MAP_TO_UNICODE(149,8226),
			new PDF_ACSII_MAP_TO_UNICODE(150,8211),
			new PDF_ACSII_MAP_TO_UNICODE(151,8212),
			new PDF_ACSII_MAP_TO_UNICODE(152,732),
			new PDF_ACSII_MAP_TO_UNICODE(153,8482),
			new PDF_ACSII_MAP_TO_UNICODE(154,353),
			new PDF_ACSII_MAP_TO_UNICODE(155,8250),
			new PDF_ACSII_MAP_TO_UNICODE(156,339),
			new PDF_ACSII_MAP_TO_UNICODE(158,382),
			new PDF_ACSII_MAP_TO_UNICODE(159,376),
			new PDF_ACSII_MAP_TO_UNICODE(165,8226),
			new PDF_ACSII_MAP_TO_UNICODE(170,8482),
			new PDF_ACSII_MAP_TO_UNICODE(173,8800),
			new PDF_ACSII_MAP_TO_UNICODE(176,8734),
			new PDF_ACSII_MAP_TO_UNICODE(178,8804),
			new PDF_ACSII_MAP_TO_UNICODE(179,8805),
			new PDF_ACSII_MAP_TO_UNICODE(182,8706),
			new PDF_ACSII_MAP_TO_UNICODE(183,8721),
			new PDF_ACSII_MAP_TO_UNICODE(184,8719),
			new PDF_ACSII_MAP_TO_UNICODE(186,8747),
			new PDF_ACSII_MAP_TO_UNICODE(195,8730),
			new PDF_ACSII_MAP_TO_UNICODE(197,8776),
			new PDF_ACSII_MAP_TO_UNICODE(198,8710),
			new PDF_ACSII_MAP_TO_UNICODE(201,8230),
			new PDF_ACSII_MAP_TO_UNICODE(204,45),
			new PDF_ACSII_MAP_TO_UNICODE(207,46),
			new PDF_ACSII_MAP_TO_UNICODE(208,8211),
			new PDF_ACSII_MAP_TO_UNICODE(209,8212),
			new PDF_ACSII_MAP_TO_UNICODE(210,8220),
			new PDF_ACSII_MAP_TO_UNICODE(211,8221),
			new PDF_ACSII_MAP_TO_UNICODE(212,8216),
			new PDF_ACSII_MAP_TO_UNICODE(213,8217),
			new PDF_ACSII_MAP_TO_UNICODE(214,247),
			new PDF_ACSII_MAP_TO_UNICODE(215,9674),
			new PDF_ACSII_MAP_TO_UNICODE(218,8260),
			new PDF_ACSII_MAP_TO_UNICODE(219,8364),
			new PDF_ACSII_MAP_TO_UNICODE(220,8249),
			new PDF_ACSII_MAP_TO_UNICODE(221,8250),
			new PDF_ACSII_MAP_TO_UNICODE(222,61441),
			new PDF_ACSII_MAP_TO_UNICODE(223,61442),
			new PDF_ACSII_MAP_TO_UNICODE(225,8729)
		};

		/// <summary>
		/// Replays each record onto the memory DC so the current font, alignment and origins are in
		/// place when text is measured. Text records become token rectangles in fTermNRects. It
		/// returns true on every path, so enumeration always continues.
		/// </summary>
		bool OnEnumMetafileForTerms(EmfPlusRecordType recordType, int flags, int dataSize, IntPtr data, PlayRecordCallback callbackData)
		{
			switch (recordType)
			{
				case EmfPlusRecordType.EmfBitBlt:
				case EmfPlusRecordType.EmfStretchBlt:
				case EmfPlusRecordType.EmfMaskBlt:
				case EmfPlusRecordType.EmfPlgBlt:
				case EmfPlusRecordType.EmfPolyBezier16:
				case EmfPlusRecordType.EmfPolygon16:
				case EmfPlusRecordType.EmfPolyline16:
				case EmfPlusRecordType.EmfPolyBezierTo16:
				case EmfPlusRecordType.EmfPolylineTo16:
				case EmfPlusRecordType.EmfPolyPolyline16:
				case EmfPlusRecordType.EmfPolyPolygon16:
				case EmfPlusRecordType.EmfPolyDraw16:
				case EmfPlusRecordType.EmfCreateColorSpace:
				case EmfPlusRecordType.EmfSetColorSpace:
				case EmfPlusRecordType.EmfDeleteColorSpace:
				case EmfPlusRecordType.EmfAlphaBlend:
				case EmfPlusRecordType.EmfTransparentBlt:
					// These record types return before the shared playback at the end, so they are
					// neither measured nor replayed on the memory DC.
					return true; //skip records with 16-bit integer points
				// The window and viewport origins captured here are added later to small text
				// records that carry a (0,0) reference point.
				case EmfPlusRecordType.EmfSetWindowExtEx:
				{
					Win32.EMRSETWINDOWEXTEX ev = (Win32.EMRSETWINDOWEXTEX)Marshal.PtrToStructure(data, typeof(Win32.EMRSETWINDOWEXTEX));
					metaWindowExt = new Point(ev.width, ev.height);
					break;
				}
				case EmfPlusRecordType.EmfSetWindowOrgEx:
				{
					Win32.EMRSETWINDOWORGEX ev = (Win32.EMRSETWINDOWORGEX)Marshal.PtrToStructure(data, typeof(Win32.EMRSETWINDOWORGEX));
					metaWindowOrg = new Point(ev.x, ev.y);
					break;
				}
				case EmfPlusRecordType.EmfSetViewportExtEx:
				{
					Win32.EMRSETVIEWPORTEXTEX ev = (Win32.EMRSETVIEWPORTEXTEX)Marshal.PtrToStructure(data, typeof(Win32.EMRSETVIEWPORTEXTEX));
					metaViewportExt = new Point(ev.width, ev.height);
					break;
				}
				case EmfPlusRecordType.EmfSetViewportOrgEx:
				{
					Win32.EMRSETVIEWPORTORGEX ev = (Win32.EMRSETVIEWPORTORGEX)Marshal.PtrToStructure(data, typeof(Win32.EMRSETVIEWPORTORGEX));
					metaViewportOrg = new Point(ev.x, ev.y);
					break;
				}
				case EmfPlusRecordType.EmfExtTextOutW:
				{
					Win32.EMREXTTEXTOUT ev = (Win32.EMREXTTEXTOUT)Marshal.PtrToStructure(data, typeof(Win32.EMREXTTEXTOUT));

					// An empty string adds no tokens, but the break still leads to the shared
					// playback, so the record is replayed.
					if (ev.emrtext.nChars == 0)
					{
						break;
					}

					// The data pointer starts after the EMR header, so the record-relative offset
					// is shifted by that header's size; with an 8-byte header, an offString of 76
					// becomes 68.
					int offString = (int)ev.emrtext.offString - Marshal.SizeOf(typeof(Win32.EMR));
					// The 2-byte characters must lie wholly inside dataSize before they are
					// copied; otherwise the record is only replayed.
					if (!IsInRecord(offString, ev.emrtext.nChars, 2, dataSize))
					{
						break;
					}

					Char[] ach = new Char[ev.emrtext.nChars];
					Marshal.Copy((IntPtr)(data.ToInt64() + offString), ach, 0, ev.emrtext.nChars);
					
					String str = this.MapPdfChars(ach, ev.emrtext.fOptions);

					//adjust for scale-to-fit/scale-to-fill
					float fMagic = 1f;
					// Only compatible graphics mode derives a scale from exScale; other modes keep
					// fMagic at 1.
					if (ev.iGraphicsMode == (uint)Win32.GraphicsMode.Compatible)
					{
						fMagic = ev.exScale / s_fHundredthInchesToTwoHundredTwentiethDeviceUnits;
					}

					// Spacing entries that the record does not hold stay zero, because nDx can be
					// smaller than nChars.
					int[] anSpacing = new Int32[ev.emrtext.nChars];
					// The Dx array follows the UTF-16 string; for example, a string ending at
					// offset 70 gives 70 % 4 = 2, so the spacing is read from 72.
					int offDx = (int)ev.emrtext.offString - Marshal.SizeOf(typeof(Win32.EMR)) + ev.emrtext.nChars * 2;
					offDx += offDx % 4; //adjust so padded on 32-bit boundary
					
					// Copies only as many 4-byte entries as fit inside the record, so a truncated
					// record never reads beyond dataSize.
					int nDx = CountInRecord(offDx, ev.emrtext.nChars, 4, dataSize);
					if (nDx > 0)
					{
						Marshal.Copy((IntPtr)(data.ToInt64() + offDx), anSpacing, 0, nDx);
					}
					
					AddKeywordsFromEmfRecord(metaHdc, Rectangle.FromLTRB(ev.rclBounds.left, ev.rclBounds.top, ev.rclBounds.right, ev.rclBounds.bottom), str, anSpacing, fMagic);
					break;
				}
				// The ANSI variant reads single bytes as ASCII and always uses an fMagic of 1.
				case EmfPlusRecordType.EmfExtTextOutA:
				{
					Win32.EMREXTTEXTOUT ev = (Win32.EMREXTTEXTOUT)Marshal.PtrToStructure(data, typeof(Win32.EMREXTTEXTOUT));
					
					if (ev.emrtext.nChars == 0)
					{
						break;
					}

					//get raw data
					int offString = (int)ev.emrtext.offString - Marshal.SizeOf(typeof(Win32.EMR));
					if (!IsInRecord(offString, ev.emrtext.nChars, 1, dataSize))
					{
						break;
					}
					byte[] abStr = new Byte[ev.emrtext.nChars];
					Marshal.Copy((IntPtr)(data.ToInt64() + offString), abStr, 0, ev.emrtext.nChars);

					MemoryStream ms = new MemoryStream(abStr, 0, abStr.Length);
					String str = ReadAsciiString(ms, abStr.Length);

					int[] anSpacing = new Int32[ev.emrtext.nChars];
					int offDx = (int)ev.emrtext.offString - Marshal.SizeOf(typeof(Win32.EMR)) + ev.emrtext.nChars;
					// Rounds up to the next multiple of 4; for example, a string ending at 69
					// moves the spacing start to 72, and 72 stays 72.
					offDx = (offDx + 3) & ~3; //adjust so padded on 32-bit boundary
					
					int nDx = CountInRecord(offDx, ev.emrtext.nChars, 4, dataSize);
					if (nDx > 0)
					{
						Marshal.Copy((IntPtr)(data.ToInt64() + offDx), anSpacing, 0, nDx);
					}
					
					AddKeywordsFromEmfRecord(metaHdc, Rectangle.FromLTRB(ev.rclBounds.left, ev.rclBounds.top, ev.rclBounds.right, ev.rclBounds.bottom), str, anSpacing, 1f);
					break;
				}
				// The layout of this record depends on flag bits carried in offString. A bounds
				// rectangle of 16 bytes precedes the text unless NoRclBounds is set, and
				// TextIsAscii chooses 1-byte or 2-byte characters.
				case EmfPlusRecordType.EmfSmallTextOut:
				{
					Win32.ADJ_EMRSMALLTEXTOUTA ev = (Win32.ADJ_EMRSMALLTEXTOUTA)Marshal.PtrToStructure(data, typeof(Win32.ADJ_EMRSMALLTEXTOUTA));
					if (ev.nChars == 0)
					{
						// Unlike the ExtTextOut cases, an empty small text record returns here
						// without being replayed.
						return true;
					}

					int offTextOffset = 0;
					
					if (((int)ev.offString & (int)Win32.EmrSmallTextOutSpecialCases.NoRclBounds) == (int)Win32.EmrSmallTextOutSpecialCases.NoRclBounds)
					{
						//there is no rclBounds member
					}
					else
					{
						//there is an rclBounds member
						offTextOffset = 16;
					}

					String str;
					if (((int)ev.offString & (int)Win32.EmrSmallTextOutSpecialCases.TextIsAscii) == (int)Win32.EmrSmallTextOutSpecialCases.TextIsAscii)
					{
						// The text starts at the strTextPosition field, plus the 16 bytes of
						// bounds when those are present.
						int offString = (int)(IntPtr)Marshal.OffsetOf(ev.GetType(), "strTextPosition") + offTextOffset;
						if (!IsInRecord(offString, ev.nChars, 1, dataSize))
						{
							break;
						}
						byte[] abStr = new Byte[ev.nChars];
						Marshal.Copy((IntPtr)(data.ToInt64() + offString), abStr, 0, ev.nChars);
						MemoryStream ms = new MemoryStream(abStr, 0, abStr.Length);
						str = ReadAsciiString(ms, abStr.Length);
					}
					else
					{
						int offString = (int)(IntPtr)Marshal.OffsetOf(ev.GetType(), "strTextPosition") + offTextOffset;
						if (!IsInRecord(offString, ev.nChars, 2, dataSize))
						{
							break;
						}
						char[] achStr = new Char[ev.nChars];
						Marshal.Copy((IntPtr)(data.ToInt64() + offString), achStr, 0, ev.nChars);
						str = MapPdfChars(achStr, 0);
					}

					// A (0,0) reference point means the text is drawn at the current position. The
					// first MoveToEx returns that position into pt, the second moves back to it,
					// and the window and viewport origins are then added.
					Point pt = new Point(ev.x, ev.y);
					if (ev.x == 0 && ev.y == 0)
					{
						Win32.MoveToEx(metaHdc, 0, 0, ref pt);
						Point tmp = new Point(0, 0);
						Win32.MoveToEx(metaHdc, pt.X, pt.Y, ref tmp);

						pt.X += metaWindowOrg.X;
						pt.Y += metaWindowOrg.Y;
						pt.X += metaViewportOrg.X;
						pt.Y += metaViewportOrg.Y;
					}

					//calculate rect
					double dHundredthInchesToTwoHundredTwentiethDeviceUnits = s_dHundredthInches / metaDpiX;

					if (ev.exScale == 0)
						ev.exScale = (float)dHundredthInchesToTwoHundredTwentiethDeviceUnits;
					if (ev.eyScale == 0)
						ev.eyScale = (float)dHundredthInchesToTwoHundredTwentiethDeviceUnits;
					
					// Left equals right and top equals bottom at first; the alignment offsets
					// below then open the rectangle to the text size.
					int leftw = (int)(ev.exScale * pt.X / dHundredthInchesToTwoHundredTwentiethDeviceUnits);
					int topw = (int)(ev.eyScale * pt.Y / dHundredthInchesToTwoHundredTwentiethDeviceUnits);
					int rightw = (int)(ev.exScale * pt.X / dHundredthInchesToTwoHundredTwentiethDeviceUnits);
					int bottomw = (int)(ev.eyScale * pt.Y / dHundredthInchesToTwoHundredTwentiethDeviceUnits);
					
					//adjust for scale-to-fit/scale-to-fill
					float fMagic = 1f;
					if (ev.exScale > 0)
					{
						fMagic = ev.exScale / s_fHundredthInchesToTwoHundredTwentiethDeviceUnits;
					}
					
					Size textExtent = new Size(0, 0);
					Win32.GetTextExtentPoint32(metaHdc, str.ToCharArray(), str.Length, ref textExtent);

					// The measured extent is scaled by the same position factor and then by
					// fMagic, so the rectangle size matches the scaled text.
					textExtent = new Size((int)(ev.exScale * textExtent.Width / dHundredthInchesToTwoHundredTwentiethDeviceUnits * fMagic),
						(int)(ev.eyScale * textExtent.Height / dHundredthInchesToTwoHundredTwentiethDeviceUnits * fMagic));

					//Word TA_BASELINE always appears to left align horizontally
					int leftOffset = 0;
					int topOffset = 0; 
					int rightOffset = 0;  
					int bottomOffset = 0; 

					uint horzAlign = (uint)(this.metaMaskTextAlignment & (uint)Win32.HorzAlign.HorzMask);
					uint vertAlign = (uint)(this.metaMaskTextAlignment & (uint)Win32.VertAlign.VertMask);
			
					// With a width of 100, centring gives offsets -50 and +50 and right alignment
					// gives -100 and 0; UpdateCP and any unlisted value leave a zero-width
					// rectangle.
					switch (horzAlign)
					{
						case (uint)Win32.HorzAlign.HorzCenter:
							leftOffset -= textExtent.Width / 2;
							rightOffset = leftOffset + textExtent.Width;
							break;
			
						case (uint)Win32.HorzAlign.HorzLeft:
							rightOffset = leftOffset + textExtent.Width;
							break;
			
						case (uint)Win32.HorzAlign.HorzRight:
							leftOffset -= textExtent.Width;
							break;
				
						case (uint)Win32.HorzAlign.HorzUpdateCP:
							break;
					}

					// Baseline alignment spans from the ascent above the point to the descent
					// below it, using the font currently selected into the DC; any unlisted value
					// leaves a zero-height rectangle.
					switch (vertAlign)
					{
						case (uint)Win32.VertAlign.VertBaseline:
						{
							Win32.TEXTMETRIC tm = new Win32.TEXTMETRIC();
							Win32.GetTextMetrics(metaHdc, ref tm);
							topOffset -= tm.tmAscent;
							bottomOffset += tm.tmDescent;
							break;
						}
					
						case (uint)Win32.VertAlign.VertBottom:
							topOffset -= textExtent.Height;
							break;
			
						case (uint)Win32.VertAlign.VertTop:
							bottomOffset += textExtent.Height;
							break;
					}
			
					leftw += leftOffset;
					rightw += rightOffset;
					topw += topOffset;
					bottomw += bottomOffset;
			
					Rectangle lrect = new Rectangle(leftw, topw, rightw - leftw, bottomw - topw);

					// The empty spacing array makes AddKeywordsFromEmfRecord measure each token
					// with the DC font, and it passes 1 because fMagic is already applied to the
					// rectangle.
					AddKeywordsFromEmfRecord(metaHdc, lrect, str, new int[0], 1);
					break;
				}
				case EmfPlusRecordType.EmfSetTextAlign:
				{
					Win32.EMRSETTEXTALIGN ev = (Win32.EMRSETTEXTALIGN)Marshal.PtrToStructure(data, typeof(Win32.EMRSETTEXTALIGN));
					metaMaskTextAlignment = ev.iMode;
					break;
				}
				// PolyTextOut records produce no tokens and fall through to the shared playback.
				case EmfPlusRecordType.EmfPolyTextOutA:
				case EmfPlusRecordType.EmfPolyTextOutW:
				{
					break;
				}
				case EmfPlusRecordType.EmfSelectObject:
				{
					Win32.EMRSELECTOBJECT ev = (Win32.EMRSELECTOBJECT)Marshal.PtrToStructure(data, typeof(Win32.EMRSELECTOBJECT));

					//process
					byte[] buffer = null;
					if (data != System.IntPtr.Zero) 
					{
						buffer = new byte[dataSize];
						Marshal.Copy(data, buffer, 0, dataSize);
					}                
					fMetafile.PlayRecord(recordType, flags, dataSize, buffer);
                    
					// Called after the select record has been replayed, so the DC already holds
					// the newly selected object.
					BuildGlyphTable(metaHdc);

					break;
				}
			}

			//process
			byte[] anyBuffer = null;
			if (data != System.IntPtr.Zero) 
			{
				anyBuffer = new byte[dataSize];
				Marshal.Copy(data, anyBuffer, 0, dataSize);
			}                
			fMetafile.PlayRecord(recordType, flags, dataSize, anyBuffer);

			return true;
		}

		/// <param name="rclBounds">logic units</param>
		/// <param name="fMagic">device to logic factor</param>
		private void AddKeywordsFromEmfRecord(IntPtr hdc, Rectangle rclBounds, string text, int[] spacingArray, float fMagic)
		{
			//get full text extent
			char[] achText = text.ToCharArray();

			// Splits the text with TextTokenizer. For each token it finds the horizontal offset
			// and width, either from the record's spacing entries or by measuring with the DC
			// font, then converts them to 1/2540 inch through fMagic and the metafile DPI. Every
			// token gets the height of the whole string.
			int dWidth = 0;
			int dWidthExt = 0;
			Size textExtent = new Size(0, 0);
			Win32.GetTextExtentPoint32(hdc, achText, achText.Length, ref textExtent);
		
			TextTokenizer wt = new TextTokenizer(text);
			while (wt.MoveNext())
			{
				// Given spacing [10,10,12,10] and a token at index 2 of length 2: dWidth = 20,
				// dWidthExt = 22, the mid value is 11, and adding 11 / 2 = 5 gives a width of 27.
				if (spacingArray.Length > 0)
				{
					dWidth = 0;
					for (int ich = 0; ich < wt.TokenIndex; ich++)
					{
						dWidth += spacingArray[ich];
					}
				
					dWidthExt = 0;
					for (int ich = wt.TokenIndex; ich < (wt.TokenIndex + wt.TokenLength); ich++)
					{
						dWidthExt += spacingArray[ich];
					}
					int dWidthMid = dWidthExt / wt.TokenLength;
					dWidthExt += dWidthMid / 2;
				}
				else
				{
					// The prefix width is the extent of the first TokenIndex characters of the
					// whole string, so the token's left edge lines up with the measured text.
					Size textExtentTemp = new Size(0, 0);
					Win32.GetTextExtentPoint32(hdc, achText, wt.TokenIndex, ref textExtentTemp);
					dWidth = textExtentTemp.Width;

					char[] achToken = wt.Token.ToCharArray();
					Win32.GetTextExtentPoint32(hdc, achToken, wt.TokenLength, ref textExtentTemp);
					dWidthExt = textExtentTemp.Width;
				}

				// Scales by fMagic and truncates first, then multiplies by 2540 and divides by
				// DPI; for example, X 100 plus dWidth 20 at 96 dpi gives 120 * 2540 / 96 = 3175.
				TextAndRect tarect = new TextAndRect(
					wt.Token,
					new Rectangle(
						(int)((rclBounds.X + dWidth) * fMagic) * s_iHundredthInches / metaDpiX,
						(int)(rclBounds.Y * fMagic) * s_iHundredthInches / metaDpiY,
						(int)(dWidthExt * fMagic) * s_iHundredthInches / metaDpiX,
						(int)(textExtent.Height * fMagic) * s_iHundredthInches / metaDpiY
					)
				);

				fTermNRects.Add(tarect);
			}
		}

		/// <summary>
		/// Inserts before the first entry whose top lies below the new rectangle's bottom, so later
		/// lines follow earlier ones. Entries on the same line keep playback order; when no entry
		/// lies lower, the item is appended.
		/// </summary>
		void AppendSelectedText(string selectedText, Rectangle rect)
		{
			for (int i = 0; i < metaRectAndText.Count; i++)
			{
				TextAndRect tarect = (TextAndRect)metaRectAndText[i];
				if (tarect.Rect.Y > rect.Bottom)
				{
					metaRectAndText.Insert(i, new TextAndRect(selectedText, rect));
					return;
				}
			}
			metaRectAndText.Add(new TextAndRect(selectedText, rect));
		}

		/// <summary>
		/// Copy metafile enumeratator 
		/// </summary>
		bool OnEnumMetafileBeautify(EmfPlusRecordType recordType, int flags, int dataSize, IntPtr data, PlayRecordCallback callbackData)
		{
			// Every record is copied into a managed buffer first, so individual cases can rewrite
			// the bytes before replaying them. A case that replays the record itself returns true
			// to avoid the second playback at the end.
			byte[] buffer = null;
			if (data != System.IntPtr.Zero) 
			{
				buffer = new byte[dataSize];
				Marshal.Copy(data, buffer, 0, dataSize);
			}                

			switch (recordType)
			{
				case EmfPlusRecordType.EmfHeader:
				{
					// Each pass starts a fresh list, so selected text from an earlier Draw or
					// GetSelectionInfo never carries over.
					this.metaRectAndText = new ArrayList();
					break;
				}
				case EmfPlusRecordType.EmfSetWindowExtEx:
				{
					Win32.EMRSETWINDOWEXTEX ev = (Win32.EMRSETWINDOWEXTEX)Marshal.PtrToStructure(data, typeof(Win32.EMRSETWINDOWEXTEX));
					metaWindowExt = new Point(ev.width, ev.height);
					break;
				}
				case EmfPlusRecordType.EmfSetWindowOrgEx:
				{
					Win32.EMRSETWINDOWORGEX ev = (Win32.EMRSETWINDOWORGEX)Marshal.PtrToStructure(data, typeof(Win32.EMRSETWINDOWORGEX));
					metaWindowOrg = new Point(ev.x, ev.y);
					break;
				}
				case EmfPlusRecordType.EmfSetViewportExtEx:
				{
					Win32.EMRSETVIEWPORTEXTEX ev = (Win32.EMRSETVIEWPORTEXTEX)Marshal.PtrToStructure(data, typeof(Win32.EMRSETVIEWPORTEXTEX));
					metaViewportExt = new Point(ev.width, ev.height);
					break;
				}
				case EmfPlusRecordType.EmfSetViewportOrgEx:
				{
					Win32.EMRSETVIEWPORTORGEX ev = (Win32.EMRSETVIEWPORTORGEX)Marshal.PtrToStructure(data, typeof(Win32.EMRSETVIEWPORTORGEX));
					metaViewportOrg = new Point(ev.x, ev.y);
					break;
				}
				case EmfPlusRecordType.EmfSetTextAlign:
				{
					Win32.EMRSETTEXTALIGN ev = (Win32.EMRSETTEXTALIGN)Marshal.PtrToStructure(data, typeof(Win32.EMRSETTEXTALIGN));
					metaMaskTextAlignment = ev.iMode;
					break;
				}
				case EmfPlusRecordType.EmfExtCreateFontIndirect:
				{
					// Font rewriting happens only when font swapping is on and the face name ends
					// in ".tmp"; every other font record is replayed as stored.
					if (this.fFsl == FontSwapLevel.None)
					{
						break;
					}

					Win32.EMREXTCREATEFONTINDIRECT ev = (Win32.EMREXTCREATEFONTINDIRECT)Marshal.PtrToStructure(data, typeof(Win32.EMREXTCREATEFONTINDIRECT));

					String faceName = ev.elfw.elfLogFont.lfFaceName.ToLower(CultureInfo.InvariantCulture);
					if (!faceName.EndsWith(".tmp"))
					{
						break;
					}

					// The face name is compared with each wrapper's file name, ignoring case. The
					// break that follows a match leaves the loop, so the handle is then recorded
					// as not swapped.
					foreach (FontWrapper wrapper in fFonts)
					{
						if (wrapper.FileName.ToLower(CultureInfo.InvariantCulture).Equals(faceName))
						{
							TrueTypeFont ttf = wrapper.TrueTypeFont;
							if (ttf.ShouldSwap)
							{
								Win32.LOGFONT logFont = FindNearMatch(ttf.FamilyName, ttf.StyleMask);
								// A LOGFONT without a face name means FindNearMatch found nothing;
								// the original record is then replayed and the handle is marked as
								// not swapped.
								if (logFont.lfFaceName == null || logFont.lfFaceName.Length == 0)
								{
									break;
								}
								
								//update ev.elfw.elfLogFont
								ev.elfw.elfLogFont.lfPitchAndFamily = logFont.lfPitchAndFamily;
								ev.elfw.elfLogFont.lfFaceName = logFont.lfFaceName;

								if ((ttf.StyleMask & FontStyle.Bold) > 0)
								{
									// The Thin weight is added for bold styles; other style bits
									// simply set their LOGFONT flags to 1.
									ev.elfw.elfLogFont.lfWeight += (int)Win32.FontWeight.Thin;
								}
								if ((ttf.StyleMask & FontStyle.Italic) > 0)
								{
									ev.elfw.elfLogFont.lfItalic = (byte)1;
								}
								if ((ttf.StyleMask & FontStyle.Underline) > 0)
								{
									ev.elfw.elfLogFont.lfUnderline = (byte)1;
								}
								if ((ttf.StyleMask & FontStyle.Strikeout) > 0)
								{
									ev.elfw.elfLogFont.lfStrikeOut = (byte)1;
								}


								// The stream wraps the buffer without growing, so the changed
								// structure overwrites the start of the record and any trailing
								// bytes keep their values.
								MemoryStream stream = new MemoryStream(buffer, 0, dataSize);

								EmfImage.RawSerialize(ev, stream);
								stream.Seek(0, SeekOrigin.Begin);
								stream.Read(buffer, 0, dataSize);

								fMetafile.PlayRecord(recordType, flags, dataSize, buffer);

								// Remove followed by Add replaces the entry for a reused handle
								// index, because Hashtable.Add throws on a duplicate key.
								metaHandleSwapList.Remove(ev.ihFont);
								metaHandleSwapList.Add(ev.ihFont, true);

								return true;
							}
							break;
						}
					}
				
					metaHandleSwapList.Remove(ev.ihFont);
					metaHandleSwapList.Add(ev.ihFont, false);

					break;
				}
				case EmfPlusRecordType.EmfSelectObject:
				{
					if (this.fFsl != FontSwapLevel.None)
					{
						Win32.EMRSELECTOBJECT ev = (Win32.EMRSELECTOBJECT)Marshal.PtrToStructure(data, typeof(Win32.EMRSELECTOBJECT));

						// An unknown handle, such as a stock object or a non-font object, leaves
						// metaFontSwapped as it was.
						if (metaHandleSwapList.ContainsKey(ev.ihObject))
						{
							metaFontSwapped = (bool)(metaHandleSwapList[ev.ihObject]);
						}
					}

					//process
					fMetafile.PlayRecord(recordType, flags, dataSize, buffer);

					BuildGlyphTable(metaHdc);

					return true;
				}
				// When the current font was swapped, this case clears the glyph-index option and
				// writes the mapped characters over the string. GDI then draws them as characters
				// in the substitute font instead of as glyph indices of the original font.
				case EmfPlusRecordType.EmfExtTextOutW:
				{
					Win32.EMREXTTEXTOUT ev = (Win32.EMREXTTEXTOUT)Marshal.PtrToStructure(data, typeof(Win32.EMREXTTEXTOUT));
					
					int offString = (int)ev.emrtext.offString - Marshal.SizeOf(typeof(Win32.EMR));
					if (!IsInRecord(offString, ev.emrtext.nChars, 2, dataSize))
					{
						break;
					}

					Char[] ach = new Char[ev.emrtext.nChars];
					Marshal.Copy((IntPtr)(data.ToInt64() + offString), ach, 0, ev.emrtext.nChars);
					
					String str = this.MapPdfChars(ach, ev.emrtext.fOptions);

					if (metaFontSwapped)
					{
						ev.emrtext.fOptions &= ~(uint)Win32.EmrTextOutOptions.GlyphIndex;

						// The buffer is pinned so its address stays fixed while StructureToPtr
						// writes the changed header into it.
						GCHandle hBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
						try
						{
							IntPtr pRecord = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0);
							System.Runtime.InteropServices.Marshal.StructureToPtr(ev, pRecord, false);
						}
						finally
						{
							hBuffer.Free();
						}

						// MapPdfChars emits one character per input character, so the rewrite
						// covers exactly the nChars UTF-16 slots of the original string.
						MemoryStream stream = new MemoryStream(buffer, 0, dataSize);
						stream.Seek(offString, SeekOrigin.Begin);
						BinaryWriter bw = new BinaryWriter(stream, Encoding.Unicode);
						char[] achStr = str.ToCharArray();
						bw.Write(achStr);

						stream.Seek(0, SeekOrigin.Begin);
						stream.Read(buffer, 0, dataSize);
					}

					// The record bounds are converted to 1/2540 inch before testing. Text counts
					// as selected when the overlap exceeds 80% of its area; for example, bounds of
					// 100x50 (5000) with a 100x45 overlap (4500) gives 0.9.
					if (!metaSelection.IsEmpty)
					{
						Char[] ach2 = str.ToCharArray();
						Size textExtent = new Size(0, 0);
						Win32.GetTextExtentPoint32(metaHdc, ach2, ach2.Length, ref textExtent);
						Rectangle bounds = new Rectangle(ev.rclBounds.left * EmfImage.s_iHundredthInches / (int)metaDpiX,
							ev.rclBounds.top * EmfImage.s_iHundredthInches / (int)metaDpiY,
							(ev.rclBounds.right - ev.rclBounds.left) * EmfImage.s_iHundredthInches / (int)metaDpiX,
							textExtent.Height * EmfImage.s_iHundredthInches / (int)metaDpiY);

						Rectangle rcis = Rectangle.Intersect(bounds, metaSelection);
						float f = (float)(rcis.Width * rcis.Height) / (float)(bounds.Width * bounds.Height);
						if (f > .8)
						{
							this.AppendSelectedText(str, bounds);

							// The previous colours and background mode are restored after the
							// replay, so records that follow draw normally.
							uint oldTextColor = Win32.SetTextColor(metaHdc, (uint)ColorTranslator.ToWin32(EmfImage.SelectForegroundColor));
							uint oldBkColor = Win32.SetBkColor(metaHdc, (uint)ColorTranslator.ToWin32(EmfImage.SelectBackgroundColor));
							int oldBkMode = Win32.SetBkMode(metaHdc, (int)Win32.BkMode.Opaque);

							fMetafile.PlayRecord(recordType, flags, dataSize, buffer);

							Win32.SetTextColor(metaHdc, oldTextColor);
							Win32.SetBkColor(metaHdc, oldBkColor);
							Win32.SetBkMode(metaHdc, oldBkMode);

							return true;
						}
					}
					break;
				}
				case EmfPlusRecordType.EmfExtTextOutA:
				{
					// The ANSI case compares the raw rclBounds with the selection and accepts any
					// overlap at all.
					if (!metaSelection.IsEmpty)
					{
						Win32.EMREXTTEXTOUT ev = (Win32.EMREXTTEXTOUT)Marshal.PtrToStructure(data, typeof(Win32.EMREXTTEXTOUT));
						int offString = (int)ev.emrtext.offString - Marshal.SizeOf(typeof(Win32.EMR));
						if (!IsInRecord(offString, ev.emrtext.nChars, 1, dataSize))
						{
							break;
						}
						byte[] abStr = new Byte[ev.emrtext.nChars];
						Marshal.Copy((IntPtr)(data.ToInt64() + offString), abStr, 0, ev.emrtext.nChars);

						MemoryStream ms = new MemoryStream(abStr, 0, abStr.Length);
						String str = ReadAsciiString(ms, abStr.Length);

						Char[] ach2 = str.ToCharArray();
						Size textExtent = new Size(0, 0);
						Win32.GetTextExtentPoint32(metaHdc, ach2, ach2.Length, ref textExtent);
						Rectangle bounds = new Rectangle(ev.rclBounds.left, ev.rclBounds.top, ev.rclBounds.right - ev.rclBounds.left, textExtent.Height);
						
						if (bounds.IntersectsWith(metaSelection))
						{
							this.AppendSelectedText(str, bounds);

							//draw highlighted text
							uint oldTextColor = Win32.SetTextColor(metaHdc, (uint)ColorTranslator.ToWin32(EmfImage.SelectForegroundColor));
							uint oldBkColor = Win32.SetBkColor(metaHdc, (uint)ColorTranslator.ToWin32(EmfImage.SelectBackgroundColor));
							int oldBkMode = Win32.SetBkMode(metaHdc, (int)Win32.BkMode.Opaque);
							fMetafile.PlayRecord(recordType, flags, dataSize, buffer);
							Win32.SetTextColor(metaHdc, oldTextColor);
							Win32.SetBkColor(metaHdc, oldBkColor);
							Win32.SetBkMode(metaHdc, oldBkMode);
							return true;
						}
					}
					break;
				}
				case EmfPlusRecordType.EmfSmallTextOut:
				{
					// The rectangle is built the same way as in OnEnumMetafileForTerms, and any
					// overlap with the selection counts.
					if (!metaSelection.IsEmpty)
					{
						Win32.ADJ_EMRSMALLTEXTOUTA ev = (Win32.ADJ_EMRSMALLTEXTOUTA)Marshal.PtrToStructure(data, typeof(Win32.ADJ_EMRSMALLTEXTOUTA));
						if (ev.nChars == 0)
						{
							return true;
						}

						int offTextOffset = 0;
					
						if (((int)ev.offString & (int)Win32.EmrSmallTextOutSpecialCases.NoRclBounds) == (int)Win32.EmrSmallTextOutSpecialCases.NoRclBounds)
						{
							//there is no rclBounds member
						}
						else
						{
							//there is an rclBounds member
							offTextOffset = 16;
						}

						String str;
						if (((int)ev.offString & (int)Win32.EmrSmallTextOutSpecialCases.TextIsAscii) == (int)Win32.EmrSmallTextOutSpecialCases.TextIsAscii)
						{
							int offString = (int)(IntPtr)Marshal.OffsetOf(ev.GetType(), "strTextPosition") + offTextOffset;
							if (!IsInRecord(offString, ev.nChars, 1, dataSize))
							{
								break;
							}
							byte[] abStr = new Byte[ev.nChars];
							Marshal.Copy((IntPtr)(data.ToInt64() + offString), abStr, 0, ev.nChars);
							MemoryStream ms = new MemoryStream(abStr, 0, abStr.Length);
							str = ReadAsciiString(ms, abStr.Length);
						}
						else
						{
							int offString = (int)(IntPtr)Marshal.OffsetOf(ev.GetType(), "strTextPosition") + offTextOffset;
							if (!IsInRecord(offString, ev.nChars, 2, dataSize))
							{
								break;
							}
							char[] achStr = new Char[ev.nChars];
							Marshal.Copy((IntPtr)(data.ToInt64() + offString), achStr, 0, ev.nChars);
							str = MapPdfChars(achStr, 0);
						}

						Point pt = new Point(ev.x, ev.y);
						if (ev.x == 0 && ev.y == 0)
						{
							Win32.MoveToEx(metaHdc, 0, 0, ref pt);
							Point tmp = new Point(0, 0);
							Win32.MoveToEx(metaHdc, pt.X, pt.Y, ref tmp);

							pt.X += metaWindowOrg.X;
							pt.Y += metaWindowOrg.Y;
							pt.X += metaViewportOrg.X;
							pt.Y += metaViewportOrg.Y;
						}

						//calculate rect
						double dHundredthInchesToTwoHundredTwentiethDeviceUnits = s_dHundredthInches / metaDpiX;

						if (ev.exScale == 0)
							ev.exScale = (float)dHundredthInchesToTwoHundredTwentiethDeviceUnits;
						if (ev.eyScale == 0)
							ev.eyScale = (float)dHundredthInchesToTwoHundredTwentiethDeviceUnits;
					
						int leftw = (int)(ev.exScale * pt.X / dHundredthInchesToTwoHundredTwentiethDeviceUnits);
						int topw = (int)(ev.eyScale * pt.Y / dHundredthInchesToTwoHundredTwentiethDeviceUnits);
						int rightw = (int)(ev.exScale * pt.X / dHundredthInchesToTwoHundredTwentiethDeviceUnits);
						int bottomw = (int)(ev.eyScale * pt.Y / dHundredthInchesToTwoHundredTwentiethDeviceUnits);
					
						//adjust for scale-to-fit/scale-to-fill
						float fMagic = 1f;
						if (ev.exScale > 0)
						{
							fMagic = ev.exScale / s_fHundredthInchesToTwoHundredTwentiethDeviceUnits;
						}
					
						Size textExtent = new Size(0, 0);
						Win32.GetTextExtentPoint32(metaHdc, str.ToCharArray(), str.Length, ref textExtent);

						textExtent = new Size((int)(ev.exScale * textExtent.Width / dHundredthInchesToTwoHundredTwentiethDeviceUnits * fMagic),
							(int)(ev.eyScale * textExtent.Height / dHundredthInchesToTwoHundredTwentiethDeviceUnits * fMagic));

						//Word TA_BASELINE always appears to left align horizontally
						int leftOffset = 0;
						int topOffset = 0; 
						int rightOffset = 0;  
						int bottomOffset = 0; 

						uint horzAlign = (uint)(this.metaMaskTextAlignment & (uint)Win32.HorzAlign.HorzMask);
						uint vertAlign = (uint)(this.metaMaskTextAlignment & (uint)Win32.VertAlign.VertMask);
			
						switch (horzAlign)
						{
							case (uint)Win32.HorzAlign.HorzCenter:
								leftOffset -= textExtent.Width / 2;
								rightOffset = leftOffset + textExtent.Width;
								break;
			
							case (uint)Win32.HorzAlign.HorzLeft:
								rightOffset = leftOffset + textExtent.Width;
								break;
			
							case (uint)Win32.HorzAlign.HorzRight:
								leftOffset -= textExtent.Width;
								break;
				
							case (uint)Win32.HorzAlign.HorzUpdateCP:
								break;
						}

						switch (vertAlign)
						{
							case (uint)Win32.VertAlign.VertBaseline:
							{
								Win32.TEXTMETRIC tm = new Win32.TEXTMETRIC();
								Win32.GetTextMetrics(metaHdc, ref tm);
								topOffset -= tm.tmAscent;
								bottomOffset += tm.tmDescent;
								break;
							}
					
							case (uint)Win32.VertAlign.VertBottom:
								topOffset -= textExtent.Height;
								break;
			
							case (uint)Win32.VertAlign.VertTop:
								bottomOffset += textExtent.Height;
								break;
						}
			
						leftw += leftOffset;
						rightw += rightOffset;
						topw += topOffset;
						bottomw += bottomOffset;
			
						Rectangle lrect = new Rectangle(leftw, topw, rightw - leftw, bottomw - topw);
						if (lrect.IntersectsWith(metaSelection))
						{
							this.AppendSelectedText(str, lrect);

							//draw highlighted text
							uint oldTextColor = Win32.SetTextColor(metaHdc, (uint)ColorTranslator.ToWin32(EmfImage.SelectForegroundColor));
							uint oldBkColor = Win32.SetBkColor(metaHdc, (uint)ColorTranslator.ToWin32(EmfImage.SelectBackgroundColor));
							int oldBkMode = Win32.SetBkMode(metaHdc, (int)Win32.BkMode.Opaque);
							fMetafile.PlayRecord(recordType, flags, dataSize, buffer);
							Win32.SetTextColor(metaHdc, oldTextColor);
							Win32.SetBkColor(metaHdc, oldBkColor);
							Win32.SetBkMode(metaHdc, oldBkMode);
							return true;
						}
					}
					break;
				}
				case EmfPlusRecordType.EmfGdiComment:
				{
					// Comment records are passed to Garviria.Win32.Emf.PlayRecord with the raw
					// pointer instead of the copied buffer.
					Garviria.Win32.Emf.PlayRecord(fMetafile, recordType, flags, dataSize, data);
					return true;
				}
			}

			fMetafile.PlayRecord(recordType, flags, dataSize, buffer);

			return true;
		}
		
		/// <summary>
		/// Scans the sorted table linearly. Values below its first entry return unchanged, the scan
		/// stops once it passes the value, and unmatched values also return unchanged; 131, for
		/// example, maps to 402.
		/// </summary>
		char MapPdfAsciiToUnicode(char wcPdf)
		{
			char wcUnicode = wcPdf;
			if (wcPdf >= s_AsciiMapToUnicodeTable[0].wcPdf)
			{
				foreach (PDF_ACSII_MAP_TO_UNICODE item in s_AsciiMapToUnicodeTable)
				{
					if (wcPdf == item.wcPdf)
					{
						wcUnicode = item.wcUnicode;
						break;
					}
					else if (wcPdf < item.wcPdf)
					{
						break;
					}
				}
			}
			return wcUnicode;
		}

		/// <summary>
		/// Only the first character selects the mode. In the range mode, 0xF020 becomes a space and
		/// 0xF0A0 becomes 0xF120 - 0xF0A0 = 0x80, which then maps through the table. In glyph-index
		/// mode, 0x1C is added, so 0x24 becomes 0x40. Every mode emits one character per input
		/// character, and empty input returns String.Empty.
		/// </summary>
		String MapPdfChars(char[] pStr, uint fOptions)
		{
			if (pStr.Length == 0)
			{
				return String.Empty;
			}

			StringBuilder buf = new StringBuilder(""); 

			char wc = pStr[0];
			if (wc >= 0xF000 && wc <= 0xF200)
			{
				foreach (char wcPdf in pStr)
				{
					wc = wcPdf;
					if (wcPdf >= 0xF000 && wcPdf <= 0xF200)
					{
						if (wcPdf == 0xf020)
						{
							wc = ' ';
						}
						else
						{
							wc = (char)(0xF120 - wcPdf);
						}
					}

					wc = MapPdfAsciiToUnicode(wc);

					buf.Append(wc);
				}
			}
			else if ((fOptions & (uint)Win32.EmrTextOutOptions.GlyphIndex) == (uint)Win32.EmrTextOutOptions.GlyphIndex)
			{
				foreach (char wcPdf in pStr)
				{
					buf.Append((char)(wcPdf + 0x001C));
				}
			}
			else
			{
				foreach (char wcPdf in pStr)
				{
					wc = MapPdfAsciiToUnicode(wcPdf);
					buf.Append(wc);
				}
			}
			return buf.ToString();
		}

		/// <summary>
		/// Draws the stored image into given graphics.
		/// </summary>
		/// <param name="graphics">graphics object for drawing</param>
		/// <param name="clipRectangle">drawing location and scale in graphics space</param>
		/// <param name="selectionStart">selection start in graphics space</param>
		/// <param name="selectionEnd">selection end in graphics space</param>
		public void Draw(Graphics graphics, Rectangle clipRectangle, Point selectionStart, Point selectionEnd)
		{
			// The incoming clipRectangle is replaced by the metafile size in 1/2540 inch, and the
			// pass state is reset before enumeration. Raster images skip all text handling and are
			// drawn at their size in the same units.
			graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

			LoadImage();

			if (fMetafile != null)
			{
				this.metaFontSwapped = false;
				this.metaHandleSwapList.Clear();

				this.metaHdc = graphics.GetHdc();
				graphics.ReleaseHdc(this.metaHdc);

				metaDpiX = (int)fMetafile.HorizontalResolution;
				metaDpiY = (int)fMetafile.VerticalResolution;
				metaWidth = fMetafile.Width;
				metaHeight = fMetafile.Height;
				metaMaskTextAlignment = 0;
				
				metaWindowExt = new Point(0, 0);
                metaWindowOrg = new Point(0, 0);
				metaViewportExt = new Point(0, 0);
				metaViewportOrg = new Point(0, 0);

				// Normalising the corners accepts a drag in either direction; start (50,80) and
				// end (10,20) give left 10, top 20, right 50 and bottom 80. Equal points give an
				// empty rectangle, which turns selection handling off.
				metaSelection = Rectangle.FromLTRB(
					Math.Min(selectionStart.X, selectionEnd.X),
					Math.Min(selectionStart.Y, selectionEnd.Y),
					Math.Max(selectionStart.X, selectionEnd.X),
					Math.Max(selectionStart.Y, selectionEnd.Y)
				);

				Rectangle srcRect = new Rectangle(0, 0, (int)fMetafile.Width, (int)fMetafile.Height);
				// For example, 816 pixels at 96 dpi give 816 * 2540 / 96 = 21590.
				clipRectangle = new Rectangle(0, 0, 
					fMetafile.Width * s_iHundredthInches / (int)fMetafile.HorizontalResolution, 
					fMetafile.Height * s_iHundredthInches / (int)fMetafile.VerticalResolution);

				Debug.WriteLine("Emf.Draw" + clipRectangle.ToString() + srcRect.ToString());

				Graphics.EnumerateMetafileProc proc = new Graphics.EnumerateMetafileProc(OnEnumMetafileBeautify);
				graphics.EnumerateMetafile(fMetafile, clipRectangle, srcRect, GraphicsUnit.Pixel, proc);

				// Highlights are drawn after playback, so they lie over the text.
				if (fHitTermOffsets.Length > 0) 
				{
					this.DrawHighlights(graphics, fHitTermOffsets, clipRectangle);
				}
			}
			else
			{
				Rectangle drawBounds = new Rectangle(0, 0, fImage.Width * s_iHundredthInches / (int)fImage.HorizontalResolution, fImage.Height * s_iHundredthInches / (int)fImage.VerticalResolution);
				graphics.DrawImage(fImage, drawBounds);
			}
		}

		const float s_fHundredthInchesToTwoHundredTwentiethDeviceUnits = 8.458333f;
		/// <summary>
		/// Builds the token list on first use under the instance lock, then fills one translucent
		/// rectangle per hit. One factor, 2540 over the image's vertical resolution, scales both
		/// axes. Each offset must be a valid index into fTermNRects, or the list indexer throws.
		/// </summary>
		void DrawHighlights(Graphics graphics, int[] hitTermOffsets, Rectangle clipRectangle)
		{
			SolidBrush color = new SolidBrush(Color.FromArgb(64, EmfImage.HighlightHitsColor));

			lock (this)
			{
				if (this.fTermNRects == null)
				{
					this.LoadTerms();
				}

				double m = s_iHundredthInches / fImage.VerticalResolution;

				foreach (int hto in hitTermOffsets)
				{
					TextAndRect tarect = (TextAndRect)this.fTermNRects[hto];
					Rectangle rect = new Rectangle(
						(int)((tarect.Rect.X) * m), 
						(int)((tarect.Rect.Y) * m), 
						(int)((tarect.Rect.Width) * m), 
						(int)((tarect.Rect.Height) * m));

					graphics.FillRectangle(color, rect);
				}
			}
			color.Dispose();
		}

		/// <summary>
		/// Compares names lowercased with spaces and hyphens removed, so "Times New-Roman" matches
		/// "TimesNewRoman". At FindSimilarWithForce or higher, it retries once with the force name.
		/// The retry ends the recursion, because the second call's name equals the force name.
		/// </summary>
		Win32.LOGFONT FindNearMatch(string fontName, FontStyle style)
		{
			// look for exact match first
			char[] cs = new char[] {' ', '-'};
			fontName = StripChars(fontName, cs).ToLower(CultureInfo.InvariantCulture);
			foreach (Win32.LOGFONT logFont in EmfImage.sSystemFonts)
			{
				String faceName = StripChars(logFont.lfFaceName, cs).ToLower(CultureInfo.InvariantCulture);
				if (fontName.Equals(faceName))
				{
					return logFont;
				}
			}

			if (fFsl >= FontSwapLevel.FindSimilarWithForce)
			{
				String ffnTemp = StripChars(fForceFontName, cs).ToLower(CultureInfo.InvariantCulture);
				if (!ffnTemp.Equals(fontName))
				{
					return FindNearMatch(fForceFontName, style);
				}
			}

			// A default LOGFONT has no face name, which the font rewrite treats as "no match".
			return new Win32.LOGFONT();
		}

		void BuildGlyphTable(IntPtr hdc)
		{
		}

		/// <summary>
		/// Keys are font file names and values are their bytes; wrappers are created in the sorted
		/// key order of the list.
		/// </summary>
		public EmfImage(byte[] emfBytes, SortedList fonts)
		{
			fEmfBytes = emfBytes;
			fFonts = new ArrayList();
			foreach (DictionaryEntry kvp in fonts)
			{
				fFonts.Add(new FontWrapper((string)kvp.Key, (byte[])kvp.Value));
			}
		}

		/// <summary>
		/// Stores the caller's list itself, so later changes to it are seen by this image.
		/// </summary>
		public EmfImage(byte[] emfBytes, ArrayList fonts)
		{
			fEmfBytes = emfBytes;
			fFonts = fonts;
		}

		/// <summary>
		/// Expects the reader on the emf element. Only data and fonts children are read and others
		/// are skipped; if several data elements appear, the last one wins. The final Read moves
		/// past the end tag or the empty element. Returns null when no data was present or the data
		/// decoded to zero bytes.
		/// </summary>
		public static EmfImage FromXml(XmlReader xml)
		{
			byte[] emf = null;
			ArrayList fonts = new ArrayList();

			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						if (xml.Name == "data")
						{
							string data = xml.ReadElementString();
							// An optional "base64:" prefix is removed before decoding, so
							// "base64:AAAA" and "AAAA" decode alike.
							if (string.Compare(data, 0, "base64:", 0, 7) == 0)
							{
								emf = Convert.FromBase64String(data.Substring(7));
							}
							else
							{
								emf = Convert.FromBase64String(data);
							}
						}
						else if (xml.Name == "fonts")
						{
							if (!xml.IsEmptyElement)
							{
								xml.Read();
								while (xml.NodeType != XmlNodeType.EndElement)
								{
									// The loop relies on FontWrapper.FromXml advancing the reader
									// past each font element.
									if (xml.Name == "font")
									{
										fonts.Add(FontWrapper.FromXml(xml));
									}
									else
									{
										xml.Skip();
									}
								}
								// Consumes the closing fonts tag, so the outer loop resumes at the
								// next sibling.
								xml.Read();
							}
						}
						else
						{
							xml.Skip();
						}
					}
					else
					{
						xml.Skip();
					}
				}
			}
			xml.Read();

			if (emf == null || emf.Length == 0)
			{
				return null;
			}

			return new EmfImage(emf, fonts);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only explicit disposal releases the image, and fMetafile is just cleared because it is
		/// the same object. Fonts are unregistered on either path, including from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && fImage != null)
			{
				fImage.Dispose();
				fImage = null;
				fMetafile = null;
			}
			if (fRegistered)
			{
				foreach (FontWrapper wrapper in fFonts)
				{
					wrapper.Unregister();
				}
				fRegistered = false;
			}
		}

		~EmfImage()
		{
			Dispose(false);
		}

		/// <summary>
		/// Data is written without the "base64:" prefix, which FromXml accepts. The fonts element
		/// appears only when there are fonts, matching the optional element FromXml reads.
		/// </summary>
		internal void Save(XmlWriter xml)
		{
			lock (this)
			{
				xml.WriteStartElement("emf");

				string base64encoded = Convert.ToBase64String(fEmfBytes);
				Element.WriteLongString(xml, "data", base64encoded);

				if (fFonts.Count > 0)
				{
					xml.WriteStartElement("fonts");
					foreach (FontWrapper wrapper in fFonts)
					{
						wrapper.Save(xml);
					}
					xml.WriteEndElement();
				}

				xml.WriteEndElement();
			}
		}

		/// <summary>
		/// Assigns the list before loading, so a raster image leaves fTermNRects empty but non-null
		/// and LoadTerms is not repeated. Enumeration runs into a memory DC compatible with the
		/// screen, and the Graphics is disposed before the finally block deletes that DC.
		/// </summary>
		private void LoadTerms()
		{
			this.fTermNRects = new ArrayList();
			this.LoadImage();

			if (fMetafile != null)
			{
				metaDpiX = (int)fMetafile.HorizontalResolution;
				metaDpiY = (int)fMetafile.VerticalResolution;
				metaWidth = fMetafile.Width;
				metaHeight = fMetafile.Height;
				metaMaskTextAlignment = 0;

				metaWindowExt = new Point(0, 0);
				metaWindowOrg = new Point(0, 0);
				metaViewportExt = new Point(0, 0);
				metaViewportOrg = new Point(0, 0);

				Graphics.EnumerateMetafileProc proc = new Graphics.EnumerateMetafileProc(OnEnumMetafileForTerms);
				//use compatible DC instead of control
				IntPtr hDesktopDC = Win32.GetDC((IntPtr)0);
				this.metaHdc = Win32.CreateCompatibleDC(hDesktopDC);
				Win32.ReleaseDC((IntPtr)0, hDesktopDC);

				try
				{
					using (Graphics graphics = Graphics.FromHdc(metaHdc))
					{
						graphics.EnumerateMetafile(fMetafile, new Point(0, 0), proc);
					}
				}
				finally
				{
					Win32.DeleteDC(metaHdc);
				}
			}
		}
		
		/// <summary>
		/// Size in 1/2540 inch; 816 pixels at 96 dpi give 21590.
		/// </summary>
		public int Width
		{
			get
			{
				lock (this)
				{
					LoadImage();
					return (int)(fImage.Width * s_iHundredthInches / fImage.HorizontalResolution);
				}
			}
		}

		public int Height
		{
			get
			{
				lock (this)
				{
					LoadImage();
					return (int)(fImage.Height * s_iHundredthInches / fImage.VerticalResolution);
				}
			}
		}

		/// <summary>
		/// Fonts are registered before decoding so that embedded fonts are available to the image.
		/// The stream is left open because GDI+ requires the source stream of an image to stay open
		/// while the image is in use.
		/// </summary>
		void LoadImage()
		{
			lock (this)
			{
				if (!fRegistered)
				{
					foreach (FontWrapper wrapper in fFonts)
					{
						wrapper.Register();
					}
					fRegistered = true;
				}

				if (fImage == null)
				{
					MemoryStream ms = new MemoryStream(fEmfBytes);
					fImage = Image.FromStream(ms);
					fMetafile = fImage as Metafile;
				}
			}
		}

		/// <summary>
		/// Returns a copy of the font wrapper objects contained in the image.
		/// </summary>
		public ArrayList Fonts
		{
			// The clone is shallow, so callers get their own list that still shares the wrapper
			// objects.
			get
			{
				lock (this)
				{
					return (ArrayList)fFonts.Clone();
				}
			}
		}

		/// <summary>
		/// Returns a IBinderTokenizer that will tokenize the pristine version of this image.
		/// </summary>
		public IBinderTokenizer GetTokenizer()
		{
			// The tokenizer receives an array snapshot, so later rebuilds of the list do not
			// change it.
			lock (this)
			{
				if (fTermNRects == null)
				{
					LoadTerms();
				}
				return new EmfImageTokenizer(fTermNRects.ToArray(typeof(TextAndRect)) as TextAndRect[]);
			}
		}

		/// <summary>
		/// A new value takes effect at the next Beautify pass, through the font-creation and
		/// select-object cases.
		/// </summary>
		public FontSwapLevel FontSwapLevel
		{
			get
			{
				lock (this)
				{
					return fFsl;
				}
			}
			set
			{
				lock (this)
				{
					fFsl = value;
				}
			}
		}

		[XmlIgnore]
		public string ForceFontName
		{
			get
			{
				lock (this)
				{
					return fForceFontName;
				}
			}
			set
			{
				lock (this)
				{
					fForceFontName = value;
				}
			}
		}

		/// <summary>
		/// Copies the offsets, so later changes to the caller's array have no effect;
		/// DrawHighlights uses them at the next Draw.
		/// </summary>
		public void HighlightTerms(int[] hitTermOffsets)
		{
			lock (this)
			{
				this.fHitTermOffsets = new int[hitTermOffsets.Length];
				hitTermOffsets.CopyTo(this.fHitTermOffsets, 0);
			}
		}

		/// <summary>
		/// Runs a Beautify pass into a memory DC only to collect the selected text and rectangles,
		/// then joins the text pieces. Raster images, and passes that never saw a header record,
		/// return empty text and no rectangles.
		/// </summary>
		public BinderSelectionInfo GetSelectionInfo(Point selectionStart, Point selectionEnd)
		{
			lock (this)
			{
				this.LoadImage();
				if (fMetafile != null)
				{
					this.metaFontSwapped = false;
					this.metaHandleSwapList.Clear();
					metaDpiX = (int)fMetafile.HorizontalResolution;
					metaDpiY = (int)fMetafile.VerticalResolution;
					metaWidth = fMetafile.Width;
					metaHeight = fMetafile.Height;
					metaMaskTextAlignment = 0;

					metaWindowExt = new Point(0, 0);
					metaWindowOrg = new Point(0, 0);
					metaViewportExt = new Point(0, 0);
					metaViewportOrg = new Point(0, 0);

					metaSelection = Rectangle.FromLTRB(
						Math.Min(selectionStart.X, selectionEnd.X),
						Math.Min(selectionStart.Y, selectionEnd.Y),
						Math.Max(selectionStart.X, selectionEnd.X),
						Math.Max(selectionStart.Y, selectionEnd.Y)
					);

					Graphics.EnumerateMetafileProc proc = new Graphics.EnumerateMetafileProc(OnEnumMetafileBeautify);
					//use compatible DC instead of control
					IntPtr hDesktopDC = Win32.GetDC((IntPtr)0);
					this.metaHdc = Win32.CreateCompatibleDC(hDesktopDC);
					Win32.ReleaseDC((IntPtr)0, hDesktopDC);

					using (Graphics graphics = Graphics.FromHdc(metaHdc))
					{
						graphics.EnumerateMetafile(fMetafile, new Point(0, 0), new Rectangle(0, 0, (int)fMetafile.Width, (int)fMetafile.Height), GraphicsUnit.Pixel, proc);
					}

					Win32.DeleteDC(metaHdc);

					if (this.metaRectAndText != null)
					{
						StringBuilder selectedText = new StringBuilder();
						Rectangle[] selectedTextPositions = new Rectangle[this.metaRectAndText.Count];
						Rectangle lastRect = Rectangle.Empty;
						for (int i = 0; i < this.metaRectAndText.Count; i++)
						{
							TextAndRect tarect = (TextAndRect)this.metaRectAndText[i];
							if (selectedText.Length > 0)
							{
								// A piece whose top lies below the previous piece's bottom starts
								// a new line; otherwise a space joins them. For example, pieces at
								// y 0 and y 5 with a bottom of 20 give "a b", while one at y 30
								// gives "a\r\nb".
								if (tarect.Rect.Y > lastRect.Bottom)
								{
									selectedText.Append("\r\n");
								}
								else
								{
									selectedText.Append(" ");
								}
								selectedText.Append(tarect.Text);
							}
							else
							{
								selectedText.Append(tarect.Text);
							}
							selectedTextPositions[i] = tarect.Rect;
							lastRect = tarect.Rect;
						}
						return new BinderSelectionInfo(selectedText.ToString(), selectedTextPositions);
					}
				}
				return new BinderSelectionInfo(String.Empty, new Rectangle[0]);
			}
		}
	}
}
