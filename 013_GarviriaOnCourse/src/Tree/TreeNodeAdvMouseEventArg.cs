/*
 * Carries hit-test data for mouse events in a tree view: the node and node control under the
 * pointer, the control's bounds, the location relative to the display rectangle, the modifier keys
 * and a Handled flag. NodeControlInfo is a read-only bundle of a control, its bounds relative to
 * the node, and the owning node.
 */
using System.Windows.Forms;
using System.Drawing;
using Garviria.OnCourse.Tree.NodeControls;

namespace Garviria.OnCourse.Tree
{
	public class TreeNodeAdvMouseEventArgs : MouseEventArgs
	{
		private TreeNodeAdv _node;
		/// <summary>
		/// Hovered node
		/// </summary>
		public TreeNodeAdv Node
		{
			get { return _node; }
			internal set { _node = value; }
		}

		private NodeControl _control;
		/// <summary>
		/// Hovered node control
		/// </summary>
		public NodeControl Control
		{
			get { return _control; }
			internal set { _control = value; }
		}

		private Point _viewLocation;
		/// <summary>
		/// Mouse location relative to top/left corner of <see cref="TreeViewAdv.DisplayRectangle"/>
		/// </summary>
		public Point ViewLocation
		{
			get { return _viewLocation; }
			internal set { _viewLocation = value; }
		}

		private Keys _modifierKeys;
		/// <summary>
		/// Indicates which modifier key(SHIFT, CTRL, ALT or None) is pressed
		/// </summary>
		public Keys ModifierKeys
		{
			get { return _modifierKeys; }
			internal set { _modifierKeys = value; }
		}

		/// <summary>
		/// Handled has the only public setter, so code outside the assembly can change this flag
		/// but not the hit-test data.
		/// </summary>
		private bool _handled;
		public bool Handled
		{
			get { return _handled; }
			set { _handled = value; }
		}

		private Rectangle _controlBounds;
		public Rectangle ControlBounds
		{
			get { return _controlBounds; }
			internal set { _controlBounds = value; }
		}

		#region Constructors

		/// <summary>
		/// Only button, clicks, position and wheel delta are copied. Node, Control, ViewLocation,
		/// ModifierKeys and ControlBounds keep their defaults until internal code sets them.
		/// </summary>
		public TreeNodeAdvMouseEventArgs(MouseEventArgs args)
			: base(args.Button, args.Clicks, args.X, args.Y, args.Delta)
		{
		}

		#endregion
	}

	public struct NodeControlInfo
	{
		private NodeControl _control;
		/// <summary>
		/// Node control itself or null
		/// </summary>
		public NodeControl Control
		{
			get { return _control; }
		}

		private Rectangle _bounds;
		/// <summary>
		/// Relative to the node bounds
		/// </summary>
		public Rectangle Bounds
		{
			get { return _bounds; }
		}

		private TreeNodeAdv _node;
		/// <summary>
		/// Control owner
		/// </summary>
		public TreeNodeAdv Node
		{
			get { return _node; }
		}

		public NodeControlInfo(NodeControl control, Rectangle bounds, TreeNodeAdv node)
		{
			_control = control;
			_bounds = bounds;
			_node = node;
		}

		/// <summary>
		/// Has a null control, a null node and Rectangle.Empty bounds, which are the same values as
		/// default(NodeControlInfo).
		/// </summary>
		public static readonly NodeControlInfo Empty = new NodeControlInfo(null, Rectangle.Empty, null);
	}
}
