/*
 * Event arguments for a change to a tree model: a parent path plus the affected children and,
 * optionally, their indices.
 */
using System;

namespace Garviria.OnCourse.Tree {
    public class TreeModelEventArgs : TreePathEventArgs {
        private object[] _children;
        private int[] _indices;

        public object[] Children {
            get { return _children; }
        }

        public int[] Indices {
            get { return _indices; }
        }

        public TreeModelEventArgs( TreePath parent, object[] children )
            : this( parent, null, children ) {
        }

        /// <summary>
        /// Children are required; indices are optional, but when given there must be one per child,
        /// so three children need exactly three indices.
        /// </summary>
        public TreeModelEventArgs( TreePath parent, int[] indices, object[] children )
            : base( parent ) {
            if( children == null ) {
                throw new ArgumentNullException();
            }
            if( indices != null && indices.Length != children.Length ) {
                throw new ArgumentException( "indices and children arrays must have the same length" );
            }
            _indices = indices;
            _children = children;
        }
    }
}
