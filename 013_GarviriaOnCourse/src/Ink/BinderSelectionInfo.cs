/*
 * Pairs a selection's text with the rectangles it covers, exactly as they were passed in.
 */
using System.Drawing;

namespace Garviria.OnCourse.Ink
{
	public struct BinderSelectionInfo
	{
		public string Text;
		public Rectangle[] Rectangles;

		public BinderSelectionInfo(string text, Rectangle[] rectangles)
		{
			Text = text;
			Rectangles = rectangles;
		}
	}
}
