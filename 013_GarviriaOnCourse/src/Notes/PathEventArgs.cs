/*
 * Event data naming one note path twice: its full file-system path and its path relative to the
 * collection root. Both are stored as given, and handlers may reassign either.
 */
using System;

namespace Garviria.OnCourse.Notes {
	/// <summary>
	/// Data structure to be passed to event handlers when a file is being copied.
	/// </summary>
	public class PathEventArgs : EventArgs {
		private string fFullPath;
		private string fRelativePath;

		/// <summary>
		/// No check is made that the two paths agree.
		/// </summary>
		public PathEventArgs(string fullPath, string relativePath) {
			fFullPath=fullPath;
			fRelativePath=relativePath;
		}

		/// <summary>
		/// Gets/sets the object's full path.
		/// </summary>
		/// <value>
		/// Gets/sets the object's full path.
		/// </value>
		public string FullPath {
			get {
				return fFullPath;
			}
			set {
				fFullPath=value;
			}
		}

		/// <summary>
		/// Gets/sets the object's path relative to its note collection's root file path.
		/// </summary>
		/// <value>
		/// Gets/sets the object's path relative to its note collection's root file path.
		/// </value>
		public string RelativePath {
			get {
				return fRelativePath;
			}
			set {
				fRelativePath=value;
			}
		}
	}
}
