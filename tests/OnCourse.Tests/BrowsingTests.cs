using System;
using System.IO;
using Garviria.OnCourse;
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
				frame.Close();
			}
		}
	}
}
