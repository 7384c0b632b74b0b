/*
 * Implements an options tab that Outlook hosts through the PropertyPage interface and that can
 * also run standalone. The constructor path fills the combo boxes from resources and from static
 * methods loaded by reflection. Load then copies the per-user registry values into the controls.
 * The shared m_loading flag keeps those programmatic assignments from counting as user edits.
 * Afterwards each control handler calls MakeDirty, which sets the dirty flag and tells the Outlook
 * site. Apply writes everything back and reloads open home pages when the home page or theme value
 * differs from what was stored.
 */
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Properties;
using Reflect = System.Reflection;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Text.RegularExpressions;



namespace NordeRixSuiteAddIn
{
    /// <summary>
    /// Outlook reaches this control through COM, so the class and its PropertyPage members must be
    /// COM visible.
    /// </summary>
    [ComVisible(true)]
    public class OptionsPage : UserControl, Outlook.PropertyPage
    {
        /// <summary>
        /// Set only by MakeDirty and cleared by Apply; Outlook reads it through Dirty to decide
        /// whether Apply is called.
        /// </summary>
        private bool m_dirty;
        /// <summary>
        /// True from the start of construction until Load finishes. Data binding and registry loads
        /// fire change events, and those must not mark the page dirty.
        /// </summary>
        private bool m_loading;
        /// <summary>
        /// Obtained in Load and used only when the page is not standalone.
        /// </summary>
        private PropertyPageSite m_propertyPageSite;
        private bool m_isStandalone;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelStartupFolder;
        private System.Windows.Forms.ComboBox comboBoxStartupFolder;
        private System.Windows.Forms.CheckBox checkBoxKeepCompassBigRocks;
        private System.Windows.Forms.RadioButton radioButtonStartWithBlankCompass;
        private System.Windows.Forms.RadioButton radioButtonKeepCompassRoles;
        private System.Windows.Forms.Label labelWeeklyCompass;
        private System.Windows.Forms.CheckBox checkBoxPromptSaveInQuickPrioritize;
        private System.Windows.Forms.ComboBox comboBoxSelectedHomePage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label headerStartupFolder;
        private System.Windows.Forms.Label headerWeeklyCompass;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label headerHomePage;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label headerQuickPrioritize;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label labelHomePageDescription;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxTheme;

        public OptionsPage(bool isStandalone)
        {
            // A standalone page skips the site lookup in Load and never calls OnStatusChange.
            m_isStandalone = isStandalone;

            CommonInitialization();

            BackColor = SystemColors.Control;
        }

        public OptionsPage()
        {
            CommonInitialization();
        }

