/*
 * The licence dialog of one product: it shows the days left in the trial (or that the trial is
 * over), how to buy a key, and a box to type the key into. OK closes it with DialogResult.OK and
 * the typed key is read through ProductKey; the other button continues the trial, or only cancels
 * once the trial is over.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Properties;

namespace NordeRixSuiteAddIn.Licensing
{
    public class LicenseForm : System.Windows.Forms.Form
    {
        private Label labelTrial;
        private Label labelPurchase;
        private Label labelKey;
        private TextBox textBoxKey;
        private Button btnOK;
        private Button btnCancel;

        public LicenseForm(ProductHelper.Product product, int trialDays)
        {
            InitializeComponent();

            this.Text = ProductHelper.GetProductName(product);
            if (trialDays == 0)
            {
                labelTrial.Text = String.Format(Resources.LicenseFormTrialExpiredMessage, ProductHelper.GetFullProductName(product));
                btnCancel.Text = Resources.Cancel;
            }
            else
            {
                labelTrial.Text = String.Format(Resources.LicenseFormTrialPeriodMessage, ProductHelper.GetFullProductName(product), trialDays);
                btnCancel.Text = Resources.ContinueTrial;
            }
            labelPurchase.Text = String.Join(Environment.NewLine, new string[]
            {
                Resources.LicenseFormPurchaseMessage,
                Resources.LicenseFormPurchaseMethods,
                Resources.LicenseFormOnlineOrdering + " " + Resources.LicenseFormVisit + " " + Resources.LicenseFormQuadeLinUrl,
                Resources.LicenseFormCall + " " + Resources.LicenseFormTollFreeAt + " " + Resources.LicenseForm800Number,
                Resources.LicenseFormInternationalCustomersAt + " " + Resources.LicenseForm801Number,
                Resources.LicenseFormLocateStore + " " + Resources.LicenseFormClick + " " + Resources.LicenseFormLocateStoreUrl,
            });
            labelKey.Text = String.Format(Resources.OldLicenseFormPleaseEnterKeyHere, ProductHelper.GetProductName(product));
            btnOK.Text = Resources.OK;
        }

        /// <summary>
        /// The typed key, without spaces and dashes, in upper case.
        /// </summary>
        public string ProductKey
        {
            get { return textBoxKey.Text.Replace("-", "").Replace(" ", "").ToUpper(); }
        }

        private void InitializeComponent()
        {
            this.labelTrial = new Label();
            this.labelPurchase = new Label();
            this.labelKey = new Label();
            this.textBoxKey = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.labelTrial.Location = new Point(12, 12);
            this.labelTrial.Name = "labelTrial";
            this.labelTrial.Size = new Size(420, 40);
            this.labelPurchase.Location = new Point(12, 56);
            this.labelPurchase.Name = "labelPurchase";
            this.labelPurchase.Size = new Size(420, 100);
            this.labelKey.Location = new Point(12, 162);
            this.labelKey.Name = "labelKey";
            this.labelKey.Size = new Size(420, 20);
            this.textBoxKey.Location = new Point(12, 186);
            this.textBoxKey.Name = "textBoxKey";
            this.textBoxKey.Size = new Size(420, 20);
            this.textBoxKey.TabIndex = 0;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(238, 220);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(90, 23);
            this.btnOK.TabIndex = 1;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(338, 220);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(94, 23);
            this.btnCancel.TabIndex = 2;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(444, 255);
            this.Controls.Add(this.labelTrial);
            this.Controls.Add(this.labelPurchase);
            this.Controls.Add(this.labelKey);
            this.Controls.Add(this.textBoxKey);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
