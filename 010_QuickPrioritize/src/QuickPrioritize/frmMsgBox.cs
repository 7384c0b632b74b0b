/*
 * Asks whether the changes made in the quick prioritize window are to be saved. OK and Cancel set
 * OutlookClassLibraries.Constants.bSaveDialogueResult, which the caller reads once the dialog has
 * closed; ticking "Do not ask me again" with OK stores the choice through
 * OutLook.SaveQpSupressSetting, so later saves go ahead without this question.
 */
using System;
using System.Windows.Forms;
using OutlookClassLibraries;

namespace QuickPrioritize
{
	public partial class frmMsgBox : Form
	{
		public frmMsgBox()
		{
			InitializeComponent();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			Constants.bSaveDialogueResult = true;
			if (chkDoNotAsk.Checked)
			{
				OutLook.SaveQpSupressSetting(true);
			}
			this.Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Constants.bSaveDialogueResult = false;
			this.Close();
		}
	}
}
