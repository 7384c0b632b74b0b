/*
 * Draws a per-node image in a tree column by reading the value bound to the node as an Image. A
 * node without an image takes no space and draws nothing.
 */
using System.Drawing;

namespace Garviria.OnCourse.Tree.NodeControls
{
	public class NodeIcon : BindableControl
	{

		#region Overrides

        public override Size MeasureSize(TreeNodeAdv node, DrawContext context)
        {
            Image image = GetIcon(node);
            if (image != null)
                return image.Size;
            else
                return Size.Empty;
        }
        public override void Draw(TreeNodeAdv node, DrawContext context)
        {
            Image image = GetIcon(node);
            if (image != null)
            {
                Rectangle bounds = GetBounds(node, context);
                // The image is drawn at its natural size at the top-left corner of the bounds.
                context.Graphics.DrawImage(image, bounds.Location);
            }
        }

		#endregion

        protected virtual Image GetIcon(TreeNodeAdv node)
        {
            return GetValue(node) as Image;
        }
	}
}
