/*
 * Keeps SCORM sequencing state, one Sequence per package path and tag, behind a static facade that
 * forwards every call to a replaceable ISequenceStore, by default MemorySequenceStore.
 * MemorySequenceStore caches sequences, writes each one to an XML data file when it is saved,
 * loads it from that file on the first Get, and watches the package directory for manifest
 * changes. Two static events connect it to the host: GetDataPath lets handlers choose the data
 * file, and SequenceDataChanged is raised after every save, flush or manifest refresh. Members
 * lock the store and re-enter one another, which Monitor locking allows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml;
using Garviria.OnCourse.Scorm;

namespace Garviria.OnCourse.Scorm {
	public class DataPathEventArgs : EventArgs {
		private string fDataPath;
		private string fTag;
		public DataPathEventArgs(string dataPath, string tag) {
			this.fDataPath = dataPath;
			this.fTag = tag;
		}

		public string DataPath {
			get {
				return fDataPath;
			}
			set {
				fDataPath = value;
			}
		}

		public string Tag {
			get {
				return fTag;
			}
			set {
				fTag = value;
			}
		}
	}

	/// <summary>
	/// Static access point to the repository for SCORM sequencing data.
	/// </summary>
	public static class SequenceStore {
		/// <summary>
		/// The singleton implementation of the repository instance
		/// </summary>
		private static ISequenceStore fInstance = new MemorySequenceStore();

		// Expose the singleton instance
		public static ISequenceStore Instance {
			get {
				return fInstance;
			}
			// Null is ignored, so Instance is never null and the facade methods can always
			// forward.
			set {
				if (value != null) {
					fInstance = value;
				}
			}
		}

		#region GetDataPath Event

		private static DataPathEventHandler GetDataPathEvent;

		/// <summary>
		/// Occurs when a data path need to be determined for the given
		/// sequence, tag.
		/// </summary>
		public static event DataPathEventHandler GetDataPath {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				GetDataPathEvent += new DataPathEventHandler(value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				GetDataPathEvent -= new DataPathEventHandler(value);
			}
		}

		/// <summary>
		/// Raises the <see cref="GetDataPath"/> event.
		/// </summary>
		public static void OnGetDataPath(DataPathEventArgs e) {
			// The event is raised with a null sender. Handlers may overwrite e.DataPath; with no
			// handler, the default path passed in is kept.
			if (GetDataPathEvent != null) {
				GetDataPathEvent(null, e);
			}
		}
		#endregion

		#region SequenceDataChanged Event

		private static DataPathEventHandler SequenceDataChangedEvent;

		/// <summary>
		/// Occurs when the sequence data for the given path, tag has changed.
		/// </summary>
		public static event DataPathEventHandler SequenceDataChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				SequenceDataChangedEvent += new DataPathEventHandler(value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				SequenceDataChangedEvent -= new DataPathEventHandler(value);
			}
		}

		/// <summary>
		/// Raises the <see cref="SequenceDataChanged"/> event.
		/// </summary>
		public static void OnSequenceDataChanged(DataPathEventArgs e) {
			if (SequenceDataChangedEvent != null) {
				SequenceDataChangedEvent(null, e);
			}
		}
		#endregion

		#region Implementation of methods

		/// <summary>
		/// Adds a new sequencing instance to the repository
		/// </summary>
		/// <param name="path">the path of the content package to which this sequence applies</param>
		/// <param name="tag">the secondary key</param>
		/// <param name="sequencer">the sequencer object to add</param>
		public static void Add(string path, string tag, Sequence sequencer) {
			Instance.Add(path, tag, sequencer);
		}

		public static bool Contains(string path, string tag) {
			return Instance.Contains(path, tag);
		}

		/// <summary>
		/// Retrieves a sequencing instance associated with a given package, for a given
		/// user/context, from the repository.
		/// </summary>
		/// <param name="path">the path of the content package to which we require sequencing data</param>
		/// <param name="tag">the secondary key for the data</param>
		/// <returns>the sequencer object sought</returns>
		public static Sequence Get(string path, string tag) {
			return Instance.Get(path, tag);
		}

		/// <summary>
		/// remove an existing sequence object from the repository.
		/// </summary>
		/// <param name="path">the path of the content package to which we require sequencing data</param>
		/// <param name="tag">the secondary key for the data</param>
		public static void Remove(string path, string tag) {
			Instance.Remove(path, tag);
		}

		/// <param name="sequencer"></param>
		public static void Save(Sequence sequencer) {
			Instance.Save(sequencer);
		}

		public static void Save(string path, string tag, Sequence sequencer) {
			Instance.Save(path, tag, sequencer);
		}

		public static void Flush() {
			Instance.Flush();
		}
		#endregion
	}

	/// <summary>
	/// An in-memory implementation of ISequenceStore
	/// </summary>
	public class MemorySequenceStore : ISequenceStore {
		/// <summary>
		/// Maintains cache of sequences
		/// </summary>
		private Dictionary<KeyValuePair<string, string>, Sequence> fSequencers = new Dictionary<KeyValuePair<string, string>, Sequence>();

		/// <summary>
		/// Maintains cache of file names
		/// </summary>
		private Dictionary<KeyValuePair<string, string>, string> fDataFilenames = new Dictionary<KeyValuePair<string, string>, string>();

		/// <summary>
		/// Maintains list of file watchers to detect changes to sequence data files
		/// </summary>
		private Dictionary<KeyValuePair<string, string>, FileSystemWatcher> fWatchers = new Dictionary<KeyValuePair<string, string>, FileSystemWatcher>();

		/// <summary>
		/// Returns true if a sequence cooresponding with the path and tag pair exists
		/// </summary>
		public bool Contains(string path, string tag) {
			// This is also true when only the data file exists on disk, so a sequence can be
			// contained without being cached yet; Get would then load it.
			lock (this) {
				return fSequencers.ContainsKey(new KeyValuePair<string, string>(path, tag)) ||
					File.Exists(GetDataFileName(path, tag));
			}
		}

		/// <summary>
		/// Adds a sequence object to the cache
		/// </summary>
		public void Add(string path, string tag, Sequence sequencer) {
			// Adding goes through Save, so it replaces any existing entry for the key and writes
			// the file at once.
			Save(path, tag, sequencer);
		}

		public void Save(Sequence sequencer) {
		}

		/// <summary>
		/// Saves and modifies sequence object in persistent store and in cache
		/// </summary>
		public void Save(string path, string tag, Sequence sequencer) {
			lock (this) {
				// Clearing the key first keeps the Dictionary.Add below from throwing on a
				// repeated save, and detaches the old watcher before a new one is made.
				Remove(path, tag);
				// Not in cache so add it
				fSequencers.Add(new KeyValuePair<string, string>(path, tag), sequencer);
				FlushSequence(path, tag, sequencer);
				AddWatcher(path, tag);
				SequenceStore.OnSequenceDataChanged(new DataPathEventArgs(path, tag));
			}
		}

		/// <summary>
		/// Removes a sequence object from the cache if it exists
		/// </summary>
		public void Remove(string path, string tag) {
			FileSystemWatcher watcher = null;
			lock (this) {
				// Contains is also true for a data file with no cache entry, and removing a
				// missing key is then a no-op. The data file itself is never deleted here.
				if (Contains(path, tag)) {
					watcher = DisposeWatcher(path, tag);
					fSequencers.Remove(new KeyValuePair<string, string>(path, tag));
				}
			}
			// The watcher was detached from fWatchers under the lock and is disposed only after
			// the lock is released.
			if (watcher != null) {
				watcher.Dispose();
			}
		}

		private void AddWatcher(string path, string tag) {
			KeyValuePair<string, string> watcherKey = new KeyValuePair<string, string>(path, tag);
			// Only package paths that are existing directories are watched, so a path naming a
			// file never gets manifest tracking.
			if (!fWatchers.ContainsKey(watcherKey) &&
				Directory.Exists(path)) {
				FileSystemWatcher watcher = new FileSystemWatcher(path);
				// Only the manifest file in that directory is watched; subdirectories and the data
				// file are not.
				watcher.Filter = Manifest.sManifest;
				watcher.IncludeSubdirectories = false;
				watcher.NotifyFilter = System.IO.NotifyFilters.FileName |
					System.IO.NotifyFilters.DirectoryName |
					System.IO.NotifyFilters.LastWrite;
				watcher.Renamed += new RenamedEventHandler(Watcher_Renamed);
				watcher.Deleted += new FileSystemEventHandler(Watcher_Deleted);
				watcher.Changed += new FileSystemEventHandler(Watcher_Changed);
				watcher.Deleted += new FileSystemEventHandler(Watcher_Deleted);
				watcher.Renamed += new RenamedEventHandler(Watcher_Renamed);
                try {
                    // The watcher is recorded only after raising events has started; if that
                    // throws, the sequence stays cached but unwatched.
                    watcher.EnableRaisingEvents = true;
                    fWatchers.Add(watcherKey, watcher);
                }
                catch (Exception ex) {
                    // we ca't read the file so we can't update it
                    watcher.Dispose();
                    Trace.WriteLine("Failed to watch package with: " + ex);
                }
			}
		}

		private List<KeyValuePair<string, string>> FindSequencersWithPath(string path) {
			lock (this) {
				// Paths are compared ignoring case, slash direction and leading or trailing
				// separators: C:/Courses/A/ and c:\courses\a both become c:\courses\a. Only
				// sequences that have a watcher can be found.
				path = path.ToLowerInvariant().Replace('/', '\\').Trim('\\');
				List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
				foreach (KeyValuePair<string, string> watcherKey in fWatchers.Keys) {
					if (watcherKey.Key.ToLowerInvariant().Replace('/', '\\').Trim('\\') == path) {
						pairs.Add(watcherKey);
					}
				}
				return pairs;
			}
		}

		private void Watcher_Renamed(object sender, RenamedEventArgs e) {
			// Renaming or deleting the manifest drops every sequence for that directory from the
			// cache along with its watcher. The data files stay, so a later Get reloads from them.
			List<KeyValuePair<string, string>> pairs = FindSequencersWithPath(Path.GetDirectoryName(e.OldFullPath));
			foreach (KeyValuePair<string, string> pair in pairs) {
				Remove(pair.Key, pair.Value);
			}
		}
		private void Watcher_Deleted(object sender, FileSystemEventArgs e) {
			List<KeyValuePair<string, string>> pairs = FindSequencersWithPath(Path.GetDirectoryName(e.FullPath));
			foreach (KeyValuePair<string, string> pair in pairs) {
				Remove(pair.Key, pair.Value);
			}
		}
		private void Watcher_Changed(object sender, FileSystemEventArgs e) {
			// Get path from filename
			lock (this) {
				string path = Path.GetDirectoryName(e.FullPath);
				List<KeyValuePair<string, string>> pairs = FindSequencersWithPath(path);
				foreach (KeyValuePair<string, string> pair in pairs) {
					// Get may load the sequence from disk when it is not cached; a null result
					// leaves nothing to refresh.
					Sequence sequence = Get(pair.Key, pair.Value);
					if (sequence != null) {
						try {
							// The manifest is reloaded and the sequence is pointed at its default
							// organization, keeping the old one if no default is found. Any
							// failure is traced, and the change event is then not raised.
							Manifest manifest = Manifest.Load(path, String.Empty);
							if (manifest != null) {
								if (manifest != null && manifest.Organizations.List.Count > 0) {
									Organization organization = manifest.Organizations.GetDefault();
									// Set the organization to the default one associated with the package.
									if (organization != null) {
										sequence.Organization = organization;
									}
								}
							}
							SequenceStore.OnSequenceDataChanged(new DataPathEventArgs(pair.Key, pair.Value));
						} catch (Exception ex) {
							Trace.WriteLine("Failed to load sequence with: " + ex);
						}
					}
				}
			}
		}

		private FileSystemWatcher DisposeWatcher(string path, string tag) {
			KeyValuePair<string, string> watcherKey = new KeyValuePair<string, string>(path, tag);
			FileSystemWatcher watcher = null;
			// This only detaches the watcher from fWatchers and returns it, or null if there is
			// none; disposal is left to the caller.
			if (fWatchers.ContainsKey(watcherKey)) {
				watcher = fWatchers[watcherKey];
				fWatchers.Remove(watcherKey);
			}
			return watcher;
		}

		/// <summary>
		/// Gets a sequence object from the cache or alternatively loads it from store
		/// </summary>
		public Sequence Get(string path, string tag) {
			lock (this) {
				KeyValuePair<string, string> akeyvalPair = new KeyValuePair<string, string>(path, tag);

				if (!fSequencers.ContainsKey(akeyvalPair))
				{
					//Load it from the file system
					try
					{
						// On a cache miss, the manifest is loaded first, and the data file is then
						// read against it.
						Manifest manifest = Manifest.Load(path, String.Empty);

						if (manifest != null)
						{
							Sequence newloadedSequence = null;

							using (Stream serData = DataFile.OpenForRead(GetDataFileName(path, tag)))
							{
								using (XmlTextReader reader = new XmlTextReader(serData))
								{
									// A null resolver stops the reader from fetching external
									// resources, such as a DTD the data file refers to.
									reader.XmlResolver = null;
									reader.WhitespaceHandling = WhitespaceHandling.Significant;
									reader.MoveToContent();
									newloadedSequence = Sequence.Load(reader, manifest);
								}
							}


							if (newloadedSequence != null)
							{
								// Add writes the loaded sequence straight back to its data file,
								// starts a watcher and raises SequenceDataChanged.
								Add(path, tag, newloadedSequence);
							}
						}
					}
					catch (Exception ex)
					{
						// Load failures, including a missing data file, are only traced, and the
						// method then returns null.
						Trace.WriteLine("Failed to load sequence with: " + ex);
					}
				}

				//After trying to load the file, if the path/tag combination still doen't
				//exists then return nothing

				if (fSequencers.ContainsKey(akeyvalPair)) {
					return fSequencers[akeyvalPair];
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Saves all sequence objects in cache in persistent store
		/// </summary>
		public void Flush() {
			lock (this) {
				// Every cached sequence is rewritten and announced, even if it has not changed.
				foreach (KeyValuePair<KeyValuePair<string, string>, Sequence> pair in fSequencers) {
					FlushSequence(pair.Key.Key, pair.Key.Value, pair.Value);
					SequenceStore.OnSequenceDataChanged(new DataPathEventArgs(pair.Key.Key, pair.Key.Value));
				}
			}
		}

		private void FlushSequence(string path, string tag, Sequence sequencer) {
			// Write errors are traced and never thrown, so a failed save goes unreported to
			// callers.
			try {
				string dataFileName = GetDataFileName(path, tag);
				if (!Directory.Exists(Path.GetDirectoryName(dataFileName))) {
					Directory.CreateDirectory(Path.GetDirectoryName(dataFileName));
				}

				using (NewFile newFile = DataFile.OpenForUpdate(dataFileName)) {
					using (XmlTextWriter writer = new XmlTextWriter(newFile, System.Text.Encoding.UTF8)) {
						writer.Formatting = Formatting.Indented;
						writer.WriteStartDocument();
						sequencer.Save(writer);
						writer.WriteEndDocument();
						writer.Flush();
						writer.Close();
					}

					// Commit is reached only after the whole document has been written and the
					// writer closed; an exception before this point skips it.
					newFile.Commit();
				}

				// Global objective progress is saved after every sequence write.
				GlobalObjectiveProgress.Save();
			} catch (Exception ex) {
				Trace.WriteLine("Failed to save sequence with: " + ex);
			}
		}

		private string GetDataFileName(string path, string tag) {
			// Default names: an existing directory gets SequenceData.xml inside it, and anything
			// else gets .data.xml appended, so C:\pkg.zip becomes C:\pkg.zip.data.xml. The tag is
			// not part of the default name, so without a GetDataPath handler all tags for one path
			// share a file.
			string filename = path + ".data.xml";
			if (Directory.Exists(path)) {
				// this is a directory path, so look for manifest
				filename = Path.Combine(path, "SequenceData.xml");
			}
			DataPathEventArgs e = new DataPathEventArgs(filename, tag);
			SequenceStore.OnGetDataPath(e);
			return e.DataPath;
		}
	}
}
