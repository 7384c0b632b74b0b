/*
 * Declares the tab event delegate and three text directions.
 */
using System.Windows.Forms;

namespace Garviria.Common.Controls
{
	public delegate void TabEventHandler(object sender, TabEventArgs e);

	public enum TextDirection
	{
		LeftToRight,
		Horizontal = LeftToRight,
		TopToBottom,
		BottomToTop
	}
}
