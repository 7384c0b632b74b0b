/*
 * Asks, before a recurring appointment is removed from the week calendar, whether the change
 * applies to the one occurrence or to the whole series. ShowRecurrenceOptionDialog shows the
 * question for the appointment's subject and waits; afterwards DialogResult tells whether the user
 * went on (OK) or cancelled, and ApplyToTheSeries which choice was made.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WeeklyPlanning.WeeklyPlanningControls
{
    /// <summary>
    /// Occurrence-or-series choice for a recurring appointment, reused for each question.
    /// </summary>
    public class RecurranceOption : System.Windows.Forms.Form
    {
        #region Declarations
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.RadioButton rdoOccurrence;
        private System.Windows.Forms.RadioButton rdoSeries;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        #endregion

        #region Methods

        public RecurranceOption()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the user chose the whole series, false for the one occurrence.
        /// </summary>
        public bool ApplyToTheSeries
        {
            get { return rdoSeries.Checked; }
        }

        /// <summary>
        /// Asks about the appointment with the given subject, starting on the occurrence choice.
        /// bDelete words the question for a delete rather than an open.
        /// </summary>
        public void ShowRecurrenceOptionDialog(string strSubject, bool bDelete)
        {
            if (bDelete)
            {
                this.Text = "Confirm Delete";
                lblMessage.Text = "\"" + strSubject + "\" is a recurring appointment. Do you want to delete all occurrences of it or just this one?";
                rdoOccurrence.Text = "Delete this occurrence.";
                rdoSeries.Text = "Delete the series.";
            }
            else
            {
                this.Text = "Open Recurring Item";
                lblMessage.Text = "\"" + strSubject + "\" is a recurring appointment. Do you want to open only this occurrence or the series?";
                rdoOccurrence.Text = "Open this occurrence.";
                rdoSeries.Text = "Open the series.";
            }
            rdoOccurrence.Checked = true;
            this.ShowDialog();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.rdoOccurrence = new System.Windows.Forms.RadioButton();
            this.rdoSeries = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblMessage
            //
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(330, 44);
            //
            // rdoOccurrence
            //
            this.rdoOccurrence.Checked = true;
            this.rdoOccurrence.Location = new System.Drawing.Point(24, 60);
            this.rdoOccurrence.Name = "rdoOccurrence";
            this.rdoOccurrence.Size = new System.Drawing.Size(300, 20);
            this.rdoOccurrence.TabStop = true;
            //
            // rdoSeries
            //
            this.rdoSeries.Location = new System.Drawing.Point(24, 84);
            this.rdoSeries.Name = "rdoSeries";
            this.rdoSeries.Size = new System.Drawing.Size(300, 20);
            //
            // btnOK
            //
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(186, 116);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Text = "OK";
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(267, 116);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Cancel";
            //
            // RecurranceOption
            //
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(354, 151);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.rdoOccurrence);
            this.Controls.Add(this.rdoSeries);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecurranceOption";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
