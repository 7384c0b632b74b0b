/*
 * Abstract base for tree input states. Each subclass receives the tree at construction and must
 * handle key down, mouse down and mouse up, while MouseMove returns false unless overridden.
 */
using System.Windows.Forms;

namespace Garviria.OnCourse.Tree
{
	internal abstract class InputState
	{
		#region Fields

		private TreeViewAdv _tree;

		#endregion

		#region Properties

		public TreeViewAdv Tree
		{
			get { return _tree; }
		}

		#endregion

		#region Constructor

		public InputState(TreeViewAdv tree)
		{
			_tree = tree;
		}

		#endregion

		public abstract void KeyDown(KeyEventArgs args);
		public abstract void MouseDown(TreeNodeAdvMouseEventArgs args);
		public abstract void MouseUp(TreeNodeAdvMouseEventArgs args);
		public virtual bool MouseMove(MouseEventArgs args) { return false; }
	}
}
