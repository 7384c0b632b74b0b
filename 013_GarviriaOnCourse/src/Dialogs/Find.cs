/*
 * A top-most find dialog that does no searching itself. Pressing Find Next raises FindNext, and
 * the handler reads FindWhat, Down and MatchCase back from the dialog; Cancel only closes the
 * form.
 */
using System;
using System.Windows.Forms;

namespace Garviria.OnCourse.Dialogs
{
    public partial class Find : Form
    {
        public Find()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
        }

        public string FindWhat
        {
            get { return fFindText.Text; }
            // The Find Next button is enabled only for non-empty text. A null value is not
            // accepted, since its Length is read.
            set 
            { 
                fFindText.Text = value;
                fFindNext.Enabled = value.Length > 0;
            }
        }

        public bool Down
        {
            get { return fSearchDown.Checked; }
            // Both radio buttons sit in the same panel, so checking one clears the other.
            set { if (value) fSearchDown.Checked = true; else fSearchUp.Checked = true; }
        }

        public bool MatchCase
        {
            get { return fMatchCase.Checked; }
            set { fMatchCase.Checked = value; }
        }

        public event EventHandler FindNext;
        protected virtual void OnFindNext(EventArgs e)
        {
            if (FindNext != null)
            {
                FindNext(this, e);
            }
        }

        /// <summary>
        /// Load runs on first display, so it defaults the direction to down unless up was chosen
        /// before then.
        /// </summary>
        private void Find_Load(object sender, EventArgs e)
        {
            if (!fSearchUp.Checked) fSearchDown.Checked = true;
        }

        private void fFindNext_Click(object sender, EventArgs e)
        {
            OnFindNext(new EventArgs());
        }

        private void fCancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void fFindText_TextChanged(object sender, EventArgs e)
        {
            fFindNext.Enabled = fFindText.Text.Length > 0;
        }
    }
}
