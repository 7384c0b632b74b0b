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

namespace NordeRixSuiteForms.Tests
{
	/// <summary>
	/// The stand-in Outlook with the add-in on a new store, and the page controls of its folders
	/// created as the web view creates them (from the page at the folder's WebViewURL), shown in a
	/// window. Dialogs the code shows are answered by the test's answer (by default they are
	/// cancelled and their texts kept in Dialogs).
	/// </summary>
	internal sealed class Pages : IDisposable
	{
		private readonly string m_store = Path.Combine(Path.GetTempPath(), "forms-" + Guid.NewGuid().ToString("N"));
		private readonly Host m_host;
		private readonly List<Form> m_windows = new List<Form>();
		public readonly List<string> Dialogs = new List<string>();
		public Func<Form, bool> Answer;

		/// <summary>
		/// Ends the test process if a page is still busy after two minutes (a dialog nobody answers),
		/// so that a run fails instead of hanging.
		/// </summary>
		private readonly System.Threading.Timer m_watchdog = new System.Threading.Timer(delegate { Environment.Exit(3); }, null, 120000, System.Threading.Timeout.Infinite);

		public Pages()
		{
			Profiles.SetStorePath(Profiles.DefaultProfile, m_store);
			// The add-in's gadget sync keeps a database per profile: one per store, or a later run imports this one's tasks.
			Environment.SetEnvironmentVariable("SPITFILE_ROOT", Path.Combine(m_store, "spitfile"));
			Answer = form =>
			{
				Dialogs.Add(form.GetType().Name + ": " + Texts(form));
				if (form.CancelButton != null) form.CancelButton.PerformClick(); else form.Close();
				return true;
			};
			m_host = new Host(m_store);
			Modal(() => m_host.Start("NordeRixSuiteAddIn.Connect, NordeRixSuiteAddIn", typeof(Connect).Assembly.Location));
			Dialogs.Clear();
		}

		public Microsoft.Office.Interop.Outlook.Application Application
		{
			get { return m_host.Application; }
		}

		public MAPIFolder Folder(OlDefaultFolders folder)
		{
			return m_host.Application.Session.GetDefaultFolder(folder);
		}

		public MAPIFolder ProductFolder(string name)
		{
			MAPIFolder root = (MAPIFolder)Folder(OlDefaultFolders.olFolderInbox).Parent;
			return root.Folders["QuadeLin"].Folders[name];
		}

		/// <summary>
		/// The control of the product folder's page, in a shown window, after its load timers ran.
		/// </summary>
		public T Show<T>(string productFolder) where T : Control
		{
			Control page = null;
			Modal(() => page = WebView.CreateControl(ProductFolder(productFolder).WebViewURL));
			return (T)Show(page);
		}

		public Control Show(Control page)
		{
			Form window = new Form();
			window.Tag = "page";
			window.Size = new System.Drawing.Size(1100, 760);
			page.Dock = DockStyle.Fill;
			window.Controls.Add(page);
			m_windows.Add(window);
			DisplayLock.Hold();
			Modal(() => { window.Show(); Pump(1500); });
			return page;
		}

		/// <summary>
		/// Lets the message loop run (timers, posted calls) for the given time; dialogs opened
		/// meanwhile get the answer.
		/// </summary>
		public void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				System.Windows.Forms.Application.DoEvents();
				AnswerDialogs();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Runs code that may show modal dialogs, answering each one.
		/// </summary>
		public void Modal(Action action)
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate { AnswerDialogs(); };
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

		private void AnswerDialogs()
		{
			foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
			{
				if (form.Visible && form.Modal && form.Tag as string != "answered")
				{
					form.Tag = "answered";
					if (!Answer(form))
					{
						form.Tag = null;
					}
				}
			}
		}

		/// <summary>
		/// The texts of a window's controls, nested ones included.
		/// </summary>
		public static string Texts(Control control)
		{
			return string.Join(" | ", control.Controls.Cast<Control>().Select(c => c.Text + (c.Controls.Count > 0 ? " [" + Texts(c) + "]" : "")));
		}

		public static object Field(object target, string name)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (field != null) return field.GetValue(target);
			}
			throw new ArgumentException(name);
		}

		public static object Call(object target, string name, params object[] args)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
				if (method != null) return method.Invoke(target, args);
			}
			throw new ArgumentException(name);
		}

		public void Dispose()
		{
			foreach (Form window in m_windows)
			{
				window.Close();
				window.Dispose();
			}
			Modal(() => m_host.Shutdown());
			Store.Close(m_store);
			Directory.Delete(m_store, true);
			m_watchdog.Dispose();
		}
	}
}