        private void CommonInitialization()
        {
            // This is set before InitializeComponent wires the handlers and before DataSource
            // binding raises SelectedValueChanged, so none of those early events count as edits.
            m_loading = true;
            Load += OptionsPage_Load;

            m_dirty = false;

            InitializeComponent();

            // These replace the designer texts set in InitializeComponent with resource strings.
            headerStartupFolder.Text = Resources.StartupFolder;
            headerWeeklyCompass.Text = Resources.WeeklyCompass;
            labelStartupFolder.Text = Resources.LabelStartupFolderText;
            labelWeeklyCompass.Text = Resources.LabelWeeklyCompassText;
            radioButtonKeepCompassRoles.Text = Resources.RadioButtonKeepCompassRolesText;
            radioButtonStartWithBlankCompass.Text = Resources.RadioButtonStartWithBlankCompassText;
            checkBoxKeepCompassBigRocks.Text = Resources.CheckBoxKeepCompassBigRocksText;
            checkBoxPromptSaveInQuickPrioritize.Text = Resources.CheckBoxPromptSaveInQuickPrioritize;

            comboBoxStartupFolder.Items.Add(Resources.OutlookStartupFolder);

            comboBoxStartupFolder.Items.Add(Resources.NordeRixHome);
            comboBoxStartupFolder.Items.Add(Resources.NordeRixToday);
            comboBoxStartupFolder.Items.Add(Resources.MissionValues);
            comboBoxStartupFolder.Items.Add(Resources.Compass);
            comboBoxStartupFolder.Items.Add(Resources.Goals);
            comboBoxStartupFolder.Items.Add(Resources.WeeklyPlanning);

            // The layouts and themes come from the WPF part; where WPF cannot load (Mono) each
            // list holds only the stored choice, so applying the page keeps it. The static
            // no-argument method must return exactly this list type or the cast throws.
            try
            {
                Type loaderType = Type.GetType("NordeRixSuiteWPF.NordeRixHomeLoader, NordeRixSuiteWPF", true, false);
                Reflect.MethodInfo getHomePages = loaderType.GetMethod("GetInformationForAllHomePages");
                // Binding selects the first item and fires SelectedValueChanged while m_loading is
                // still true.
                this.comboBoxSelectedHomePage.DataSource = (List<HomePageInformation>)getHomePages.Invoke(null, null);
            }
            catch (System.Exception)
            {
                string selectedHomePage = RegistryHelper.GetStringUserValue("SelectedHomePage", "HomePage1");
                this.comboBoxSelectedHomePage.DataSource = new List<HomePageInformation> { new HomePageInformation(selectedHomePage, selectedHomePage, "") };
            }
            this.comboBoxSelectedHomePage.DisplayMember = "Title";
            this.comboBoxSelectedHomePage.ValueMember = "TypeName";

            try
            {
                Type uiHelperType = Type.GetType("NordeRixSuiteWPF.HelperClasses.UIHelper, NordeRixSuiteWPF", true, false);
                Reflect.MethodInfo getThemes = uiHelperType.GetMethod("GetThemeInfoForAllThemes");
                this.comboBoxTheme.DataSource = (List<ThemeInfo>)getThemes.Invoke(null, null);
            }
            catch (System.Exception)
            {
                string theme = RegistryHelper.GetStringUserValue("Theme", ThemeInfo.s_defaultTheme);
                this.comboBoxTheme.DataSource = new List<ThemeInfo> { new ThemeInfo(theme, "", theme) };
            }
            this.comboBoxTheme.DisplayMember = "Title";
            this.comboBoxTheme.ValueMember = "ThemePath";
        }

        private void OptionsPage_Load(object sender, EventArgs e)
        {
            // The client site is read through the internal IOleObject interface in
            // System.Windows.Forms. The assembly's full name is built from the file next to
            // mscorlib, with the file URL prefix stripped, and the member is invoked on this
            // control. The returned site is cast to PropertyPageSite.
            // Where Windows Forms has no OLE site (Mono) the page runs without one and the host
            // asks Dirty when its dialog closes.
            if (!m_isStandalone)
            {
                try
                {
                    Type t = typeof(object);
                    string assemblyCodeBase = Regex.Replace(t.Assembly.CodeBase, "mscorlib.dll", "System.Windows.Forms.dll");
                    assemblyCodeBase = Regex.Replace(assemblyCodeBase, "file:///", "");
                    string fullInfo = Reflect.AssemblyName.GetAssemblyName(assemblyCodeBase).FullName;

                    Type unsafeNativeMethodsType = Type.GetType(Reflect.Assembly.CreateQualifiedName(fullInfo, "System.Windows.Forms.UnsafeNativeMethods"));
                    Type oleObjectType = unsafeNativeMethodsType.GetNestedType("IOleObject");

                    Reflect.MethodInfo getClientSite = oleObjectType.GetMethod("GetClientSite");
                    m_propertyPageSite = (PropertyPageSite)getClientSite.Invoke(this, null);
                }
                catch (System.Exception)
                {
                    m_propertyPageSite = null;
                }
            }

            // The startup folder is stored as display text, so the saved value is whatever the
            // resource string was when it was applied.
            comboBoxStartupFolder.Text = RegistryHelper.GetStringUserValue("StartupFolder", Resources.OutlookStartupFolder);
            radioButtonKeepCompassRoles.Checked = RegistryHelper.GetBooleanUserValue("KeepCompassRoles", true);
            // Checking the blank option runs its handler, which disables the big rocks box.
            radioButtonStartWithBlankCompass.Checked = !radioButtonKeepCompassRoles.Checked;
            checkBoxKeepCompassBigRocks.Checked = RegistryHelper.GetBooleanUserValue("KeepCompassBigRocks", false);
            checkBoxPromptSaveInQuickPrioritize.Checked = RegistryHelper.GetBooleanUserValue("PromptSaveInQuickPrioritize", true);
            // Selection is made by value, meaning a TypeName for home pages and a ThemePath for
            // themes.
            comboBoxSelectedHomePage.SelectedValue = RegistryHelper.GetStringUserValue("SelectedHomePage", "HomePage1");
            comboBoxTheme.SelectedValue = RegistryHelper.GetStringUserValue("Theme", ThemeInfo.s_defaultTheme);
            
            m_loading = false;
        }

       
        public bool Dirty => m_dirty;

