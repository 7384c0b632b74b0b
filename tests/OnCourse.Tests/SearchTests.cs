/*
 * Builds a throwaway notes tree, registers a provider for it with the static Searcher, and checks
 * what a search returns. The first test drives the main frame's search box and reads the results
 * page's HTML back from its embedded browser. The second calls Searcher directly and waits on its
 * Searched event. Providers are static registrations, so each test removes its own in finally and
 * later tests do not search it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Notes;
using Xunit;

namespace OnCourse.Tests
{
	/// <summary>
	/// O6: a search from the search bar over the notes lists the notes holding every term, with
	/// the hits marked.
	/// </summary>
	public class SearchTests
	{
		[Fact]
		public void SearchBarListsNotesHoldingEveryTermWithHitsMarked()
		{
			// Only two notes contain "cell": the plain text one, and the HTML one, where the word
			// sits inside an italic tag. The history note has no hit.
			string root = Ui.TempFolder("SearchNotes");
			Directory.CreateDirectory(Path.Combine(root, "Biology"));
			Directory.CreateDirectory(Path.Combine(root, "History"));
			File.WriteAllText(Path.Combine(root, "Biology", "cells.txt"), "Mitochondria are the powerhouse of the cell.");
			File.WriteAllText(Path.Combine(root, "Biology", "plants.htm"),
				"<html><head><title>Plants</title></head><body><p>Chloroplasts make sugar in the <i>cell</i>.</p></body></html>");
			File.WriteAllText(Path.Combine(root, "History", "rome.txt"), "Rome was not built in a day.");
			NoteSettings.Initialize(root);
			Garviria.OnCourse.Web.WebServer.StartDefaultWebServer();
			NotesProvider provider = new NotesProvider(root, string.Empty);
			Searcher.RegisterDocumentProvider(provider);
			try
			{
				using (MainFrame frame = new MainFrame())
				{
					frame.Show();
					SearchToolStripComboBox box = null;
					// Keeps the last matching item. If none matches, box stays null and the next
					// line throws.
					foreach (ToolStripItem item in Ui.Find<ToolStrip>(frame).Items)
					{
						if (item is SearchToolStripComboBox) box = (SearchToolStripComboBox)item;
					}
					box.Text = "cell";
					box.PerformSearch();
					// Search runs asynchronously; the results page is reached only once the frame
					// navigates to a SearchPage.
					Assert.True(Ui.PumpUntil(delegate { return frame.Browser.NavTarget is SearchPage; }, 10000));
					Garviria.Win32.WebBrowser results = Ui.Find<Garviria.Win32.WebBrowser>((Control)frame.Browser.NavTarget);
					// Waits for either a ">2<" in the page or both note names, then pumps a little
					// longer so the page finishes rendering.
					Assert.True(Ui.PumpUntil(delegate { return results.GetSource().Contains(">2<") || results.GetSource().Contains("Plants") && results.GetSource().Contains("cells"); }, 20000));
					Ui.Pump(500);
					string page = results.GetSource();
					Assert.Contains("cells", page);
					Assert.Contains("Plants", page);
					Assert.DoesNotContain("rome", page);
					// A hit shows wrapped in bold tags, even where the source note had markup
					// around the word.
					Assert.Contains("<b>cell</b>", page);

					// Every term must be hit: only the first note holds both.
					box.Text = "cell mitochondria";
					// The same results browser is reused, so the wait checks that the old "Plants"
					// entry is gone.
					box.PerformSearch();
					Assert.True(Ui.PumpUntil(delegate { string s = results.GetSource(); return s.Contains("cells") && !s.Contains("Plants"); }, 20000));
					frame.Close();
				}
			}
			finally
			{
				Searcher.UnregisterDocumentProvider(provider);
				Garviria.OnCourse.Web.WebServer.StopDefaultWebServer();
			}
		}

		/// <summary>
		/// Under a Turkish culture a word written with a capital I is found by that word.
		/// </summary>
		[Fact]
		public void SearchFindsAWordWithCapitalIUnderATurkishCulture()
		{
			Garviria.OnCourse.Web.WebServer.StartDefaultWebServer();
			TextProvider provider = new TextProvider(new DocumentFields("about:blank", "Trip", string.Empty), "Istanbul in spring");
			Searcher.RegisterDocumentProvider(provider);
			// DefaultThreadCurrentCulture also reaches threads that have not set their own
			// culture, such as a background search. Under tr-TR a culture-aware lowercase of "I"
			// gives a dotless i, which would no longer match "Istanbul".
			CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("tr-TR");
			try
			{
				Searcher searcher = new Searcher();
				ManualResetEvent searched = new ManualResetEvent(false);
				// Searched is raised away from the test thread, so an event bridges it to the
				// wait.
				searcher.Searched += delegate { searched.Set(); };
				searcher.BeginSearch("Istanbul");
				Assert.True(searched.WaitOne(10000));
				Assert.Equal(1, searcher.Count);
			}
			finally
			{
				CultureInfo.DefaultThreadCurrentCulture = culture;
				Searcher.UnregisterDocumentProvider(provider);
				Garviria.OnCourse.Web.WebServer.StopDefaultWebServer();
			}
		}
	}
}
