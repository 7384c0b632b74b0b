/*
 * Bundles what an in-place node editor needs: the node, the editor control, its owning node
 * control, bounds and drawing context.
 */
using System.Drawing;
using System.Windows.Forms;
using Garviria.OnCourse.Tree.NodeControls;

namespace Garviria.OnCourse.Tree
{
	/// <summary>
	/// As a struct it is copied on assignment; setting a property on a copy leaves the original
	/// unchanged.
	/// </summary>
	public struct EditorContext
	{
		private TreeNodeAdv _currentNode;
		private Control _editor;
		private NodeControl _owner;
		private Rectangle _bounds;
		private DrawContext _drawContext;

		public TreeNodeAdv CurrentNode
		{
			get { return _currentNode;}
			set { _currentNode = value;}
		}
		public Control Editor
		{
			get { return _editor; }
			set { _editor = value;}
		}
		public NodeControl Owner
		{
			get { return _owner; }
			set  { _owner = value;}
		}
		public Rectangle Bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}
		public DrawContext DrawContext
		{
			get { return _drawContext; }
			set { _drawContext = value; }
		}
	}
}
