/*
 * Stand-in for the parts of the vendored tree-view-with-columns control that this fragment of it
 * names but does not hold: the node, the node-control base and the cancel arguments that the
 * interfaces of OnCourse.cs use. Nothing in the application creates a tree of this kind; the rest
 * of the fragment stays out of the build (see README).
 */
using System;
using System.ComponentModel;

namespace Garviria.OnCourse.Tree
{
	public class TreeNodeAdv
	{
		private object _tag;

		public TreeNodeAdv(object tag)
		{
			_tag = tag;
		}

		public object Tag
		{
			get { return _tag; }
		}
	}

	public abstract class NodeControl : Component
	{
	}

	public class MWCancelEventArgs : CancelEventArgs
	{
	}
}
