using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Notes;
using Xunit;

namespace OnCourse.Tests
{
	/// <summary>
	/// O2: pages open in tabs of the main frame, with back and forward history, new tabs, split
	/// view and closing; the page renderer is the plain stand-in.
	/// </summary>
	public class BrowsingTests
	{
		private static string Page(string folder, string name, string title, string link)
		{
			string path = Path.Combine(folder, name);
			File.WriteAllText(path, "<html><head><title>" + title + "</title></head><body><p>" + title
				+ " text</p><a href=\"" + link + "\">next</a></body></html>");
			return new Uri(path).AbsoluteUri;
		}

		[Fact]
		public void PagesOpenInTabsWithBackAndForwardHistory()
		{
			string folder = Ui.TempFolder("pages");
			string a = Page(folder, "a.html", "Page A", "b.html");
			string b = Page(folder, "b.html", "Page B", "a.html");
			string c = Page(folder, "c.html", "Page C", "a.html");

			using (MainFrame frame = new MainFrame())
			{
				frame.Show();
				frame.ProcessCommandLine(new string[] { a });
				TabbedBrowser browser = frame.Browser;
				Assert.True(Ui.PumpUntil(delegate { return browser.Title == "Page A"; }, 10000));
				Assert.Equal("Page A - OnCourse", frame.Text);

				browser.Navigate(new Uri(b));
				Assert.True(Ui.PumpUntil(delegate { return browser.Title == "Page B"; }, 10000));
				Assert.Equal(b, browser.LocationUri.AbsoluteUri);
				Assert.Equal(new string[] { "Page A" }, browser.GetBackTitles());

				browser.Back();
				Assert.True(Ui.PumpUntil(delegate { return browser.Title == "Page A"; }, 10000));
				Assert.Equal(new string[] { "Page B" }, browser.GetForwardTitles());
				browser.Forward();
				Assert.True(Ui.PumpUntil(delegate { return browser.Title == "Page B"; }, 10000));

				// A new tab gets the page and becomes current; closing it returns to the first.
				browser.Navigate(new Uri(c), string.Empty, NavigationFlags.OpenInNewTab);
				Assert.True(Ui.PumpUntil(delegate { return browser.Title == "Page C"; }, 10000));
				Assert.Equal(2, browser.GetNavTargets().Count);
				browser.Close(TabOperationOption.Current);
				Ui.Pump(200);
				Assert.Single(browser.GetNavTargets());
				Assert.Equal("Page B", browser.Title);

				// Split view shows two pages side by side in one tab.
				browser.Navigate(SplitNavTarget.CreateUriFromTwo(new Uri(a), new Uri(c)));
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is SplitNavTarget; }, 10000));

