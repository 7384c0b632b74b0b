/*
 * The start of the application. Initialize takes the single-instance lock, starts the
 * command-line channel and the local web server; the instance that holds the lock then sets up
 * the notes, media, course-player, safe-saving, calendar, search and print-capture services and opens the main frame.
 * A later launch only hands its arguments (note paths, URLs) to the running instance.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Garviria.OnCourse.Notes;

namespace Garviria.OnCourse
{
	public static class Program
	{
		public const string ProductName = "OnCourse";
		public const string UserSettingsPath = @"Software\Garviria\OnCourse";

		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			ApplicationHelper.Initialize(ProductName, UserSettingsPath, false, args);

			if (ApplicationHelper.HasLock)
			{
				string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductName);
				Directory.CreateDirectory(dataFolder);

				NoteSettings.Initialize(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Notes"));
				NoteSettings.MapNoteHost(typeof(NotePageFullToolbars));
				MediaHandler.Initialize();
				Scorm.Settings.Initialize(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Courses"));
				DataFile.Initialize(dataFolder);
				// The categories calendar items are filed under; fixed ids, so saved items find theirs again.
				Categories.List.Add(new Category(new Guid("6d1c1d0e-3b4f-4c55-9a51-1f0b6a3c0001"), "Business", System.Drawing.Color.LightSkyBlue));
				Categories.List.Add(new Category(new Guid("6d1c1d0e-3b4f-4c55-9a51-1f0b6a3c0002"), "Personal", System.Drawing.Color.LightGreen));
				Categories.List.Add(new Category(new Guid("6d1c1d0e-3b4f-4c55-9a51-1f0b6a3c0003"), "Study", System.Drawing.Color.Khaki));
				Calendar.Calendar.Initialize(new Calendar.InitializeCalendarDelegate(new Calendar.CalendarFile(Path.Combine(dataFolder, "Calendar.xml")).Load));
				Searcher.RegisterDocumentProvider(new NotesProvider(NoteSettings.RootFilePath, string.Empty));
				TabbedBrowser.NewNavWindow += new NewNavWindowEventHandler(TabbedBrowser_NewNavWindow);
				PrintSpoolMonitor.LoadPrinters(ProductName);
			}

			ApplicationHelper.Run(typeof(MainFrame), args);
		}

		/// <summary>
		/// A page asked for a new window: it opens as another main frame.
		/// </summary>
		private static void TabbedBrowser_NewNavWindow(object sender, NewNavWindowEventArgs e)
		{
			if (MultiFormApplicationContext.Instance != null)
			{
				MultiFormApplicationContext.Instance.AddFrame(new string[] { e.Uri.AbsoluteUri });
				e.Handled = true;
			}
		}
	}
}
