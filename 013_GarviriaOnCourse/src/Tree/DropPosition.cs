/*
 * Pairs a tree node with a position relative to it, as a mutable value type with plain accessors.
 */
namespace Garviria.OnCourse.Tree
{
	/// <summary>
	/// Represents node and relative position
	/// </summary>
	public struct DropPosition
	{
		private TreeNodeAdv _node;
		public TreeNodeAdv Node
		{
			get { return _node; }
			set { _node = value; }
		}

		private NodePosition _position;
		public NodePosition Position
		{
			get { return _position; }
			set { _position = value; }
		}
	}
}
