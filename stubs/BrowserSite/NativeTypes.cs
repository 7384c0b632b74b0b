/*
 * Stand-in for the native side of the browser host that 002 Garviria.Win32 was compiled against:
 * the COM interfaces and Win32 records it names only as pointer targets, and the control-site
 * record that WebBrowser reads. There is no COM here; the records only give the pointers a type.
 */
using System;

#pragma warning disable 1591

public struct IUnknown { }
public struct IDispatch { }
public struct IWebBrowser { }
public struct IWebBrowser2 { }
public struct IOleInPlaceUIWindow { }
public struct IOleInPlaceFrame { }
public struct IOleInPlaceActiveObject { }
public struct IOleCommandTarget { }
public struct IDropTarget { }
public struct IDataObject { }
public struct IFilter { }
public struct tagSAFEARRAY { }
public struct _GUID { public uint Data1; public ushort Data2; public ushort Data3; public ulong Data4; }
public struct tagPOINT { public int x; public int y; }
public struct tagRECT { public int left; public int top; public int right; public int bottom; }
public struct tagMSG { public IntPtr hwnd; public uint message; public IntPtr wParam; public IntPtr lParam; public uint time; public tagPOINT pt; }

public unsafe struct _DOCHOSTUIINFO
{
	public uint cbSize;
	public int dwFlags;
	public int dwDoubleClick;
	public char* pchHostCss;
	public char* pchHostNS;
}

/// <summary>
/// A filter chunk record: id, break type, then the chunk state flags (text or value).
/// </summary>
public struct tagSTAT_CHUNK
{
	public uint idChunk;
	public int breakType;
	public int flags;
	public uint locale;
}

namespace Garviria.Win32
{
	/// <summary>
	/// The control-site record: the browser's handle and the ambient download-control and
	/// user-mode values the site hands to the engine.
	/// </summary>
	public unsafe struct CControlSite
	{
		public void* hWebBrowser;
		public int sDownloadControl;
		public short sUserMode;
	}
}
