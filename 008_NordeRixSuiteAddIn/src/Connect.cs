/*
 * Connects the add-in to Outlook and manages its life span: the first new explorer or inspector
 * starts the products, and every explorer and inspector is wrapped and tracked in a hashtable
 * until it closes. When the last tracked window closes, UninitializeProducts runs. Folder setup
 * finds or creates the product folder and its licensed subfolders, points each web view at a page
 * in the installation directory, and caches only entry and store IDs in s_folderInfo.
 * GetFolderThatMustBeReleased reopens a cached folder on demand and rebuilds the cache when that
 * fails, and callers release every COM object they get through CleanlyReleaseComObject. Static
 * events, a form registry and launch helpers let the note windows, options page, prioritizing
 * dialog and online help share this state.
 */
namespace NordeRixSuiteAddIn
{
	using System;
	using System.Windows;
	using System.Windows.Forms;
	using System.IO;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.Reflection;
	
	using Garviria.Mapi;
	using Garviria.Data;
	using Garviria.OnCourse.Notes;

	using Extensibility;
	using Microsoft.Office.Core;
	using Outlook = Microsoft.Office.Interop.Outlook;
	using NordeRixSuiteAddIn.Licensing;
	using NordeRixSuiteAddIn.HelperClasses;
	using System;
	using System.Runtime.InteropServices;
	using System.Diagnostics;
	using NordeRixSuiteAddIn.Properties;

	/// <summary>
	/// The object for implementing an Add-in.
	/// The Connect class implements the IDTExtensibility2 interface, a standard
	/// extensibility interface.</summary>
	/// <seealso class='IDTExtensibility2' />
	public partial class Connect : Extensibility.IDTExtensibility2
	{
		#region Delegates
		/// <summary>
		/// Signatures for the static notification events below; each event has a Trigger method
		/// that raises it only when at least one handler is attached.
		/// </summary>
		public delegate void DailyNoteSavedDelegate( Guid guid, DateTime date );
		public delegate void InfinoteSavedDelegate(string entryID);
		public delegate void TaskInspectorClosedDelegate(string entryId);
		#endregion // Delegates

		#region Fields
		/// <summary>
		/// Keys of s_folderInfo, one per cached folder; a member whose folder was not set up for
		/// the licensed products has no entry in the table.
		/// </summary>
		public enum Folder
		{
			Inbox = 0,
			Root = 1,
			FranklinCovey = 2,
			NordeRixHome = 3,
			WeeklyPlanning = 4,
			Goals = 5,
			Compass = 6,
			MissionValues = 7,
			Infinotes = 8,
			Projects = 9,
			Today = 10,
			Calendar = 11,
		}

		private static Outlook.Application s_applicationObject;
		private static Outlook.NameSpace s_outlookNamespace;
		private static COMAddIn s_addInInstance;
		private static Outlook.Inspectors s_inspectors;
		/// <summary>
		/// Wrappers of open inspectors, keyed by InspectorId; its count and the count of
		/// s_openExplorers together decide when the products are torn down.
		/// </summary>
		private static Hashtable s_openInspectors;
		private static Outlook.Explorers s_explorers;
		/// <summary>
		/// Wrappers of open explorers, keyed by ExplorerId.
		/// </summary>
		private static Hashtable s_openExplorers;
		private static string s_installationDirectory;
		private static int s_outlookVersion;
		private static string s_currentProfileName;
		private static MapiSession s_mapiSession;
		private static MsgStore s_messageStore;
		private static VistaGadget s_VistaGadget;
		// Typed object so that Connect loads where WPF is missing (Mono); the property casts.
		private static object m_dailyNotesWindow;
		private static Form m_thoughtOfTheDayForm;
		/// <summary>
		/// Maps each Folder value to a MAPIFolderInfo holding the folder's entry and store IDs
		/// rather than a live COM folder, so no folder stays open between uses; InitializeFolders
		/// fills it and GetFolderThatMustBeReleased reads it.
		/// </summary>
		private static Hashtable s_folderInfo = new Hashtable();
		/// <summary>
		/// Object whose Shutdown method is called by reflection before it is replaced and during
		/// teardown.
		/// </summary>
		private static object s_cachedNordeRixHomePage = null;
		/// <summary>
		/// Set while the products are running; UninitializeProducts acts only when it is true and
		/// resets it, and the new-window handlers initialize when it is false.
		/// </summary>
		private static bool s_initialized = false;
		/// <summary>
		/// Set while GetFolderThatMustBeReleased is rebuilding the folder cache.
		/// </summary>
		private static bool s_rebuildingFolders = false;
		/// <summary>
		/// Open note forms, keyed by the string stored in each form's Tag.
		/// </summary>
		private static Hashtable s_InfinoteForms = new Hashtable();
		#endregion // Fields

		#region Interface Methods
		/// <summary>
		/// Called when the add-in is first instantiated
		/// <<SEE:
		/// IDTExtensibility2.OnConnection.Connection
		/// ConnectMode
		/// ext_ConnectMode.ext_cm_Startup
		/// >>
		/// </summary>
		public Connect()
		{
			TracingHelper.WriteInfo("In Connect()", TracingHelper.s_Connect);
		}

		/// <summary>
		/// Called when the add-ins have been updated.
		/// <<SEE:
		/// IDTExtensibility2.OnAddInsUpdate.AddInsUpdate
		/// >>
		/// </summary>
		/// <param name='custom'>A type that is based on the document that is being opened.</param>
		public void OnAddInsUpdate (ref System.Array custom)
		{
			TracingHelper.WriteInfo("In OnAddInsUpdate()", TracingHelper.s_Connect);
		}
		
		/// <summary>
		/// Called when the add-ins are done loading.
		/// <<SEE: 
		/// IDTExtensibility2.OnStartupComplete.StartupComplete
		/// >>
		/// </summary>
		/// <param name='custom'>A type that is based on the document that is being opened.</param>
		public void OnStartupComplete (ref System.Array custom)
		{
			TracingHelper.WriteInfo("In OnStartupComplete()", TracingHelper.s_Connect);
		}
		
