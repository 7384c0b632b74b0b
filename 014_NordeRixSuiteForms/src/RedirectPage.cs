/*
 * Acts as a redirect page: its constructor switches to the start folder of the first licensed
 * product found, trying Course first, then SchoolCenter, otherwise YourPortal.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.Licensing;

using Garviria.Common;
using OLXLib;

namespace NordeRixSuiteForms
{
	/// <summary>
	/// Summary description for RedirectPage.
	/// </summary>
	public class RedirectPage : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public RedirectPage()
		{
			// The order sets priority: when both products are allowed, CoursePortal wins, since
			// each match returns at once.
			if (LicenseHelper.AllowProductToRun(NordeRixSuiteAddIn.HelperClasses.ProductHelper.Product.Course))
			{
				Connect.SwitchFolders(Connect.Folder.CoursePortal);
				return;
			}

			if (LicenseHelper.AllowProductToRun(NordeRixSuiteAddIn.HelperClasses.ProductHelper.Product.SchoolCenter))
			{
				Connect.SwitchFolders(Connect.Folder.SchoolCenterToday);
				return;
			}

			// Reached only when neither licensed product may run.
			Connect.SwitchFolders(Connect.Folder.YourPortal);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer container only on explicit disposal and only if it was
			// created.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion
	}
}
