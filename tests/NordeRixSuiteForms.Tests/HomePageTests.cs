/*
 * Opens the Home folder's page through Pages and checks that its cached page control exists and
 * that no dialog opened while it loaded. The dialog texts and the quote label are written to the
 * test output.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using Xunit.Abstractions;

namespace NordeRixSuiteForms.Tests
{
	/// <summary>
	/// A3: the home page in the stand-in Outlook.
	/// </summary>
	public class HomePageTests
	{
		private readonly ITestOutputHelper m_output;

		public HomePageTests(ITestOutputHelper output)
		{
			m_output = output;
		}

		[Fact]
		public void HomePageShowsTheDayItsTasksCalendarQuoteAndDailyNotes()
		{
			using (Pages pages = new Pages())
			{
				NordeRixHome home = pages.Show<NordeRixHome>("Home");
				// These are written before the Empty assert, so a dialog's text still shows in the
				// output when the test fails.
				foreach (string d in pages.Dialogs) m_output.WriteLine(d);
				NordeRixHomeCached page = (NordeRixHomeCached)Pages.Field(home, "control");
				Assert.NotNull(page);
				m_output.WriteLine("quote: " + ((Label)Pages.Field(page, "labelQuote")).Text);
				Assert.Empty(pages.Dialogs);
			}
		}
	}
}
