using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The real pointer and keyboard of the test display (XTest), for what only a real press does: a drag's own loop.
/// </summary>
internal static class RealPointer
{
	[DllImport("libX11.so.6")] internal static extern IntPtr XOpenDisplay(IntPtr name);
	[DllImport("libX11.so.6")] internal static extern int XCloseDisplay(IntPtr display);
	[DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
	[DllImport("libX11.so.6")] internal static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
	[DllImport("libX11.so.6")] private static extern int XRaiseWindow(IntPtr display, IntPtr window);
	[DllImport("libXtst.so.6")] private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
	[DllImport("libXtst.so.6")] private static extern int XTestFakeButtonEvent(IntPtr display, int button, bool press, IntPtr delay);
	[DllImport("libXtst.so.6")] private static extern int XTestFakeKeyEvent(IntPtr display, int keycode, bool press, IntPtr delay);

	/// <summary>The X window of a form: Mono's frame around the client window its Handle names.</summary>
	internal static IntPtr WholeWindow(Form form)
	{
		Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
		return (IntPtr)hwnd.GetProperty("WholeWindow").GetValue(hwnd.GetMethod("ObjectFromHandle").Invoke(null, new object[] { form.Handle }), null);
	}

	/// <summary>
	/// Presses at from (screen pixels), moves to to and lets go: a click, or a drag. A drag's own loop holds this
	/// thread meanwhile, so the hand is another thread with its own connection to the display; a drag the release
	/// did not end (done still false) is ended with Escape. The window is raised just before each event, over the
	/// windows that other tests open on the display.
	/// </summary>
	public static void Press(Form form, Point from, Point to, Func<bool> done)
	{
		IntPtr window = WholeWindow(form);
		bool finished = false;
		Thread hand = new Thread(delegate()
		{
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			// Each event after its wait, with the window raised just before it.
			Action<int, Func<int>> next = delegate(int wait, Func<int> fake)
			{
				Thread.Sleep(wait);
				XRaiseWindow(display, window);
				fake();
				XFlush(display);
			};
			next(0, () => XTestFakeMotionEvent(display, -1, from.X, from.Y, IntPtr.Zero));
			next(300, () => XTestFakeButtonEvent(display, 1, true, IntPtr.Zero));
			for (int i = 1; i <= 10; i++)
			{
				int step = i;
				next(60, () => XTestFakeMotionEvent(display, -1, from.X + (to.X - from.X) * step / 10, from.Y + (to.Y - from.Y) * step / 10, IntPtr.Zero));
			}
			next(500, () => XTestFakeMotionEvent(display, -1, to.X + 1, to.Y, IntPtr.Zero));
			next(300, () => XTestFakeMotionEvent(display, -1, to.X, to.Y, IntPtr.Zero));
			next(300, () => XTestFakeButtonEvent(display, 1, false, IntPtr.Zero));
			for (int wait = 0; wait < 100 && !done(); wait++) Thread.Sleep(50);
			if (!done())
			{
				int escape = XKeysymToKeycode(display, new IntPtr(0xff1b));
				XTestFakeKeyEvent(display, escape, true, IntPtr.Zero);
				XTestFakeKeyEvent(display, escape, false, IntPtr.Zero);
			}
			XTestFakeMotionEvent(display, -1, 0, 0, IntPtr.Zero);
			XCloseDisplay(display);
			finished = true;
		});
		hand.Start();
		while (!finished)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		hand.Join();
	}
}
