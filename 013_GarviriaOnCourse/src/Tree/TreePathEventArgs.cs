/*
 * Event arguments that carry a single tree path, which is never null.
 */
using System;

namespace Garviria.OnCourse.Tree {
    public class TreePathEventArgs : EventArgs {
        private TreePath _path;

        public TreePath Path {
            get { return _path; }
        }

        public TreePathEventArgs() {
            _path = new TreePath();
        }

        /// <summary>
        /// A null path is rejected here, so Path is never null.
        /// </summary>
        public TreePathEventArgs( TreePath path ) {
            if( path == null ) {
                throw new ArgumentNullException();
            }
            _path = path;
        }
    }
}
