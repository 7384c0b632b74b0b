using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

namespace NordeRixSuiteWPF.Tests
{
	/// <summary>
	/// The add-in (008) and the forms part (014) start the WPF part's windows and lists by name
	/// (Type.GetType, GetMethod, Activator.CreateInstance). WPF does not run under Mono, so each
	/// name is resolved here as the CLR would resolve it, in the reflection-only context, and with
	/// the signature the caller's cast, argument list or invoke needs.
	/// </summary>
	public class JobNamesTests
	{
		private static readonly Lazy<Assembly> s_wpf = new Lazy<Assembly>(Load);

		private static Assembly Load()
		{
			string directory = Path.GetDirectoryName(typeof(JobNamesTests).Assembly.Location);
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (sender, e) =>
			{
				string file = new AssemblyName(e.Name).Name + ".dll";
				foreach (string folder in new[] { directory, Path.Combine(directory, "wpf") })
				{
					if (File.Exists(Path.Combine(folder, file))) return Assembly.ReflectionOnlyLoadFrom(Path.Combine(folder, file));
				}
				return Assembly.ReflectionOnlyLoad(e.Name);
			};
			return Assembly.ReflectionOnlyLoadFrom(Path.Combine(directory, "NordeRixSuiteWPF.dll"));
		}

		/// <summary>What Type.GetType("Name, NordeRixSuiteWPF", true, false) finds.</summary>
		private static Type Named(string assemblyQualifiedName)
		{
			string[] parts = assemblyQualifiedName.Split(',');
			Assert.Equal(parts[1].Trim(), s_wpf.Value.GetName().Name);
			return s_wpf.Value.GetType(parts[0], true, false);
		}

