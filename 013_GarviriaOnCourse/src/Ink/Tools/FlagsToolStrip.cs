/*
 * Builds one image button per flag in NoteSettings.Flags, each tagged with an ApplyFlagCommand
 * that is sent to the target last passed to Update. An optional trailing separator and "define
 * flags" button open a dialog; when it returns OK, the strip rebuilds and raises the shared
 * flags-changed event. The strip subscribes to that static event in its constructor and
 * unsubscribes in Dispose, so every listening strip rebuilds whenever flags change anywhere.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Garviria.OnCourse.Notes;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Properties;
using System.Drawing;

namespace Garviria.OnCourse.Ink.Tools {
    /// <summary>
    /// Summary description for FlagsToolStrip.
    /// </summary>
    public class FlagsToolStrip : ToolStrip, ICommandSource {
        public FlagsToolStrip() {
            InitializeComponent();
            I18N.LocalizeControl(this);

            // Items are filled from the current settings before the subscription starts.
            LoadFlags();
            NoteSettings.FlagsChanged += new EventHandler(NoteSettings_FlagsChanged);
        }

        private IContainer components = null;

        /// <summary>
        /// Set only by Update. Until then it is null, so flag clicks do nothing.
        /// </summary>
        private ICommandTarget fTarget = null;
        /// <summary>
        /// The define button this strip created, kept so its handler can be unhooked and the button
        /// disposed when it is removed or rebuilt.
        /// </summary>
        private ToolStripButton fDefineFlags = null;

        [DefaultValue(true)]
        public bool ShowDefineFlags {
            get { return fShowDefineFlags;  }
            set {
                if (fShowDefineFlags != value) {
                    fShowDefineFlags = value;

                    // Turning the option on appends the button only if the strip already has
                    // items. On an empty strip the flag is still stored, and the next LoadFlags
                    // adds the button.
                    if (value && Items.Count > 0) {
                        Items.Add(new ToolStripSeparator());
                        fDefineFlags = new ToolStripButton();
                        fDefineFlags.Text = Resources.DefineFlags;
                        fDefineFlags.Click += new EventHandler(DefineFlags_Click);
                        Items.Add(fDefineFlags);
                    }
                    else if(fDefineFlags != null) {
                        // This removes the first separator found, which is the one LoadFlags
                        // placed before the button. The loop breaks right after the removal, so
                        // the enumeration never continues over the changed collection.
                        foreach (ToolStripItem item in Items) {
                            if (item is ToolStripSeparator) {
                                Items.Remove(item);
                                break;
                            }
                        }
                        Items.Remove(fDefineFlags);
                        fDefineFlags.Click -= new EventHandler(DefineFlags_Click);
                        fDefineFlags.Dispose();
                        fDefineFlags = null;
                    }
                }
            }
        }

        /// <summary>
        /// This matches the DefaultValue attribute, so the designer writes the property only when
        /// it is false.
        /// </summary>
        bool fShowDefineFlags = true;

        void PerformDispose() {
            // A fresh delegate still unsubscribes, because delegates with the same target and
            // method compare equal.
            NoteSettings.FlagsChanged -= new EventHandler(NoteSettings_FlagsChanged);
        }

        void NoteSettings_FlagsChanged(object sender, EventArgs e) {
            LoadFlags();
        }

        private void LoadFlags() {
            ToolStripItem[] oldItems = new ToolStripItem[Items.Count];
            Items.CopyTo(oldItems, 0);
            Items.Clear();
            foreach (ToolStripItem oldItem in oldItems) {
                if (oldItem.Tag is Command) {
                    Image oldImage = oldItem.Image;
                    oldItem.Dispose();
                    if (oldImage != null) {
                        oldImage.Dispose();
                    }
                }
            }

            // The define button is rebuilt below, so the old one is unhooked and disposed here.
            if(fDefineFlags != null) {
                fDefineFlags.Click -= new EventHandler(DefineFlags_Click);
                fDefineFlags.Dispose();
                fDefineFlags = null;
            }

            // GetThumbnailImage requires an abort delegate; this one always returns false.
            Image.GetThumbnailImageAbort cb = new Image.GetThumbnailImageAbort(ThumbnailCallback);
            foreach (Flag flag in NoteSettings.Flags) {
                // Each flag shows only a 16x16 thumbnail of its icon. Its Tag holds the command
                // that Flag_Click sends and that Update tests.
                ToolStripItem item = Items.Add(flag.TypeName, 
                    FlagImages.GetImage(flag.IconIndex).GetThumbnailImage(16, 16, cb, IntPtr.Zero), 
                    new EventHandler(Flag_Click));

                item.DisplayStyle = ToolStripItemDisplayStyle.Image;
                item.Tag = new ApplyFlagCommand(flag);
            }

            if (fShowDefineFlags) {
                Items.Add(new ToolStripSeparator());
                fDefineFlags = new ToolStripButton();
                fDefineFlags.Text = Resources.DefineFlags;
                fDefineFlags.Click += new EventHandler(DefineFlags_Click);
                Items.Add(fDefineFlags);
            }
        }

        void Flag_Click(object sender, EventArgs e) {
            // The Tag test skips the separator and the define button, which have no command.
            if((sender as ToolStripItem).Tag is Command && 
                fTarget != null) {
                fTarget.ExecuteCommand((sender as ToolStripItem).Tag as Command);
            }
        }

        void DefineFlags_Click(object sender, EventArgs e) {
            // If the dialog returns OK, this strip reloads, and raising the event then reaches
            // every listener, including this strip's own handler, which reloads again. Cancel
            // changes nothing here.
            using (DefineFlags dlg = new DefineFlags()) {
                dlg.Flags = NoteSettings.Flags;
                if (DialogResult.OK == dlg.ShowDialog(this)) {
                    LoadFlags();
                    NoteSettings.OnFlagsChanged();
                }
            }
        }

        bool ThumbnailCallback() {
            return false;
        }

        #region ICommandSource Members

        /// <summary>
        /// The target is stored for later clicks. Each command item is enabled only when a target
        /// exists and reports the command available. With a null target, every flag button is
        /// disabled, while the define button stays as it was.
        /// </summary>
        public void Update(ICommandTarget target) {
            fTarget = target;
            foreach (ToolStripItem item in Items) {
                if (item.Tag is Command) {
                    item.Enabled = fTarget != null && fTarget.GetCommandStatus(item.Tag as Command);
                }
            }
        }

        #endregion

        #region Code generated by VS.NET

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            // This runs whether or not disposing is true, so the static event handler is always
            // removed.
            PerformDispose();
            
            base.Dispose(disposing);
        }

        void InitializeComponent() {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
