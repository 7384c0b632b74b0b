/*
 * The Windows API this part calls directly: GDI device contexts, fonts and metafile records,
 * carets and scroll bars (user32), shell file operations (shell32) and logical string
 * comparison (shlwapi). The record structures follow the metafile record layouts after the
 * record header, as EmfImage reads them from Metafile.PlayRecord data. On Linux the DLLs are
 * mapped to the native stand-in stubs/win32 in the assembly's .config.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Garviria.OnCourse
{
	internal static class Win32
	{
		#region Constants

		/// <summary>
		/// HORZRES, VERTRES and BITSPIXEL are GetDeviceCaps indices for the screen size in pixels
		/// and the colour depth, SM_CXBORDER is a GetSystemMetrics index, and SRCCOPY makes BitBlt
		/// and StretchBlt copy the source unchanged.
		/// </summary>
		public const int HORZRES = 8;
		public const int VERTRES = 10;
		public const int BITSPIXEL = 12;
		public const int SRCCOPY = 0x00CC0020;
		public const int SM_CXBORDER = 5;

		public const int WS_HSCROLL = 0x00100000;
		public const int WS_VSCROLL = 0x00200000;
		public const int WM_HSCROLL = 0x0114;
		public const int WM_VSCROLL = 0x0115;

		/// <summary>
		/// SB_LEFT shares 6 with SB_TOP and SB_RIGHT shares 7 with SB_BOTTOM, so a switch over
		/// these request codes can hold only one name of each pair.
		/// </summary>
		public const int SB_HORZ = 0;
		public const int SB_VERT = 1;
		public const int SB_LINEUP = 0;
		public const int SB_LEFT = 6;
		public const int SB_LINEDOWN = 1;
		public const int SB_PAGEUP = 2;
		public const int SB_PAGEDOWN = 3;
		public const int SB_THUMBPOSITION = 4;
		public const int SB_THUMBTRACK = 5;
		public const int SB_TOP = 6;
		public const int SB_RIGHT = 7;
		public const int SB_BOTTOM = 7;
		public const int SB_ENDSCROLL = 8;

		/// <summary>
		/// SIF_ALL is 0x17 and leaves out SIF_DISABLENOSCROLL, which must be added by hand to keep
		/// a bar shown but disabled when it is not needed.
		/// </summary>
		public const uint SIF_RANGE = 0x0001;
		public const uint SIF_PAGE = 0x0002;
		public const uint SIF_POS = 0x0004;
		public const uint SIF_DISABLENOSCROLL = 0x0008;
		public const uint SIF_TRACKPOS = 0x0010;
		public const uint SIF_ALL = SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS;

		public enum BkMode
		{
			Transparent = 1,
			Opaque = 2,
		}

		/// <summary>
		/// CharSet is a byte so that it fits LOGFONT.lfCharSet without conversion.
		/// </summary>
		public enum CharSet : byte
		{
			Ansi = 0,
			Default = 1,
			Symbol = 2,
		}

		public enum FontWeight
		{
			DontCare = 0,
			Thin = 100,
			Normal = 400,
			Bold = 700,
		}

		/// <summary>
		/// SetWorldTransform works only after SetGraphicsMode has put the DC in Advanced mode; this
		/// enum is a uint while SetGraphicsMode takes an int, so it needs a cast.
		/// </summary>
		public enum GraphicsMode : uint
		{
			Compatible = 1,
			Advanced = 2,
		}

		/// <summary>
		/// Horizontal part of a text alignment (TA_*).
		/// </summary>
		public enum HorzAlign : uint
		{
			/// <summary>
			/// These values are not single bits (HorzCenter 6 contains HorzRight's 2), so a mode is
			/// masked and compared: for 14, 14 &amp; HorzMask is 6, centre.
			/// </summary>
			HorzLeft = 0,
			HorzUpdateCP = 1,
			HorzRight = 2,
			HorzCenter = 6,
			HorzMask = 7,
		}

		/// <summary>
		/// Vertical part of a text alignment (TA_*).
		/// </summary>
		public enum VertAlign : uint
		{
			/// <summary>
			/// VertBaseline equals VertMask, so (mode &amp; VertMask) is compared with each value;
			/// for 14 it gives 8, bottom.
			/// </summary>
			VertTop = 0,
			VertBottom = 8,
			VertBaseline = 24,
			VertMask = 24,
		}

		/// <summary>
		/// Text-out options of a metafile text record (ETO_*).
		/// </summary>
		[Flags]
		public enum EmrTextOutOptions : uint
		{
			/// <summary>
			/// Opaque fills rcl with the background colour, Clipped clips the text to rcl, and
			/// GlyphIndex means the string holds glyph indices rather than characters.
			/// </summary>
			Opaque = 0x0002,
			Clipped = 0x0004,
			GlyphIndex = 0x0010,
		}

		/// <summary>
		/// Options of a small text-out record: no clip rectangle, and one byte a character.
		/// </summary>
		[Flags]
		public enum EmrSmallTextOutSpecialCases
		{
			/// <summary>
			/// Without TextIsAscii each character takes two bytes, so the text is nChars or 2 *
			/// nChars bytes long.
			/// </summary>
			NoRclBounds = 0x0100,
			TextIsAscii = 0x0200,
		}

		#endregion

		#region Structures

		/// <summary>
		/// MoveToEx and GetTextExtentPoint32 take System.Drawing.Point and Size instead of these
		/// structs, which works because both have the same two-int layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct XFORM
		{
			/// <summary>
			/// Maps (x, y) to (x*eM11 + y*eM21 + eDx, x*eM12 + y*eM22 + eDy); with eM11 = eM22 = 2,
			/// eDx = 10 and the rest 0, the point (3, 1) goes to (16, 2).
			/// </summary>
			public float eM11;
			public float eM12;
			public float eM21;
			public float eM22;
			public float eDx;
			public float eDy;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SCROLLINFO
		{
			/// <summary>
			/// cbSize must be set to Marshal.SizeOf(typeof(SCROLLINFO)), 28 bytes for these seven
			/// 4-byte fields, before GetScrollInfo or SetScrollInfo.
			/// </summary>
			public uint cbSize;
			public uint fMask;
			public int nMin;
			public int nMax;
			public uint nPage;
			public int nPos;
			public int nTrackPos;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct LOGFONT
		{
			/// <summary>
			/// A negative lfHeight asks for a character height without internal leading, a positive
			/// one for the cell height; the struct is 92 bytes: five ints, eight bytes and 32
			/// UTF-16 characters.
			/// </summary>
			public int lfHeight;
			public int lfWidth;
			public int lfEscapement;
			public int lfOrientation;
			public int lfWeight;
			public byte lfItalic;
			public byte lfUnderline;
			public byte lfStrikeOut;
			public byte lfCharSet;
			public byte lfOutPrecision;
			public byte lfClipPrecision;
			public byte lfQuality;
			public byte lfPitchAndFamily;
			/// <summary>
			/// ByValTStr writes the name inline into a fixed 32-character buffer that ends with a
			/// null, so at most 31 characters survive.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string lfFaceName;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct ENUMLOGFONTEX
		{
			public LOGFONT elfLogFont;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string elfFullName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string elfStyle;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string elfScript;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct TEXTMETRIC
		{
			public int tmHeight;
			public int tmAscent;
			public int tmDescent;
			public int tmInternalLeading;
			public int tmExternalLeading;
			public int tmAveCharWidth;
			public int tmMaxCharWidth;
			public int tmWeight;
			public int tmOverhang;
			public int tmDigitizedAspectX;
			public int tmDigitizedAspectY;
			/// <summary>
			/// Under the Unicode CharSet these chars marshal as two bytes each, as the wide
			/// TEXTMETRIC has them; one-byte chars would shift every later field.
			/// </summary>
			public char tmFirstChar;
			public char tmLastChar;
			public char tmDefaultChar;
			public char tmBreakChar;
			public byte tmItalic;
			public byte tmUnderlined;
			public byte tmStruckOut;
			public byte tmPitchAndFamily;
			public byte tmCharSet;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct NEWTEXTMETRIC
		{
			public TEXTMETRIC tm;
			public uint ntmFlags;
			public uint ntmSizeEM;
			public uint ntmCellHeight;
			public uint ntmAvgWidth;
		}

		/// <summary>
		/// The header of every metafile record.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct EMR
		{
			public uint iType;
			/// <summary>
			/// nSize counts the whole record, header included, so the data after the header is
			/// nSize - 8 bytes long.
			/// </summary>
			public uint nSize;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct EMRTEXT
		{
			public POINT ptlReference;
			public int nChars;
			/// <summary>
			/// offString and offDx count from the start of the record, the 8-byte EMR header
			/// included, so in data that starts after the header offString 76 is byte 68.
			/// </summary>
			public uint offString;
			public uint fOptions;
			public RECT rcl;
			public uint offDx;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct EMREXTTEXTOUT
		{
			public RECT rclBounds;
			public uint iGraphicsMode;
			/// <summary>
			/// exScale and eyScale convert page units to .01 mm units and apply only when
			/// iGraphicsMode is Compatible.
			/// </summary>
			public float exScale;
			public float eyScale;
			public EMRTEXT emrtext;
		}

		/// <summary>
		/// A small text-out record; its clip rectangle (unless NoRclBounds) and then the text
		/// start at strTextPosition.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ADJ_EMRSMALLTEXTOUTA
		{
			public int x;
			public int y;
			public int nChars;
			public uint offString;
			public uint iGraphicsMode;
			public float exScale;
			public float eyScale;
			/// <summary>
			/// When NoRclBounds is set the text begins here; otherwise it begins 16 bytes later,
			/// after the four ints of the clip RECT.
			/// </summary>
			public int strTextPosition;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct EMRSETWINDOWEXTEX
		{
			/// <summary>
			/// In the scaled mapping modes, device x = (x - window org) * viewport ext / window ext
			/// + viewport org; with window ext 1000, viewport ext 100, window org 0 and viewport
			/// org 10, logical 500 maps to 60.
			/// </summary>
			public int width;
			public int height;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct EMRSETWINDOWORGEX
		{
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct EMRSETVIEWPORTEXTEX
		{
			public int width;
			public int height;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct EMRSETVIEWPORTORGEX
		{
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct EMRSETTEXTALIGN
		{
			/// <summary>
			/// iMode combines one HorzAlign and one VertAlign value, split apart with their masks.
			/// </summary>
			public uint iMode;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct EMRSELECTOBJECT
		{
			/// <summary>
			/// ihObject is the object-table index that an earlier create record gave, such as
			/// ihFont below, so created fonts are looked up by that index.
			/// </summary>
			public uint ihObject;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct EXTLOGFONT
		{
			public LOGFONT elfLogFont;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string elfFullName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string elfStyle;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct EMREXTCREATEFONTINDIRECT
		{
			public uint ihFont;
			public EXTLOGFONT elfw;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public uint wFunc;
			/// <summary>
			/// pFrom and pTo are path lists ending in two nulls; marshalling adds only one, so each
			/// string must carry a trailing "\0" of its own.
			/// </summary>
			public string pFrom;
			public string pTo;
			public ushort fFlags;
			/// <summary>
			/// Turns nonzero when the user cancels; SHFileOperation itself returns 0 on success.
			/// </summary>
			public int fAnyOperationsAborted;
			public IntPtr hNameMappings;
			public string lpszProgressTitle;
		}

		#endregion

		/// <summary>
		/// The enumeration calls this once for each font and stops when it returns 0; lpelfe and
		/// lpntme point at ENUMLOGFONTEX and NEWTEXTMETRIC data that the callback must copy with
		/// Marshal.PtrToStructure during the call.
		/// </summary>
		public delegate int EnumFontFamiliesExProc(IntPtr lpelfe, IntPtr lpntme, int fontType, IntPtr lParam);

		#region gdi32

		/// <summary>
		/// SelectObject returns the object it replaced, which must be selected back before the DC
		/// or the new object is deleted; CreateCompatibleDC pairs with DeleteDC, and created
		/// bitmaps and fonts pair with DeleteObject.
		/// </summary>
		[DllImport("gdi32.dll")] public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);
		[DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr hObject);
		[DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
		[DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);
		[DllImport("gdi32.dll")] public static extern bool DeleteDC(IntPtr hdc);
		[DllImport("gdi32.dll")] public static extern int GetDeviceCaps(IntPtr hdc, int index);
		[DllImport("gdi32.dll")] public static extern bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop);
		[DllImport("gdi32.dll")] public static extern bool StretchBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, int rop);
		[DllImport("gdi32.dll")] public static extern int SetBkMode(IntPtr hdc, int mode);
		/// <summary>
		/// Colours are COLORREF values 0x00BBGGRR, red in the low byte, as ColorTranslator.ToWin32
		/// produces; each setter returns the previous colour.
		/// </summary>
		[DllImport("gdi32.dll")] public static extern uint SetBkColor(IntPtr hdc, uint color);
		[DllImport("gdi32.dll")] public static extern uint SetTextColor(IntPtr hdc, uint color);
		[DllImport("gdi32.dll")] public static extern bool SetViewportOrgEx(IntPtr hdc, int x, int y, ref POINT oldOrigin);
		[DllImport("gdi32.dll")] public static extern bool MoveToEx(IntPtr hdc, int x, int y, ref Point oldPoint);
		[DllImport("gdi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)] public static extern bool GetTextExtentPoint32(IntPtr hdc, char[] text, int count, ref Size size);
		[DllImport("gdi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)] public static extern bool GetTextMetrics(IntPtr hdc, ref TEXTMETRIC metrics);
		/// <summary>
		/// The lfCharSet and lfFaceName of logFont choose which fonts are enumerated, and flags
		/// must be 0.
		/// </summary>
		[DllImport("gdi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)] public static extern int EnumFontFamiliesExW(IntPtr hdc, ref LOGFONT logFont, EnumFontFamiliesExProc proc, IntPtr lParam, uint flags);
		/// <summary>
		/// AddFontResourceEx returns the number of fonts added, 0 on failure; RemoveFontResourceEx
		/// must get the same path and flags.
		/// </summary>
		[DllImport("gdi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)] public static extern int AddFontResourceEx(string path, uint flags, IntPtr reserved);
		[DllImport("gdi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)] public static extern bool RemoveFontResourceEx(string path, uint flags, IntPtr reserved);
		/// <summary>
		/// SaveDC returns a number that RestoreDC takes to return to that state, dropping any
		/// states saved after it.
		/// </summary>
		[DllImport("gdi32.dll")] public static extern int SaveDC(IntPtr hdc);
		[DllImport("gdi32.dll")] public static extern bool RestoreDC(IntPtr hdc, int savedDC);
		[DllImport("gdi32.dll")] public static extern int SetGraphicsMode(IntPtr hdc, int mode);
		[DllImport("gdi32.dll")] public static extern bool SetWorldTransform(IntPtr hdc, ref XFORM xform);
		[DllImport("gdi32.dll")] public static extern int IntersectClipRect(IntPtr hdc, int left, int top, int right, int bottom);
		[DllImport("gdi32.dll")] public static extern int GetPixel(IntPtr hdc, int x, int y);
		[DllImport("gdi32.dll")] public static extern int SetPixel(IntPtr hdc, int x, int y, int color);

		#endregion

		#region user32

		/// <summary>
		/// Each GetDC is paired with a ReleaseDC for the same window.
		/// </summary>
		[DllImport("user32.dll")] public static extern IntPtr GetDC(IntPtr hwnd);
		[DllImport("user32.dll")] public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
		[DllImport("user32.dll")] public static extern bool DrawFocusRect(IntPtr hdc, ref RECT rect);
		[DllImport("user32.dll")] public static extern bool DestroyIcon(IntPtr hIcon);
		[DllImport("user32.dll")] public static extern int GetSystemMetrics(int index);
		/// <summary>
		/// A thread has one caret: CreateCaret replaces any earlier one and leaves it hidden until
		/// ShowCaret, and hides nest, so each HideCaret needs its own ShowCaret.
		/// </summary>
		[DllImport("user32.dll")] public static extern bool CreateCaret(IntPtr hwnd, IntPtr hBitmap, int width, int height);
		[DllImport("user32.dll")] public static extern bool DestroyCaret();
		[DllImport("user32.dll")] public static extern bool ShowCaret(IntPtr hwnd);
		[DllImport("user32.dll")] public static extern bool HideCaret(IntPtr hwnd);
		[DllImport("user32.dll")] public static extern bool SetCaretPos(int x, int y);
		[DllImport("user32.dll")] public static extern bool GetScrollInfo(IntPtr hwnd, int bar, ref SCROLLINFO info);
		[DllImport("user32.dll")] public static extern int SetScrollInfo(IntPtr hwnd, int bar, ref SCROLLINFO info, int redraw);
		[DllImport("user32.dll")] public static extern bool ShowScrollBar(IntPtr hwnd, int bar, int show);

		#endregion

		#region shell32, shlwapi

		[DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, EntryPoint = "SHFileOperationW")]
		public static extern int SHFileOperation(ref SHFILEOPSTRUCT op);

		/// <summary>
		/// Compares digit runs by value, so "file2" sorts before "file10"; the result is negative,
		/// 0 or positive.
		/// </summary>
		[DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		public static extern int StrCmpLogicalW(string a, string b);

		#endregion
	}
}
