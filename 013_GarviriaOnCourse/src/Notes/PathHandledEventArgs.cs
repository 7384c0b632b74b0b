/*
 * Event data for a path that a handler may deal with itself, such as a note being closed. It
 * records the INavHost that raised it plus the note's full and root-relative paths, and inherits
 * Handled from HandledEventArgs, so the caller of NoteSettings.OnCloseNote can tell after raising
 * CloseNote whether some handler took over.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Garviria.OnCourse.Notes
{
	/// <summary>
	/// Event data structure to be passed to event handlers when a path is being
	/// handled externally.
	/// </summary>
	public class PathHandledEventArgs : HandledEventArgs
	{
		/// <summary>
		/// Host, like both paths, is stored as passed and may be reassigned by a handler; nothing
		/// here requires it to be non-null.
		/// </summary>
		private INavHost fHost;
		private string fFullPath;
		private string fRelativePath;

		/// <summary>
		/// Initializes a new instance of the PathHandledEventArgs class.
		/// </summary>
		/// <param name="host">The INavHost that triggered the event.</param>
		/// <param name="fullPath">The file's full file system path.</param>
		/// <param name="relativePath">The path relative to the root note collection folder.</param>
		public PathHandledEventArgs(INavHost host, string fullPath, string relativePath)
		{
			fHost=host;
			fFullPath=fullPath;
			fRelativePath=relativePath;
		}

		/// <summary>
		/// Gets/sets the object's host.
		/// </summary>
		/// <value>
		/// Gets/sets the object's host.
		/// </value>
		public INavHost Host
		{
			get
			{
				return fHost;
			}
			set
			{
				fHost=value;
			}
		}

		/// <summary>
		/// Gets/sets the object's full path.
		/// </summary>
		/// <value>
		/// Gets/sets the object's full path.
		/// </value>
		public string FullPath
		{
			get
			{
				return fFullPath;
			}
			set
			{
				fFullPath=value;
			}
		}

		/// <summary>
		/// Gets/sets the object's path relative to its note collection's root file path.
		/// </summary>
		/// <value>
		/// Gets/sets the object's path relative to its note collection's root file path.
		/// </value>
		public string RelativePath
		{
			get
			{
				return fRelativePath;
			}
			set
			{
				fRelativePath=value;
			}
		}
	}
}
