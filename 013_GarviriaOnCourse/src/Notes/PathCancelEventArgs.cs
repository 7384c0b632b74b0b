/*
 * Cancelable event data carrying a note's full path and root-relative path. It inherits Cancel
 * from CancelEventArgs; NoteSettings.OnNoteDeleting passes it to NoteDeleting handlers, and the
 * raiser can read Cancel afterwards to see whether a handler objected to the deletion.
 */
using System.ComponentModel;

namespace Garviria.OnCourse.Notes {
	/// <summary>
	/// Data structure to be passed to event handlers when a path is being
	/// copied or deleted.
	/// </summary>
	public class PathCancelEventArgs : CancelEventArgs {
		/// <summary>
		/// Both paths are set by the constructor, and handlers may overwrite them.
		/// </summary>
		private string fFullPath;
		private string fRelativePath;

		/// <summary>
		/// Initializes a new instance of the PathCancelEventArgs class.
		/// </summary>
		/// <param name="fullPath">The file's full file system path.</param>
		/// <param name="relativePath">The path relative to the root note collection folder.</param>
		public PathCancelEventArgs(string fullPath, string relativePath) {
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
