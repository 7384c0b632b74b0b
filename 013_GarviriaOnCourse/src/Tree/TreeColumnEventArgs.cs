/*
 * Event data that gives handlers a single TreeColumn, fixed at construction.
 */
using System;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Garviria.OnCourse.Tree {
	public class TreeColumnEventArgs : EventArgs {
		private TreeColumn _column;

		public TreeColumn Column {
			get {
				return _column;
			}
		}

		public TreeColumnEventArgs(TreeColumn column) {
			_column = column;
		}
	}
}
