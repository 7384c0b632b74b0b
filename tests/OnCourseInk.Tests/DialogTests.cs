using System;
using System.Drawing;
using System.Windows.Forms;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Ink;
using Xunit;

namespace OnCourseInk.Tests
{
	/// <summary>
	/// O10: the flag dialog edits the flag it is given only when closed with OK.
	/// </summary>
	public class DialogTests
	{
		private static T Find<T>(Control parent) where T : Control
		{
			foreach (Control control in parent.Controls)
			{
				if (control is T) return (T)control;
			}
			return null;
		}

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
			Edit(flag, "Call back", DialogResult.Cancel);
			Assert.Equal("To Do", flag.TypeName);
			Assert.Equal(128, flag.IconIndex);

			Edit(flag, "Call back", DialogResult.OK);
			Assert.Equal("Call back", flag.TypeName);
			Assert.Equal(3, flag.IconIndex);
			Assert.Equal(136, flag.CheckedIconIndex);
		}
	}
}
