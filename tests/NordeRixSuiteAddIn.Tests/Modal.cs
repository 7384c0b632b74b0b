using System;
using System.Collections.Generic;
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
			// A form shown again (a dialog reused after it closed) is answered again.
			HashSet<Form> answered = new HashSet<Form>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				answered.RemoveWhere(form => !form.Visible);
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (form.Visible && !answered.Contains(form) && answer(form))
					{
						answered.Add(form);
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
