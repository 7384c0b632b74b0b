/*
 * The About box: the suite's name and version and, for each installed product, its licence state
 * (licensed, days left in the trial, or trial over).
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Licensing;
using NordeRixSuiteAddIn.Properties;

namespace NordeRixSuiteAddIn
{
    public class AboutBox : System.Windows.Forms.Form
    {
        private Label labelProduct;
        private Label labelLicenses;
        private Button buttonOK;

        public AboutBox()
        {
            labelProduct = new Label();
            labelLicenses = new Label();
            buttonOK = new Button();
            SuspendLayout();

            labelProduct.Location = new Point(12, 12);
            labelProduct.Name = "labelProduct";
            labelProduct.Size = new Size(360, 36);
            // The version shown is that of the executing assembly, i.e. the add-in.
            labelProduct.Text = String.Format("{0}{1}Version {2}", Resources.QuadeLinNordeRixforMicrosoftOutlook, Environment.NewLine, Assembly.GetExecutingAssembly().GetName().Version);

            StringBuilder licenses = new StringBuilder();
            // Products that are not installed are left out, so with none installed the licence
            // label is empty.
            foreach (ProductHelper.Product product in ProductHelper.ProductList)
            {
                if (!ProductHelper.IsInstalled(product))
                {
                    continue;
                }
                LicenseStatus status = LicenseHelper.GetLicenseStatus(product);
                string state;
                // ShowDialog is read as a trial still running; any status other than Licensed and
                // ShowDialog is shown as expired.
                if (status == LicenseStatus.Licensed)
                {
                    state = "Licensed";
                }
                else if (status == LicenseStatus.ShowDialog)
                {
                    state = String.Format("Trial, {0} days left", LicenseHelper.GetDaysLeftInTrial(product));
                }
                else
                {
                    state = "Trial expired";
                }
                // AppendLine puts each product on its own line; the label is fixed at 60 pixels
                // high, so the text is clipped when there are more lines than fit.
                licenses.AppendLine(String.Format("{0}: {1}", ProductHelper.GetProductName(product), state));
            }
            labelLicenses.Location = new Point(12, 56);
            labelLicenses.Name = "labelLicenses";
            labelLicenses.Size = new Size(360, 60);
            labelLicenses.Text = licenses.ToString();

            // Clicking OK closes the form with DialogResult.OK when it is shown with ShowDialog.
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(297, 124);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = Resources.OK;

            Controls.Add(labelProduct);
            Controls.Add(labelLicenses);
            Controls.Add(buttonOK);
            // The same button serves as both accept and cancel, so Enter and Esc both close the
            // box with the OK result.
            AcceptButton = buttonOK;
            CancelButton = buttonOK;
            ClientSize = new Size(384, 159);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutBox";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.AboutMenuItemName;
            // false skips an immediate layout pass; the controls already have fixed positions.
            ResumeLayout(false);
        }
    }
}
