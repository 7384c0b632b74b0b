using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MapiStore;
using NordeRixSuiteAddIn;
using OutlookHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NordeRixSuiteWPF.Tests
{
	/// <summary>
	/// The stand-in Outlook with the add-in started on a new store, as the WPF part finds it when
	/// its lists are created: the session, the message store and the add-in's folders. Dialogs
	/// that open meanwhile (an error report) are cancelled and their kinds kept in Dialogs.
	/// </summary>
	internal sealed class Outlook : IDisposable
	{
		private readonly string m_store = Path.Combine(Path.GetTempPath(), "wpf-" + Guid.NewGuid().ToString("N"));
		private readonly Host m_host;
		public readonly List<string> Dialogs = new List<string>();
		/// <summary>Answers a dialog the test expects; returns true when it did.</summary>
		public Func<Form, bool> Answer;

		public Outlook()
		{
			Profiles.SetStorePath(Profiles.DefaultProfile, m_store);
			Environment.SetEnvironmentVariable("SPITFILE_ROOT", Path.Combine(m_store, "spitfile"));
			m_host = new Host(m_store);
			Run(() => m_host.Start("NordeRixSuiteAddIn.Connect, NordeRixSuiteAddIn", typeof(Connect).Assembly.Location));
			Dialogs.Clear();
		}

		public Microsoft.Office.Interop.Outlook.Application Application
		{
			get { return m_host.Application; }
		}

		/// <summary>
		/// Lets posted calls (the folders' item events) run.
		/// </summary>
		public static void Pump()
		{
			for (int i = 0; i < 20; i++)
			{
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Runs code that may show modal dialogs, answering each one.
		/// </summary>
		public void Run(Action action)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
				{
					if (form.Visible && form.Modal && form.Tag as string != "answered")
					{
						form.Tag = "answered";
						if (Answer != null && Answer(form)) continue;
						Dialogs.Add(form.GetType().Name);
						if (form.CancelButton != null) form.CancelButton.PerformClick(); else form.Close();
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
		}

		public void Dispose()
		{
			Run(() => m_host.Shutdown());
			Store.Close(m_store);
			Directory.Delete(m_store, true);
		}
	}
}
