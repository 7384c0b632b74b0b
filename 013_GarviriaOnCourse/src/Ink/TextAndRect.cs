/*
 * Immutable pair of a string and a rectangle, both fixed at construction.
 */
using System.Drawing;

namespace Garviria.OnCourse.Ink
{
	// used for emf serialization
	internal struct TextAndRect
	{
		public TextAndRect(string text, Rectangle rect)
		{
			Text = text;
			Rect = rect;
		}

		public readonly string Text;
		public readonly Rectangle Rect;
	}
}
