/*
 * Modal dialog that shows every folder under RootFolder as a tree and preselects SelectedPath when
 * it loads. Node paths are matched as the root node's label followed by the relative folder path,
 * so SelectedPath is converted to that form to find a node. After that, each tree selection is
 * converted back into a full path under RootFolder. A new folder can be created under the selected
 * folder and is then selected.
 */
using System.Windows.Forms;
using System.IO;

namespace Garviria.OnCourse.Dialogs
{
    public class ChooseFolder : Form
    {
        private TreeView fTree;
        private Button fCancel;
        private Button fOK;
        private Button fNewFolder;
        private Label fInstructions;
        /// <summary>
        /// Both fields default to the user's Personal folder and are the same values that
        /// RootFolder and SelectedPath read and write.
        /// </summary>
        public string fRoot = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        public string fSelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        private ImageList fImageList;
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;

        public ChooseFolder()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
        }

        public string RootFolder
        {
            get { return fRoot; }
            set { fRoot = value; }
        }

        public string SelectedPath
        {
            get { return fSelectedPath; }
            set { fSelectedPath = value; }
        }

        public string Instructions
        {
            get { return fInstructions.Text; }
            set { fInstructions.Text = value; }
        }

        public bool AllowNewFolder
        {
            get { return fNewFolder.Visible; }
            set { fNewFolder.Visible = value; }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            string root = Path.GetFileName(fRoot);
	        // The exact, case-sensitive match swaps the folder's name for the label from
	        // NoteSettings, and that label becomes the first segment of every node path.
	        if (fRoot == Notes.NoteSettings.RootFilePath)
	        {
		        root = Notes.NoteSettings.sRootFileLabel;
	        }
            TreeNode start = fTree.Nodes.Add(root);
            // The whole folder tree is read recursively before the dialog shows.
            LoadNodes(fRoot, start);
            start.Expand();

            //
            // Remove the root from the selected path.
            //
            string choose = fSelectedPath;
            // For example, root C:\Notes with selected C:\Notes\Math\Week1 becomes Math\Week1,
            // then Notes\Math\Week1, which matches the node's FullPath. A selected path outside
            // the root stays absolute, Path.Combine returns it unchanged, no node matches, and
            // nothing is preselected.
            if (choose.ToLowerInvariant().StartsWith(fRoot.ToLowerInvariant()))
            {
                choose = choose.Substring(fRoot.Length).Trim(new char[] {'/', '\\'});
            }
            choose = Path.Combine(root, choose);

            TreeNode chosen = FindNode(choose, fTree.Nodes);
            if (chosen != null)
            {
                fTree.SelectedNode = chosen;
            }
            // Attached only after the preselection, so that selection does not pass through
            // Tree_AfterSelect and SelectedPath keeps the caller's string.
            fTree.AfterSelect += new TreeViewEventHandler(Tree_AfterSelect);
        }

        /// <summary>
        /// Depth-first search comparing FullPath without regard to case; the first match wins, and
        /// null means no node matched.
        /// </summary>
        private TreeNode FindNode(string fullPath, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.FullPath.ToLowerInvariant() == fullPath.ToLowerInvariant())
                {
                    return node;
                }
                if ((null != node.Nodes) && (node.Nodes.Count > 0))
                {
                    TreeNode child = FindNode(fullPath, node.Nodes);
                    if (null != child)
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        private void Tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (null == e.Node)
            {
                fSelectedPath = fRoot;
            }
            else
            {
                string choice = e.Node.FullPath;
                string root = fTree.Nodes[0].Text;
                // Unlike OnLoad, this prefix test is case-sensitive. Choosing the root node leaves
                // an empty choice, and Path.Combine then gives fRoot itself; for example, node
                // Notes\Math gives C:\Notes\Math.
                if (choice.StartsWith(root))
                {
                    choice = choice.Substring(root.Length).Trim(new char[] {'/', '\\'});
                }
                fSelectedPath = Path.Combine(fRoot, choice);
            }
        }

        private void LoadNodes(string folder, TreeNode parent)
        {
            if (Directory.Exists(folder))
            {
                try
                {
                    // If listing fails, the exception is swallowed, so that folder shows no
                    // children while the rest of the tree still loads.
                    string[] SubFolders = Directory.GetDirectories(folder);
                    foreach (string SubFolder in SubFolders)
                    {
                        TreeNode node = parent.Nodes.Add(Path.GetFileName(SubFolder));
                        LoadNodes(SubFolder, node);
                    }
                }
                catch (IOException)
                {
                }
                catch (System.UnauthorizedAccessException)
                {
                }
            }
        }

