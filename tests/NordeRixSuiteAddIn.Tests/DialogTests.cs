/*
 * Drives the add-in's own forms and checks what they produce. The quote form must fill its text
 * box with a line found in Quotes.txt beside the add-in assembly. The quote helper must advance
 * its stored index only when the stored date is before today. The error report must add one file
 * holding the message and the typed steps, and the date pop-up must close with OK and tomorrow's
 * date. Modal dialogs are answered through Modal.Answer, and controls are found by name with
 * Modal.Find.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using Xunit;

namespace NordeRixSuiteAddIn.Tests
{
	/// <summary>
	/// The add-in's own windows (A12): thought of the day, error report, date pop-up.
	/// </summary>
	[Collection("Registry")]
	public class DialogTests
	{
		[Fact]
		public void ThoughtOfTheDayShowsAQuoteFromTheDatabase()
		{
			// Both the file and the shown text are brought to "\n" line endings, so
			// Assert.Contains does not fail on CRLF against LF.
			string database = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Connect).Assembly.Location), "Quotes.txt")).Replace("\r\n", "\n");
			using (ThoughtOfTheDay form = new ThoughtOfTheDay())
			{
				form.Show();
				TextBox text = Modal.Find<TextBox>(form, "textBoxThought");
				// The text may be filled after Show returns, so messages are pumped until text
				// appears or five seconds pass; text still empty after that fails the Length
				// check.
				DateTime end = DateTime.Now.AddSeconds(5);
				while (text.Text.Length == 0 && DateTime.Now < end)
				{
					Application.DoEvents();
				}
				string quote = text.Text.Replace("\r\n", "\n").Trim('\n');
				Assert.True(quote.Length > 0);
				Assert.Contains(quote, database);
			}
		}

		[Fact]
		public void QuoteMovesOnOnceADay()
		{
			// With index 3 and yesterday's date, the first GetQuote moves the index to 4; a second
			// call on the same day keeps 4 and returns the same quote.
			RegistryHelper.SetIntUserValue("QuoteIndex", 3);
			RegistryHelper.SetStringUserValue("QuoteDate", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
			string first = QuoteHelper.GetQuote();
			Assert.Equal(4, RegistryHelper.GetIntUserValue("QuoteIndex", 0));
			Assert.Equal(first, QuoteHelper.GetQuote());
			Assert.Equal(4, RegistryHelper.GetIntUserValue("QuoteIndex", 0));
		}

		[Fact]
		public void SentErrorReportIsKeptWithTheUsersSteps()
		{
			// The count is 0 when the folder does not exist yet, so the test can require exactly
			// one new report.
			int before = Directory.Exists(ErrorReporting.ReportFolder) ? Directory.GetFiles(ErrorReporting.ReportFolder).Length : 0;
			// The answer fills the steps box, checks that the exception message reached the
			// technical data, then presses Send; returning true marks the form as answered.
			Modal.Answer(
				() => ErrorReporting.ReportErrorToGarviria(new InvalidOperationException("disk full"), "Saving the note failed."),
				form =>
				{
					Modal.Find<TextBox>(form, "textBoxRecreationSteps").Text = "Clicked Save twice";
					Assert.Contains("disk full", Modal.Find<TextBox>(form, "textBoxTechnicalData").Text);
					Modal.Find<Button>(form, "buttonSend").PerformClick();
					return true;
				});
			// The last file by name is read as the new report.
			string[] reports = Directory.GetFiles(ErrorReporting.ReportFolder).OrderBy(f => f).ToArray();
			Assert.Equal(before + 1, reports.Length);
			string report = File.ReadAllText(reports.Last());
			Assert.Contains("Saving the note failed.", report);
			Assert.Contains("Clicked Save twice", report);
		}

		[Fact]
		public void DatePopupTomorrowPicksTomorrow()
		{
			using (MonthPopup popup = new MonthPopup())
			{
				// Starting at None means OK can only come from the dialog closing through the
				// Tomorrow button.
				DialogResult result = DialogResult.None;
				Modal.Answer(() => result = popup.ShowProperlyResizedDialog(), form =>
				{
					Modal.Find<Button>(form, "buttonTomorrow").PerformClick();
					return true;
				});
				Assert.Equal(DialogResult.OK, result);
				Assert.Equal(DateTime.Today.AddDays(1), popup.SelectedDate);
			}
		}
	}
}