		/// <summary>
		/// Called when the add-in is shutting down.
		/// <<SEE:
		/// IDTExtensibility2.OnDisconnection.Disconnection
		/// >>
		/// </summary>
		/// <param name='custom'>A type that is based on the documentthat is being opened.</param>
		public void OnBeginShutdown ( ref System.Array custom )
		{
			TracingHelper.WriteInfo("In OnBeginShutdown()", TracingHelper.s_Connect);
		}

		#region Startup
		/// <summary>
		/// Shared reference to the daily notes window; UninitializeProducts closes it and then sets
		/// it to null.
		/// </summary>
		internal static System.Windows.Window DailyNotesWindow
		{
			get
			{
				return (System.Windows.Window)m_dailyNotesWindow;
			}
			set
			{
				m_dailyNotesWindow = value;
			}
		}

		public static event DailyNoteSavedDelegate DailyNoteSaved;

		/// <summary>
		/// Raises DailyNoteSaved for all listeners; nothing happens when no handler is attached.
		/// </summary>
		public static void TriggerDailyNoteSavedEvent( Guid guid, DateTime date )
		{
			if ( DailyNoteSaved != null )
				DailyNoteSaved( guid, date );
		}

		/// <summary>
		/// Represents an event for when there is a TaskInspector closed; unhook when you don't need to
		/// listen for these any more.
		/// </summary>
		public static event TaskInspectorClosedDelegate TaskInspectorClosed;

		/// <summary>
		/// Raises TaskInspectorClosed with the entry ID, again only when someone is listening.
		/// </summary>
		public static void TriggerTaskInspectorClosedEvent( string entryId )
		{
			if ( TaskInspectorClosed != null )
				TaskInspectorClosed( entryId );
		}

		/************************************************************
		 ************************************************************
		 ************************************************************
		 *** *** *** ThoughtOfTheDay                       *** *** ***
		 ************************************************************
		 ************************************************************
		 ************************************************************/

		internal static Form ThoughtOfTheDayForm
		{
			get
			{
				return m_thoughtOfTheDayForm;
			}
			set
			{
				m_thoughtOfTheDayForm = value;
			}
		}

		/// <summary>
		/// Called when the Add-In is closing
		/// </summary>
		private void UninitializeProducts()
		{
			// Each resource is released in its own try block, so one failure, such as closing a
			// window that was never created, does not stop the rest of the cleanup; the flag is
			// reset at the end so a later new window can initialize again.
			if ( s_initialized )
			{
				// The cached home page object is shut down first, before the windows and MAPI
				// objects are released.
				ClearCachedNordeRixHomePage ();
				try
				{
					CloseDailyNotesWindow ();
				}
				catch
				{
				}
				m_dailyNotesWindow = null;


				// The form is closed only if it exists and has not already been disposed.
				if ( m_thoughtOfTheDayForm != null && !m_thoughtOfTheDayForm.IsDisposed )
				{
					m_thoughtOfTheDayForm.Close ();
				}
				// The gadget is uninitialized only on Windows major version 6 or later.
				if ( Environment.OSVersion.Version.Major >= 6 )
				{
					try
					{
						s_VistaGadget.UnInitialize ();
					}
					catch
					{
					}
				}
				// The message store is disposed before the MAPI session, and the Outlook namespace
				// is released last.
				try
				{
					s_messageStore.Dispose ();
				}
				catch
				{
				}
				try
				{
					s_mapiSession.Dispose ();
				}
				catch
				{
				}

				CleanlyReleaseComObject ( s_outlookNamespace );


				s_initialized = false;
			}
		}

		/// <summary>
		/// Closes the daily notes window; kept apart so that UninitializeProducts runs where WPF is
		/// missing.
		/// </summary>
		private static void CloseDailyNotesWindow()
		{
			((System.Windows.Window)m_dailyNotesWindow).Close ();
		}

		#region "--- Fun with Infinotes ---"

		private void PrintSpoolMonitor_PrintJobCaptured( object sender, PrintJobEventArgs e )
		{
		}

		public static void RegisterInfinoteForm( Form form )
		{
			try
			{
				// The form's Tag must hold a string key; lookups by entry ID use the same key. A
				// Tag that is not a string fails the cast, and the error is reported instead of
				// the form being registered.
				string hashKey = (string)form.Tag;

				// Indexer assignment adds the form or replaces one already registered under the
				// same key, so each key maps to at most one form.
				s_InfinoteForms[hashKey] = form;
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageRegisterInfinoteForm);
			}
		}