		private static bool IsA(Type type, string baseName)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				if (t.FullName == baseName) return true;
			}
			return false;
		}

		/// <summary>A window that Activator.CreateInstance can make and the caller casts to Window.</summary>
		private static Type CreatableWindow(string name)
		{
			Type type = Named(name);
			Assert.True(IsA(type, "System.Windows.Window"), name);
			Assert.NotNull(type.GetConstructor(Type.EmptyTypes));
			return type;
		}

		/// <summary>
		/// The compiled view (BAML) of a class that connects its elements itself: its root is that
		/// class (x:Class), or its IComponentConnector.Connect is never called and its fields stay
		/// null. BAML names its types with a length-prefixed string.
		/// </summary>
		private static void ViewRootsAt(string baml, string className)
		{
			byte[] view = null;
			using (Stream stream = s_wpf.Value.GetManifestResourceStream("NordeRixSuiteWPF.g.resources"))
			using (ResourceReader reader = new ResourceReader(stream))
			{
				foreach (DictionaryEntry entry in reader)
				{
					if ((string)entry.Key == baml)
					{
						using (MemoryStream copy = new MemoryStream())
						{
							((Stream)entry.Value).CopyTo(copy);
							view = copy.ToArray();
						}
					}
				}
			}
			Assert.NotNull(view);
			byte[] name = Encoding.UTF8.GetBytes(className);
			byte[] record = new byte[] { (byte)name.Length }.Concat(name).ToArray();
			bool found = Enumerable.Range(0, view.Length - record.Length + 1).Any(i => view.Skip(i).Take(record.Length).SequenceEqual(record));
			Assert.True(found, baml + " is not the view of " + className);
			Assert.Contains(Named(className + ", NordeRixSuiteWPF").GetInterfaces(), i => i.FullName == "System.Windows.Markup.IComponentConnector");
		}

		private static List<string> Resources()
		{
			using (Stream stream = s_wpf.Value.GetManifestResourceStream("NordeRixSuiteWPF.g.resources"))
			using (ResourceReader reader = new ResourceReader(stream))
			{
				return reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
			}
		}

		[Fact]
		public void DailyNotesButtonOpensTheDailyNotesWindowOnItsView()
		{
			// ExplorerWrapper.DailyNotes_Click; the window holds a DailyNotes, which loads dailynotes.xaml.
			CreatableWindow("NordeRixSuiteWPF.DailyNotesWindow, NordeRixSuiteWPF");
			ViewRootsAt("dailynotes.baml", "NordeRixSuiteWPF.DailyNotes");
		}

		[Fact]
		public void WizardButtonsShowTheWizardWindowWithTitleAndFile()
		{
			// ExplorerWrapper.ShowWizard: GetMethod("ShowWizard") and Invoke(window, { title, file }).
			Type type = CreatableWindow("NordeRixSuiteWPF.WizardsWindow, NordeRixSuiteWPF");
			MethodInfo showWizard = type.GetMethod("ShowWizard");
			Assert.Equal(new[] { "System.String", "System.String" }, showWizard.GetParameters().Select(p => p.ParameterType.FullName));
		}

		[Fact]
		public void ProductivityReportButtonShowsTheDialogOnItsView()
		{
			// ExplorerWrapper.ProductivityReport_Click: CreateInstance, then ShowDialog.
			CreatableWindow("NordeRixSuiteWPF.ProductivityReportDialog, NordeRixSuiteWPF");
			ViewRootsAt("productivityreportdialog.baml", "NordeRixSuiteWPF.ProductivityReportDialog");
		}

		[Fact]
		public void OptionsListTheHomePageLayoutsThatTheLoaderCanCreateAndTheThemes()
		{
			// OptionsPage: both lists come from static methods, cast to these list types.
			MethodInfo layouts = Named("NordeRixSuiteWPF.NordeRixHomeLoader, NordeRixSuiteWPF").GetMethod("GetInformationForAllHomePages");
			Assert.True(layouts.IsStatic && layouts.GetParameters().Length == 0);
			Assert.Equal(typeof(List<NordeRixSuiteAddIn.HelperClasses.HomePageInformation>).FullName, layouts.ReturnType.FullName);
			MethodInfo themes = Named("NordeRixSuiteWPF.HelperClasses.UIHelper, NordeRixSuiteWPF").GetMethod("GetThemeInfoForAllThemes");
			Assert.True(themes.IsStatic && themes.GetParameters().Length == 0);
			Assert.Equal(typeof(List<NordeRixSuiteAddIn.HelperClasses.ThemeInfo>).FullName, themes.ReturnType.FullName);

			// Every type of the layouts' namespace is listed; the loader creates the chosen one by
			// name with no arguments, and the default is HomePage1.
			Type[] pages = s_wpf.Value.GetTypes().Where(t => t.Namespace == "NordeRixSuiteWPF.NordeRixHome").ToArray();
			Assert.Contains(pages, t => t.Name == "HomePage1");
			foreach (Type page in pages)
			{
				Assert.True(IsA(page, "System.Windows.Controls.UserControl"), page.Name);
				Assert.NotNull(page.GetConstructor(Type.EmptyTypes));
				Assert.Contains(page.GetCustomAttributesData(), a => a.Constructor.DeclaringType.Name == "HomePageInformationAttribute");
			}

			// The themes are the compiled dictionaries under themes/, the default one among them.
			string defaultTheme = NordeRixSuiteAddIn.HelperClasses.ThemeInfo.s_defaultTheme;
			Assert.Contains(Path.ChangeExtension(defaultTheme.TrimStart('/'), "baml").ToLowerInvariant(), Resources());
		}

		[Fact]
		public void TaskListsOpenCloseAndLocateTheNotesPopup()
		{
			// HomePageHelper.OpenNotesPopup / GetNotesPopupHandle and IxdedorTaskList.CloseNotesPopup.
			Type type = CreatableWindow("NordeRixSuiteWPF.HomePageControls.NotesPopup, NordeRixSuiteWPF");
			Assert.NotNull(type.GetMethod("ShowNotes", new[] { typeof(int), typeof(int), typeof(string), typeof(string) }));
			Assert.Equal("System.IntPtr", type.GetMethod("GetHandle", Type.EmptyTypes).ReturnType.FullName);
			Assert.NotNull(type.GetMethod("Close", Type.EmptyTypes));
		}
	}
}
