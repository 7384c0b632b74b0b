/*
 * Holds a tree node path as an object array ordered from FirstNode to LastNode. An empty path
 * returns null for both ends, and Empty is one shared empty instance.
 */
namespace Garviria.OnCourse.Tree
{
    public class TreePath
    {
        private object[] _path;

        public object[] FullPath
        {
            get { return _path; }
        }

        public object LastNode
        {
            get { if (_path.Length > 0) return _path[_path.Length - 1]; else return null; }
        }

        public object FirstNode
        {
            get { if (_path.Length > 0) return _path[0]; else return null; }
        }

        public TreePath()
        {
            _path = new object[]{};
        }

        public TreePath(object node)
        {
            _path = new object[]{node};
        }

        /// <summary>
        /// Keeps the caller's array, and FullPath returns that same array, so later changes to it
        /// change the path.
        /// </summary>
        public TreePath(object[] path)
        {
            _path = path;
        }

        public bool IsEmpty()
        {
            return _path.Length == 0;
        }

        public static readonly TreePath Empty = new TreePath();
    }
}