        [DispId(-518)]
        public string Caption => Resources.NordeRix;

        /// <summary>
        /// Invoked by Outlook when the user closes the OptionsDialog with the Ok button,
        /// only if the Dirty flag is true.
        /// </summary>
        public void Apply()
        {
            // save checkboxes
            //
            RegistryHelper.SetBooleanUserValue("KeepCompassBigRocks", checkBoxKeepCompassBigRocks.Checked);
            RegistryHelper.SetBooleanUserValue("KeepCompassRoles", radioButtonKeepCompassRoles.Checked);
            RegistryHelper.SetStringUserValue("StartupFolder", comboBoxStartupFolder.Text);
            RegistryHelper.SetBooleanUserValue("PromptSaveInQuickPrioritize", checkBoxPromptSaveInQuickPrioritize.Checked);

            // save HomePage and Theme, then if changed, reload any open home pages.
            //
            string oldHomePage = RegistryHelper.GetStringUserValue("SelectedHomePage", "");
            // The old value was read above before this overwrite so the two can be compared. A
            // missing key reads as an empty string, so the first save of a non-empty selection
            // always counts as a change.
            string newHomePage = (string)comboBoxSelectedHomePage.SelectedValue;
            RegistryHelper.SetStringUserValue("SelectedHomePage", newHomePage);

            string oldTheme = RegistryHelper.GetStringUserValue("Theme", "");
            string newTheme = (string)comboBoxTheme.SelectedValue;
            RegistryHelper.SetStringUserValue("Theme", newTheme);

            // For example, if the theme changes from one path to another and the home page stays
            // the same, the second test is true and every open home page reloads once.
            if (oldHomePage != newHomePage || oldTheme != newTheme)
            {
                HomePageHelper.ReloadAllOpenHomePages();
            }

            m_dirty = false;

        }

        /// <summary>
        /// No help file or context is supplied, and both ref arguments are returned unchanged.
        /// </summary>
        public void GetPageInfo(ref string helpFile, ref int helpContext)
        {
        }

        private void checkBoxKeepCompassBigRocks_CheckedChanged(object sender, EventArgs e)
        {
            MakeDirty();
        }



        /// <summary>
        /// OnStatusChange makes Outlook query Dirty again, which lets it enable its Apply button.
        /// </summary>
        private void MakeDirty()
        {
            if (!m_loading)
            {
                m_dirty = true;

                if (!m_isStandalone && m_propertyPageSite != null)
                {
                    m_propertyPageSite.OnStatusChange();
                }
            }
        }

        private void radioButtonKeepCompassRoles_CheckedChanged(object sender, EventArgs e)
        {
            MakeDirty();

            if (radioButtonKeepCompassRoles.Checked)
            { 
                checkBoxKeepCompassBigRocks.Enabled = true;
            }
        }

        /// <summary>
        /// Unchecking the big rocks box here raises that box's own CheckedChanged, which also calls
        /// MakeDirty.
        /// </summary>
        private void radioButtonStartWithBlankCompass_CheckedChanged(object sender, EventArgs e)
        {
            MakeDirty();
            if (radioButtonStartWithBlankCompass.Checked)
            {
                checkBoxKeepCompassBigRocks.Enabled = false;
                checkBoxKeepCompassBigRocks.Checked = false;
            }
            
        }

        /// <summary>
        /// SelectionChangeCommitted fires only for user picks, not for the Text assignment in Load,
        /// so this handler does not depend on m_loading for that case.
        /// </summary>
        private void comboBoxStartupFolder_SelectionChangeCommitted(object sender, EventArgs e)
        {
            MakeDirty();
        }



