/*
 * Lets the user edit a list of flags on a working copy and keeps the changes only on OK. The Load
 * handler copies each flag from the caller's Flags into fModifiedFlags. Add, Modify and Delete
 * change only that copy, using the ModifyFlag dialog where needed, and then rebuild the list view
 * from it. OK_Clicked empties the caller's collection and refills it from the copy, so the same
 * Flags object the caller holds sees the result, while Cancel leaves it untouched. Flags must be
 * set before ShowDialog, because the copy is taken when the form loads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garviria.OnCourse.Ink;
using System.Drawing;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Dialogs
{
    /// <summary>
    /// Dialog to allow the user to define the list of flags for an OnCourse 5 ink
    /// document. Call Flags to get or set the list after ShowDialog. If the user
    /// cancels the operation, Flags will remain unchanged.
    /// </summary>
    public class DefineFlags : Form
    {
        /// <summary>
        /// The caller's collection. On OK its contents are replaced, but the reference stays the
        /// same.
        /// </summary>
        private Flags fOriginalFlags;
        private System.Windows.Forms.Button fCancel;
        private System.Windows.Forms.Button fOK;
        private System.Windows.Forms.ListView fListView;
        private System.Windows.Forms.Button fAdd;
        private System.Windows.Forms.Button fModify;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button fDelete;
        /// <summary>
        /// The working copy, built in DefineFlags_Load. It is null until the form has loaded, so
        /// the button handlers depend on Load having run.
        /// </summary>
        private Flags fModifiedFlags;
        private ColorCollection fColors;

        /// <summary>
        /// Constructor
        /// </summary>
        public DefineFlags()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
            I18N.LocalizeControl(this);
            fColors = new ColorCollection();
            fOriginalFlags = Flags.StandardFlags;
        }

        /// <summary>
        /// The flags to be edited. This will be unchanged if the dialog is canceled.
        /// </summary>
        public Flags Flags
        {
            get { return fOriginalFlags; }
            set { fOriginalFlags = value; }
        }

        /// <summary>
        /// The common color palette to associate with any changed or newly
        /// added flag.
        /// </summary>
        public ColorCollection Colors
        {
            get { return fColors; }
            set { fColors = value; }
        }

        /// <summary>
        /// Initializes the component. This method is called from the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineFlags));
            this.fCancel = new System.Windows.Forms.Button();
            this.fOK = new System.Windows.Forms.Button();
            this.fListView = new System.Windows.Forms.ListView();
            this.fAdd = new System.Windows.Forms.Button();
            this.fModify = new System.Windows.Forms.Button();
            this.fDelete = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // fCancel
            // 
            resources.ApplyResources(this.fCancel, "fCancel");
            this.fCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.fCancel.Name = "fCancel";
            // 
            // fOK
            // 
            resources.ApplyResources(this.fOK, "fOK");
            this.fOK.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.fOK.Name = "fOK";
            this.fOK.Click += new System.EventHandler(this.OK_Clicked);
            // 
            // fListView
            // 
            resources.ApplyResources(this.fListView, "fListView");
            this.fListView.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
            this.tableLayoutPanel1.SetColumnSpan(this.fListView, 3);
            this.fListView.FullRowSelect = true;
            this.fListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.fListView.MultiSelect = false;
            this.fListView.Name = "fListView";
            this.fListView.UseCompatibleStateImageBehavior = false;
            this.fListView.View = System.Windows.Forms.View.Details;
            this.fListView.SelectedIndexChanged += new System.EventHandler(this.SelectedIndex_Changed);
            // 
            // fAdd
            // 
            resources.ApplyResources(this.fAdd, "fAdd");
            this.fAdd.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fAdd.Name = "fAdd";
            this.fAdd.Click += new System.EventHandler(this.Add_Clicked);
            // 
            // fModify
            // 
            resources.ApplyResources(this.fModify, "fModify");
            this.fModify.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fModify.Name = "fModify";
            this.fModify.Click += new System.EventHandler(this.Modify_Clicked);
            // 
            // fDelete
            // 
            resources.ApplyResources(this.fDelete, "fDelete");
            this.fDelete.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.fDelete.Name = "fDelete";
            this.fDelete.Click += new System.EventHandler(this.Delete_Clicked);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.fListView, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.fCancel, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.fDelete, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.fOK, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.fAdd, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.fModify, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // DefineFlags
            // 
            this.AcceptButton = this.fOK;
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.CancelButton = this.fCancel;
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DefineFlags";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.DefineFlags_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void Add_Clicked(object sender, System.EventArgs e)
        {
            // The new flag joins the working copy only if the edit dialog returns OK, so
            // cancelling an Add leaves no trace.
            Flag flag = new Flag(Resources.Untitled, 10, 10, false, Color.Empty, Color.Empty);
            using (ModifyFlag dialog = new ModifyFlag())
            {
                dialog.Flag = flag;
                dialog.Colors = Colors;
                dialog.Text = Resources.AddFlag;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    fModifiedFlags.Add(flag);
                    ReloadList();
                }
            }
        }

        private void Modify_Clicked(object sender, System.EventArgs e)
        {
            bool modified = false;
            // MultiSelect is off, so this runs at most once. The dialog edits the copied flag held
            // in the item's Tag directly.
            foreach (ListViewItem item in fListView.SelectedItems)
            {
                using (ModifyFlag dialog = new ModifyFlag())
                {
                    dialog.Colors = Colors;
                    dialog.Flag = item.Tag as Flag;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        modified = true;
                    }
                }
            }
            // Reload only when an edit was accepted, so the item's text, colours and icon show the
            // change.
            if (modified)
            {
                ReloadList();
            }
        }

        private void Delete_Clicked(object sender, System.EventArgs e)
        {
            foreach (ListViewItem item in fListView.SelectedItems)
            {
                // Removal is by the Tag reference, which is the same object stored in
                // fModifiedFlags.
                fModifiedFlags.Remove(item.Tag as Flag);
            }
            ReloadList();
        }

        private void SelectedIndex_Changed(object sender, System.EventArgs e)
        {
            if (fListView.SelectedItems.Count > 0)
            {
                fDelete.Enabled = true;
                fModify.Enabled = true;
            }
            else
            {
                fDelete.Enabled = false;
                fModify.Enabled = false;
            }
        }

        private void DefineFlags_Load(object sender, System.EventArgs e)
        {
            fListView.Columns.Add(Resources.ColumnName, 200, HorizontalAlignment.Left);
            fModifiedFlags = new Flags();
            foreach (Flag flag in fOriginalFlags)
            {
                // Each flag is copied with the Flag copy constructor, so edits made before a
                // Cancel never reach the caller's flags.
                fModifiedFlags.Add(new Flag(flag));
            }
            ReloadList();
            // Called once by hand so Modify and Delete start disabled while nothing is selected.
            SelectedIndex_Changed(sender, e);
        }

        private void ReloadList()
        {
            fListView.Items.Clear();
            // A fresh image list is built on each reload so that image i belongs to the i-th flag.
            // The count variable keeps each item's image index equal to its position.
            ImageList images = new ImageList();
            int count = 0;
            foreach (Flag flag in fModifiedFlags)
            {
                images.Images.Add(FlagImages.GetImage(flag.IconIndex));
                ListViewItem item = new ListViewItem(new string[] { flag.TypeName }, count++, flag.ForeColor, flag.BackColor, this.Font);
                item.Tag = flag;
                // Flags with icon index 80 keep their slot in the image list, so later indexes
                // stay aligned, but they show no image.
                if (flag.IconIndex == 80)
                {
                    item.ImageIndex = -1;
                }
                fListView.Items.Add(item);
            }
            ImageList oldImages = fListView.SmallImageList;
            fListView.SmallImageList = images;
            if (oldImages != null)
            {
                oldImages.Dispose();
            }
        }

        private void OK_Clicked(object sender, System.EventArgs e)
        {
            // Clearing and refilling keeps the caller's Flags instance, so every holder of that
            // reference sees the new list. The flags added are the working copies.
            fOriginalFlags.Clear();
            foreach (Flag flag in fModifiedFlags)
            {
                fOriginalFlags.Add(flag);
            }
        }
    }
}
