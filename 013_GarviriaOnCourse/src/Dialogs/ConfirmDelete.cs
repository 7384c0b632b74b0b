/*
 * Asks before something is deleted: one named item, or a number of items. Yes confirms.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse.Dialogs
{
	/// <summary>
	/// Yes is the default button, so Enter confirms; any answer but Yes returns false.
	/// </summary>
	public static class ConfirmDelete
	{
		/// <summary>
		/// Formats the name into the ConfirmDeleteName resource text under the current culture,
		/// then asks; the result is true only when Yes is chosen.
		/// </summary>
		public static bool Confirm(IWin32Window owner, string name)
		{
			return Ask(owner, string.Format(CultureInfo.CurrentCulture, Resources.ConfirmDeleteName, name));
		}

		/// <summary>
		/// Works like the name overload, but formats the count into the ConfirmDeleteCount text.
		/// </summary>
		public static bool Confirm(IWin32Window owner, int count)
		{
			return Ask(owner, string.Format(CultureInfo.CurrentCulture, Resources.ConfirmDeleteCount, count));
		}

		private static bool Ask(IWin32Window owner, string text)
		{
			// The caption is the application's product name.
			return MessageBox.Show(owner, text, Application.ProductName, MessageBoxButtons.YesNo,
				MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
		}
	}
}
