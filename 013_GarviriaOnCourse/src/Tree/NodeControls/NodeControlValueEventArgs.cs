/*
 * Event data that pairs a tree node, fixed when the arguments are created, with a value that
 * handlers may read and replace.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Garviria.OnCourse.Tree.NodeControls
{
    /// <summary>
    /// Event arguments captured when a node has a value and a change in that value is observed.
    /// </summary>
    public class NodeControlValueEventArgs : EventArgs
    {
        /// <summary>
        /// Has no setter, so every handler sees the node given to the constructor.
        /// </summary>
        private TreeNodeAdv _node;
        private object _value;

        /// <summary>
        /// Gets the node in which the change was observed.
        /// </summary>
        /// <value>The node affected.</value>
        public TreeNodeAdv Node
        {
            get { return _node; }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            // Starts as null, because the constructor takes only the node; it is filled in through
            // the setter.
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeControlValueEventArgs"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public NodeControlValueEventArgs(TreeNodeAdv node)
        {
            _node = node;
        }
    }
}
