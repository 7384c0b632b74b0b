/*
 * The stand-in Outlook program's explorer window: the menu bar and toolbars drawn from the
 * explorer's command bars (a click runs the button's Click), the folder list and the Outlook Bar
 * shortcuts on the left, and on the right the current folder's web view (the control its page
 * names) or else its items. Tools, Options raises OptionsPagesAdd and shows the pages added.
 * Closing the window ends the host: the explorer raises Close, then the add-in is disconnected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// Keeps a WinForms window in step with the explorer object: changes to the command bars or the
    /// Outlook Bar groups are collapsed into one posted redraw of the menu, toolbars and shortcut
    /// list, drawn at once while the window has no handle. Picking a folder in the tree or a
    /// shortcut sets the explorer's CurrentFolder, and its FolderSwitch, moved to the UI thread,
    /// rebuilds the tree and the right-hand view, with m_switching keeping the reselection from
    /// setting the folder again. A new inspector opens as a dialog when modal and as its own window
    /// otherwise.
    /// </summary>
    public class ExplorerForm : Form
    {
        private readonly Host m_host;
        private readonly Explorer m_explorer;
        private readonly MenuStrip m_menu = new MenuStrip();
        private readonly Panel m_toolbars = new Panel();
        private readonly TreeView m_folders = new TreeView();
        private readonly ListBox m_shortcuts = new ListBox();
        private readonly Panel m_content = new Panel();
        private bool m_redrawPending;
        private bool m_switching;

        public ExplorerForm(Host host)
        {
            m_host = host;
            m_explorer = host.Explorer;
            Text = m_explorer.Caption;
            Size = new Size(1100, 760);

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            SplitContainer left = new SplitContainer();
            left.Dock = DockStyle.Fill;
            left.Orientation = Orientation.Horizontal;
            Load += delegate { split.SplitterDistance = 240; left.SplitterDistance = 420; };
            m_folders.Dock = DockStyle.Fill;
            m_folders.HideSelection = false;
            m_folders.AfterSelect += new TreeViewEventHandler(Folders_AfterSelect);
            m_shortcuts.Dock = DockStyle.Fill;
            m_shortcuts.DoubleClick += new EventHandler(Shortcuts_DoubleClick);
            left.Panel1.Controls.Add(m_folders);
            left.Panel2.Controls.Add(m_shortcuts);
            split.Panel1.Controls.Add(left);
            m_content.Dock = DockStyle.Fill;
            split.Panel2.Controls.Add(m_content);
            m_toolbars.Dock = DockStyle.Top;
            m_toolbars.AutoSize = true;
            Controls.Add(split);
            Controls.Add(m_toolbars);
            Controls.Add(m_menu);
            MainMenuStrip = m_menu;

            CommandBarPopup tools = (CommandBarPopup)m_explorer.CommandBars.ActiveMenuBar.Controls["Tools"];
            CommandBarButton options = (CommandBarButton)tools.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            options.Caption = "&Options...";
            options.Click += new _CommandBarButtonEvents_ClickEventHandler(Options_Click);

            m_explorer.CommandBars.Changed += new EventHandler(Bars_Changed);
            ((OutlookBarPane)m_explorer.Panes["OutlookBar"]).Contents.Groups.Changed += new EventHandler(Bars_Changed);
            m_explorer.FolderSwitch += new ExplorerEvents_FolderSwitchEventHandler(Explorer_FolderSwitch);
            host.Application.Inspectors.NewInspector += new InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);

            DrawBars();
            FillFolders();
            ShowFolder();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_host.Shutdown();
            base.OnFormClosed(e);
        }

        private void Bars_Changed(object sender, EventArgs e)
        {
            if (m_redrawPending || !IsHandleCreated)
            {
                if (!IsHandleCreated)
                {
                    DrawBars();
                }
                return;
            }
            m_redrawPending = true;
            BeginInvoke(new MethodInvoker(delegate { m_redrawPending = false; DrawBars(); }));
        }

        /// <summary>Draws the menu bar, the visible toolbars and the Outlook Bar shortcuts again.</summary>
        private void DrawBars()
        {
            m_menu.Items.Clear();
            m_toolbars.Controls.Clear();
            foreach (CommandBar bar in m_explorer.CommandBars)
            {
                if (bar.Type == MsoBarType.msoBarTypeMenuBar)
                {
                    AddControls(m_menu.Items, bar.Controls, true);
                }
                else if (bar.Visible && bar.Controls.Count > 0)
                {
                    ToolStrip strip = new ToolStrip();
                    strip.Dock = DockStyle.Top;
                    AddControls(strip.Items, bar.Controls, false);
                    m_toolbars.Controls.Add(strip);
                }
            }
            m_shortcuts.Items.Clear();
            foreach (OutlookBarGroup group in ((OutlookBarPane)m_explorer.Panes["OutlookBar"]).Contents.Groups)
            {
                m_shortcuts.Items.Add("[" + group.Name + "]");
                foreach (OutlookBarShortcut shortcut in group.Shortcuts)
                {
                    m_shortcuts.Items.Add(new ShortcutEntry(shortcut));
                }
            }
        }

        private void AddControls(ToolStripItemCollection items, CommandBarControls controls, bool inMenu)
        {
            foreach (CommandBarControl control in controls)
            {
                if (!control.Visible)
                {
                    continue;
                }
                if (control.BeginGroup && items.Count > 0)
                {
                    items.Add(new ToolStripSeparator());
                }
                CommandBarPopup popup = control as CommandBarPopup;
                if (popup != null)
                {
                    ToolStripMenuItem menu = new ToolStripMenuItem(popup.Caption);
                    AddControls(menu.DropDownItems, popup.Controls, true);
                    items.Add(menu);
                    continue;
                }
                CommandBarButton button = (CommandBarButton)control;
                ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem(button.Caption) : new ToolStripButton(button.Caption);
                item.ToolTipText = button.TooltipText;
                item.Enabled = button.Enabled;
                item.Click += delegate { button.Execute(); };
                items.Add(item);
            }
        }

        private void FillFolders()
        {
            m_folders.Nodes.Clear();
            foreach (MAPIFolder top in m_host.Application.Session.Folders)
            {
                m_folders.Nodes.Add(FolderNode(top));
            }
            m_folders.ExpandAll();
        }

        private static TreeNode FolderNode(MAPIFolder folder)
        {
            TreeNode node = new TreeNode(folder.Name);
            node.Tag = folder;
            foreach (MAPIFolder child in folder.Folders)
            {
                node.Nodes.Add(FolderNode(child));
            }
            return node;
        }

        private void Folders_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!m_switching && e.Node.Tag is MAPIFolder && !e.Node.Tag.Equals(m_explorer.CurrentFolder))
            {
                m_explorer.CurrentFolder = (MAPIFolder)e.Node.Tag;
            }
        }

        private void Shortcuts_DoubleClick(object sender, EventArgs e)
        {
            ShortcutEntry entry = m_shortcuts.SelectedItem as ShortcutEntry;
            if (entry != null && entry.Shortcut.Target is MAPIFolder)
            {
                m_explorer.CurrentFolder = (MAPIFolder)entry.Shortcut.Target;
            }
        }

        private void Explorer_FolderSwitch()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Explorer_FolderSwitch));
                return;
            }
            ShowFolder();
        }

        /// <summary>Shows the current folder: its web view when it has one switched on, else its items.</summary>
        private void ShowFolder()
        {
            MAPIFolder folder = m_explorer.CurrentFolder;
            Text = m_explorer.Caption;
            FillFolders();
            m_switching = true;
            SelectNode(m_folders.Nodes, folder);
            m_switching = false;

            Control view;
            try
            {
                if (folder.WebViewOn && folder.WebViewURL.Length > 0)
                {
                    view = WebView.CreateControl(folder.WebViewURL);
                }
                else
                {
                    OLXLib.ViewCtl list = new OLXLib.ViewCtl();
                    list.Folder = folder.FolderPath;
                    view = list;
                }
            }
            catch (System.Exception ex)
            {
                Label error = new Label();
                error.Text = "The web view " + folder.WebViewURL + " cannot be shown:\n" + ex;
                view = error;
            }
            foreach (Control old in m_content.Controls)
            {
                old.Dispose();
            }
            m_content.Controls.Clear();
            view.Dock = DockStyle.Fill;
            m_content.Controls.Add(view);
        }

        private bool SelectNode(TreeNodeCollection nodes, MAPIFolder folder)
        {
            foreach (TreeNode node in nodes)
            {
                if (folder.Equals(node.Tag))
                {
                    m_folders.SelectedNode = node;
                    return true;
                }
                if (SelectNode(node.Nodes, folder))
                {
                    return true;
                }
            }
            return false;
        }

        private void Inspectors_NewInspector(Inspector inspector)
        {
            InspectorForm form = new InspectorForm(inspector);
            if (inspector.Modal)
            {
                using (form)
                {
                    form.ShowDialog(this);
                }
            }
            else
            {
                form.Show();
            }
        }

        private void Options_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            PropertyPages pages = m_host.Application.CreatePropertyPages();
            using (Form dialog = new Form())
            {
                dialog.Text = "Options";
                dialog.Size = new Size(640, 520);
                TabControl tabs = new TabControl();
                tabs.Dock = DockStyle.Fill;
                Button ok = new Button();
                ok.Text = "OK";
                ok.Dock = DockStyle.Bottom;
                ok.DialogResult = DialogResult.OK;
                dialog.Controls.Add(tabs);
                dialog.Controls.Add(ok);
                for (int i = 1; i <= pages.Count; i++)
                {
                    Control page = pages[i] as Control;
                    if (page != null)
                    {
                        TabPage tab = new TabPage(pages.TitleAt(i - 1));
                        page.Dock = DockStyle.Fill;
                        tab.Controls.Add(page);
                        tabs.TabPages.Add(tab);
                    }
                }
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (object page in pages)
                    {
                        PropertyPage propertyPage = page as PropertyPage;
                        if (propertyPage != null && propertyPage.Dirty)
                        {
                            propertyPage.Apply();
                        }
                    }
                }
            }
        }

        private sealed class ShortcutEntry
        {
            public readonly OutlookBarShortcut Shortcut;

            public ShortcutEntry(OutlookBarShortcut shortcut)
            {
                Shortcut = shortcut;
            }

            public override string ToString()
            {
                return "  " + Shortcut.Name;
            }
        }
    }
}
