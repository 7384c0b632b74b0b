/*
 * The search bar of a page: a tool strip holding the query combo box and the search split button
 * that runs it. The page hands it its navigation host, and the combo sends its searches there.
 */
using System;
using System.Windows.Forms;

namespace Garviria.OnCourse
{
	public class SearchToolStrip : ToolStrip
	{
		private SearchToolStripComboBox fComboBox;
		private SearchToolStripSplitButton fButton;

		public SearchToolStrip()
		{
			fComboBox = new SearchToolStripComboBox();
			fComboBox.Name = "fComboBox";
			fComboBox.AutoSize = false;
			fComboBox.Width = 300;
			fButton = new SearchToolStripSplitButton();
			fButton.Name = "fButton";
			fButton.ComboBox = fComboBox;
			Items.Add(fComboBox);
			Items.Add(fButton);
		}

		public SearchToolStripComboBox ComboBox
		{
			get { return fComboBox; }
		}

		public INavHost NavHost
		{
			get { return fComboBox.NavHost; }
			set { fComboBox.NavHost = value; }
		}
	}
}
