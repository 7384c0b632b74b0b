/*
 * Provides a toolbar button that, when clicked, sends the browser a highlight command built from
 * the words in the search combo box. The button is wired to a TabbedBrowser and a
 * SearchToolStripComboBox through two properties, each of which unhooks the previous object's
 * event before hooking the new one. On click, the combo text is split into terms, each term gets a
 * color, and the browser runs one HighlightHitsCommand. The Image and Text overrides ignore the
 * value passed in, so the button always shows the highlighter image with no caption.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;


using System.Drawing;
using Garviria.OnCourse.Notes;

namespace Garviria.OnCourse {
    public class SearchHighlightToolStripButton : ToolStripButton {
        TabbedBrowser fBrowser = null;
        SearchToolStripComboBox fCombo = null;
        private System.ComponentModel.IContainer components = null;
        public SearchHighlightToolStripButton() {
            this.InitializeComponent();
            // These assignments go through the overrides below, so they load the highlighter image
            // and set an empty caption, whatever value is given.
            this.Image = null;
            this.Text = null;
            this.Checked = false;
        }

        /// <summary>
        /// Called from Dispose, so that neither the browser nor the combo keeps an event
        /// subscription pointing back at this button.
        /// </summary>
        void Disposer() {
            DisposeBrowser();
            DisposeCombo();
        }

        void DisposeBrowser() {
            if (fBrowser != null) {
                fBrowser.LocationUriChanged -= new EventHandler(Browser_LocationUriChanged);
                fBrowser = null;
            }
        }
        void DisposeCombo() {
            if (fCombo != null) {
                fCombo.TextChanged -= new EventHandler(Combo_TextChanged);
                fCombo = null;
            }
        }

        [DefaultValue(null)]
        public TabbedBrowser TabbedBrowser {
            set {
                // Unhooking first means reassigning the same browser does not subscribe twice, and
                // a replaced browser no longer holds this button.
                DisposeBrowser();
                fBrowser = value;
                if (fBrowser != null) {
                    fBrowser.LocationUriChanged += new EventHandler(Browser_LocationUriChanged);
                }
            }
            get {
                return fBrowser;
            }
        }

        [DefaultValue(null)]
        public SearchToolStripComboBox ComboBox {
            set {
                DisposeCombo();
                fCombo = value;
                if (fCombo != null) {
                    fCombo.TextChanged += new EventHandler(Combo_TextChanged);
                }
            }
            get {
                return fCombo;
            }
        }

        public override System.Drawing.Image Image { 
            set {
                base.Image = Garviria.OnCourse.Properties.Resources.highlighter;
            }
            get {
                return base.Image;
            }
        }

        public override string Text {
            set {
                base.Text = string.Empty;
            }
            get {
                return base.Text;
            }
        }


        protected override void OnCheckedChanged(EventArgs e) {
            base.OnCheckedChanged(e);
        }

        void Browser_LocationUriChanged(object sender, EventArgs e) {
        }

        void Combo_TextChanged(object sender, EventArgs e) {
        }

        protected override void OnClick(EventArgs e) {
            base.OnClick(e);
            HighlightCurrentTab();
        }

        private void HighlightCurrentTab() {
            if (fBrowser != null) {
                if (fCombo != null) {
                    List<HighlightHit> hits = new List<HighlightHit>();

                    // Splitting on a single space leaves empty entries for repeated spaces. Blank
                    // text gives one empty entry, so the command carries no hits.
                    string[] searchTermList = fCombo.Text.Trim().Split(" ".ToCharArray());
                    Color[] colors = new Color[] {
                        Garviria.OnCourse.Notes.NoteSettings.ColorCollection[8],
                        Garviria.OnCourse.Notes.NoteSettings.ColorCollection[9],
                        Garviria.OnCourse.Notes.NoteSettings.ColorCollection[10],
                        Garviria.OnCourse.Notes.NoteSettings.ColorCollection[11]
                    };
                    // This counter advances only for kept terms. For "a b context:x c", a gets
                    // colors[0], b gets colors[1] and c gets colors[2]. A fifth kept term wraps to
                    // colors[0].
                    int i = 0;
                    foreach (string term in searchTermList) {
                        if (term.Length > 0 && !term.StartsWith("context:")) {
                            HighlightHit hit = new HighlightHit(term, colors[i++ % colors.Length]);
                            hits.Add(hit);
                        }
                    }
                    fBrowser.ExecuteCommand(new HighlightHitsCommand(hits.ToArray()));
                }
                else {
                    // With no combo set, the browser still gets a command, but it holds an empty
                    // hit array.
                    fBrowser.ExecuteCommand(new HighlightHitsCommand(new HighlightHit[0]));
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // This runs whether or not disposing is true, so event handlers are detached even on
            // the finalizer path.
            this.Disposer();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
    }
}
