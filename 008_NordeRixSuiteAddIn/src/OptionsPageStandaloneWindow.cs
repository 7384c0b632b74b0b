/*
 * Shows the options page in a window of its own, for the toolbar and menu: OK applies the changes
 * and closes, Apply applies them and stays open, Cancel closes without applying.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NordeRixSuiteAddIn.Properties;

namespace NordeRixSuiteAddIn
{
    /// <summary>
    /// OptionsPageStandaloneWindow is a fixed-size, centred window holding the options page with
    /// OK, Cancel and Apply buttons laid out beneath it.
    /// </summary>
    public class OptionsPageStandaloneWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// The page is created once by the constructor. Both button handlers call Apply on it, and
        /// the OptionsPage property exposes the same instance.
        /// </summary>
        private OptionsPage m_optionsPage;
        private Button buttonOK;
        private Button buttonCancel;
        private Button buttonApply;

        public OptionsPageStandaloneWindow()
        {
            m_optionsPage = new OptionsPage(true);
            buttonOK = new Button();
            buttonCancel = new Button();
            buttonApply = new Button();
            // Layout stays suspended until ResumeLayout(false) at the end of the constructor, so
            // the controls are not laid out while they are being placed.
            SuspendLayout();

            m_optionsPage.Location = new Point(0, 0);
            m_optionsPage.Name = "optionsPage";

            buttonOK.Text = Resources.OK;
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.Click += new EventHandler(buttonOK_Click);
            buttonCancel.Text = Resources.Cancel;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            // DialogResult.Cancel makes this button close a modal window without calling Apply.
            // Because it is also CancelButton, Escape does the same.
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonApply.Text = "Apply";
            buttonApply.Name = "buttonApply";
            buttonApply.Size = new Size(75, 23);
            buttonApply.Click += new EventHandler(buttonApply_Click);

            // The page's Height and Width are read before it is added, so its own size decides the
            // layout. The buttons are 75 wide with gaps of 8: for a page width of 400, right is
            // 392, so Apply sits at x 317, Cancel at 234 and OK at 151.
            int top = m_optionsPage.Height + 8;
            int right = m_optionsPage.Width - 8;
            buttonApply.Location = new Point(right - 75, top);
            buttonCancel.Location = new Point(right - 158, top);
            buttonOK.Location = new Point(right - 241, top);

            Controls.Add(m_optionsPage);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Controls.Add(buttonApply);
            // Enter runs buttonOK_Click, which applies the changes and closes the window.
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            // The extra 31 is the button height of 23 plus a bottom margin of 8.
            ClientSize = new Size(m_optionsPage.Width, top + 31);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "OptionsPageStandaloneWindow";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.QuadeLinOptions;
            ResumeLayout(false);
        }

        /// <summary>
        /// The page the window shows.
        /// </summary>
        public OptionsPage OptionsPage
        {
            get { return m_optionsPage; }
        }

        /// <summary>
        /// Apply runs before DialogResult is set, so the caller sees OK only after the changes are
        /// in. Close also ends a window opened with Show.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            m_optionsPage.Apply();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The changes are applied and the window stays open. A later Cancel does not undo them.
        /// </summary>
        private void buttonApply_Click(object sender, EventArgs e)
        {
            m_optionsPage.Apply();
        }
    }
}
