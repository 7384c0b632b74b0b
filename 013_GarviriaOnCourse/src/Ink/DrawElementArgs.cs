/*
 * Carries everything a DrawElement.Draw call needs in one object: the target Graphics, the area
 * being repainted, the current selection with its highlight color, and whether flag icons are
 * painted. Every member is a plain get/set value, so one instance can be adjusted between calls.
 */
using System.Drawing;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// DrawElementArgs packages the parameters that
    /// affect the process of drawing a DrawElement
    /// object.
    /// </summary>
    public class DrawElementArgs
    {
        private System.Drawing.Graphics fGraphics;
        private System.Drawing.Rectangle fClipRectangle;
        private Selection fSelection;
        private Color fHighlightElementColor;
        /// <summary>
        /// Flags are drawn unless a caller turns this off; neither constructor sets it.
        /// </summary>
        private bool fDrawFlags = true;

        /// <summary>
        /// Shorthand for drawing with no selection and the default highlight color.
        /// </summary>
        public DrawElementArgs(System.Drawing.Graphics graphics,
            System.Drawing.Rectangle clipRectangle) : this(graphics, 
            clipRectangle, null, Color.FromArgb(189, 208, 220))
        {
        }
        public DrawElementArgs(System.Drawing.Graphics graphics, 
            System.Drawing.Rectangle clipRectangle,
            Selection selection,
            Color highlightElementColor)
        {
            fGraphics = graphics;
            fClipRectangle = clipRectangle;
            fSelection = selection;
            fHighlightElementColor = highlightElementColor;
        }
        
        public System.Drawing.Graphics Graphics
        {
            get { return fGraphics; }
            set { fGraphics = value; }
        }
        public System.Drawing.Rectangle ClipRectangle
        {
            get { return fClipRectangle; }
            set { fClipRectangle = value; }
        }
        public Selection Selection
        {
            get { return fSelection; }
            set { fSelection = value; }
        }
        public Color HighlightElementColor
        {
            get { return fHighlightElementColor; }
            set { fHighlightElementColor = value; }
        }
        public bool DrawFlags
        {
            get { return fDrawFlags; }
            set { fDrawFlags = value; }
        }
    }
}