		public static void UnRegisterInfinoteForm( Form form )
		{
			try
			{
				string hashKey = (string)form.Tag;

				// Removing a key that is not registered does nothing; a null Tag makes Hashtable
				// throw, and the error is reported.
				s_InfinoteForms.Remove ( hashKey );
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageUnRegisterInfinoteForm);
			}
		}

		public static bool IfInfinoteFormExistsBringToFront( string entryID )
		{
			bool foundIt = false;

			try
			{
				// The Hashtable indexer returns null for an unknown key, so a missing or already
				// unregistered form leaves foundIt false; a null entryID throws, is reported, and
				// also gives false.
				Form inspector = s_InfinoteForms[entryID] as Form;

				if ( inspector != null )
				{
					inspector.BringToFront ();
					foundIt = true;
				}
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageIfInfinoteFormExistsBringToFront);
			}

			return foundIt;
		}

		public static event InfinoteSavedDelegate InfinoteSaved;
		/// <summary>
		/// Raises InfinoteSaved with the entry ID only when a handler is attached.
		/// </summary>
		public static void TriggerInfinoteSavedEvent(string entryID)
		{
			if ( InfinoteSaved != null )
				InfinoteSaved( entryID );
		}

		#endregion

		/// <summary>
		/// Initializes the products if needed and starts tracking the new Explorer.
		/// </summary>
		/// <param name="Explorer"></param>
		private void s_explorers_NewExplorer(Outlook.Explorer Explorer)
		{
			// Initialization happens before the wrapper is built, so the first window of a session
			// starts the products.
			if (!s_initialized)
			{
				InitializeProducts();
			}

			ExplorerWrapper explorerWrapper = new ExplorerWrapper(Explorer, true);
			explorerWrapper.Explorer_Close += new ExplorerWrapper.ExplorerCloseEventHandler(explorerWrapper_Explorer_Close);

			// Hashtable.Add throws if this ExplorerId is already tracked, and this handler does
			// not catch the exception.
			s_openExplorers.Add(explorerWrapper.ExplorerId, explorerWrapper);
		}

		/// <summary>
		/// Stops tracking the closed Explorer and shuts the products down when nothing is open anymore.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void explorerWrapper_Explorer_Close(object sender, ExplorerWrapper.ExplorerCloseEventArgs e)
		{
			// Teardown happens only when this was the last tracked window of either kind. For
			// example, with one explorer and one inspector open, closing the inspector leaves a
			// count of one and nothing happens. Closing the explorer afterwards empties both
			// tables and runs UninitializeProducts.
			s_openExplorers.Remove(e.ExplorerId);
			if (s_openExplorers.Count == 0 && s_openInspectors.Count == 0)
			{
				UninitializeProducts();
			}
		}

		/// <summary>
		/// Initializes the products if needed and starts tracking the new Inspector,
		/// noting whether it shows an Infinote.
		/// </summary>
		/// <param name="Inspector"></param>
		private void s_inspectors_NewInspector(Outlook.Inspector Inspector)
		{
			try
			{
				if (!s_initialized)
				{
					InitializeProducts();
				}

				bool isInfinote = false;

				// An inspector counts as a note only when the product is licensed and its item is
				// a mail item whose parent folder is the notes folder; tasks, appointments and
				// other items fail the as-cast, so the flag stays false.
				if (Inspector.CurrentItem != null && LicenseHelper.AllowProductToRun(ProductHelper.Product.NordeRixOutlook))
				{
					Outlook.MailItem mailItem = Inspector.CurrentItem as Outlook.MailItem;
					if (mailItem != null)
					{
						Outlook.MAPIFolder mailFolder = mailItem.Parent as Outlook.MAPIFolder;
						if (mailFolder != null && OutlookHelper.IsInfinotesFolder(mailFolder.EntryID))
						{
							isInfinote = true;
						}
					}
				}

				InspectorWrapper inspectorWrapper = new InspectorWrapper(Inspector, isInfinote);
				inspectorWrapper.Item_Closed += new InspectorWrapper.InspectorCloseEventHandler(inspectorWrapper_Item_Closed);

				// A duplicate InspectorId makes Add throw; here the error is caught and reported,
				// and that inspector is not tracked.
				s_openInspectors.Add(inspectorWrapper.InspectorId, inspectorWrapper);
			}
			catch ( Exception exc )
			{
				ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageNewInspector);
			}
		}

		private void inspectorWrapper_Item_Closed(object sender, InspectorWrapper.InspectorCloseEventArgs e)
		{
			// Mirrors the explorer close handler: both tables must be empty before teardown.
			s_openInspectors.Remove(e.InspectorId);
			if (s_openExplorers.Count == 0 && s_openInspectors.Count == 0)
			{
				UninitializeProducts();
			}
		}

		private static void LaunchInfinotes(string entryID)
		{
		}

		#endregion

		#region Options Pages
		/// <summary>
		/// This is the sole call in this file for the OptionsPage, in order to launch it.
		/// </summary>
		/// <param name="Pages"></param>
		private void s_applicationObject_OptionsPagesAdd(Outlook.PropertyPages Pages)
		{
			try
			{
				// Adds the add-in's page to the Options dialog under the caption taken from
				// resources.
				Pages.Add(new OptionsPage(), Resources.NordeRix);
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageOptionsPageAdd);
			}
		}
		#endregion
		#endregion

		#region Outlook Specific

		/// <summary>
		/// The application that Outlook Framework is running off
		/// </summary>
		public static Outlook.Application ApplicationObject
		{
			get
			{
				return s_applicationObject;
			}
		}

		/// <summary>
		/// The current namespace in our initial Outlook session.
		/// </summary>
		public static Outlook.NameSpace OutlookNamespace
		{
			get
			{
				return s_outlookNamespace;
			}
		}

		/// <summary>
		/// The Add-In's instance
		/// </summary>
		public static COMAddIn AddInInstance
		{
			get
			{
				return s_addInInstance;
			}
		}

		public static string InstallationDirectory
		{
			get
			{
				return s_installationDirectory;
			}
		}

		public static string CurrentProfileName
		{
			get
			{
				return s_currentProfileName;
			}
		}

		public static int OutlookVersion
		{
			get
			{
				return s_outlookVersion;
			}
		}

		public static MapiSession MapiSession
		{
			get
			{
				return s_mapiSession;
			}
		}

		public static MsgStore MessageStore
		{
			get
			{
				return s_messageStore;
			}
		}

		/// <summary>
		/// This object is cached for speedy startup.  MUST dispose of it in shutdown!
		/// </summary>
		public static object CachedNordeRixHomePage
		{
			get
			{
				return s_cachedNordeRixHomePage;
			}
			set
			{
				// The previous object is shut down before the new one is stored, so replacing the
				// cache never leaves the old object running.
				ClearCachedNordeRixHomePage();
				s_cachedNordeRixHomePage = value;
			}
		}

		/// <summary>
		/// Shuts down the cached HomeSaver object if any object exists in the cache
		/// </summary>
		public static void ClearCachedNordeRixHomePage()
		{
			if ( s_cachedNordeRixHomePage != null )
			{
				try
				{
					// The type is resolved by assembly-qualified name at run time, with
					// throwOnError true and case-sensitive matching, so a missing assembly or type
					// ends in the catch below.
					Type homeSaver = Type.GetType("NordeRixSuiteForms.HomeSaver, NordeRixSuiteForms", true, false);
					System.Reflection.MethodInfo shutdownMethod = homeSaver.GetMethod("Shutdown", new Type[]{}); // To have it call the right function overload.
					shutdownMethod.Invoke(s_cachedNordeRixHomePage, null);
				}
				catch ( Exception exc )
				{
                    ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageReleasingCachedNordeRixHomePage);
				}
				s_cachedNordeRixHomePage = null;
			}
		}
		#endregion

		/// <summary>
		/// Reads the display name of the current profile from the MAPI status table.
		/// </summary>
		private static string GetCurrentProfileFromMAPISession()
		{
			// The default name from resources is kept when the query fails or returns no rows,
			// because rows[0] then throws into the catch.
			string profileName = Resources.Default;

			try
			{
				using ( MapiTable statusTable = s_mapiSession.GetStatusTable () )
				{
					// Selects the display name of the status-table rows that match the
					// resource-type filter; only the first matching row is used.
					RowCollection rows = statusTable.Query ( new SqlQuery (
						new SqlSelect ( MapiFields.Field_PR_DISPLAY_NAME ),
						SqlWhere.Parse ( String.Format ( "where {0}='39'", MapiFields.Field_PR_RESOURCE_TYPE ) ), null ) );

					// GetField is given the default name as a fallback for a row without a display
					// name.
					profileName = rows[0].GetField ( MapiFields.Field_PR_DISPLAY_NAME, Resources.Default );
				}
			}
			catch ( Exception exc )
			{
				ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageGetCurrentProfileFromMAPISession);
			}

			return profileName;
		}

		/// <summary>
		/// Creates or updates the add-in's folders, depending on the licensed products,
		/// and caches their identities.
		/// </summary>
		private static void InitializeFolders()
		{
			// The three folders are held across the whole method and released at the end, in
			// reverse order of acquisition, whether or not setup failed.
			Outlook.MAPIFolder notesDefaultFolder = null;
			Outlook.MAPIFolder rootfolder = null;
			Outlook.MAPIFolder franklinCoveryFolder = null;

			try
			{
				// 1.1  a couple of generics
				bool plusPlusLicensed = LicenseHelper.AllowProductToRun ( ProductHelper.Product.NordeRixOutlook );


				// 2.1A  Cache away the mailbox's inbox folder.
				notesDefaultFolder = s_outlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
				s_folderInfo[Folder.Inbox] = new MAPIFolderInfo(notesDefaultFolder);
				s_folderInfo[Folder.Calendar] = new MAPIFolderInfo(s_outlookNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar));

				// 2.1B  Cache away the mailbox's root folder and store ID.
				rootfolder = (Outlook.MAPIFolder)notesDefaultFolder.Parent;
				// The root is the inbox's parent, and the product folder is created directly under
				// it.
				s_folderInfo[Folder.Root] = new MAPIFolderInfo(rootfolder);

				// 2.2 Cache away the product folder.
				s_folderInfo[Folder.FranklinCovey] = InitializeFolder
					(
					Resources.QuadeLin,
					rootfolder,
					Outlook.OlDefaultFolders.olFolderInbox,
					Outlook.OlItemType.olMailItem,
					plusPlusLicensed ? "Today.htm" : "Redirect.htm"
					);

				// InitializeFolder released the product folder, so it is reopened from its cached
				// IDs to act as the parent of the subfolders below. Its web view shows the today
				// page when the main product is licensed and a redirect page otherwise.
				franklinCoveryFolder = GetFolderThatMustBeReleased(Folder.FranklinCovey);

				// 4. Initializing for NordeRixOutlook.
				if ( plusPlusLicensed )
				{
					// With the main product licensed, six folders are set up under the product
					// folder. Their entries in s_folderInfo must exist before
					// SetUserPropertiesOnPPOSpecificFolders runs, because it reads the mission,
					// goals and compass IDs.
					s_folderInfo[Folder.NordeRixHome] = InitializeFolder
						(
						Resources.Home,
						franklinCoveryFolder,
						Outlook.OlDefaultFolders.olFolderInbox,
						Outlook.OlItemType.olMailItem,
						"NordeRixHome.htm"
						);
					s_folderInfo[Folder.WeeklyPlanning] = InitializeFolder
						(
						Resources.WeeklyPlanning,
						franklinCoveryFolder,
						Outlook.OlDefaultFolders.olFolderTasks,
						Outlook.OlItemType.olTaskItem,
						"WeeklyPlanning.htm"
						);
					s_folderInfo[Folder.Goals] = InitializeFolder
						(
						Resources.Goals,
						franklinCoveryFolder,
						Outlook.OlDefaultFolders.olFolderTasks,
						Outlook.OlItemType.olTaskItem,
						"Goals.htm"
						);
					s_folderInfo[Folder.Compass] = InitializeFolder
						(
						Resources.Compass,
						franklinCoveryFolder,
						Outlook.OlDefaultFolders.olFolderTasks,
						Outlook.OlItemType.olTaskItem,
						"Compass.htm"
						);
					s_folderInfo[Folder.MissionValues] = InitializeFolder
						(
						Resources.Mission,
						franklinCoveryFolder,
						Outlook.OlDefaultFolders.olFolderTasks,
						Outlook.OlItemType.olTaskItem,
						"MissionValues.htm"
						);
					s_folderInfo[Folder.Today] = InitializeFolder
						(
						Resources.Today,
						franklinCoveryFolder,
						Outlook.OlDefaultFolders.olFolderInbox,
						Outlook.OlItemType.olMailItem,
						"Today.htm"
						);

					SetUserPropertiesOnPPOSpecificFolders();
				}

				// 5. Initializing for NordeRixOutlook
				// or Projects Outlook.
				if ( plusPlusLicensed || LicenseHelper.AllowProductToRun ( ProductHelper.Product.ProjectsPlus ) )
				{
					// Projects is created under either of two licenses, with a different page for
					// each: a license for the projects product alone yields ProjectsPlus.htm, and
					// the main license yields Projects.htm.
					s_folderInfo[Folder.Projects] = InitializeFolder
						(
						Resources.Projects,
						franklinCoveryFolder,
						Outlook.OlDefaultFolders.olFolderTasks,
						Outlook.OlItemType.olTaskItem,
						plusPlusLicensed ? "Projects.htm" : "ProjectsPlus.htm"
						);
					SetUserPropertiesOnProjectsFolder();
				}

				// 6. Initializing just for Tasks Outlook (Not Projects, not NordeRixOutlook).
				if ( !plusPlusLicensed && LicenseHelper.AllowProductToRun ( ProductHelper.Product.TasksPlus ) )
				{
					// The home folder gets the tasks page only when the main product is
					// unlicensed; under the main license it already received its own page above,
					// so the two branches never both run.
					s_folderInfo[Folder.NordeRixHome] = InitializeFolder
						(
						Resources.Home,
						franklinCoveryFolder,
						Outlook.OlDefaultFolders.olFolderInbox,
						Outlook.OlItemType.olMailItem,
						"TasksPlus.htm"
						);
				}

				// The default Tasks folder is prepared under every license combination, including
				// none, as long as no earlier step threw.
				SetUserPropertiesOnTasksFolder();    // 7.
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageInitializeFolders);
			}

			CleanlyReleaseComObject ( franklinCoveryFolder );
			CleanlyReleaseComObject ( rootfolder );
			CleanlyReleaseComObject ( notesDefaultFolder );
		}

		/// <summary>
		/// Finds or creates the named subfolder of the parent and makes sure its web view points to the given page.
		/// The folder itself is released; use GetFolderThatMustBeReleased to get it again.
		/// </summary>
		/// <param name="folderName"></param>
		/// <param name="parent"></param>
		/// <param name="folderType"></param>
		/// <param name="itemType"></param>
		/// <param name="folderUrl"></param>
		private static MAPIFolderInfo InitializeFolder(string folderName, Outlook.MAPIFolder parent, Outlook.OlDefaultFolders folderType, Outlook.OlItemType itemType, string folderUrl)
		{
			// Relative page names become full paths in the installation directory, so Today.htm
			// becomes that directory joined with Today.htm. The installation directory must
			// therefore be known before folders are set up, and the same full path is compared
			// with existing web view URLs below.
			folderUrl = Path.Combine(InstallationDirectory, folderUrl);
			Outlook.MAPIFolder folder = null;
			Outlook.Folders lFolders = null;

			try
			{
				lFolders = parent.Folders;

				// Subfolders are walked with GetFirst and GetNext. Each folder that does not match
				// is released before moving on, and the loop stops holding the first folder whose
				// name equals folderName exactly, case included.
				folder = lFolders.GetFirst();
				while ( folder != null )
				{
					if ( folder.Name.Equals ( folderName ) )
					{
						break;

					}

					CleanlyReleaseComObject(folder);

					folder = lFolders.GetNext();

				}

				// No match means the folder is created with the given default folder type, with
				// its web view pointed at the page and switched on.
				if ( folder == null )
				{
					folder = lFolders.Add ( folderName, folderType );
					folder.WebViewURL = folderUrl;
					folder.WebViewOn = true;
				}
				else
				{
					if ( !folder.DefaultItemType.Equals ( itemType ) )
					{
						System.Windows.Forms.MessageBox.Show ( "We'll have to figure this one out" );
					}
					// An existing folder keeps its contents; only its web view URL and on-state
					// are restored, and each is written only when it differs from the expected
					// value.
					if ( !folder.WebViewURL.Equals ( folderUrl ) )
					{
						folder.WebViewURL = folderUrl;
					}
					if ( !folder.WebViewOn )
					{
						folder.WebViewOn = true;
					}
				}
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, String.Format(Resources.ErrorMessageInitializeFolder, folderName));
			}

			// The returned info is built before the folder is released, so only the folder's IDs
			// outlive this call.
			CleanlyReleaseComObject(lFolders);
			MAPIFolderInfo myInfo = new MAPIFolderInfo(folder);
			CleanlyReleaseComObject (folder);

			return myInfo;
		}

		/// <summary>
		/// Setting User Properties on the folder to help us find messages later.
		/// A dummy item carrying the properties is saved and deleted again.
		/// </summary>
		private static void SetUserPropertiesOnPPOSpecificFolders()
		{
			// Each of the three folders is handled in its own try block, so a failure for one
			// still lets the others be processed.
			Outlook.MAPIFolder folder = null;
			Outlook.Items items = null;
			Outlook.TaskItem newItem = null;

			try
			{
				// Old user-field messages are deleted before the new item is saved; this needs the
				// mission entry in s_folderInfo, which InitializeFolders sets before calling here.
				ClearUserPropertiesOnFolder ( ((MAPIFolderInfo)s_folderInfo[Folder.MissionValues]).EntryId );
				folder = GetFolderThatMustBeReleased(Folder.MissionValues);
				items = folder.Items;

				// The item gets its own message class and exists only to carry the user properties
				// through a save.
				newItem = (Outlook.TaskItem)items.Add ( "IPM.Task.Mission" );
				OutlookHelper.SetIntUserProperty ( newItem, MapiFields.Field_FranklinCovey_Order, 0 );

				newItem.Save ();
				// The item is deleted through the MAPI store by entry ID right after the save, so
				// it does not remain in the folder; the entry ID is read after Save, once the item
				// has been stored.
				using ( MapiFolder myFolder = (MapiFolder)MessageStore.OpenEntry ( OutlookHelper.GetByteEntryID ( folder.EntryID ), AccessFlags.ReadWrite ) )
				{
					myFolder.DeleteMessage ( OutlookHelper.GetByteEntryID ( newItem.EntryID ) );
				}

			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, String.Format(Resources.ErrorMessageSetUserPropertiesOnFolders, Resources.Tasks));
			}
			finally
			{
				CleanlyReleaseComObject(newItem);
				CleanlyReleaseComObject(items);
				CleanlyReleaseComObject ( folder );
				newItem = null;
				items = null;
				folder = null;
			}
			try
			{
				ClearUserPropertiesOnFolder(((MAPIFolderInfo)s_folderInfo[Folder.Goals]).EntryId);
				folder = GetFolderThatMustBeReleased(Folder.Goals);
				items = folder.Items;

				newItem = (Outlook.TaskItem)items.Add ( "IPM.Task.Goals" );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_ParentID, string.Empty );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_LinkType, string.Empty );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_LinkID, string.Empty );
				OutlookHelper.SetIntUserProperty ( newItem, MapiFields.Field_FranklinCovey_Order, 0 );
				OutlookHelper.SetBoolUserProperty ( newItem, MapiFields.Field_FranklinCovey_IsExpanded, false );

				newItem.Save ();

				using ( MapiFolder myFolder = (MapiFolder)MessageStore.OpenEntry ( OutlookHelper.GetByteEntryID ( folder.EntryID ), AccessFlags.ReadWrite ) )
				{
					myFolder.DeleteMessage ( OutlookHelper.GetByteEntryID ( newItem.EntryID ) );
				}
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, String.Format(Resources.ErrorMessageSetUserPropertiesOnFolders, Resources.Tasks));
			}
			finally
			{
				CleanlyReleaseComObject(newItem);
				CleanlyReleaseComObject(items);
				CleanlyReleaseComObject ( folder );
				newItem = null;
				items = null;
				folder = null;
			}
			try
			{
				ClearUserPropertiesOnFolder(((MAPIFolderInfo)s_folderInfo[Folder.Compass]).EntryId);
				folder = GetFolderThatMustBeReleased(Folder.Compass);
				items = folder.Items;

				newItem = (Outlook.TaskItem)items.Add ( "IPM.Task.Compass" );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_ParentID, string.Empty );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_SawItem, string.Empty );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_LinkType, string.Empty );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_LinkID, string.Empty );
				// WeekOf is seeded with the current time, the only non-empty value among these
				// properties.
				OutlookHelper.SetDateTimeUserProperty ( newItem, MapiFields.Field_FranklinCovey_WeekOf, DateTime.Now );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_WeekOfRestriction, string.Empty );
				OutlookHelper.SetBoolUserProperty ( newItem, MapiFields.Field_FranklinCovey_IsSaw, false );
				OutlookHelper.SetBoolUserProperty ( newItem, MapiFields.Field_FranklinCovey_IsRole, false );
				OutlookHelper.SetIntUserProperty ( newItem, MapiFields.Field_FranklinCovey_SortOrder, 0 );
				OutlookHelper.SetBoolUserProperty ( newItem, MapiFields.Field_FranklinCovey_IsExpanded, false );

				newItem.Save ();

				using ( MapiFolder myFolder = (MapiFolder)MessageStore.OpenEntry ( OutlookHelper.GetByteEntryID ( folder.EntryID ), AccessFlags.ReadWrite ) )
				{
					myFolder.DeleteMessage ( OutlookHelper.GetByteEntryID ( newItem.EntryID ) );
				}
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, String.Format(Resources.ErrorMessageSetUserPropertiesOnFolders, Resources.Tasks));
			}
			finally
			{
				CleanlyReleaseComObject(newItem);
				CleanlyReleaseComObject(items);
				CleanlyReleaseComObject ( folder );
			}
		}

		/// <summary>
		/// Registers the "Projects" User Properties on the folder by saving and deleting a dummy item
		/// </summary>
		private static void SetUserPropertiesOnProjectsFolder()
		{
			Outlook.MAPIFolder folder = null;
			Outlook.Items items = null;
			Outlook.TaskItem newItem = null;

			try
			{
				// Same pattern as the goal folders: clear the old user-field messages, save an
				// item carrying the project properties, then delete that item.
				ClearUserPropertiesOnFolder(((MAPIFolderInfo)s_folderInfo[Folder.Projects]).EntryId);
				folder = GetFolderThatMustBeReleased(Folder.Projects);
				items = folder.Items;

				newItem = (Outlook.TaskItem)items.Add("IPM.Task");

				OutlookHelper.SetTextUserProperty(newItem, MapiFields.Field_FranklinCovey_FULLPATH, string.Empty);
				OutlookHelper.SetTextUserProperty(newItem, MapiFields.Field_FranklinCovey_PROJECTID, string.Empty);
				OutlookHelper.SetTextUserProperty(newItem, MapiFields.Field_FranklinCovey_SEQUENCE, string.Empty);
				OutlookHelper.SetIntUserProperty(newItem, MapiFields.Field_FranklinCovey_TYPE, 0);
				OutlookHelper.SetIntUserProperty(newItem, MapiFields.Field_FranklinCovey_FLAG, 0);
				OutlookHelper.SetBoolUserProperty(newItem, MapiFields.Field_FranklinCovey_IsExpanded, false);

				newItem.Save();

				using ( MapiFolder myFolder = (MapiFolder)MessageStore.OpenEntry ( OutlookHelper.GetByteEntryID ( folder.EntryID ), AccessFlags.ReadWrite ) )
				{
					myFolder.DeleteMessage ( OutlookHelper.GetByteEntryID ( newItem.EntryID ) );
				}

			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, String.Format(Resources.ErrorMessageSetUserPropertiesOnFolders, Resources.Projects));
			}
			finally
			{
				CleanlyReleaseComObject(newItem);
				CleanlyReleaseComObject(items);
				CleanlyReleaseComObject(folder);
			}
		}

		/// <summary>
		/// Registers the task User Properties on the default Tasks folder by saving and deleting a dummy item
		/// </summary>
		private static void SetUserPropertiesOnTasksFolder()
		{
			Outlook.MAPIFolder folder = null;
			Outlook.Items items = null;
			Outlook.TaskItem newItem = null;

			try
			{
				// The default Tasks folder is not an add-in folder, so it is opened directly
				// instead of through s_folderInfo.
				folder = OutlookNamespace.GetDefaultFolder ( Outlook.OlDefaultFolders.olFolderTasks );

				// Clear duplicate associated messages before we use them
				ClearMultipleUserPropertyAssociatedMessagesOnFolder ( folder.EntryID );

				// Unlike the add-in folders, this folder only has its duplicate user-field
				// messages trimmed instead of all of them cleared, so the first one survives.
				items = folder.Items;
				newItem = (Outlook.TaskItem)items.Add("IPM.Task");

				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_A1, string.Empty );
				OutlookHelper.SetIntUserProperty ( newItem, MapiFields.Field_FranklinCovey_FLAG, 0 );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_FULLPATH, string.Empty );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_PROJECTID, string.Empty );
				OutlookHelper.SetTextUserProperty ( newItem, MapiFields.Field_FranklinCovey_SEQUENCE, string.Empty );
				OutlookHelper.SetIntUserProperty ( newItem, MapiFields.Field_FranklinCovey_TYPE, 0 );
				// The work start time is seeded with OutlookHelper.NULL_DATE rather than a real
				// date.
				OutlookHelper.SetDateTimeUserProperty ( newItem, MapiFields.Field_FranklinCovey_ActualWorkStartTime, OutlookHelper.NULL_DATE );
				OutlookHelper.SetBoolUserProperty ( newItem, MapiFields.Field_FranklinCovey_IsExpanded, false );

				newItem.Save();

				using ( MapiFolder myFolder = (MapiFolder)MessageStore.OpenEntry ( OutlookHelper.GetByteEntryID ( folder.EntryID ), AccessFlags.ReadWrite ) )
				{
					myFolder.DeleteMessage ( OutlookHelper.GetByteEntryID ( newItem.EntryID ) );
				}

			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, String.Format(Resources.ErrorMessageSetUserPropertiesOnFolders, Resources.Tasks));
			}
			finally
			{
				CleanlyReleaseComObject(newItem);
				CleanlyReleaseComObject(items);
				CleanlyReleaseComObject(folder);
			}
		}

		/// <summary>
		/// Deletes the associated user field messages of the specified folder
		/// </summary>
		/// <param name="folderEntryID"></param>
		private static void ClearUserPropertiesOnFolder(string folderEntryID)
		{
			// Opens the folder read-write through the MAPI store; if the open fails, the exception
			// leaves this method, and every caller wraps the call in its own try block.
			using ( MapiFolder folder = (MapiFolder)MessageStore.OpenEntry ( OutlookHelper.GetByteEntryID ( folderEntryID ), AccessFlags.ReadWrite ) )
			{
				using ( MapiTable mapiTable = folder.GetAssociatedContentsTable() )
				{
					// Queries the hidden associated contents, not the normal items, for messages
					// whose class equals the user-fields class, and fetches only their entry IDs.
					RowCollection rows = mapiTable.Query(new SqlQuery(
						new SqlSelect(MapiFields.Field_PR_ENTRYID),
						SqlWhere.Parse(String.Format("{0} = AsType(System.String, 'IPC.MS.REN.USERFIELDS')", MapiFields.Field_PR_MESSAGE_CLASS)), null));

					foreach ( Row row in rows )
					{
						// Each delete has its own try block, so a message that cannot be removed
						// does not stop the rest.
						try
						{
							byte[] blob = (byte[])row[MapiFields.Field_PR_ENTRYID];
							folder.DeleteMessage ( blob );
						}
						catch { /* move on to the next item if this one doesn't die */ }
					}
				}
			}
		}

		/// <summary>
		/// Deletes all but the first associated user field message of the specified folder
		/// </summary>
		/// <param name="folderEntryID"></param>
		private static void ClearMultipleUserPropertyAssociatedMessagesOnFolder ( string folderEntryID )
		{
			using ( MapiFolder folder = (MapiFolder)MessageStore.OpenEntry ( OutlookHelper.GetByteEntryID ( folderEntryID ), AccessFlags.ReadWrite ) )
			{
				using ( MapiTable mapiTable = folder.GetAssociatedContentsTable() )
				{
					RowCollection rows = mapiTable.Query
						(
						new SqlQuery
						(
						new SqlSelect ( MapiFields.Field_PR_ENTRYID ),
						SqlWhere.Parse ( String.Format ( "{0} = AsType(System.String, 'IPC.MS.REN.USERFIELDS')", MapiFields.Field_PR_MESSAGE_CLASS ) ), 
						null )
						);

					// Starting at index 1 keeps the first row: three matching messages delete rows
					// 1 and 2, while zero or one match deletes nothing.
					for ( int i = 1; i < rows.Count; i++ )
					{
						try
						{
							byte[] blob = (byte[]) rows[i][MapiFields.Field_PR_ENTRYID];
							folder.DeleteMessage ( blob );
						}
						catch { /* move on to the next item if this one doesn't die */ }
					}
				}
			}
		}
		/// <summary>
		/// Changes to the specified folder
		/// </summary>
		/// <param name="folder"></param>
		public static void SwitchFolders( Folder folder )
		{
			Outlook.Explorer currentExplorer = null;
			Outlook.MAPIFolder explorerCurrentFolder = null;
			Outlook.MAPIFolder newFolder = null;

			try
			{
				// The target folder comes from the cache, and this method owns it and releases it
				// at the end, together with the explorer and the explorer's current folder.
				newFolder = GetFolderThatMustBeReleased(folder);

				currentExplorer = s_applicationObject.ActiveExplorer();
				explorerCurrentFolder = currentExplorer.CurrentFolder;

				// Navigation happens only when the explorer has no current folder or shows a
				// different folder, compared by both entry ID and store ID, so choosing the folder
				// already shown does nothing.
				if ( explorerCurrentFolder == null
					||
					explorerCurrentFolder.EntryID !=
					newFolder.EntryID
					||
					explorerCurrentFolder.StoreID !=
					newFolder.StoreID )

					currentExplorer.CurrentFolder = newFolder;
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageSwitchFolders);
			}

			CleanlyReleaseComObject ( explorerCurrentFolder );
			CleanlyReleaseComObject ( newFolder );
			CleanlyReleaseComObject ( currentExplorer );
		}

		/// <summary>
		/// Switches to the folder the user chose as the startup folder.
		/// </summary>
		private void LoadStartupFolder()
		{
			// The comparisons below are exact and case-sensitive, and a stored value that matches
			// none of them leaves Outlook on its current folder.
			string startChoice = RegistryHelper.GetStringUserValue("StartupFolder", Resources.OutlookStartupFolder);

			if ( startChoice.Equals ( Resources.NordeRixHome ) )
			{
				SwitchFolders ( Folder.NordeRixHome );
				return;
			}
			if ( startChoice.Equals ( Resources.NordeRixToday ) )
			{
				SwitchFolders ( Folder.Today );
				return;
			}
			if ( startChoice.Equals ( Resources.MissionValues ) )
			{
				SwitchFolders ( Folder.MissionValues );
				return;
			}
			if ( startChoice.Equals ( Resources.Compass ) )
			{
				SwitchFolders ( Folder.Compass );
				return;
			}
			if ( startChoice.Equals ( Resources.Goals ) )
			{
				SwitchFolders ( Folder.Goals );
				return;
			}
			if ( startChoice.Equals ( Resources.WeeklyPlanning ) )
			{
				SwitchFolders ( Folder.WeeklyPlanning );
			}
		}


		/// <summary>
		/// Returns a live COM folder opened from the cached IDs; the caller owns it and must pass
		/// it to CleanlyReleaseComObject. Up to five attempts are made, and a thrown error rebuilds
		/// the whole cache through InitializeFolders before the next try. Null comes back when all
		/// five fail, as for a folder never cached because its product is unlicensed, whose missing
		/// entry throws every time.
		/// </summary>
		public static Outlook.MAPIFolder GetFolderThatMustBeReleased(Folder folder)
		{
			Outlook.MAPIFolder folderThatMustBeReleased = null;

			// The cache may be corrupted, so retry this operation up to 5 times,
			// rebuilding the cache after each failure.
			for ( int x = 0; x < 5; x++ )
			{
				try
				{
					folderThatMustBeReleased = s_outlookNamespace.GetFolderFromID(((MAPIFolderInfo)s_folderInfo[folder]).EntryId, ((MAPIFolderInfo)s_folderInfo[folder]).StoreId);

					// Success, so return now.
					if ( folderThatMustBeReleased != null )
					{
						break;
					}
				}
				catch
				{
					// No success, so recreate cache, unless a rebuild is already under way.
					if ( !s_rebuildingFolders )
					{
						s_rebuildingFolders = true;
						try
						{
							InitializeFolders();
						}
						finally
						{
							s_rebuildingFolders = false;
						}
					}
				}
			}

			return folderThatMustBeReleased;
		}

		/// <summary>
		/// Releases the runtime callable wrapper of a COM object once and ignores null and objects
		/// that are not COM objects (Marshal.ReleaseComObject throws for those); the object must
		/// not be used afterwards.
		/// </summary>
		public static void CleanlyReleaseComObject(object obj)
		{
			if ( obj != null && System.Runtime.InteropServices.Marshal.IsComObject(obj) )
			{
				System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
				obj = null;
			}
		}

		#region QuickPrioritize Helpers

		/// <summary>
		/// Set just before the prioritizing dialog is shown modally by LaunchQuickPrioritize and
		/// cleared when the dialog returns.
		/// </summary>
		private static bool s_quickPrioritizeOpen = false;

		public static bool QuickPrioritizeOpen
		{
			get
			{
				return s_quickPrioritizeOpen;
			}
		}

		#endregion

		#region Help Redesign
		#region Launch methods
		public static void LaunchQuickPrioritize()
		{
			try
			{
				// The form type is loaded by assembly-qualified name and created with its
				// parameterless constructor; the using block disposes the form after the dialog
				// closes.
				Type quickPrioritizeForm = Type.GetType("QuickPrioritize.frmQuickPrioritize, QuickPrioritize", true, false);
				using ( Form quickPrioritizeFormObject = (Form)Activator.CreateInstance( quickPrioritizeForm ) )
				{
					// An empty type array picks the parameterless ShowDialog overload, and the
					// invoke blocks until the dialog closes.
					System.Reflection.MethodInfo showDialogMethod = quickPrioritizeForm.GetMethod("ShowDialog", new Type[]{});

					s_quickPrioritizeOpen = true;
					try
					{
						showDialogMethod.Invoke(quickPrioritizeFormObject, null);
					}
					finally
					{
						s_quickPrioritizeOpen = false;
					}
				}
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageQuickPrioritizeLaunch);
			}
		}
		#endregion // Launch methods

		public static void LaunchCoachMe()
		{
			// Opens the general help topic.
			LaunchCoachMe("Help");
		}

		public static void LaunchCoachMe ( string topic )
		{
			try
			{
				// The main product is the default; when it is unlicensed, the first licensed
				// product in ProductList is used, and if none is licensed the default stays.
				ProductHelper.Product product = ProductHelper.Product.NordeRixOutlook;
				if ( !LicenseHelper.AllowProductToRun ( ProductHelper.Product.NordeRixOutlook ) )
				{
					foreach ( ProductHelper.Product productT in ProductHelper.ProductList )
					{
						if ( LicenseHelper.AllowProductToRun ( productT ) )
						{
							product = productT;
							break;
						}
					}
				}

				// The help address combines the product's system name and the topic, and
				// Process.Start opens it with the system's default handler.
				string website = String.Format ( @"http://support.vendor.example/{0}/{1}",
					ProductHelper.GetProductNameForSystemUse ( product ), topic );
				System.Diagnostics.Process.Start ( website );
			}
			catch ( Exception exc )
			{
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageLaunchCoachMe);
			}
		}
		#endregion // Help Redesign
	}
}
