using System;
using System.IO;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Notes;
using Xunit;

namespace OnCourse.Tests
{
	/// <summary>
	/// O11: settings kept per user between runs, safe saving of data files, access keys.
	/// </summary>
	public class SettingsTests
	{
		[Fact]
		public void ExplorerLayoutIsKeptForTheNextRun()
		{
			string root = Ui.TempFolder("SettingsNotes");
			NoteSettings.Initialize(root);
			string subKey = @"Software\Garviria\OnCourseTests\" + Guid.NewGuid().ToString("N");
			UserSettings.SubKey = subKey;
			try
			{
				using (MainFrame frame = new MainFrame())
				{
					SplitNavTarget split = Ui.Find<SplitNavTarget>(Ui.ShowExplorer(frame));
					split.SplitterVisibleDistance = 321;
					frame.Close();
				}

				// A new window reads the store the first one wrote. (The store is not swapped for a new one
				// on the same key: Mono drops a key's handle for every open copy when the old one is
				// collected.)
				using (MainFrame frame = new MainFrame())
				{
					Assert.Equal(321, Ui.Find<SplitNavTarget>(Ui.ShowExplorer(frame)).SplitterVisibleDistance);
					frame.Close();
				}
			}
			finally
			{
				// The key stays: the run's own home is thrown away with it, and a window's late save
				// into a deleted key would stop the run with an error box.
				UserSettings.SubKey = @"Software\Garviria\OnCourseTests";
			}
		}

		[Fact]
		public void SafeSaveReplacesTheFileOnlyOnCommitAndFinishesAnInterruptedSwap()
		{
			string folder = Ui.TempFolder("data");
			string file = Path.Combine(folder, "list.xml");
			File.WriteAllText(file, "old");

			NewFile update = DataFile.OpenForUpdate(file);
			byte[] data = System.Text.Encoding.ASCII.GetBytes("new");
			update.Write(data, 0, data.Length);
			Assert.Equal("old", File.ReadAllText(file));
			update.Commit();
			Assert.Equal("new", File.ReadAllText(file));
			Assert.False(File.Exists(file + ".new"));

			// A swap cut short after its marker: the next read completes it with the new data.
			File.WriteAllText(file + ".new", "newer");
			File.WriteAllText(file + ".swap", string.Empty);
			using (StreamReader reader = new StreamReader(DataFile.OpenForRead(file)))
			{
				Assert.Equal("newer", reader.ReadToEnd());
			}
			Assert.False(File.Exists(file + ".swap"));
		}

		[Fact]
		public void EveryControlOfAWindowGetsItsOwnAccessKey()
		{
			using (Form form = new Form())
			{
				Button save = new Button();
				save.Text = "Save";
				Button search = new Button();
				search.Text = "Search";
				Button settings = new Button();
				settings.Text = "&Settings";
				form.Controls.AddRange(new Control[] { save, search, settings });

				I18N.LocalizeControl(form);

				Assert.Equal("&Settings", settings.Text);
				char first = char.ToUpperInvariant(save.Text[save.Text.IndexOf('&') + 1]);
				char second = char.ToUpperInvariant(search.Text[search.Text.IndexOf('&') + 1]);
				Assert.NotEqual('S', first);
				Assert.NotEqual('S', second);
				Assert.NotEqual(first, second);
			}
		}
	}
}
