using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Garviria.OnCourse.Ink;

namespace OnCourseInk.Tests
{
	/// <summary>
	/// A note page's ink control in a window, with a new one-page document, written on with the
	/// mouse as a user would: the real-time stylus stand-in turns the mouse events into pen input.
	/// Given a note host (the page with its tool strips, as the program maps it), the window shows
	/// the host and its page's ink control gets the document.
	/// </summary>
	internal sealed class NotePad : IDisposable
	{
		static NotePad()
		{
			DisplayLock.Hold();
		}

		public readonly Form Form = new Form();
		public readonly ScribbleContainer Container;
		public readonly Document Document = new Document();

		public NotePad() : this(null)
		{
		}

		public NotePad(Control host)
		{
			Container = host == null ? new ScribbleContainer() : Find<ScribbleContainer>(host);
			Form.StartPosition = FormStartPosition.Manual;
			Form.Size = new Size(900, 700);
			Control top = host ?? Container;
			top.Dock = DockStyle.Fill;
			Form.Controls.Add(top);
			Form.Show();
			Document.Pages.Add(new Page(Document, Stationery.CreateStockStationery(StationeryStockType.College)));
			Container.Document = Document;
			Pump(50);
		}

		public Scribble Scribble
		{
			get { return Container.Scribble; }
		}

		public Page Page
		{
			get { return Document.Pages[0]; }
		}

		public static T Find<T>(Control root) where T : Control
		{
			foreach (Control child in root.Controls)
			{
				T found = child as T ?? Find<T>(child);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>Runs the message loop for a while, going idle after each pass as the program's loop does.</summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			do
			{
				Application.DoEvents();
				Application.RaiseIdle(EventArgs.Empty);
				Thread.Sleep(5);
			}
			while (DateTime.Now < end);
		}

		private void Mouse(string name, int x, int y)
		{
			MethodInfo method = typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
			method.Invoke(Scribble, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}

		/// <summary>Presses the button at the first point, moves through the others and lets go at the last (client pixels).</summary>
		public void Stroke(params Point[] points)
		{
			Mouse("OnMouseDown", points[0].X, points[0].Y);
			for (int i = 1; i < points.Length; i++)
			{
				Mouse("OnMouseMove", points[i].X, points[i].Y);
			}
			Mouse("OnMouseUp", points[points.Length - 1].X, points[points.Length - 1].Y);
			Pump(20);
		}

		/// <summary>The outline of a rectangle, a point every 5 pixels.</summary>
		public static Point[] Rectangle(int left, int top, int right, int bottom)
		{
			System.Collections.Generic.List<Point> points = new System.Collections.Generic.List<Point>();
			for (int x = left; x < right; x += 5) points.Add(new Point(x, top));
			for (int y = top; y < bottom; y += 5) points.Add(new Point(right, y));
			for (int x = right; x > left; x -= 5) points.Add(new Point(x, bottom));
			for (int y = bottom; y >= top; y -= 5) points.Add(new Point(left, y));
			return points.ToArray();
		}

		/// <summary>
		/// Drags with the real pointer (client pixels): presses at from, moves to to and lets go.
		/// </summary>
		public void Drag(Point from, Point to)
		{
			bool ended = false;
			EventHandler dragged = delegate { ended = true; };
			Scribble.SelectionDragged += dragged;
			RealPointer.Press(Form, Scribble.PointToScreen(from), Scribble.PointToScreen(to), delegate { return ended; });
			Scribble.SelectionDragged -= dragged;
			Pump(100);
		}

		public void Click(int x, int y)
		{
			Mouse("OnMouseDown", x, y);
			Mouse("OnMouseUp", x, y);
			Pump(20);
		}

		public string Text
		{
			get
			{
				string text = string.Empty;
				foreach (object element in Page.DrawElements)
				{
					if (element is TextElement) text += ((TextElement)element).GetPlainText();
				}
				return text;
			}
		}

		public static string TempFile(string name)
		{
			string folder = Path.Combine(Path.GetTempPath(), "oncourse-ink-tests");
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, name);
		}

		public void Dispose()
		{
			Form.Close();
			Form.Dispose();
			Pump(20);
		}
	}
}
