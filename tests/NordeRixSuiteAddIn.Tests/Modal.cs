using System;
using System.Linq;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NordeRixSuiteAddIn.Tests
{
	/// <summary>
	/// Plays the user in front of modal windows: while the code under test shows a dialog, a timer
	/// hands each newly opened form to the test's answer, which clicks or closes it.
	/// </summary>
	internal static class Modal
	{
		public static void Answer(Action showModal, Func<Form, bool> answer)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (form.Visible && form.Tag as string != "answered")
					{
						form.Tag = "answered";
						if (!answer(form))
						{
							form.Tag = null;
						}
					}
				}
			};
			timer.Start();
			try
			{
				showModal();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}
	}
}
