using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Notes;
using Xunit;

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

		/// <summary>Shows the frame as the program's start does and waits for the note explorer it opens.</summary>
		public static NoteExplorer ShowExplorer(MainFrame frame)
		{
			frame.Show();
			frame.ProcessCommandLine(new string[0]);
			Assert.True(PumpUntil(delegate { return frame.Browser.NavTarget is NoteExplorer; }, 10000));
			return (NoteExplorer)frame.Browser.NavTarget;
		}

		public static string TempFolder(string name)
		{
			string path = Path.Combine(Path.GetTempPath(), "oncourse-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8), name);
			Directory.CreateDirectory(path);
			return path;
		}
	}

	/// <summary>Holds the last exception that reaches the message loop while it is not disposed.</summary>
	internal sealed class LoopErrors : IDisposable
	{
		public Exception Thrown;

		public LoopErrors()
		{
			Application.ThreadException += Record;
		}

		private void Record(object sender, ThreadExceptionEventArgs e)
		{
			Thrown = e.Exception;
		}

		public void Dispose()
		{
			Application.ThreadException -= Record;
		}
	}
}
