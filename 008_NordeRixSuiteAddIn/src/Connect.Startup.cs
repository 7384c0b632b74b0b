/*
 * The start and end of the add-in's life in Outlook. OnConnection keeps the application and the
 * add-in instance, creates the tables of open explorers and inspectors and hooks Outlook's
 * NewExplorer, NewInspector and OptionsPagesAdd events; the explorer Outlook already shows is
 * wrapped at once. InitializeProducts runs for the first window: it logs on to MAPI with the
 * session Outlook uses, opens the default message store, reads the profile name, runs the
 * licensing, sets up the folders, checks for updates, starts the gadget sync and opens the startup
 * folder. OnDisconnection unhooks everything and tears the products down if a window is still
 * tracked.
 */
namespace NordeRixSuiteAddIn
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Reflection;

	using Garviria.Mapi;

	using Extensibility;
	using Microsoft.Office.Core;
	using Outlook = Microsoft.Office.Interop.Outlook;
	using NordeRixSuiteAddIn.Licensing;
	using NordeRixSuiteAddIn.HelperClasses;
	using NordeRixSuiteAddIn.Properties;

	public partial class Connect
	{
		/// <summary>
		/// Called when the add-in is loaded by Outlook.
		/// </summary>
		/// <param name='application'>The Outlook application object.</param>
		/// <param name='connectMode'>How the add-in was loaded.</param>
		/// <param name='addInInst'>The COMAddIn object that stands for this add-in.</param>
		/// <param name='custom'>Unused.</param>
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			TracingHelper.WriteInfo("In OnConnection()", TracingHelper.s_Connect);

			try
			{
				s_applicationObject = (Outlook.Application)application;
				s_addInInstance = (COMAddIn)addInInst;

				s_openExplorers = new Hashtable();
				s_openInspectors = new Hashtable();

				s_explorers = s_applicationObject.Explorers;
				s_inspectors = s_applicationObject.Inspectors;
				s_explorers.NewExplorer += s_explorers_NewExplorer;
				s_inspectors.NewInspector += s_inspectors_NewInspector;
				s_applicationObject.OptionsPagesAdd += s_applicationObject_OptionsPagesAdd;

				// At startup Outlook opens its first explorer before the add-in is connected, so
				// that window raises no NewExplorer and is wrapped here.
				Outlook.Explorer activeExplorer = s_applicationObject.ActiveExplorer();
				if ( activeExplorer != null )
				{
					s_explorers_NewExplorer(activeExplorer);
				}
			}
			catch ( Exception exc )
			{
				ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageOnConnection);
			}
		}

		/// <summary>
		/// Called when the add-in is unloaded, when Outlook closes or the user removes it.
		/// </summary>
		/// <param name='disconnectMode'>Why the add-in is unloaded.</param>
		/// <param name='custom'>Unused.</param>
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			TracingHelper.WriteInfo("In OnDisconnection()", TracingHelper.s_Connect);

			try
			{
				if ( s_explorers != null )
				{
					s_explorers.NewExplorer -= s_explorers_NewExplorer;
				}
				if ( s_inspectors != null )
				{
					s_inspectors.NewInspector -= s_inspectors_NewInspector;
				}
				if ( s_applicationObject != null )
				{
					s_applicationObject.OptionsPagesAdd -= s_applicationObject_OptionsPagesAdd;
				}
			}
			catch
			{
			}

			// Windows still tracked when the add-in is unloaded (for example when the user removes
			// it while Outlook runs) no longer raise their close, so the products end here.
			UninitializeProducts();

			CleanlyReleaseComObject(s_inspectors);
			CleanlyReleaseComObject(s_explorers);
			s_inspectors = null;
			s_explorers = null;
			s_openExplorers = null;
			s_openInspectors = null;
			s_addInInstance = null;
			s_applicationObject = null;
		}

		/// <summary>
		/// Starts the products for the first window of the session.
		/// </summary>
		private void InitializeProducts()
		{
			TracingHelper.WriteInfo("In InitializeProducts()", TracingHelper.s_Connect);

			try
			{
				// The pages the folders show are installed beside this assembly.
				s_installationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				s_outlookVersion = int.Parse(s_applicationObject.Version.Split('.')[0]);
				s_outlookNamespace = s_applicationObject.GetNamespace("MAPI");

				// Outlook's own MAPI session is shared: no profile name logs on to the profile
				// Outlook runs in.
				s_mapiSession = MapiSession.MapiLogonEx(null, null, LogonFlags.Default);
				s_messageStore = s_mapiSession.OpenDefaultMsgStore(OpenMsgStoreFlags.Write);
				s_currentProfileName = GetCurrentProfileFromMAPISession();
			}
			catch ( Exception exc )
			{
				ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageOnConnection);
			}

			try
			{
				LicenseHelper.DoLicensingForAllProducts();
			}
			catch ( Exception exc )
			{
				ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageInitializePPO);
			}

			InitializeFolders();

			try
			{
				Updates.CheckForUpdates(true);
			}
			catch ( Exception exc )
			{
				ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageCheckForUpdates);
			}

			// The gadget exists from Windows Vista (major version 6) on; UninitializeProducts
			// makes the same test.
			if ( Environment.OSVersion.Version.Major >= 6 )
			{
				try
				{
					s_VistaGadget = new VistaGadget();
					s_VistaGadget.Initialize();
				}
				catch ( Exception exc )
				{
					ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageInitializeVistaGadgetSync);
				}
			}

			s_initialized = true;

			LoadStartupFolder();
		}
	}
}
