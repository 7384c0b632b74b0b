/*
 * Drives the ink library's dialogs without a user. Each dialog is shown modelessly, given its
 * input through public properties or private fields reached by reflection, and closed with a
 * chosen result before the model is checked. Popups and message boxes opened from inside a click
 * are answered by WinForms timers, whose ticks run on the UI thread while that popup's loop pumps.
 * The layout test gathers offenders from every dialog and asserts once, so a failure lists them
 * all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garviria.OnCourse;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Ink;
using Xunit;

namespace OnCourseInk.Tests
{
	/// <summary>
	/// O10: the flag dialog edits the flag it is given only when closed with OK; the dialogs lay out
	/// every control inside their window.
	/// </summary>
	public class DialogTests
	{
		/// <summary>
		/// Looks only at direct children, unlike NotePad.Find. It returns the first match in
		/// Controls order, so Edit gets the dialog's first TextBox and NumericUpDown, or null.
		/// </summary>
		private static T Find<T>(Control parent) where T : Control
		{
			foreach (Control control in parent.Controls)
			{
				if (control is T) return (T)control;
			}
			return null;
		}

		/// <summary>
		/// DialogResult is set before Close, so the dialog's closing code sees which button "ended"
		/// it.
		/// </summary>
		private static void Edit(Flag flag, string name, DialogResult result)
		{
			using (ModifyFlag dialog = new ModifyFlag())
			{
				dialog.Flag = flag;
				dialog.Show();
				Find<TextBox>(dialog).Text = name;
				Find<NumericUpDown>(dialog).Value = 3;
				dialog.DialogResult = result;
				dialog.Close();
			}
		}

		[Fact]
		public void ModifyFlagAppliesItsChangesOnOkOnly()
		{
			// The standard To Do flag: its icons lie above the "no icon" index 80.
			Flag flag = new Flag("To Do", 128, 136, false, Color.Empty, Color.Empty);
			// Cancelled, so the name and icon must stay as given.
			Edit(flag, "Call back", DialogResult.Cancel);
			Assert.Equal("To Do", flag.TypeName);
			Assert.Equal(128, flag.IconIndex);

			Edit(flag, "Call back", DialogResult.OK);
			Assert.Equal("Call back", flag.TypeName);
			// Only the icon spinner was changed, so the checked icon keeps 136.
			Assert.Equal(3, flag.IconIndex);
			Assert.Equal(136, flag.CheckedIconIndex);
		}

		[Fact]
		public void ModifyFlagOpensTheColourPopupUnderItsButton()
		{
			using (ModifyFlag dialog = new ModifyFlag())
			{
				dialog.Flag = new Flag("To Do", 128, 136, false, Color.Empty, Color.Empty);
				dialog.Show();
				// Reads a private field by name; renaming fBackColorButton breaks this test with a
				// null reference.
				Button highlight = (Button)typeof(ModifyFlag).GetField("fBackColorButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
				Point shown = Point.Empty;
				// Polls every 20 ms for a visible ChooseColor, records where it appeared and
				// closes it so PerformClick can return.
				Timer popup = new Timer();
				popup.Interval = 20;
				popup.Tick += delegate
				{
					foreach (Form form in Application.OpenForms)
					{
						if (form is ChooseColor && form.Visible)
						{
							shown = form.Location;
							form.Close();
							break;
						}
					}
				};
				popup.Start();
				highlight.PerformClick();
				popup.Dispose();
				// The expected spot is the button's bottom-left corner, client point (0, Height),
				// in screen coordinates.
				Assert.Equal(highlight.PointToScreen(new Point(0, highlight.Height)), shown);
			}
		}

		[Fact]
		public void FindKeepsTheDirectionSetBeforeItShows()
		{
			using (Garviria.OnCourse.Dialogs.Find dialog = new Garviria.OnCourse.Dialogs.Find())
			{
				// Set before Show, so the test checks that loading the dialog does not reset the
				// direction.
				dialog.Down = false;
				dialog.Show();
				Assert.False(dialog.Down);
			}
		}

		[Fact]
		public void FormatFontTakesATypedSizeThatItsListLacks()
		{
			using (FormatFont dialog = new FormatFont())
			{
				dialog.FontSize = 12;
				((TextBox)typeof(FormatFont).GetField("fFontSize", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = "13";
				Assert.Equal(13f, dialog.FontSize);
				Assert.Equal(FormatFlags.FontSize, dialog.Mask & FormatFlags.FontSize);
			}
		}

		/// <summary>
		/// ShowDialog blocks until the worker ends and the dialog closes itself; its result says
		/// how the work ended.
		/// </summary>
		private static DialogResult Run(System.ComponentModel.DoWorkEventHandler work)
		{
			using (ProgressWorker dialog = new ProgressWorker())
			{
				dialog.Worker = work;
				return dialog.ShowDialog();
			}
		}

		[Fact]
		public void ProgressWorkerReportsWorkThatFailedOrWasCancelled()
		{
			// A throwing worker gives Abort, one that calls CancelAsync gives Cancel, and one that
			// returns gives OK.
			Assert.Equal(DialogResult.Abort, Run(delegate { throw new IOException(); }));
			// The note import asks to cancel itself when a file cannot be converted.
			Assert.Equal(DialogResult.Cancel, Run(delegate(object worker, System.ComponentModel.DoWorkEventArgs e) { ((System.ComponentModel.BackgroundWorker)worker).CancelAsync(); }));
			Assert.Equal(DialogResult.OK, Run(delegate { }));
		}

		/// <summary>
		/// The dialog is built but never shown; ConvertedText is read straight after construction.
		/// </summary>
		private static string Converted(ScribbleSelection selection, Scribble scribble)
		{
			using (ConvertInkToText dialog = new ConvertInkToText(selection, scribble, false))
			{
				return dialog.ConvertedText.TrimEnd();
			}
		}

		[Fact]
		public void ConvertToTextCopiesTheSelectedTextOnlyAndTheInkWords()
		{
			using (NotePad pad = new NotePad())
			{
				// Mouse mode makes the click place a text caret instead of drawing ink.
				pad.Scribble.StylusMode = new MouseMode();
				pad.Click(120, 300);
				pad.Scribble.InsertText("Hello world");
				TextElement text = (TextElement)pad.Page.DrawElements[0];
				// The arguments act as start and end: 0 to 4 gives "Hell", and 3 to 3 is an empty
				// range with no text.
				Assert.Equal("Hell", Converted(ElementSelection.CreateSelection(pad.Page, text, 0, 4), pad.Scribble));
				Assert.Equal(string.Empty, Converted(ElementSelection.CreateSelection(pad.Page, text, 3, 3), pad.Scribble));

				// Two words of ink (no recognizer: each shows as "?"), each given its font.
				pad.Scribble.StylusMode = new PenMode();
				pad.Stroke(new Point(100, 100), new Point(120, 120), new Point(140, 100));
				pad.Stroke(new Point(200, 100), new Point(220, 120), new Point(240, 100));
				// Waits for the background ink analysis, so the strokes are grouped into words
				// before conversion.
				pad.Document.WaitForBackgroundAnalysis();
				Assert.Equal("? ?", Converted(ElementSelection.CreateSelection(pad.Page, pad.Page.Ink.Strokes), pad.Scribble));
			}
		}

		[Fact]
		public void ChooseFolderTellsWhyANewFolderCannotBeMade()
		{
			// A file of the typed name already lies in the selected folder.
			string root = NotePad.TempFile("choose");
			Directory.CreateDirectory(root);
			File.WriteAllText(Path.Combine(root, "Plan"), "");
			using (ChooseFolder folder = new ChooseFolder())
			{
				// Both are the temporary folder, so the new folder would be made beside the file
				// named "Plan".
				folder.RootFolder = folder.SelectedPath = root;
				folder.Show();
				List<string> told = new List<string>();
				Timer answer = new Timer();
				answer.Interval = 20;
				// Works on a copy of OpenForms because closing a form changes the collection. The
				// rename box is answered "Plan" and OK. Any other visible form but the chooser is
				// taken as a message box: its title is recorded and the form closed.
				answer.Tick += delegate
				{
					foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
					{
						if (form is RenameDialog && form.Visible)
						{
							((RenameDialog)form).Value = "Plan";
							form.DialogResult = DialogResult.OK;
						}
						else if (form != folder && form.Visible)
						{
							told.Add(form.Text);
							form.Close();
						}
					}
				};
				answer.Start();
				try
				{
					((Button)typeof(ChooseFolder).GetField("fNewFolder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(folder)).PerformClick();
				}
				finally
				{
					answer.Dispose();
				}
				// Exactly one message must appear, and the selection must not move to a folder
				// that was never made.
				Assert.Single(told);
				Assert.Equal(root, folder.SelectedPath);
			}
		}

		/// <summary>Names each visible control that does not lie wholly inside its parent's client area.</summary>
		private static void CollectCutOff(Form dialog, Control parent, List<string> cut)
		{
			// Recurses into every visible control. Bounds are in the parent's client coordinates,
			// so they compare directly with its ClientRectangle. Hidden controls are skipped along
			// with their children.
			foreach (Control control in parent.Controls)
			{
				if (!control.Visible) continue;
				if (!parent.ClientRectangle.Contains(control.Bounds))
				{
					cut.Add(dialog.GetType().Name + "." + control.Name + " " + control.Bounds + " in " + parent.ClientRectangle);
				}
				CollectCutOff(dialog, control, cut);
			}
		}

		[Fact]
		public void DialogsShowEveryControlInsideTheirWindow()
		{
			List<Form> dialogs = new List<Form>();
			foreach (string name in new string[] { "ApplyFlag", "ChooseColor", "ChooseFlag", "ChoosePickledDocument", "ChooseStationery", "DefineFlags", "FormatFont", "FormatInk", "FormatShape", "GoToPage" })
			{
				// The true argument lets a non-public constructor be used. A misspelt name makes
				// GetType return null, and CreateInstance then throws.
				dialogs.Add((Form)Activator.CreateInstance(typeof(DefinePen).Assembly.GetType("Garviria.OnCourse.Dialogs." + name), true));
			}
			// These dialogs need input set before they can show, so they are built by hand.
			ChooseFolder folder = new ChooseFolder();
			folder.RootFolder = folder.SelectedPath = Path.GetDirectoryName(NotePad.TempFile("folder"));
			dialogs.Add(folder);
			DefinePen pens = new DefinePen();
			pens.WritingInstruments = new WritingInstruments();
			dialogs.Add(pens);
			ProgressWorker progress = new ProgressWorker();
			progress.Worker = delegate { };
			dialogs.Add(progress);
			dialogs.Add(new ConvertInkToText(new Microsoft.Ink.Ink().Strokes, new Elements(new object(), typeof(object)), null));

			List<string> cut = new List<string>();
			foreach (Form dialog in dialogs)
			{
				Form shown = dialog;
				// The check runs on Shown, after layout, and the lambda captures the dialog
				// through shown.
				dialog.Shown += delegate { CollectCutOff(shown, shown, cut); };
				dialog.Show();
				// Pumping lets Shown fire before the dialog is closed and disposed.
				NotePad.Pump(50);
				dialog.Close();
				dialog.Dispose();
			}
			Assert.Empty(cut);
		}
	}
}
