using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MapiStore;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Licensing;
using OutlookHost;
using Xunit;

namespace NordeRixSuiteAddIn.Tests
{
	/// <summary>
	/// The add-in as the stand-in Outlook runs it: start (A1), folder switches (A2), options (A10),
	/// licensing (A11), print (A12) and the gadget sync (A13).
	/// </summary>
	[Collection("Registry")]
	public class AddInTests : IDisposable
	{
		private readonly string m_store = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));
		private Host m_host;
		private readonly List<string> m_dialogs = new List<string>();

		public AddInTests()
		{
			Profiles.SetStorePath(Profiles.DefaultProfile, m_store);
		}

		public void Dispose()
		{
			if (m_host != null && m_host.AddIn != null)
			{
				m_host.Shutdown();
			}
			Store.Close(m_store);
			Directory.Delete(m_store, true);
		}

		/// <summary>
		/// Starts the stand-in Outlook with the add-in; the trial dialogs it shows are answered with
		/// Continue Trial and their texts kept.
		/// </summary>
		private void Start()
		{
			m_host = new Host(m_store);
			Modal.Answer(() => m_host.Start("NordeRixSuiteAddIn.Connect, NordeRixSuiteAddIn", typeof(Connect).Assembly.Location), form =>
			{
				m_dialogs.Add(form.GetType().Name + ": " + string.Join(" | ", form.Controls.Cast<Control>().Select(c => c.Text)));
				form.CancelButton.PerformClick();
				return true;
			});
		}

		private static void ForgetLicenseFormShownToday()
		{
			foreach (ProductHelper.Product product in ProductHelper.ProductList)
			{
				RegistryHelper.SetStringNordeRixSuiteValue(RegistryHelper.GetLastCheckedRegistryName(product), "");
			}
		}

		private MAPIFolder ProductFolder(string name)
		{
			MAPIFolder root = (MAPIFolder)m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).Parent;
			MAPIFolder product = root.Folders["QuadeLin"];
			return name == null ? product : product.Folders[name];
		}

		[Fact]
		public void StartSetsUpTheProductsAndCloseTearsThemDown()
		{
			ForgetLicenseFormShownToday();
			RegistryHelper.SetStringUserValue("StartupFolder", "Goals");
			Start();

			// The trial is in force: each product's licence dialog showed the days left.
			Assert.Equal(3, m_dialogs.Count);
			Assert.All(m_dialogs, d => Assert.StartsWith("LicenseForm: You are using a trial version", d));

			Assert.Equal(Profiles.DefaultProfile, Connect.CurrentProfileName);
			string installation = Path.GetDirectoryName(typeof(Connect).Assembly.Location);
			foreach (string[] folder in new string[][]
			{
				new string[] { "Home", "NordeRixHome.htm" }, new string[] { "Weekly Planning", "WeeklyPlanning.htm" },
				new string[] { "Goals", "Goals.htm" }, new string[] { "Compass", "Compass.htm" },
				new string[] { "Mission", "MissionValues.htm" }, new string[] { "Today", "Today.htm" },
				new string[] { "Projects", "Projects.htm" },
			})
			{
				MAPIFolder created = ProductFolder(folder[0]);
				Assert.Equal(Path.Combine(installation, folder[1]), created.WebViewURL);
				Assert.True(created.WebViewOn);
			}
			Assert.Equal(Path.Combine(installation, "Today.htm"), ProductFolder(null).WebViewURL);
			// The dummy items that registered the user properties are gone again.
			Assert.Equal(0, m_host.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Count);
			Assert.Equal(0, ProductFolder("Projects").Items.Count);

			Explorer explorer = m_host.Explorer;
			CommandBarControls standard = explorer.CommandBars["Standard"].Controls;
			foreach (string caption in new string[] { "NordeRix Home", "Weekly Planning", "Projects", "Quick Prioritize", "Print", "Coach Me", "Options" })
			{
				Assert.NotNull(standard[caption]);
			}
			CommandBarPopup menu = (CommandBarPopup)((CommandBarPopup)explorer.CommandBars["Menu Bar"].Controls["&Tools"]).Controls["&QuadeLin"];
			Assert.NotNull(menu.Controls["Goals"]);
			Assert.NotNull(menu.Controls["Enter Product Key..."]);
			OutlookBarShortcuts shortcuts = ((OutlookBarPane)explorer.Panes["OutlookBar"]).Contents.Groups["QuadeLin"].Shortcuts;
			Assert.Equal(new string[] { "Today", "NordeRix Home", "Weekly Planning", "Goals", "Compass", "Mission and Values", "Projects" },
				shortcuts.Cast<OutlookBarShortcut>().Select(s => s.Name).ToArray());

			// The startup folder chosen in the options is the one shown.
			Assert.Equal(ProductFolder("Goals").EntryID, explorer.CurrentFolder.EntryID);

			m_host.Shutdown();
			Assert.False((bool)typeof(Connect).GetField("s_initialized", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
			RegistryHelper.SetStringUserValue("StartupFolder", "Outlook Default");
		}
	}
}
