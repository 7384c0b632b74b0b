/*
 * Lets the user pick a page stationery from a tree and previews it. LoadStationery builds the tree
 * so that each stationery sits under group nodes made from the dot-separated parts of its display
 * name, and only leaf nodes carry a stationery in Tag. Selecting a leaf assigns that stationery to
 * the one page of a private renderer document and repaints the preview panel. Callers read
 * Stationery, SelectedDisplayName and SetAsDefault after the dialog closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Garviria.OnCourse.Notes;

namespace Garviria.OnCourse.Dialogs
{
    public class ChooseStationery : Form
    {
        /// <summary>
        /// Draws the preview from a one-page document created in the constructor, and Stationery
        /// reads its current stationery.
        /// </summary>
        private Garviria.OnCourse.Ink.Renderer fRenderer = new Garviria.OnCourse.Ink.Renderer();
        private Label fStationeryLabel;
        private Label fSampleLabel;
        private Button fOK;
        private Button fCancel;
        private TreeView fStationeries;
        private Panel fStationeryPreview;
        private CheckBox fSetAsDefault;
        private TableLayoutPanel tableLayoutPanel1;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Fallback width, in the same HiMetric units as the preview size, used when a stationery
        /// reports a MinWidth of zero.
        /// </summary>
        private const int PAPER_WIDTH = 19050;
        private const int PAPER_HEIGHT = 25400;

        public ChooseStationery()
        {
            InitializeComponent();

            I18N.LocalizeControl(this);

            // Set temporary document and page before loading them
            fRenderer.Document = new Ink.Document();
            // AfterSelect writes to Pages[0], so this page must exist before any node is selected.
            fRenderer.Document.Pages.Add(new Ink.Page(fRenderer.Document));
            fRenderer.RenderStationeryTitle = false;

            LoadStationery();

            // Needs at least one stationery, since Nodes[0] throws on an empty tree.
            TreeNode first = fStationeries.Nodes[0];
            while (first.Tag == null && first.Nodes.Count > 0)
                first = first.Nodes[0];
            fStationeries.SelectedNode = first;
            fRenderer.StationeryRenderer.Stationery = fStationeries.SelectedNode.Tag as Ink.Stationery;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if ( components != null )
                    components.Dispose();

            base.Dispose( disposing );
        }

        /// <summary>
        /// Return the chosen stationery.
        /// </summary>
        public Ink.Stationery Stationery
        {
            get { return fRenderer.StationeryRenderer.Stationery; }
        }

        /// <summary>
        /// Return or set the name of the selected stationery.
        /// </summary>
        public string SelectedDisplayName
        {
            get
            {
                if (fStationeries.SelectedNode == null)
                    return string.Empty;

                return fStationeries.SelectedNode.Text;
            }

            set
            {
                // Only stationery leaves can match, and their text is the full dotted display
                // name, so a group name or an unknown name leaves the selection unchanged.
                TreeNode n = FindNodeWithText(fStationeries.Nodes, value);
                if (n != null)
                    fStationeries.SelectedNode = n;
            }
        }

        /// <summary>
        /// Checks every node at one level before descending into each child's subtree in order, and
        /// returns the first node that has a stationery and exactly the given text, or null.
        /// </summary>
        private TreeNode FindNodeWithText(TreeNodeCollection nodes, string text)
        {
            TreeNode r;

            foreach (TreeNode n in nodes)
                if (n.Tag != null && n.Text == text)
                    return n;

            foreach (TreeNode n in nodes)
                if (n.Nodes.Count > 0)
                {
                    r = FindNodeWithText(n.Nodes, text);
                    if (r != null)
                        return r;
                }

            return null;
        }

        /// <summary>
        /// Indicates whether or not the Set As Default checkbox is checked.
        /// </summary>
        public bool SetAsDefault
        {
            get { return fSetAsDefault.Checked; }
        }

        /// <summary>
        /// Indicates whether or not the Set As Default checkbox is visible.
        /// </summary>
        public bool ShowSetAsDefault
        {
            // Control.Visible reports false while the form itself is hidden, so the getter returns
            // true only while the dialog is on screen.
            get { return fSetAsDefault.Visible; }
            set { fSetAsDefault.Visible = value; }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseStationery));
            this.fStationeryLabel = new System.Windows.Forms.Label();
            this.fSampleLabel = new System.Windows.Forms.Label();
            this.fOK = new System.Windows.Forms.Button();
            this.fCancel = new System.Windows.Forms.Button();
            this.fStationeries = new System.Windows.Forms.TreeView();
            this.fStationeryPreview = new System.Windows.Forms.Panel();
            this.fSetAsDefault = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // fStationeryLabel
            // 
            this.fStationeryLabel.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.fStationeryLabel, "fStationeryLabel");
            this.fStationeryLabel.Name = "fStationeryLabel";
            // 
            // fSampleLabel
            // 
            this.fSampleLabel.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.fSampleLabel, "fSampleLabel");
            this.tableLayoutPanel1.SetColumnSpan(this.fSampleLabel, 2);
            this.fSampleLabel.Name = "fSampleLabel";
            // 
            // fOK
            // 
            resources.ApplyResources(this.fOK, "fOK");
            this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.fOK.Name = "fOK";
            // 
            // fCancel
            // 
            resources.ApplyResources(this.fCancel, "fCancel");
            this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.fCancel.Name = "fCancel";
            // 
            // fStationeries
            // 
            resources.ApplyResources(this.fStationeries, "fStationeries");
            this.fStationeries.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
            this.fStationeries.Name = "fStationeries";
            this.tableLayoutPanel1.SetRowSpan(this.fStationeries, 3);
            this.fStationeries.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Stationeries_AfterSelect);
            // 
            // fStationeryPreview
            // 
            resources.ApplyResources(this.fStationeryPreview, "fStationeryPreview");
            this.fStationeryPreview.AccessibleRole = System.Windows.Forms.AccessibleRole.Graphic;
            this.fStationeryPreview.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel1.SetColumnSpan(this.fStationeryPreview, 2);
            this.fStationeryPreview.Name = "fStationeryPreview";
            this.fStationeryPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.StationeryPreview_Paint);
            // 
            // fSetAsDefault
            // 
            resources.ApplyResources(this.fSetAsDefault, "fSetAsDefault");
            this.fSetAsDefault.AccessibleRole = System.Windows.Forms.AccessibleRole.CheckButton;
            this.fSetAsDefault.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.SetColumnSpan(this.fSetAsDefault, 2);
            this.fSetAsDefault.Name = "fSetAsDefault";
            this.fSetAsDefault.UseVisualStyleBackColor = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.fStationeryLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.fCancel, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.fSetAsDefault, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.fOK, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.fSampleLabel, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.fStationeryPreview, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.fStationeries, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // ChooseStationery
            // 
            this.AcceptButton = this.fOK;
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.CancelButton = this.fCancel;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChooseStationery";
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private void LoadStationery()
        {
            foreach (Ink.Stationery stationery in NoteSettings.Stationeries.Values)
            {
                // For example, "Lined.College.Wide" gives group nodes "Lined" then "College" and a
                // leaf whose text is the whole name, while a name without dots becomes a top-level
                // leaf.
                string[] displayNameParts = stationery.DisplayName.Split(new char[] { '.' });

                TreeNodeCollection nodes = fStationeries.Nodes;
                for (int i = 0; i < displayNameParts.Length-1; i++)
                {
                    string displayNamePart = displayNameParts[i];
                    
                    TreeNode subNode = null;
                    // Reuses the first node at this level whose text matches, which may be a
                    // stationery leaf with the same name, and the new entries then nest under that
                    // leaf.
                    foreach (TreeNode n in nodes)
                        if (n.Text == displayNamePart)
                        {
                            subNode = n;
                            break;
                        }

                    if (subNode == null)
                    {
                        subNode = new TreeNode(displayNamePart);
                        nodes.Add(subNode);
                    }

                    nodes = subNode.Nodes;
                }

                TreeNode node = new TreeNode(stationery.DisplayName);
                node.Tag = stationery;
                nodes.Add(node);
            }
        }

        private void StationeryPreview_Paint(object sender, PaintEventArgs e)
        {
            // How big is a letter size paper section to be rendered?
            // We need to use a HiMetric coordinate system for this
            Size s = new Size((int)(fStationeryPreview.Width / e.Graphics.DpiX * 2540f), 
                              (int)(fStationeryPreview.Height / e.Graphics.DpiY * 2540f));
            // HiMetric has 2540 units per inch, so the drawing no longer depends on the screen
            // DPI.
            e.Graphics.ScaleTransform(e.Graphics.DpiX/2540f, e.Graphics.DpiY/2540f);

            // Scale the graphics object so that the stationery renders the way it should.
            int w = fRenderer.StationeryRenderer.Stationery.MinWidth;
            if (w == 0)
                w = PAPER_WIDTH;

            // A 200-pixel panel at 96 DPI is about 5291 HiMetric wide, so with w = 19050 the zoom
            // is about 0.278.
            float zoom = (float)s.Width / (float)w;

            e.Graphics.ScaleTransform(zoom, zoom);

            // Dividing by zoom turns the panel size into zoomed units, so s.Width becomes w, the
            // stationery's width fills the panel and the height keeps its proportion.
            s.Width = (int)(s.Width / zoom);
            s.Height = (int)(s.Height / zoom);

            // Render the chosen stationery as if it is the only content.
            fRenderer.Draw(e.Graphics, 0, new Rectangle(0, 0, s.Width, s.Height),
                s);
        }

        private void Stationeries_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A group node has a null Tag, so selecting one keeps the previous stationery but
            // still repaints.
            if (e.Node != null && e.Node.Tag != null)
                fRenderer.Document.Pages[0].Stationery = fStationeries.SelectedNode.Tag as Ink.Stationery;

            fStationeryPreview.Invalidate();
        }
    }
}
