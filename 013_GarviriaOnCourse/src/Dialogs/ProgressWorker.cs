/*
 * A modal progress dialog that runs a caller-supplied DoWork handler on a BackgroundWorker. Set
 * Worker, and optionally Argument, Infinite, AllowCancel and StatusText, before showing the
 * dialog. OnShown starts the worker and then pumps messages until the completed handler sets
 * fComplete; it then closes with OK, Cancel, or Abort if the work handler threw. The work handler
 * reports through ReportProgress, which updates the bar and, for string user states, the status
 * label.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace Garviria.OnCourse.Dialogs
{
    public partial class ProgressWorker : Form
    {
        private BackgroundWorker fWorker = null;
        private DoWorkEventHandler fWorkerProc = null;
        /// <summary>
        /// Only the completed handler sets this; the wait loop in OnShown watches it.
        /// </summary>
        private bool fComplete = false;
        private Exception fError = null;
        private bool fCancelled = false;
        private object fArgument = null;
        private bool fAllowCancel = true;

        public ProgressWorker()
        {
            InitializeComponent();
            I18N.LocalizeControl(this);
        }

        [DefaultValue(null)]
        public object Argument
        {
            get { return fArgument; }
            set { fArgument = value; }
        }

        [DefaultValue(null)]
        public DoWorkEventHandler Worker
        {
            get { return fWorkerProc; }
            set { fWorkerProc = value; }
        }

        [DefaultValue(false)]
        public bool Infinite
        {
            get { return (fProgress.Style == System.Windows.Forms.ProgressBarStyle.Marquee); }
            // Marquee animates without a value, for work of unknown length. Blocks shows the
            // percentages passed to ReportProgress.
            set { fProgress.Style = (value ? System.Windows.Forms.ProgressBarStyle.Marquee : System.Windows.Forms.ProgressBarStyle.Blocks); }
        }

        [DefaultValue(true)]
        public bool AllowCancel
        {
            get { return fAllowCancel; }
            set
            {
                if (fAllowCancel != value)
                {
                    fAllowCancel = value;
                }
            }
        }

        [DefaultValue("Working...")]
        public String StatusText
        {
            get { return fStatus.Text; }
            set { fStatus.Text = value; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (fWorkerProc == null)
            {
                throw new ArgumentException("Must set the Worker property before showing this dialog");
            }

            if (!fAllowCancel)
            {
                fCancel.Visible = false;
                // Hiding Cancel also shrinks the dialog so it ends 10 pixels below the bar. For
                // example, a bar at Y 40 that is 23 high gives a client height of 73.
                this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, fProgress.Location.Y + fProgress.Height + 10);
            }

            using (fWorker = new BackgroundWorker())
            {
                fWorker.WorkerReportsProgress = true;
                // If cancellation is unsupported, CancelAsync would throw
                // InvalidOperationException; hiding the button keeps it from being called.
                fWorker.WorkerSupportsCancellation = AllowCancel;
                fWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                fWorker.ProgressChanged += Worker_ProgressChanged;
                fWorker.DoWork += fWorkerProc;
                // The worker clears a cancellation request when the work completes, so the request
                // is kept in the result here; the work may also make it itself (CancelAsync).
                fWorker.DoWork += delegate(object worker, DoWorkEventArgs work) { work.Cancel |= fWorker.CancellationPending; };

                fWorker.RunWorkerAsync(fArgument);

                // Application.DoEvents keeps the dialog painting and lets ProgressChanged,
                // RunWorkerCompleted and the Cancel click run on this thread. The 100 ms sleep
                // limits the polling rate.
                while (!fComplete)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }

                // Unless the work threw, Cancel is reported whenever cancellation was requested,
                // even if the work had also finished.
                this.DialogResult = (fError != null ? DialogResult.Abort : (fCancelled ? DialogResult.Cancel : DialogResult.OK));
                Close();
            }
        }

        /*******************************************************************
         * PRIVATE EVENTS
        *******************************************************************/

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressBar rejects values outside its Minimum..Maximum range, 0..100 by default,
            // with ArgumentOutOfRangeException.
            fProgress.Value = e.ProgressPercentage;
            if (e.UserState is string)
            {
                fStatus.Text = e.UserState.ToString();
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            fError = e.Error;
            fCancelled = e.Cancelled;
            fComplete = true;
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            if (fWorker != null)
            {
                fWorker.CancelAsync();
            }
        }
    }
}
