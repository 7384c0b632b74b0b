using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MapiStore;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using OutlookHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WeeklyPlanning.Tests
{
	/// <summary>
	/// The stand-in Outlook with the add-in, as a user has it: the explorer window on a store of
	/// its own, a product folder opened by the add-in's folder switch and its web view's page.
	/// Licence dialogs are answered with Continue Trial; an error report fails the test.
	/// </summary>
	internal sealed class Planner : IDisposable
	{
		private readonly string m_store;
		private Host m_host;
		private ExplorerForm m_form;
		private readonly Timer m_timer = new Timer();
		public readonly List<string> Errors = new List<string>();
		/// <summary>Answers the next inspector or dialog that opens; returns true when done with it.</summary>
		public Func<Form, bool> Answer;

		public Planner()
		{
			m_store = Path.Combine(Path.GetTempPath(), "planner-" + Guid.NewGuid().ToString("N"));
			Profiles.SetStorePath(Profiles.DefaultProfile, m_store);
			// The gadget sync keeps a database per profile: one per store, or a later run imports this one's tasks.
			Environment.SetEnvironmentVariable("SPITFILE_ROOT", Path.Combine(m_store, "spitfile"));
			m_timer.Interval = 50;
			m_timer.Tick += delegate
			{
				foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
				{
					if (!form.Visible || form == m_form || form.Tag as string == "answered") continue;
					if (form.GetType().Name == "LicenseForm")
					{
						form.Tag = "answered";
						form.CancelButton.PerformClick();
					}
					else if (form.GetType().Name == "ErrorReportingForm")
					{
						form.Tag = "answered";
						Errors.Add(Texts(form));
						form.Close();
					}
					else if (Answer != null && Answer(form))
					{
						form.Tag = "answered";
					}
				}
			};
			m_timer.Start();
			Start();
		}

		public Microsoft.Office.Interop.Outlook.Application Application
		{
			get { return m_host.Application; }
		}

		private void Start()
		{
			// A new Outlook process starts with the planner's shared state empty.
			OutlookClassLibraries.Constants.DAILYTASKENTRY_ID = "";
			m_host = new Host(m_store);
			m_host.Start("NordeRixSuiteAddIn.Connect, NordeRixSuiteAddIn", typeof(Connect).Assembly.Location);
			m_form = new ExplorerForm(m_host);
			// At the screen's corner: Mono cascades new windows by 22 pixels, and a test's real pointer
			// on a window cascaded past the screen's edge is held at the edge.
			m_form.StartPosition = FormStartPosition.Manual;
			DisplayLock.Hold();
			m_form.Show();
			Pump(300);
		}

		/// <summary>Closes Outlook and starts it again on the same store.</summary>
		public void Restart()
		{
			Close();
			Start();
		}

		private void Close()
		{
			m_form.Close();
			m_form.Dispose();
			m_host.Shutdown();
			Pump(100);
		}

		/// <summary>Switches to the folder the way the add-in's buttons do and returns the page its web view shows.</summary>
		public T Open<T>(Connect.Folder folder) where T : Control
		{
			Connect.SwitchFolders(folder);
			T page = null;
			for (int i = 0; i < 50 && page == null; i++)
			{
				Pump(100);
				page = Find<T>(m_form);
			}
			Pump(1000);
			if (page == null) throw new InvalidOperationException("no page: " + Texts(m_form));
			return page;
		}

		public static T Find<T>(Control parent) where T : Control
		{
			foreach (Control child in parent.Controls)
			{
				if (child is T) return (T)child;
				T found = Find<T>(child);
				if (found != null) return found;
			}
			return null;
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		public static object Call(object target, string name, params object[] args)
		{
			MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.First(m => m.Name == name && m.GetParameters().Length == args.Length);
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException ex)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				return null;
			}
		}

		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			do
			{
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			while (DateTime.Now < end);
		}

		/// <summary>The items of a folder of the store, read back through the object model.</summary>
		public List<object> Items(MAPIFolder folder)
		{
			return folder.Items.Cast<object>().ToList();
		}

		public MAPIFolder ProductFolder(string name)
		{
			MAPIFolder root = (MAPIFolder)Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Parent;
			return root.Folders["QuadeLin"].Folders[name];
		}

		public MAPIFolder DefaultFolder(OlDefaultFolders folder)
		{
			return Application.Session.GetDefaultFolder(folder);
		}

		private static string Texts(Control control)
		{
			string text = control.Text;
			foreach (Control child in control.Controls) text += " | " + Texts(child);
			return text;
		}

		public void Dispose()
		{
			m_timer.Stop();
			Close();
			Store.Close(m_store);
			Directory.Delete(m_store, true);
		}
	}
}
