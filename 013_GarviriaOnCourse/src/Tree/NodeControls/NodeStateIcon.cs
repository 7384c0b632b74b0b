/*
 * Chooses a tree node's icon: an icon from the base class wins, otherwise a leaf, open-folder or
 * closed-folder image.
 */
using System.Drawing;

namespace Garviria.OnCourse.Tree.NodeControls
{
    public class NodeStateIcon : NodeIcon
	{
		private Image _leaf;
		private Image _opened;
		private Image _closed;

		public NodeStateIcon()
		{
            _leaf = MakeTransparent(Garviria.OnCourse.Properties.Resources.Leaf);
            _opened = MakeTransparent(Garviria.OnCourse.Properties.Resources.Folder);
            _closed = MakeTransparent(Garviria.OnCourse.Properties.Resources.FolderClosed);
		}

        /// <summary>
        /// Makes the top-left pixel's colour transparent across the bitmap in place and returns the
        /// same bitmap.
        /// </summary>
        private static Image MakeTransparent(Bitmap bitmap)
        {
            bitmap.MakeTransparent(bitmap.GetPixel(0, 0));
            return bitmap;
        }

		/// <summary>
		/// Any non-leaf node that is not both expandable and expanded gets the closed folder.
		/// </summary>
		protected override Image GetIcon(TreeNodeAdv node)
		{
			Image img = base.GetIcon(node);
			if (img != null)
				return img;
			else if (node.IsLeaf)
				return _leaf;
			else if (node.CanExpand && node.IsExpanded)
				return _opened;
			else
				return _closed;
		}

	}
}
