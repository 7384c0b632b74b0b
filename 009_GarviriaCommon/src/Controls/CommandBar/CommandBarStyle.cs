/*
 * Declares whether a command bar acts as a main menu or a toolbar.
 */
using System.Drawing.Drawing2D;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Garviria.Common.Command;

namespace Garviria.Common.Controls.CommandBar{
	// Define our possible control types
	public enum CommandBarStyle
	{
		Menu,		// Is a main menu
		ToolBar,		// Is a toolstrip
	}
}
