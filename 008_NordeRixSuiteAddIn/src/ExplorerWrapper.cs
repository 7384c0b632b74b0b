/*
 * Wraps one Outlook Explorer window: it puts the add-in's buttons on a command bar, its items on a
 * popup menu and its shortcuts in the Outlook Bar, then routes each click to a folder switch, a
 * window or a dialog. Most handlers hand off to static members of Connect, which also hold the
 * single Daily Notes window and the single Thought of the Day form shared by every wrapper. COM
 * objects taken from Outlook are released through Connect.CleanlyReleaseComObject as soon as they
 * are no longer needed. Wizard menu items must be added in order, because only the first one that
 * is actually added starts a new group. Each wrapper carries a Guid that is raised with
 * Explorer_Close, so whoever listens can tell which window closed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using stdole;
using Button = Microsoft.Office.Core.CommandBarButton;
using Popup = Microsoft.Office.Core.CommandBarPopup;
using System.Security.Principal;
using Garviria.Spitfile;
using NordeRixSuiteAddIn.Properties;
using NordeRixSuiteAddIn.Images;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Licensing;

namespace NordeRixSuiteAddIn
{
    /// <summary>
    /// I am not sure how to handle the ExplorerEvents_Event Implemenatation in the ThisAddIn class with multiple explorer windoes
    /// so I created an ExplorerWrapper that wired up to the events andthen raises an event back to the shim connect.cs code.
    /// </summary>
    internal class ExplorerWrapper
    {
        /// <summary>
        /// The toolbar buttons are held in fields so their wrappers, and so their Click
        /// subscriptions, stay alive as long as this object does; a button held only in a local
        /// could be collected and its Click would stop firing.
        /// </summary>
        private CommandBar m_commandBar;
        private CommandBarButton m_NordeRixHomeButton;
        private CommandBarButton m_WeeklyPlanningButton;
        private CommandBarButton m_ProjectsButton;
        private CommandBarButton m_PrintButton;
        private CommandBarButton m_CoachMeButton;
        private CommandBarButton m_OptionsButton;
        private CommandBarButton m_QuickPrioritizeButton;

        /// <summary>
        /// Popup menu and its items, kept as fields for the same reason as the toolbar buttons;
        /// each item is passed by ref to an Initialize method that fills it in.
        /// </summary>
        private CommandBarPopup m_menu;
        private CommandBarButton m_TodayMenuItem;
        private CommandBarButton m_NordeRixHomeMenuItem;
        private CommandBarButton m_ProductivityReportMenuItem;
        private CommandBarButton m_QuickPrioritizeMenuItem;
        private CommandBarButton m_PrintMenuItem;
        private CommandBarButton m_WeeklyPlanningMenuItem;
        private CommandBarButton m_GoalsMenuItem;
        private CommandBarButton m_CompassMenuItem;
        private CommandBarButton m_MissionValuesMenuItem;
        private CommandBarButton m_ProjectsMenuItem;
        private CommandBarButton m_DailyNotesMenuItem;
        private CommandBarButton m_ThoughtOfTheDayMenuItem;
        private CommandBarButton m_CoachMeMenuItem;
        private CommandBarButton m_WeeklyPlanningWizardMenuItem;
        private CommandBarButton m_GoalsWizardMenuItem;
        private CommandBarButton m_CompassWizardMenuItem;
        private CommandBarButton m_MissionValuesWizardMenuItem;
        private CommandBarButton m_OptionsMenuItem;
        private CommandBarButton m_ProductFeedbackMenuItem;
        private CommandBarButton m_UpgradeToNordeRixOutlookMenuItem;
        /// <summary>
        /// The one control a handler changes after creation: EnterProductKey_Click hides and
        /// disables it once every installed product is licensed.
        /// </summary>
        private CommandBarButton m_EnterProductKey;
        private CommandBarButton m_AboutMenuItem;

        #region Event Declarations
        
        /// <summary>
        /// Identifies this wrapper; ExplorerId returns it and ExplorerCloseEventArgs carries it
        /// when the window closes.
        /// </summary>
        private Guid m_explorerId;

        /// <summary>
        /// InitializeShortcuts returns at once while this is null, so no shortcuts are made for a
        /// wrapper without an Explorer.
        /// </summary>
        private Explorer m_explorer;
        private ExplorerEvents_Event m_explorerEvents;
        /// <summary>
        /// When true, InitializeShortcuts swallows its exceptions instead of passing them to the
        /// error-reporting helper.
        /// </summary>
        private bool m_suppressInitializationErrors;

        /// <summary>
        /// This flag is used to determine if the first menu item should have a menu separator applied to it
        /// </summary>
        private bool m_firstWizardMenuItem = true;
       
        #endregion 

        #region Accessors

        /// <summary>
        /// Read-only; nothing in this class changes the Guid after it is set.
        /// </summary>
        public Guid ExplorerId 
        {
            get { return m_explorerId; }
        }
       
        #endregion

        /// <summary>
        /// Occurs when the Explorer is closing.
        /// </summary>
        public event ExplorerCloseEventHandler Explorer_Close;

        #region Initialization

        /// <summary>
        /// Wraps an Explorer: hooks its Close event, adds the add-in's toolbar buttons, its menu
        /// under Tools and its Outlook Bar shortcuts.
        /// </summary>
        /// <param name="explorer">The Explorer window to wrap.</param>
        /// <param name="suppressInitializationErrors">True to swallow errors while the shortcuts are made.</param>
        public ExplorerWrapper(Explorer explorer, bool suppressInitializationErrors)
        {
            m_explorerId = Guid.NewGuid();
            m_explorer = explorer;
            m_suppressInitializationErrors = suppressInitializationErrors;

            m_explorerEvents = (ExplorerEvents_Event)explorer;
            m_explorerEvents.Close += new ExplorerEvents_CloseEventHandler(ExplorerEvents_Close);

            InitializeToolbar();
            InitializeMenu();
            InitializeShortcuts();
        }

        /// <summary>
        /// Adds the add-in's buttons to the Explorer's Standard toolbar; each folder button only
        /// when the product that creates its folder may run.
        /// </summary>
        private void InitializeToolbar()
        {
            try
            {
                bool plusPlusLicensed = LicenseHelper.AllowProductToRun(ProductHelper.Product.NordeRixOutlook);
                bool projectsLicensed = plusPlusLicensed || LicenseHelper.AllowProductToRun(ProductHelper.Product.ProjectsPlus);

                m_commandBar = m_explorer.CommandBars["Standard"];
                int position = m_commandBar.Controls.Count;

                if (plusPlusLicensed)
                {
                    InitializeToolbarButton(ref m_commandBar, ref m_NordeRixHomeButton, Properties.Resources.NordeRixHome, Properties.Resources.NordeRixHomeButtonTooltip, new _CommandBarButtonEvents_ClickEventHandler(NordeRixHome_Click), ToolbarImages.ImageIndex.ImgNordeRixHome, position++);
                    InitializeToolbarButton(ref m_commandBar, ref m_WeeklyPlanningButton, Properties.Resources.WeeklyPlanning, Properties.Resources.WeeklyPlanningButtonTooltip, new _CommandBarButtonEvents_ClickEventHandler(WeeklyPlanning_Click), ToolbarImages.ImageIndex.ImgWeeklyPlanning, position++);
                }
                if (projectsLicensed)
                {
                    InitializeToolbarButton(ref m_commandBar, ref m_ProjectsButton, Properties.Resources.Projects, Properties.Resources.ProjectsButtonTooltip, new _CommandBarButtonEvents_ClickEventHandler(Projects_Click), ToolbarImages.ImageIndex.ImgProjects, position++);
                }
                if (plusPlusLicensed)
                {
                    InitializeToolbarButton(ref m_commandBar, ref m_QuickPrioritizeButton, Properties.Resources.QuickPrioritize, Properties.Resources.QuickPrioritizeButtonToolTip, new _CommandBarButtonEvents_ClickEventHandler(QuickPrioritize_Click), ToolbarImages.ImageIndex.ImgQuickPrioritize, position++);
                    InitializeToolbarButton(ref m_commandBar, ref m_PrintButton, Properties.Resources.Print, Properties.Resources.PrintButtonTooltip, new _CommandBarButtonEvents_ClickEventHandler(Print_Click), ToolbarImages.ImageIndex.ImgToolbarButtonPrint, position++);
                }
                InitializeToolbarButton(ref m_commandBar, ref m_CoachMeButton, Properties.Resources.CoachMe, Properties.Resources.CoachMeButtonTooltip, new _CommandBarButtonEvents_ClickEventHandler(CoachMe_Click), ToolbarImages.ImageIndex.ImgCoachMe, position++);
                InitializeToolbarButton(ref m_commandBar, ref m_OptionsButton, Properties.Resources.OptionsMenuItemName, Properties.Resources.QuadeLinOptions, new _CommandBarButtonEvents_ClickEventHandler(StandAloneOptions_Click), ToolbarImages.ImageIndex.ImgNordeRixHome, position++);
            }
            catch (System.Exception ex)
            {
                ErrorReporting.ReportErrorToGarviria(ex, Properties.Resources.ErrorMessageInitializeToolbar);
            }
        }

        /// <summary>
        /// Adds the add-in's popup menu to the Tools menu of the Explorer's menu bar and fills it;
        /// items for unlicensed products are left out.
        /// </summary>
        private void InitializeMenu()
        {
            try
            {
                bool plusPlusLicensed = LicenseHelper.AllowProductToRun(ProductHelper.Product.NordeRixOutlook);
                bool projectsLicensed = plusPlusLicensed || LicenseHelper.AllowProductToRun(ProductHelper.Product.ProjectsPlus);
                MsoButtonStyle style = MsoButtonStyle.msoButtonIconAndCaption;

                CommandBar menuBar = m_explorer.CommandBars[Properties.Resources.LocalizedOutlookMenuBarName];
                Popup toolsMenu = (Popup)menuBar.Controls[Properties.Resources.LocalizedOutlookToolsMenuCaption];
                m_menu = (Popup)toolsMenu.Controls.Add(MsoControlType.msoControlPopup, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, true);
                m_menu.Caption = Properties.Resources.QuadeLinMenuName;
                m_menu.Tag = Properties.Resources.QuadeLinMenuName;

                if (plusPlusLicensed)
                {
                    InitializeMenuItem(ref m_menu, ref m_TodayMenuItem, Properties.Resources.TodayMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(Today_Click), style, false, ToolbarImages.ImageIndex.ImgToday);
                    InitializeMenuItem(ref m_menu, ref m_NordeRixHomeMenuItem, Properties.Resources.NordeRixHomeMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(NordeRixHome_Click), style, false, ToolbarImages.ImageIndex.ImgNordeRixHome);
                    InitializeMenuItem(ref m_menu, ref m_WeeklyPlanningMenuItem, Properties.Resources.WeeklyPlanningMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(WeeklyPlanning_Click), style, false, ToolbarImages.ImageIndex.ImgWeeklyPlanning);
                    InitializeMenuItem(ref m_menu, ref m_GoalsMenuItem, Properties.Resources.GoalsMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(Goals_Click), style, false, ToolbarImages.ImageIndex.ImgGoals);
                    InitializeMenuItem(ref m_menu, ref m_CompassMenuItem, Properties.Resources.CompassMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(Compass_Click), style, false, ToolbarImages.ImageIndex.ImgCompass);
                    InitializeMenuItem(ref m_menu, ref m_MissionValuesMenuItem, Properties.Resources.MissionValuesMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(MissionValues_Click), style, false, ToolbarImages.ImageIndex.ImgMissionValues);
                }
                if (projectsLicensed)
                {
                    InitializeMenuItem(ref m_menu, ref m_ProjectsMenuItem, Properties.Resources.ProjectsMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(Projects_Click), style, false, ToolbarImages.ImageIndex.ImgProjects);
                }
                if (plusPlusLicensed)
                {
                    InitializeMenuItem(ref m_menu, ref m_DailyNotesMenuItem, Properties.Resources.DailyNotesMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(DailyNotes_Click), style, true, ToolbarImages.ImageIndex.ImgDailyNotes);
                    InitializeMenuItem(ref m_menu, ref m_QuickPrioritizeMenuItem, Properties.Resources.QuickPrioritizeMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(QuickPrioritize_Click), style, false, ToolbarImages.ImageIndex.ImgQuickPrioritize);
                    InitializeMenuItem(ref m_menu, ref m_ThoughtOfTheDayMenuItem, Properties.Resources.ThoughtOfTheDayMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(ThoughtOfTheDay_Click), style, false, ToolbarImages.ImageIndex.ImgThoughtOfTheDay);
                    InitializeMenuItem(ref m_menu, ref m_ProductivityReportMenuItem, Properties.Resources.ProductivityReportMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(ProductivityReport_Click), style, false);
                    InitializeMenuItem(ref m_menu, ref m_PrintMenuItem, Properties.Resources.PrintMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(Print_Click), style, false, ToolbarImages.ImageIndex.ImgToolbarButtonPrint);

                    InitializeWizardMenuItem(ref m_menu, ref m_WeeklyPlanningWizardMenuItem, Properties.Resources.WeeklyPlanningWizardMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(WeeklyPlanningWizard_Click), style, ToolbarImages.ImageIndex.ImgWeeklyPlanning);
                    InitializeWizardMenuItem(ref m_menu, ref m_GoalsWizardMenuItem, Properties.Resources.GoalsWizardMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(GoalsWizard_Click), style, ToolbarImages.ImageIndex.ImgGoals);
                    InitializeWizardMenuItem(ref m_menu, ref m_CompassWizardMenuItem, Properties.Resources.CompassWizardMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(CompassWizard_Click), style, ToolbarImages.ImageIndex.ImgCompass);
                    InitializeWizardMenuItem(ref m_menu, ref m_MissionValuesWizardMenuItem, Properties.Resources.MissionValuesWizardMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(MissionValuesWizard_Click), style, ToolbarImages.ImageIndex.ImgMissionValues);
                }

                InitializeMenuItem(ref m_menu, ref m_CoachMeMenuItem, Properties.Resources.CoachMeMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(CoachMe_Click), style, true, ToolbarImages.ImageIndex.ImgCoachMe);
                InitializeMenuItem(ref m_menu, ref m_OptionsMenuItem, Properties.Resources.OptionsMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(StandAloneOptions_Click), style, false);
                InitializeMenuItem(ref m_menu, ref m_ProductFeedbackMenuItem, Properties.Resources.ProductFeedbackMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(ProductFeedback_Click), style, false);
                if (!plusPlusLicensed)
                {
                    InitializeMenuItem(ref m_menu, ref m_UpgradeToNordeRixOutlookMenuItem, Properties.Resources.UpgradeToNordeRixOutlookMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(UpgradeToNordeRixOutlook_Click), style, false);
                }
                if (LicenseHelper.AtLeastOneInstalledProductNotFullyLicensed())
                {
                    InitializeMenuItem(ref m_menu, ref m_EnterProductKey, Properties.Resources.EnterProductKeyMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(EnterProductKey_Click), style, false);
                }
                InitializeMenuItem(ref m_menu, ref m_AboutMenuItem, Properties.Resources.AboutMenuItemName, new _CommandBarButtonEvents_ClickEventHandler(About_Click), style, false);
            }
            catch (System.Exception ex)
            {
                ErrorReporting.ReportErrorToGarviria(ex, Properties.Resources.ErrorMessageInitializeToolbar);
            }
        }

        /// <summary>
        /// Initializes the buttons that get added to the existing toolbar.
        /// </summary>
        private void InitializeToolbarButton(ref CommandBar commandBar,
                                        ref Button button, string buttonName, string buttonTooltip,
                                        _CommandBarButtonEvents_ClickEventHandler clickEventHandler,
                                        ToolbarImages.ImageIndex imageIndex,
                                        int position)
        {
            // The Controls indexer looks the control up by caption and throws when none matches,
            // so the catch is the path that creates a new button; a button made by an earlier call
            // is reused instead of being added twice.
            try
            {
                button = (Button)commandBar.Controls[buttonName];
            }
            catch
            {
                //Add a new Button to the Standard CommandBar:
                button = (Button)commandBar.Controls.Add(MsoControlType.msoControlButton, System.Reflection.Missing.Value, System.Reflection.Missing.Value, position + 1, true);
                // Setting the caption to buttonName is what lets the lookup above find this same
                // button on a later call.
                button.Caption = buttonName;
                button.Style = MsoButtonStyle.msoButtonIconAndCaptionBelow;
            }

            // Initialize the button.
            button.TooltipText = buttonTooltip;
            // The tooltip, visibility and Click handler are applied to reused and new buttons
            // alike, so a reused button also gets the handler from this call.
            button.Visible = true;

            // Wire up the Click event.
            button.Click += clickEventHandler;

            // An OnAction of the form "!<ProgId>" tells Office that this COM add-in handles the
            // control's clicks; it is wrapped in try so that a failure to set it does not stop the
            // button being set up.
            try
            {
                // Simulate a click if we've been asked too.
                button.OnAction = "!<" + Connect.AddInInstance.ProgId + ">";
            }
            catch
            { }
         }

        /// <summary>
        /// Initializes the menu items that are added to the Tools->QuadeLin menu.
        /// </summary>
        private void InitializeMenuItem(ref CommandBarPopup menu, ref CommandBarButton menuItem, string menuItemName, _CommandBarButtonEvents_ClickEventHandler clickEventHandler, MsoButtonStyle menuItemStyle, bool menuItemBeginGroup)
        {
            // Unlike the toolbar path there is no lookup first, so each call adds another item;
            // the last argument makes the control temporary, so Office does not keep it between
            // sessions.
            menuItem = (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, true);
            // Tag and Caption both take the display name, so the item can be found later by either
            // one.
            menuItem.Tag = menuItemName;
            menuItem.Caption = menuItemName;

            // Wire up the Click event.
            menuItem.Click += clickEventHandler;
            // BeginGroup draws a separator line above this item when true.
            menuItem.BeginGroup = menuItemBeginGroup;

            menuItem.Style = MsoButtonStyle.msoButtonIconAndCaptionBelow;

            // Same OnAction routing as for toolbar buttons; a failure here is ignored.
            try
            {
                // Simulate a click if we've been asked too.
                menuItem.OnAction = "!<" + Connect.AddInInstance.ProgId + ">";
            }
            catch
            { }
        }

        /// <summary>
        /// Initializes the menu items that are added to the Tools->QuadeLin menu.
        /// Some of them have an icon next to them.
        /// </summary>
        private void InitializeMenuItem(ref CommandBarPopup menu, ref CommandBarButton menuItem, string menuItemName, _CommandBarButtonEvents_ClickEventHandler clickEventHandler, MsoButtonStyle menuItemStyle, bool menuItemBeginGroup, ToolbarImages.ImageIndex imageIndex)
        {
            // setting Image or Style in this specific place will make Outlook crash under Vista at least.
            InitializeMenuItem(ref menu, ref menuItem, menuItemName, clickEventHandler, menuItemStyle, menuItemBeginGroup);
            
        }

        /// <summary>
        /// Initializes the menu items that are added to the Tools->QuadeLin menu.
        /// Some of them have an icon next to them.
        /// </summary>
        private void InitializeWizardMenuItem(ref CommandBarPopup menu, ref CommandBarButton menuItem, string menuItemName, _CommandBarButtonEvents_ClickEventHandler clickEventHandler,
            MsoButtonStyle menuItemStyle, ToolbarImages.ImageIndex imageIndex)
        {
            // The empty string means "no matching wizard"; the Length check below then skips the
            // item.
            string strHelpPath = "";
            // Each wizard name is matched to its help page under the install directory, the same
            // relative paths the wizard click handlers pass to ShowWizard, so the two lists must
            // be kept in step.
            if (menuItemName.Equals(Properties.Resources.WeeklyPlanningWizardMenuItemName))
            {
                strHelpPath = Path.Combine(Connect.InstallationDirectory, @"help\weeklyplanning\weeklyplanning.html");
            }
            else if (menuItemName.Equals(Properties.Resources.GoalsWizardMenuItemName))
            {
                strHelpPath = Path.Combine(Connect.InstallationDirectory, @"help\goals\goals.html");
            }
            else if (menuItemName.Equals(Properties.Resources.CompassWizardMenuItemName))
            {
                strHelpPath = Path.Combine(Connect.InstallationDirectory, @"help\compass\compass.html");
            }
            else if (menuItemName.Equals(Properties.Resources.MissionValuesWizardMenuItemName))
            {
                strHelpPath = Path.Combine(Connect.InstallationDirectory, @"help\mission\mission.html");
            }

            // The item is added only when its help page is on disk; otherwise menuItem is left as
            // it was. For example, with goals.html missing, the Goals wizard item is skipped, and
            // if the Weekly Planning item was also skipped, the Compass item is the one that
            // begins the group.
            if ((strHelpPath.Length > 0) && File.Exists(strHelpPath))
            {
                // m_firstWizardMenuItem is true only until the first wizard item is actually
                // added, so exactly one separator comes before the wizard block whatever the order
                // of calls.
                InitializeMenuItem(ref menu, ref menuItem, menuItemName, clickEventHandler, menuItemStyle, m_firstWizardMenuItem, imageIndex);
                // Set this to not the first menu anymore, all other items after this one don't need to begin a new group.
                m_firstWizardMenuItem = false;
            }
        }

        /// <summary>
        /// Initializes the Outlook Bar shortcuts.
        /// </summary>
        private void InitializeShortcuts()
        {
            // Starting at null lets the releases at the end run whether or not each object was
            // ever obtained.
            OutlookBarPane pane = null;
            OutlookBarGroup group = null;
            OutlookBarShortcuts shortcuts = null;
            try
            {
                // Check and see if the ThisAddIn class has already been configured with an Explorer object.
                if (m_explorer == null)
                {
                    // Leaves without error; the releases after the try still run, on null values.
                    return;
                }

                // The Outlook Bar pane is looked up by name, and the built-in shortcuts group
                // inside it is looked up by its display name.
                pane = (OutlookBarPane)m_explorer.Panes["OutlookBar"];
                group = pane.Contents.Groups["Outlook Shortcuts"];
                // A Home shortcut goes into the built-in group only when that group exists; the
                // add-in's own group below is made either way.
                if (group != null)
                {
                    shortcuts = group.Shortcuts;

                    // The Home shortcut is placed at position 1 of the built-in group, so it shows
                    // first there as well as in the add-in's group.
                    InitializeShortcut(shortcuts, Properties.Resources.NordeRixHome, Connect.Folder.NordeRixHome, 1, "home-32x32-trans.ico");

                }

                // Cleaning up unused RCW's in diagnostic mode to see if the crash test can be consistent and repeatable.
                Connect.CleanlyReleaseComObject(shortcuts);
                // The first group and its shortcuts are released here because the same variables
                // are about to be reused; without this those references would be lost and never
                // released.
                Connect.CleanlyReleaseComObject(group);

                // The add-in's own group is looked up by its resource name, and is created at the
                // end of the list (Count + 1) when absent.
                group = pane.Contents.Groups[Properties.Resources.QuadeLin];
                if (group == null)
                {
                    group = pane.Contents.Groups.Add(Properties.Resources.QuadeLin, pane.Contents.Groups.Count + 1);
                }
                shortcuts = group.Shortcuts;

                // Every shortcut is inserted at position 1, so each one pushes the earlier ones
                // down: the final order from top to bottom is Today, Home, Weekly Planning, Goals,
                // Compass, Mission Values, Projects. A shortcut that already exists is left where
                // it is.
                InitializeShortcut(shortcuts, Properties.Resources.Projects, Connect.Folder.Projects, 1, "projects-32x32-trans.ico");
                InitializeShortcut(shortcuts, Properties.Resources.MissionValues, Connect.Folder.MissionValues, 1, "mission-values-32x32-trans.ico");
                InitializeShortcut(shortcuts, Properties.Resources.Compass, Connect.Folder.Compass, 1, "compass-32x32-trans.ico");
                InitializeShortcut(shortcuts, Properties.Resources.Goals, Connect.Folder.Goals, 1, "goals-32x32-trans.ico");
                InitializeShortcut(shortcuts, Properties.Resources.WeeklyPlanning, Connect.Folder.WeeklyPlanning, 1, "weekly-planning-32x32-trans.ico");
                InitializeShortcut(shortcuts, Properties.Resources.NordeRixHome, Connect.Folder.NordeRixHome, 1, "home-32x32-trans.ico");
                InitializeShortcut(shortcuts, Properties.Resources.Today, Connect.Folder.Today, 1, "fctoday-32x32-trans.ico");
            }
            catch(System.Exception ex)
            {
                // Any failure while building the pane or its groups ends the method here;
                // shortcuts already added stay in place.
                if (!m_suppressInitializationErrors)
                {
                    ErrorReporting.ReportErrorToGarviria(ex, Properties.Resources.ErrorMessageInitializeShortcuts);
                }
            }
            // Cleaning up unused RCW's in diagnostic mode to see if the crash test can be consistent and repeatable.
            Connect.CleanlyReleaseComObject(shortcuts);
            Connect.CleanlyReleaseComObject(group);
            Connect.CleanlyReleaseComObject(pane);
        }

        /// <summary>
        /// Add the shortcut to the new group:
        /// The main change is that the RCW's are strongly controlled and so the shortcuts.Add() 
        /// has to have the folder RCW released before the indexing into the shortcuts.Add so its
        /// current magic count is not altered and the application LOST lose its mind and crash.
        /// </summary>
        /// <param name="shortcuts"></param>
        /// <param name="shortcutName"></param>
        /// <param name="shortcutFolder"></param>
        /// <param name="shortcutPosition"></param>
        /// <param name="shortcutIcon"></param>
        private void InitializeShortcut(OutlookBarShortcuts shortcuts, string shortcutName, Connect.Folder shortcutFolder, int shortcutPosition, string shortcutIcon)
        {
            // Get the shortcut if it already exists.
            // Add the shortcut to the new group:
            OutlookBarShortcut shortcut = null;
            // Kept outside the try so the release below reaches the folder even when Add throws.
            MAPIFolder folder = null;
            try
            {
                // Looking up by name first means a shortcut that already exists is neither
                // duplicated nor moved.
                shortcut = shortcuts[shortcutName];
                // Only when the name is missing is the target folder fetched;
                // Connect.GetFolderThatMustBeReleased leaves releasing the folder to this caller.
                if (shortcut == null)
                {
                    // Get the specified Outlook folder:
                    folder = Connect.GetFolderThatMustBeReleased(shortcutFolder);
                    // Add the shortcut to the Outlook Bar:
                    shortcut = shortcuts.Add(folder, shortcutName, shortcutPosition);

                    // Released straight after Add, before anything else touches the shortcuts
                    // collection.
                    Connect.CleanlyReleaseComObject(folder);
                }

                double outlookVersion = Connect.OutlookVersion;
            }
            catch
            {
                // May have just lost a connection to the Exchange server (ie, user is working offline)
            }
            // Cleaning up unused RCW's in diagnostic mode to see if the crash test can be consistent and repeatable.
            Connect.CleanlyReleaseComObject(folder);
            Connect.CleanlyReleaseComObject(shortcut);
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// The Explorer is closing: the buttons and menu items drop their handlers, the Close event
        /// is unhooked and Explorer_Close tells Connect which window closed.
        /// </summary>
        private void ExplorerEvents_Close()
        {
            try
            {
                m_explorerEvents.Close -= new ExplorerEvents_CloseEventHandler(ExplorerEvents_Close);
            }
            catch
            {
            }

            UnInitializeToolbarButtonOrMenuItem(ref m_NordeRixHomeButton, new _CommandBarButtonEvents_ClickEventHandler(NordeRixHome_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_WeeklyPlanningButton, new _CommandBarButtonEvents_ClickEventHandler(WeeklyPlanning_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_ProjectsButton, new _CommandBarButtonEvents_ClickEventHandler(Projects_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_QuickPrioritizeButton, new _CommandBarButtonEvents_ClickEventHandler(QuickPrioritize_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_PrintButton, new _CommandBarButtonEvents_ClickEventHandler(Print_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_CoachMeButton, new _CommandBarButtonEvents_ClickEventHandler(CoachMe_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_OptionsButton, new _CommandBarButtonEvents_ClickEventHandler(StandAloneOptions_Click));

            UnInitializeToolbarButtonOrMenuItem(ref m_TodayMenuItem, new _CommandBarButtonEvents_ClickEventHandler(Today_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_NordeRixHomeMenuItem, new _CommandBarButtonEvents_ClickEventHandler(NordeRixHome_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_WeeklyPlanningMenuItem, new _CommandBarButtonEvents_ClickEventHandler(WeeklyPlanning_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_GoalsMenuItem, new _CommandBarButtonEvents_ClickEventHandler(Goals_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_CompassMenuItem, new _CommandBarButtonEvents_ClickEventHandler(Compass_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_MissionValuesMenuItem, new _CommandBarButtonEvents_ClickEventHandler(MissionValues_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_ProjectsMenuItem, new _CommandBarButtonEvents_ClickEventHandler(Projects_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_DailyNotesMenuItem, new _CommandBarButtonEvents_ClickEventHandler(DailyNotes_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_QuickPrioritizeMenuItem, new _CommandBarButtonEvents_ClickEventHandler(QuickPrioritize_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_ThoughtOfTheDayMenuItem, new _CommandBarButtonEvents_ClickEventHandler(ThoughtOfTheDay_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_ProductivityReportMenuItem, new _CommandBarButtonEvents_ClickEventHandler(ProductivityReport_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_PrintMenuItem, new _CommandBarButtonEvents_ClickEventHandler(Print_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_WeeklyPlanningWizardMenuItem, new _CommandBarButtonEvents_ClickEventHandler(WeeklyPlanningWizard_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_GoalsWizardMenuItem, new _CommandBarButtonEvents_ClickEventHandler(GoalsWizard_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_CompassWizardMenuItem, new _CommandBarButtonEvents_ClickEventHandler(CompassWizard_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_MissionValuesWizardMenuItem, new _CommandBarButtonEvents_ClickEventHandler(MissionValuesWizard_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_CoachMeMenuItem, new _CommandBarButtonEvents_ClickEventHandler(CoachMe_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_OptionsMenuItem, new _CommandBarButtonEvents_ClickEventHandler(StandAloneOptions_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_ProductFeedbackMenuItem, new _CommandBarButtonEvents_ClickEventHandler(ProductFeedback_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_UpgradeToNordeRixOutlookMenuItem, new _CommandBarButtonEvents_ClickEventHandler(UpgradeToNordeRixOutlook_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_EnterProductKey, new _CommandBarButtonEvents_ClickEventHandler(EnterProductKey_Click));
            UnInitializeToolbarButtonOrMenuItem(ref m_AboutMenuItem, new _CommandBarButtonEvents_ClickEventHandler(About_Click));

            Connect.CleanlyReleaseComObject(m_menu);
            Connect.CleanlyReleaseComObject(m_commandBar);

            if (Explorer_Close != null)
            {
                Explorer_Close(this, new ExplorerCloseEventArgs(m_explorerId));
            }

            m_explorerEvents = null;
            m_explorer = null;
        }

        // Clean up event associations.
        private void UnInitializeToolbarButtonOrMenuItem(ref CommandBarButton buttonOrMenuItem, _CommandBarButtonEvents_ClickEventHandler clickEventHandler)
        {
            // The handler is removed inside try because the control may already be gone; the
            // wrapper is released in either case.
            try
            {
                buttonOrMenuItem.Click -= clickEventHandler;
            }
            catch
            {
                // No action necessary.
            }
            // Cleaning up unused RCW's in diagnostic mode to see if the crash test can be consistent and repeatable.
            Connect.CleanlyReleaseComObject(buttonOrMenuItem);
        }

        #endregion

        #region Button and menu event handling functions.

        /// <summary>
        /// When the Today button is pressed in the toolbar, this method is called.
        /// </summary>
        private void Today_Click(Button Ctrl, ref bool CancelDefault)
        {
            // These folder handlers ignore Ctrl and CancelDefault and only pass their fixed
            // Connect.Folder value to Connect.SwitchFolders, which does the navigation.
            Connect.SwitchFolders(Connect.Folder.Today);
        }

        /// <summary>
        /// When the NordeRix Home button is pressed in the toolbar, this method is called.
        /// </summary>
        private void NordeRixHome_Click(Button Ctrl, ref bool CancelDefault)
        {
            Connect.SwitchFolders(Connect.Folder.NordeRixHome);
        }

        /// <summary>
        /// When the WeeklyPlanning button is pressed in the toolbar, this method is called.
        /// </summary>
        private void WeeklyPlanning_Click(Button Ctrl, ref bool CancelDefault)
        {
            Connect.SwitchFolders(Connect.Folder.WeeklyPlanning);
        }

        /// <summary>
        /// When the Goals button is pressed in the toolbar, this method is called.
        /// </summary>
        private void Goals_Click(Button Ctrl, ref bool CancelDefault)
        {
            Connect.SwitchFolders(Connect.Folder.Goals);
        }

        /// <summary>
        /// When the Compass button is pressed in the toolbar, this method is called.
        /// </summary>
        private void Compass_Click(Button Ctrl, ref bool CancelDefault)
        {
            Connect.SwitchFolders(Connect.Folder.Compass);
        }

        /// <summary>
        /// When the Mission Values button is pressed in the toolbar, this method is called.
        /// </summary>
        private void MissionValues_Click(Button Ctrl, ref bool CancelDefault)
        {
            Connect.SwitchFolders(Connect.Folder.MissionValues);
        }

        /// <summary>
        /// When the Projects button is pressed in the toolbar, this method is called.
        /// </summary>
        private void Projects_Click(Button Ctrl, ref bool CancelDefault)
        {
            Connect.SwitchFolders(Connect.Folder.Projects);
        }

        /// <summary>
        /// When the Daily Notes button is pressed in the toolbar, this method is called.
        /// </summary>
        private void DailyNotes_Click(Button Ctrl, ref bool CancelDefault)
        {
            try
            {
                // Connect.DailyNotesWindow is static, so every Explorer wrapper shares one Daily
                // Notes window: the first click creates it and later clicks only focus it.
                if (Connect.DailyNotesWindow == null)
                {
                    // The WPF window is loaded by its assembly-qualified name at run time;
                    // throwOnError is true, so a missing assembly or type throws, and the catch
                    // below reports it.
                    Type dailyNotesWindowType = Type.GetType("NordeRixSuiteWPF.DailyNotesWindow, NordeRixSuiteWPF", true, false);
                    Connect.DailyNotesWindow = (System.Windows.Window)Activator.CreateInstance(dailyNotesWindowType);
                    // Show is modeless, so this handler returns while the window stays open.
                    Connect.DailyNotesWindow.Show();
                    // The Closed handler clears the shared field, which lets the next click create
                    // a fresh window.
                    Connect.DailyNotesWindow.Closed += new EventHandler(DailyNotesWindow_Closed);
                }
                else
                {
                    Connect.DailyNotesWindow.Focus();
                }
            }
            catch (System.Exception ex)
            {
                ErrorReporting.ReportErrorToGarviria(ex, Properties.Resources.ErrorMessageLaunchDailyNotes);
            }
        }

        private void DailyNotesWindow_Closed(Object sender, EventArgs e)
        {
            // The shared field is cleared only when the closing window is the one it holds, so
            // closing some other window never drops the current one.
            if (sender == Connect.DailyNotesWindow)
            {
                Connect.DailyNotesWindow = null;
            }

            // Removing the handler drops the closed window's reference back to this wrapper.
            try
            {
                ((Window)sender).Closed -= DailyNotesWindow_Closed;
            }
            catch { }
        }

        /// <summary>
        /// When the Coach Me button is pressed in the toolbar, this method is called.
        /// </summary>
        private void CoachMe_Click(Button Ctrl, ref bool CancelDefault)
        {
            Connect.LaunchCoachMe();
        }

        /// <summary>
        /// When the Stand Alone Options button is pressed in the toolbar, this method is called.
        /// </summary>
        private void StandAloneOptions_Click(Button Ctrl, ref bool CancelDefault)
        {
            // ShowDialog is modal, so the handler waits here until the options window closes.
            OptionsPageStandaloneWindow optionsPageStandaloneWindow = new OptionsPageStandaloneWindow();
            optionsPageStandaloneWindow.ShowDialog();
        }

        /// <summary>
        /// When the Quick Prioritize button is pressed in the toolbar, this method is called.
        /// </summary>
        private void QuickPrioritize_Click(Button Ctrl, ref bool CancelDefault)
        {
            Connect.LaunchQuickPrioritize();
        }

        /// <summary>
        /// When the Print button is pressed in the toolbar, this method is called.
        /// </summary>
        private void Print_Click(Button Ctrl, ref bool CancelDefault)
        {
            // Copies the PrintForms from the installation folder to the ApplicationData folder
            try
            {
                // copies the master print forms from the installation folder to the ApplicationData folder
                string ApplicationDataPrintFormsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"QuadeLin\PPOPrintForms");
                // The print forms folder under the user's roaming ApplicationData is made the
                // first time Print is clicked.
                if (!Directory.Exists(ApplicationDataPrintFormsFolder))
                    Directory.CreateDirectory(ApplicationDataPrintFormsFolder);
                string installLocationPrintForms = Path.Combine(Connect.InstallationDirectory, "PrintForms");
                // Only files at the top level of the install's PrintForms folder are copied;
                // subfolders are not.
                string[] printForms = Directory.GetFiles(installLocationPrintForms);
                foreach (string form in printForms)
                {
                    string destFilepath = Path.Combine(ApplicationDataPrintFormsFolder, Path.GetFileName(form));
                    // A form already in the user's folder is never overwritten, so a copy kept
                    // there wins over the installed master.
                    if (!File.Exists(destFilepath))
                        System.IO.File.Copy(form, destFilepath);
                }
            }
            catch (System.Exception ex)
            {
                // A copy failure is reported but does not stop printing; the native print call
                // below still runs.
                ErrorReporting.ReportErrorToGarviria(ex, "An error occured while copying the master print forms to the application data folder");
            }

            // The Outlook window handle and the Outlook namespace, as a raw IDispatch pointer, are
            // handed to the native print routine.
            IntPtr hwnd = WindowHelper.GetOutlookWindow();
            IntPtr pDispatch = Marshal.GetIDispatchForObject(Connect.OutlookNamespace);
            // The three booleans tell the print routine which of the three products are allowed to
            // run under their current licences.
            Win32.PrintPress("Weekly Compass", DateTime.Now, hwnd, pDispatch,
                LicenseHelper.AllowProductToRun(ProductHelper.Product.NordeRixOutlook),
                LicenseHelper.AllowProductToRun(ProductHelper.Product.ProjectsPlus),
                LicenseHelper.AllowProductToRun(ProductHelper.Product.TasksPlus));
        }

        /// <summary>
        /// When the Thought of the Day button is pressed in the toolbar, this method is 
        /// called.
        /// </summary>
        private void ThoughtOfTheDay_Click(Button Ctrl, ref bool CancelDefault)
        {
            // A Windows Forms form is disposed once it is closed, so IsDisposed is checked as well
            // as null; in either case a new form is made.
            if (Connect.ThoughtOfTheDayForm == null || Connect.ThoughtOfTheDayForm.IsDisposed)
            {
                Connect.ThoughtOfTheDayForm = new ThoughtOfTheDay();
                Connect.ThoughtOfTheDayForm.Show();
            }
            else
            {
                // An open form is only brought to the front, never duplicated.
                Connect.ThoughtOfTheDayForm.BringToFront();
            }
        }

        /// <summary>
        /// Shows the wizard for the given title and HTML file
        /// </summary>
        /// <param name="title"></param>
        /// <param name="wizardFile"></param>
        private void ShowWizard(string title, string wizardFile)
        {
            // The wizard window is created and driven by reflection, so no compile-time reference
            // to its type is needed; GetMethod finds the public ShowWizard method, which gets the
            // title and a help path relative to the install directory.
            Type wizardsWindowType = Type.GetType("NordeRixSuiteWPF.WizardsWindow, NordeRixSuiteWPF", true, false);
            Window wizardsWindow = (Window)Activator.CreateInstance(wizardsWindowType);
            MethodInfo showWizardMethod = wizardsWindowType.GetMethod("ShowWizard");
            showWizardMethod.Invoke(wizardsWindow, new object[] { title, wizardFile });
        }

        /// <summary>
        /// When the Weekly Planning Wizard button is pressed in the toolbar, this method is called.
        /// </summary>
        private void WeeklyPlanningWizard_Click(Button Ctrl, ref bool CancelDefault)
        {
            // The path must match the one InitializeWizardMenuItem checks for, or the item would
            // be shown for a page that opens a different file.
            ShowWizard("Weekly Planning Wizard", @"help\weeklyplanning\weeklyplanning.html");
        }

        /// <summary>
        /// When the Goals Wizard button is pressed in the toolbar, this method is called.
        /// </summary>
        private void GoalsWizard_Click(Button Ctrl, ref bool CancelDefault)
        {
            ShowWizard("Goals Wizard", @"help\goals\goals.html");
        }

        /// <summary>
        /// When the Compass Wizard button is pressed in the toolbar, this method is called.
        /// </summary>
        private void CompassWizard_Click(Button Ctrl, ref bool CancelDefault)
        {
            ShowWizard("Compass Wizard", @"help\compass\compass.html");
        }

        /// <summary>
        /// When the Mission Values Wizard button is pressed in the toolbar, this method is called.
        /// </summary>
        private void MissionValuesWizard_Click(Button Ctrl, ref bool CancelDefault)
        {
            // The title shown here differs from the menu item's name, which comes from a resource
            // string.
            ShowWizard("Mission Wizard", @"help\mission\mission.html");
        }

        /// <summary>
        /// When the check for updates button is pressed in the toolbar, this method is called.
        /// </summary>
        private void CheckForUpdates_Click(Button Ctrl, ref bool CancelDefault)
        {
            Updates.CheckForUpdates(false);
        }

        /// <summary>
        /// When the Product Feedback button is pressed in the toolbar, this method is called.
        /// </summary>
        private void ProductFeedback_Click(Button Ctrl, ref bool CancelDefault)
        {
            ProductHelper.LaunchProductFeedback();
        }

        /// <summary>
        /// When the Upgrade To Outlook button is pressed in the toolbar (or Help menu), this method is called.
        /// </summary>
        private void UpgradeToNordeRixOutlook_Click(Button Ctrl, ref bool CancelDefault)
        {
            // The using block disposes the dialog once its modal ShowDialog returns.
            using (UpgradeToNordeRixOutlook dialog = new UpgradeToNordeRixOutlook())
            {
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// When the About button is pressed in the toolbar, this method is called.
        /// </summary>
        private void About_Click(Button Ctrl, ref bool CancelDefault)
        {
            // Launch about box and do nothing else.
            using (AboutBox _AboutBox = new AboutBox())
            {
                // Modal; the using block disposes the box when it closes.
                _AboutBox.ShowDialog();
            }
        }

        /// <summary>
        /// Kicks off the process of validating a product key entered by the user.
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void EnterProductKey_Click(Button Ctrl, ref bool CancelDefault)
        {
            // Gives the license dialogs to the user.
            LicenseHelper.ShowLicensingDialogs();
            // See if they have more to license.
            if (!LicenseHelper.AtLeastOneInstalledProductNotFullyLicensed())
            {
                // Removes this button, since everything is fully licensed.
                // This is safe to call multiple times.
                m_EnterProductKey.Visible = false;
                m_EnterProductKey.Enabled = false;
            }
        }

        /// <summary>
        /// Kicks off the productivity report dialog.
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void ProductivityReport_Click(Button Ctrl, ref bool CancelDefault)
        {
            // Loaded late in the same way as the wizard window; ShowDialog keeps it modal until
            // the user closes it.
            Type productivityReportDialogType = Type.GetType("NordeRixSuiteWPF.ProductivityReportDialog, NordeRixSuiteWPF", true, false);
            Window productivityReportDialog = (Window)Activator.CreateInstance(productivityReportDialogType);
            productivityReportDialog.ShowDialog();
        }

        #endregion

        #region Helper Utils

        /// <summary>
        /// It's here because we can't have a variable of it in WPF at least under .NET 3.5 SP1
        /// Implements System.Drawing.Image as a subtype of stdole.IPictureDisp.
        /// </summary>
        internal sealed class ConvertImage : System.Windows.Forms.AxHost
        {
            // It is illegal to construct an ImageConverter.
            private ConvertImage() : base(null) { }

            /// <summary>
            /// GetIPictureDispFromPicture is a protected static member of AxHost, which is why this
            /// helper derives from AxHost; the private constructor means it is only ever used
            /// through this static method.
            /// </summary>
            public static stdole.IPictureDisp Convert(System.Drawing.Image image)
            {
                return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
            }
        }
       #endregion

        #region ExplorerClose
 
       #region Event handler delegates

       /// <summary>
       /// Represents the method that will handle the Explorer_Close event.
       /// </summary>
       /// <param name="sender">A ExplorerWrapper instance.</param>
       /// <param name="e">An ExplorerCloseEventArgs.</param>
       public delegate void ExplorerCloseEventHandler(object sender, ExplorerCloseEventArgs e);

       #endregion

       #region Event argument classes

       /// <summary>
       /// Provides data for ExplorerWrapper's Explorer_Close event.
       /// </summary>
       internal class ExplorerCloseEventArgs: EventArgs
       {
           /// <summary>
           /// Set once in the constructor and readonly afterwards, so a handler cannot change which
           /// window the event reports.
           /// </summary>
           readonly Guid m_explorerId;

           /// <summary>
           /// Gets the ID of the current Explorer window.
           /// </summary>
           public Guid ExplorerId
           {
               // The same Guid the wrapper's ExplorerId returned when the event was raised.
               get { return m_explorerId; }
           }
           
           /// <summary>
           /// Initializes a new instance of the ExplorerCloseEventArgs class.
           /// </summary>
           /// <param name="explorerId">The ID of the current Explorer window.</param>
           public ExplorerCloseEventArgs(Guid explorerId)
           {
               // The id is stored as passed; nothing here checks for an empty Guid.
               m_explorerId = explorerId;
           }
       }
       #endregion

       #endregion
    }
}
