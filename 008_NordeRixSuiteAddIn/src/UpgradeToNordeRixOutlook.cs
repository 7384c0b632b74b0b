/*
 * Tells a user of a single product what the full product adds and where to buy it; Enter Product
 * Key opens the licence dialog of the full product.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Licensing;
using NordeRixSuiteAddIn.Properties;

namespace NordeRixSuiteAddIn
{
    public class UpgradeToNordeRixOutlook : System.Windows.Forms.Form
    {
        private Label labelMessage;
        private Button buttonEnterKey;
        private Button buttonClose;

        public UpgradeToNordeRixOutlook()
        {
            labelMessage = new Label();
            buttonEnterKey = new Button();
            buttonClose = new Button();
            SuspendLayout();

            labelMessage.Location = new Point(12, 12);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(400, 80);
            // Format gives the product line, then two newlines (a blank line), then the purchase
            // message, the visit text and the address, each separated by a space.
            labelMessage.Text = String.Format("{0}{1}{1}{2} {3} {4}", Resources.QuadeLinNordeRixforMicrosoftOutlook, Environment.NewLine,
                Resources.LicenseFormPurchaseMessage, Resources.LicenseFormVisit, Resources.LicenseFormQuadeLinUrl);

            // The buttons sit at y 100, which is 8 below the label's bottom edge at 92. Close
            // spans 337 to 412, leaving a 12 margin in the client width of 424. Enter Product Key
            // ends at 329, 8 short of Close.
            buttonEnterKey.Location = new Point(214, 100);
            buttonEnterKey.Name = "buttonEnterKey";
            buttonEnterKey.Size = new Size(115, 23);
            buttonEnterKey.Text = Resources.EnterProductKeyMenuItemName;
            buttonEnterKey.Click += new EventHandler(buttonEnterKey_Click);
            // Close has DialogResult.Cancel and is also CancelButton, so clicking it or pressing
            // Escape closes the form. There is no AcceptButton.
            buttonClose.DialogResult = DialogResult.Cancel;
            buttonClose.Location = new Point(337, 100);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(75, 23);
            buttonClose.Text = Resources.Cancel;

            Controls.Add(labelMessage);
            Controls.Add(buttonEnterKey);
            Controls.Add(buttonClose);
            CancelButton = buttonClose;
            ClientSize = new Size(424, 135);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UpgradeToNordeRixOutlook";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.UpgradeToNordeRixOutlookMenuItemName;
            ResumeLayout(false);
        }

        /// <summary>
        /// This starts licensing for NordeRixOutlook, and the upgrade form stays open while and
        /// after it runs.
        /// </summary>
        private void buttonEnterKey_Click(object sender, EventArgs e)
        {
            LicenseHelper.DoLicensingForProduct(ProductHelper.Product.NordeRixOutlook);
        }
    }
}