				// Once the last tab is closed, closing the current tab again does nothing.
				browser.Close(TabOperationOption.Current);
				Ui.Pump(200);
				Assert.Empty(browser.GetNavTargets());
				browser.Close(TabOperationOption.Current);
				frame.Close();
			}
		}

		/// <summary>A page that knows the name "notes" when it shows x-page://knower/b.</summary>
		public class Knower : UserControl, INavTarget
		{
			public Uri Shown;
			public INavHost Host;
			public string Title { get { return "Knower"; } }
			public System.Drawing.Image Image { get { return null; } }
			public Uri LocationUri { get { return Shown; } }
			public void Initialize(INavHost navHost) { Host = navHost; }
			public bool CanNavigateAway() { return true; }
			public void Navigate(Uri uri, NavigationArgs args) { Shown = uri; }
			public void PerformRefresh() { }
			public string Find(string targetName) { return targetName == "notes" && Shown.AbsolutePath == "/b" ? "_x" : null; }
			public object GetState() { return null; }
		}

		[Fact]
		public void SplitViewFindGivesATargetThatReachesThePanelThatKnowsTheName()
		{
			TabbedBrowser.MapHost("knower", typeof(Knower));
			using (SplitNavTarget split = new SplitNavTarget())
			{
				split.Navigate(SplitNavTarget.CreateUriFromTwo(new Uri("x-page://knower/a"), new Uri("x-page://knower/b")), new NavigationArgs(string.Empty));
				string found = split.Find("notes");
				Assert.Equal(SplitNavTarget.Target2Name + "_x", found);
				split.Navigate(new Uri("x-page://knower/c"), new NavigationArgs(found));
				Assert.Equal("/c", ((Knower)split.Target2).Shown.AbsolutePath);
			}

			// A link in the left page aimed at the name the right page knows opens in the right page.
			using (MainFrame frame = new MainFrame())
			{
				frame.Show();
				TabbedBrowser browser = frame.Browser;
				browser.Navigate(SplitNavTarget.CreateUriFromTwo(new Uri("x-page://knower/a"), new Uri("x-page://knower/b")));
				Assert.True(Ui.PumpUntil(delegate { return browser.NavTarget is SplitNavTarget; }, 10000));
				SplitNavTarget split = (SplitNavTarget)browser.NavTarget;
				((Knower)split.Target1).Host.Navigate(new Uri("x-page://knower/c"), new NavigationArgs("notes"));
				Ui.Pump(200);
				Assert.Equal("/a", ((Knower)split.Target1).Shown.AbsolutePath);
				Assert.Equal("/c", ((Knower)split.Target2).Shown.AbsolutePath);
				frame.Close();
			}
		}

		[Fact]
		public void APanelPageThatClosesItselfLeavesItsPanelToTheNextPage()
		{
			TabbedBrowser.MapHost("knower", typeof(Knower));
			using (SplitNavTarget split = new SplitNavTarget())
			{
				split.Navigate(SplitNavTarget.CreateUriFromTwo(new Uri("x-page://knower/a"), new Uri("x-page://knower/b")), new NavigationArgs(string.Empty));
				((Knower)split.Target1).Host.CloseTarget();
				split.Navigate(new Uri("x-page://knower/c"), new NavigationArgs("a"));
				Assert.Equal("/c", ((Knower)Assert.Single(split.Panel1.Controls)).Shown.AbsolutePath);
			}
		}

		/// <summary>A page that takes the focus as it navigates, as the course player does.</summary>
		public class Focuser : Knower, INavTarget
		{
			public Focuser() { Controls.Add(new TextBox()); }
			public new void Navigate(Uri uri, NavigationArgs args) { base.Navigate(uri, args); Controls[0].Focus(); }
		}

		[Fact]
		public void APanelPageTakesTheFocusAsItNavigatesWhenTheFocusWasOutsideTheSplitView()
		{
			TabbedBrowser.MapHost("focuser", typeof(Focuser));
			using (Form form = new Form())
			{
				TextBox box = new TextBox();
				SplitNavTarget split = new SplitNavTarget();
				form.Controls.Add(box);
				form.Controls.Add(split);
				form.Show();
				box.Focus();
				split.Navigate(SplitNavTarget.CreateUriFromTwo(new Uri("x-page://focuser/a"), new Uri("x-page://focuser/b")), new NavigationArgs(string.Empty));
				split.Navigate(new Uri("x-page://focuser/c"), new NavigationArgs("a"));
				Assert.True(((Control)split.Target1).ContainsFocus);
			}
		}

		[StructLayout(LayoutKind.Sequential, Size = 192)]
		private struct XKeyEvent
		{
			public int type;
			public IntPtr serial;
			public int send_event;
			public IntPtr display, window, root, subwindow, time;
			public int x, y, x_root, y_root;
			public uint state, keycode;
			public int same_screen;
		}

		[DllImport("libX11.so.6")] private static extern int XSync(IntPtr display, bool discard);
		[DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XKeyEvent e);

		/// <summary>
		/// Sends key presses and releases (keysyms; negative: released) to a window as the keyboard
		/// would, whatever window has the focus, and waits for them to arrive.
		/// </summary>
		private static void Press(IntPtr window, params int[] keysyms)
		{
			IntPtr display = RealPointer.XOpenDisplay(IntPtr.Zero);
			foreach (int keysym in keysyms)
			{
				XKeyEvent e = new XKeyEvent { type = keysym > 0 ? 2 : 3, send_event = 1, display = display, window = window, same_screen = 1 };
				e.keycode = RealPointer.XKeysymToKeycode(display, new IntPtr(Math.Abs(keysym)));
				XSendEvent(display, window, true, new IntPtr(keysym > 0 ? 1 : 2), ref e);
			}
			XSync(display, false);
			RealPointer.XCloseDisplay(display);
			Thread.Sleep(100);
		}

		/// <summary>
		/// In a note, "beta" is selected with Shift+Left, copied with Ctrl+C and pasted
		/// after End with Ctrl+V, each key with Ctrl pressed as a person does: Ctrl goes down, the
		/// program goes idle, and the letter comes with Ctrl's release. An idle pass that asked the
		/// clipboard read those keys ahead (Mono runs an X event loop for it), so the letter came
		/// without Ctrl and "v" was typed. The Edit menu's Paste is greyed as it opens when nothing
		/// pasteable is on the clipboard.
		/// </summary>
		[Fact]
		public void CtrlKeysInANoteCopyAndPasteWhileTheFrameGoesIdle()
		{
			NoteSettings.Initialize(Ui.TempFolder("KeyNotes"));
			NoteSettings.MapNoteHost(typeof(NotePageFullToolbars));
			using (MainFrame frame = new MainFrame())
			{
				frame.Show();
				frame.Browser.Navigate(NoteSettings.CreateNoteUri(string.Empty));
				Assert.True(Ui.PumpUntil(delegate { return Ui.Find<Scribble>(frame) != null; }, 10000));
				Scribble scribble = Ui.Find<Scribble>(frame);
				Ui.Pump(300);
				foreach (string name in new string[] { "OnMouseDown", "OnMouseUp" })
				{
					typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(scribble, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 200, 200, 0) });
				}
				IntPtr window = RealPointer.WholeWindow(frame);
				Action<int, int> chord = delegate(int modifier, int key)
				{
					Press(window, modifier);
					Ui.Pump(100);
					Application.RaiseIdle(EventArgs.Empty);
					Press(window, key, -key, -modifier);
					Application.RaiseIdle(EventArgs.Empty);
					Ui.Pump(100);
				};
				foreach (char c in "alpha beta")
				{
					Press(window, c, -c);
				}
				for (int i = 0; i < 4; i++)
				{
					chord(0xffe1, 0xff51); // Shift+Left
				}
				chord(0xffe3, 'c'); // Ctrl+C
				Press(window, 0xff57, -0xff57); // End
				chord(0xffe3, 'v'); // Ctrl+V
				string text = string.Empty;
				foreach (object element in scribble.Document.Pages[0].DrawElements)
				{
					if (element is TextElement) text += ((TextElement)element).GetPlainText();
				}
				Assert.Equal("alpha betabeta", text);

				ToolStripMenuItem edit = (ToolStripMenuItem)frame.MainMenuStrip.Items[1];
				foreach (bool pasteable in new bool[] { true, false })
				{
					if (!pasteable) Clipboard.SetDataObject(new DataObject("OnCourse.Tests.Nothing", "z"), false);
					edit.ShowDropDown();
					Assert.Equal(pasteable, edit.DropDownItems[5].Enabled);
					edit.HideDropDown();
				}
				Ui.Answering(delegate { return DialogResult.No; }, frame.Close);
			}
		}
	}
}
