using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MapiStore;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using OutlookHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QuickPrioritize.Tests
{
	/// <summary>
	/// The stand-in Outlook with the add-in started on a store of its own, and the helpers that play the
	/// user: answering modal windows, calling the window's own handlers and reading the store back.
	/// </summary>
	public class Planner : IDisposable
	{
		private readonly string m_store = Path.Combine(Path.GetTempPath(), "qp-" + Guid.NewGuid().ToString("N"));
		public Host Host;
		/// <summary>Windows no step of the test expected (error reports, message boxes).</summary>
		public readonly List<string> Unexpected = new List<string>();
		private int m_depth;

		public Planner()
		{
			Profiles.SetStorePath(Profiles.DefaultProfile, m_store);
			Environment.SetEnvironmentVariable("SPITFILE_ROOT", Path.Combine(m_store, "spitfile"));
			foreach (ProductHelper.Product product in ProductHelper.ProductList)
			{
				RegistryHelper.SetStringNordeRixSuiteValue(RegistryHelper.GetLastCheckedRegistryName(product), DateTime.Today.ToString("yyyy-MM-dd"));
			}
			RegistryHelper.SetBooleanUserValue("QuickPrioritizeAutoRank", true);
			RegistryHelper.SetBooleanUserValue("PromptSaveInQuickPrioritize", true);
			Host = new Host(m_store);
			Answer(() => Host.Start("NordeRixSuiteAddIn.Connect, NordeRixSuiteAddIn", typeof(Connect).Assembly.Location), form =>
			{
				form.CancelButton.PerformClick();
				return true;
			});
		}

		public void Dispose()
		{
			if (Host.AddIn != null)
			{
				Host.Shutdown();
			}
			Store.Close(m_store);
			Directory.Delete(m_store, true);
		}

		/// <summary>
		/// Runs showModal; while it runs, each newly shown modal form is handed to answer, which
		/// returns true when it dealt with the form. Forms it does not answer are noted and closed.
		/// </summary>
		public void Answer(Action showModal, Func<Form, bool> answer)
		{
			HashSet<Form> answered = new HashSet<Form>();
			Timer timer = new Timer();
			int depth = ++m_depth;
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// Only the innermost answer acts: the windows an outer step opens are its own.
				if (depth != m_depth) return;
				answered.RemoveWhere(form => !form.Visible);
				foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
				{
					if (form.Visible && form.Modal && !answered.Contains(form))
					{
						answered.Add(form);
						if (!answer(form))
						{
							Unexpected.Add(form.GetType().Name + ": " + string.Join(" | ", All(form).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t))));
							form.Close();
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
				m_depth--;
				timer.Stop();
				timer.Dispose();
			}
		}

		/// <summary>Fails with the texts of the windows no step expected.</summary>
		public void AssertNoErrors()
		{
			Xunit.Assert.True(Unexpected.Count == 0, string.Join("\n", Unexpected));
		}

		/// <summary>Runs a step of a test; a window it opens (an error report) is noted and closed.</summary>
		public void Run(Action step)
		{
			Answer(step, form => false);
		}

		/// <summary>Clicks the button of a message box or dialog that carries the given text.</summary>
		public static bool Click(Form form, string text)
		{
			Button button = All(form).OfType<Button>().FirstOrDefault(b => b.Text == text);
			if (button == null) return false;
			button.PerformClick();
			return true;
		}

		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in All(child)) yield return grandChild;
			}
		}

		public static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		public static void SetField(object target, string name, object value)
		{
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		public MAPIFolder Tasks
		{
			get { return Host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks); }
		}

		/// <summary>The task of that subject in the store's Tasks folder, or null.</summary>
		public TaskItem Task(string subject)
		{
			foreach (object item in Tasks.Items)
			{
				TaskItem task = item as TaskItem;
				if (task != null && task.Subject == subject) return task;
			}
			return null;
		}

		/// <summary>A task written through the object model as Outlook's own task form would.</summary>
		public TaskItem NewTask(string subject, DateTime date, OlImportance importance)
		{
			TaskItem task = (TaskItem)Tasks.Items.Add(OlItemType.olTaskItem);
			task.Subject = subject;
			task.StartDate = date;
			task.DueDate = date;
			task.Importance = importance;
			task.Save();
			return task;
		}
	}
}