        private void buttonDefaultInfinotesFolder_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The picker is modal, and the page is marked dirty after it closes whatever the user did
        /// in it.
        /// </summary>
        private void buttonInfinotesFolders_Click(object sender, EventArgs e)
        {
            InfinotesFolderPicker ifp = new InfinotesFolderPicker(true);
            ifp.ShowDialog();

            MakeDirty();
        }


        private void checkBoxPromptSaveInQuickPrioritize_CheckedChanged(object sender, EventArgs e)
        {
            MakeDirty();
        }

        private void comboBoxSelectedHomePage_SelectedValueChanged(object sender, EventArgs e)
        {
            MakeDirty();

            // This also runs during binding and loading, so the description always matches the
            // current item.
            labelHomePageDescription.Text = comboBoxSelectedHomePage.SelectedItem == null ? "" : ((HomePageInformation)comboBoxSelectedHomePage.SelectedItem).Description;
        }

        private void comboBoxTheme_SelectedValueChanged(object sender, EventArgs e)
        {
            MakeDirty();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and wires the handlers. Its texts are defaults that
        /// CommonInitialization overwrites right after this call.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxStartupFolder = new System.Windows.Forms.ComboBox();
            this.labelStartupFolder = new System.Windows.Forms.Label();
            this.checkBoxKeepCompassBigRocks = new System.Windows.Forms.CheckBox();
            this.radioButtonStartWithBlankCompass = new System.Windows.Forms.RadioButton();
            this.radioButtonKeepCompassRoles = new System.Windows.Forms.RadioButton();
            this.labelWeeklyCompass = new System.Windows.Forms.Label();
            this.checkBoxPromptSaveInQuickPrioritize = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxSelectedHomePage = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.headerStartupFolder = new System.Windows.Forms.Label();
            this.headerWeeklyCompass = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.headerHomePage = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.headerQuickPrioritize = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.labelHomePageDescription = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxTheme = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // comboBoxStartupFolder
            // 
            this.comboBoxStartupFolder.AccessibleDescription = "S";
            this.comboBoxStartupFolder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxStartupFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxStartupFolder.FormattingEnabled = true;
            this.comboBoxStartupFolder.Location = new System.Drawing.Point(223, 27);
            this.comboBoxStartupFolder.Name = "comboBoxStartupFolder";
            this.comboBoxStartupFolder.Size = new System.Drawing.Size(173, 21);
            this.comboBoxStartupFolder.TabIndex = 1;
            this.comboBoxStartupFolder.SelectionChangeCommitted += new System.EventHandler(this.comboBoxStartupFolder_SelectionChangeCommitted);
            // 
            // labelStartupFolder
            // 
            this.labelStartupFolder.AutoSize = true;
            this.labelStartupFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStartupFolder.Location = new System.Drawing.Point(75, 30);
            this.labelStartupFolder.Name = "labelStartupFolder";
            this.labelStartupFolder.Size = new System.Drawing.Size(131, 13);
            this.labelStartupFolder.TabIndex = 0;
            this.labelStartupFolder.Text = "Start Outlook in this Folder";
            // 
            // checkBoxKeepCompassBigRocks
            // 
            this.checkBoxKeepCompassBigRocks.AutoSize = true;
            this.checkBoxKeepCompassBigRocks.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxKeepCompassBigRocks.Location = new System.Drawing.Point(249, 256);
            this.checkBoxKeepCompassBigRocks.Name = "checkBoxKeepCompassBigRocks";
            this.checkBoxKeepCompassBigRocks.Size = new System.Drawing.Size(149, 17);
            this.checkBoxKeepCompassBigRocks.TabIndex = 3;
            this.checkBoxKeepCompassBigRocks.Text = "Keep Compass Big Rocks";
            this.checkBoxKeepCompassBigRocks.UseVisualStyleBackColor = true;
            this.checkBoxKeepCompassBigRocks.CheckedChanged += new System.EventHandler(this.checkBoxKeepCompassBigRocks_CheckedChanged);
            // 
            // radioButtonStartWithBlankCompass
            // 
            this.radioButtonStartWithBlankCompass.AutoSize = true;
            this.radioButtonStartWithBlankCompass.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonStartWithBlankCompass.Location = new System.Drawing.Point(82, 280);
            this.radioButtonStartWithBlankCompass.Name = "radioButtonStartWithBlankCompass";
            this.radioButtonStartWithBlankCompass.Size = new System.Drawing.Size(144, 17);
            this.radioButtonStartWithBlankCompass.TabIndex = 2;
            this.radioButtonStartWithBlankCompass.TabStop = true;
            this.radioButtonStartWithBlankCompass.Text = "Start with blank Compass";
            this.radioButtonStartWithBlankCompass.UseVisualStyleBackColor = true;
            this.radioButtonStartWithBlankCompass.CheckedChanged += new System.EventHandler(this.radioButtonStartWithBlankCompass_CheckedChanged);
            // 
            // radioButtonKeepCompassRoles
            // 
            this.radioButtonKeepCompassRoles.AutoSize = true;
            this.radioButtonKeepCompassRoles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonKeepCompassRoles.Location = new System.Drawing.Point(82, 257);
            this.radioButtonKeepCompassRoles.Name = "radioButtonKeepCompassRoles";
            this.radioButtonKeepCompassRoles.Size = new System.Drawing.Size(126, 17);
            this.radioButtonKeepCompassRoles.TabIndex = 1;
            this.radioButtonKeepCompassRoles.TabStop = true;
            this.radioButtonKeepCompassRoles.Text = "Keep Compass Roles";
            this.radioButtonKeepCompassRoles.UseVisualStyleBackColor = true;
            this.radioButtonKeepCompassRoles.CheckedChanged += new System.EventHandler(this.radioButtonKeepCompassRoles_CheckedChanged);
            // 
            // labelWeeklyCompass
            // 
            this.labelWeeklyCompass.AutoSize = true;
            this.labelWeeklyCompass.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelWeeklyCompass.Location = new System.Drawing.Point(79, 239);
            this.labelWeeklyCompass.Name = "labelWeeklyCompass";
            this.labelWeeklyCompass.Size = new System.Drawing.Size(155, 13);
            this.labelWeeklyCompass.TabIndex = 0;
            this.labelWeeklyCompass.Text = "When creating a new Compass";
            // 
            // checkBoxPromptSaveInQuickPrioritize
            // 
            this.checkBoxPromptSaveInQuickPrioritize.AutoSize = true;
            this.checkBoxPromptSaveInQuickPrioritize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxPromptSaveInQuickPrioritize.Location = new System.Drawing.Point(78, 330);
            this.checkBoxPromptSaveInQuickPrioritize.Name = "checkBoxPromptSaveInQuickPrioritize";
            this.checkBoxPromptSaveInQuickPrioritize.Size = new System.Drawing.Size(225, 17);
            this.checkBoxPromptSaveInQuickPrioritize.TabIndex = 4;
            this.checkBoxPromptSaveInQuickPrioritize.Text = "Prompt to save changes in Quick Prioritize";
            this.checkBoxPromptSaveInQuickPrioritize.UseVisualStyleBackColor = true;
            this.checkBoxPromptSaveInQuickPrioritize.CheckedChanged += new System.EventHandler(this.checkBoxPromptSaveInQuickPrioritize_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(75, 81);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Selected Home Page";
            // 
            // comboBoxSelectedHomePage
            // 
            this.comboBoxSelectedHomePage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSelectedHomePage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxSelectedHomePage.FormattingEnabled = true;
            this.comboBoxSelectedHomePage.Location = new System.Drawing.Point(203, 78);
            this.comboBoxSelectedHomePage.Name = "comboBoxSelectedHomePage";
            this.comboBoxSelectedHomePage.Size = new System.Drawing.Size(191, 21);
            this.comboBoxSelectedHomePage.TabIndex = 0;
            this.comboBoxSelectedHomePage.SelectedValueChanged += new System.EventHandler(this.comboBoxSelectedHomePage_SelectedValueChanged);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panel1.Location = new System.Drawing.Point(82, 14);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(327, 1);
            this.panel1.TabIndex = 5;
            // 
            // headerStartupFolder
            // 
            this.headerStartupFolder.AutoSize = true;
            this.headerStartupFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerStartupFolder.Location = new System.Drawing.Point(3, 9);
            this.headerStartupFolder.Name = "headerStartupFolder";
            this.headerStartupFolder.Size = new System.Drawing.Size(73, 13);
            this.headerStartupFolder.TabIndex = 6;
            this.headerStartupFolder.Text = "Startup Folder";
            // 
            // headerWeeklyCompass
            // 
            this.headerWeeklyCompass.AutoSize = true;
            this.headerWeeklyCompass.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerWeeklyCompass.Location = new System.Drawing.Point(3, 216);
            this.headerWeeklyCompass.Name = "headerWeeklyCompass";
            this.headerWeeklyCompass.Size = new System.Drawing.Size(89, 13);
            this.headerWeeklyCompass.TabIndex = 8;
            this.headerWeeklyCompass.Text = "Weekly Compass";
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panel2.Location = new System.Drawing.Point(98, 222);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(311, 1);
            this.panel2.TabIndex = 7;
            // 
            // headerHomePage
            // 
            this.headerHomePage.AutoSize = true;
            this.headerHomePage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerHomePage.Location = new System.Drawing.Point(3, 61);
            this.headerHomePage.Name = "headerHomePage";
            this.headerHomePage.Size = new System.Drawing.Size(63, 13);
            this.headerHomePage.TabIndex = 10;
            this.headerHomePage.Text = "Home Page";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panel3.Location = new System.Drawing.Point(74, 66);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(335, 1);
            this.panel3.TabIndex = 9;
            // 
            // headerQuickPrioritize
            // 
            this.headerQuickPrioritize.AutoSize = true;
            this.headerQuickPrioritize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerQuickPrioritize.Location = new System.Drawing.Point(3, 308);
            this.headerQuickPrioritize.Name = "headerQuickPrioritize";
            this.headerQuickPrioritize.Size = new System.Drawing.Size(77, 13);
            this.headerQuickPrioritize.TabIndex = 12;
            this.headerQuickPrioritize.Text = "Quick Prioritize";
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panel4.Location = new System.Drawing.Point(87, 314);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(322, 1);
            this.panel4.TabIndex = 11;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(16, 100);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(60, 13);
            this.label6.TabIndex = 13;
            this.label6.Text = "Description";
            // 
            // labelHomePageDescription
            // 
            this.labelHomePageDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHomePageDescription.Location = new System.Drawing.Point(31, 118);
            this.labelHomePageDescription.Name = "labelHomePageDescription";
            this.labelHomePageDescription.Size = new System.Drawing.Size(365, 55);
            this.labelHomePageDescription.TabIndex = 14;
            this.labelHomePageDescription.Text = "labelHomePageDescription";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(75, 188);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(99, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "Home Page Theme";
            // 
            // comboBoxTheme
            // 
            this.comboBoxTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTheme.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxTheme.FormattingEnabled = true;
            this.comboBoxTheme.Location = new System.Drawing.Point(193, 185);
            this.comboBoxTheme.Name = "comboBoxTheme";
            this.comboBoxTheme.Size = new System.Drawing.Size(201, 21);
            this.comboBoxTheme.TabIndex = 15;
            this.comboBoxTheme.SelectedValueChanged += new System.EventHandler(this.comboBoxTheme_SelectedValueChanged);
            // 
            // OptionsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxTheme);
            this.Controls.Add(this.labelHomePageDescription);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.checkBoxPromptSaveInQuickPrioritize);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxSelectedHomePage);
            this.Controls.Add(this.headerQuickPrioritize);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.headerHomePage);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.headerWeeklyCompass);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.headerStartupFolder);
            this.Controls.Add(this.checkBoxKeepCompassBigRocks);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.radioButtonStartWithBlankCompass);
            this.Controls.Add(this.comboBoxStartupFolder);
            this.Controls.Add(this.radioButtonKeepCompassRoles);
            this.Controls.Add(this.labelWeeklyCompass);
            this.Controls.Add(this.labelStartupFolder);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(417, 392);
            this.Name = "OptionsPage";
            this.Size = new System.Drawing.Size(417, 392);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