        private void NewFolder_Click(object sender, System.EventArgs e)
        {
            // Nothing happens unless the selected folder exists on disk and has a matching node in
            // the tree.
            if (Directory.Exists(fSelectedPath))
            {
                if (fTree.Nodes.Count > 0)
                {
                    string selected = fSelectedPath;
                    if (selected.ToLowerInvariant().StartsWith(fRoot.ToLowerInvariant()))
                    {
                        selected = selected.Substring(fRoot.Length).Trim(new char[] {'/', '\\'});
                    }
                    selected = Path.Combine(fTree.Nodes[0].Text, selected);

                    TreeNode node = FindNode(selected, fTree.Nodes);
                    if (null != node)
                    {
                        using (RenameDialog rn = new RenameDialog())
                        {
                            rn.Text = Properties.Resources.NewFolder;
                            rn.Value = Properties.Resources.NewFolder;
                            if (DialogResult.OK == rn.ShowDialog(this))
                            {
                                // The folder is created under the selected path using the name
                                // typed in the dialog. A name or folder the file system refuses
                                // is reported, and no node is added.
                                try
                                {
                                    string folder = Path.Combine(fSelectedPath, rn.Value);
                                    if (!Directory.Exists(folder))
                                    {
                                        Directory.CreateDirectory(folder);
                                        TreeNode newNode = node.Nodes.Add(rn.Value);
                                        // Selecting the new node raises Tree_AfterSelect, so
                                        // SelectedPath moves to the new folder.
                                        fTree.SelectedNode = newNode;
                                    }
                                    else
                                    {
                                        // If a folder of that name already exists, no node is added
                                        // and only the selected node is expanded.
                                        node.Expand();
                                    }
                                }
                                catch (System.Exception exception) when (exception is IOException || exception is System.UnauthorizedAccessException || exception is System.ArgumentException || exception is System.NotSupportedException)
                                {
                                    MessageBox.Show(this, exception.Message, rn.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseFolder));
            this.fTree = new System.Windows.Forms.TreeView();
            this.fImageList = new System.Windows.Forms.ImageList(this.components);
            this.fCancel = new System.Windows.Forms.Button();
            this.fOK = new System.Windows.Forms.Button();
            this.fNewFolder = new System.Windows.Forms.Button();
            this.fInstructions = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // fTree
            // 
            resources.ApplyResources(this.fTree, "fTree");
            this.tableLayoutPanel1.SetColumnSpan(this.fTree, 4);
            this.fTree.HideSelection = false;
            this.fTree.ImageList = this.fImageList;
            this.fTree.Name = "fTree";
            // 
            // fImageList
            // 
            this.fImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("fImageList.ImageStream")));
            this.fImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.fImageList.Images.SetKeyName(0, "folder.png");
            // 
            // fCancel
            // 
            resources.ApplyResources(this.fCancel, "fCancel");
            this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.fCancel.MinimumSize = new System.Drawing.Size(75, 0);
            this.fCancel.Name = "fCancel";
            this.fCancel.UseVisualStyleBackColor = true;
            // 
            // fOK
            // 
            resources.ApplyResources(this.fOK, "fOK");
            this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.fOK.MinimumSize = new System.Drawing.Size(75, 0);
            this.fOK.Name = "fOK";
            this.fOK.UseVisualStyleBackColor = true;
            // 
            // fNewFolder
            // 
            resources.ApplyResources(this.fNewFolder, "fNewFolder");
            this.fNewFolder.Name = "fNewFolder";
            this.fNewFolder.UseVisualStyleBackColor = true;
            this.fNewFolder.Click += new System.EventHandler(this.NewFolder_Click);
            // 
            // fInstructions
            // 
            resources.ApplyResources(this.fInstructions, "fInstructions");
            this.tableLayoutPanel1.SetColumnSpan(this.fInstructions, 4);
            this.fInstructions.Name = "fInstructions";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.fInstructions, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.fNewFolder, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.fTree, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.fCancel, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this.fOK, 2, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // ChooseFolder
            // 
            this.AcceptButton = this.fOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.fCancel;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChooseFolder";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
