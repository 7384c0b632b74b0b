using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Web;
using Garviria.Win32;
using Xunit;

namespace OnCourse.Tests
{
	/// <summary>
	/// A main window that only records the arguments it was opened with.
	/// </summary>
	public class RecordingFrame : Form
	{
		public static string[] LastArgs;

		public void ProcessCommandLine(string[] args)
		{
			LastArgs = args;
			Close();
		}
	}

	/// <summary>
	/// O1: one instance; a later launch of the program hands its arguments to it; culture=;
	/// the local web server answers /ping.
	/// </summary>
	public class ProgramTests
	{
		[Fact]
		public void FirstInstanceServesPingAndTakesTheArgumentsOfASecondLaunch()
		{
			ApplicationHelper.Initialize(Program.ProductName, @"Software\Garviria\OnCourseTests", false, new string[] { "culture=fr-FR" });
			try
			{
				Assert.True(ApplicationHelper.HasLock);
				Assert.Equal("fr-FR", I18N.Culture.Name);

				using (InternetSession session = new InternetSession(InternetSession.GetUserAgent()))
				using (HttpResponse response = session.CreateRequest("http://" + WebServer.DefaultWebServer.LocalEndPoint + "/ping").GetResponse())
				{
					byte[] buffer = new byte[16];
					Assert.Equal("pong", Encoding.ASCII.GetString(buffer, 0, response.Read(buffer, 0, buffer.Length)));
				}

				MultiFormApplicationContext context = new MultiFormApplicationContext(typeof(RecordingFrame));
				RecordingFrame.LastArgs = null;
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" culture=de-DE http://example.org/a");
				start.UseShellExecute = false;
				using (Process second = Process.Start(start))
				{
					Assert.True(Ui.PumpUntil(delegate { return RecordingFrame.LastArgs != null; }, 30000));
					Assert.True(second.WaitForExit(30000));
				}
				// The culture argument is the second launch's own; only the address is handed on.
				Assert.Equal(new string[] { "http://example.org/a" }, RecordingFrame.LastArgs);
			}
			finally
			{
				PassCommandLine.StopServerChannel();
				WebServer.StopDefaultWebServer();
				I18N.Culture = System.Globalization.CultureInfo.InvariantCulture;
			}
		}
	}
}
