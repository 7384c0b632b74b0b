using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace OnCourse.Tests
{
	/// <summary>
	/// Runs the message loop for the program's windows and answers its modal dialogs the way a
	/// user would.
	/// </summary>
	internal static class Ui
	{
		static Ui()
		{
			DisplayLock.Hold();
		}

		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public static bool PumpUntil(Func<bool> done, int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!done())
			{
				if (DateTime.Now > end)
				{
					return false;
				}
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		/// <summary>
		/// While action runs, each modal dialog that opens is handed to answer and then closed with
		/// the result answer gives.
		/// </summary>
		public static void Answering(Func<Form, DialogResult> answer, Action action)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					if (form.Modal && form.Visible)
					{
						form.DialogResult = answer(form);
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
		}

		public static T Find<T>(Control root) where T : Control
		{
			foreach (Control child in root.Controls)
			{
				if (child is T)
				{
					return (T)child;
				}
				T found = Find<T>(child);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		[DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
		[DllImport("libX11.so.6")] private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libX11.so.6")] private static extern int XRaiseWindow(IntPtr display, IntPtr window);
		[DllImport("libXtst.so.6")] private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);
		[DllImport("libXtst.so.6")] private static extern int XTestFakeButtonEvent(IntPtr display, int button, bool press, IntPtr delay);
		[DllImport("libXtst.so.6")] private static extern int XTestFakeKeyEvent(IntPtr display, int keycode, bool press, IntPtr delay);

		/// <summary>
		/// The real pointer presses at from (screen pixels), moves to to and lets go: a click, or a drag. A drag's loop
		/// holds this thread, so the hand is another thread with its own connection to the display; the window is raised
		/// before each event, over the windows other tests open on the display, and a drag the release did not end
		/// (done still false) is ended with Escape.
		/// </summary>
		public static void Press(Form window, Point from, Point to, Func<bool> done)
		{
			Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
			IntPtr whole = (IntPtr)hwnd.GetProperty("WholeWindow").GetValue(hwnd.GetMethod("ObjectFromHandle").Invoke(null, new object[] { window.Handle }), null);
			bool finished = false;
			Thread hand = new Thread(delegate()
			{
				IntPtr display = XOpenDisplay(IntPtr.Zero);
				for (int step = 0; step <= 13; step++)
				{
					Thread.Sleep(step == 0 ? 0 : step == 12 ? 500 : 100);
					XRaiseWindow(display, whole);
					if (step == 1 || step == 13) XTestFakeButtonEvent(display, 1, step == 1, IntPtr.Zero);
					else XTestFakeMotionEvent(display, -1, from.X + (to.X - from.X) * Math.Min(step, 10) / 10 + (step == 11 ? 1 : 0), from.Y + (to.Y - from.Y) * Math.Min(step, 10) / 10, IntPtr.Zero);
					XFlush(display);
				}
				for (int wait = 0; wait < 100 && !done(); wait++) Thread.Sleep(50);
				if (!done())
				{
					int escape = XKeysymToKeycode(display, new IntPtr(0xff1b));
					XTestFakeKeyEvent(display, escape, true, IntPtr.Zero);
					XTestFakeKeyEvent(display, escape, false, IntPtr.Zero);
				}
				XCloseDisplay(display);
				finished = true;
			});
			hand.Start();
			while (!finished) Pump(20);
			hand.Join();
		}

		public static string TempFolder(string name)
		{
			string path = Path.Combine(Path.GetTempPath(), "oncourse-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8), name);
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
