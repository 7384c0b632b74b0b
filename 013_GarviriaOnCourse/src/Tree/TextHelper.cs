/*
 * Maps a Windows Forms horizontal alignment to the matching GDI+ string alignment used when
 * drawing text.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Garviria.OnCourse.Tree
{
    public static class TextHelper
    {
        public static StringAlignment TranslateAligment(HorizontalAlignment aligment)
        {
            if (aligment == HorizontalAlignment.Left) return StringAlignment.Near;
            else if (aligment == HorizontalAlignment.Right) return StringAlignment.Far;
            else return StringAlignment.Center;
        }
    }
}
