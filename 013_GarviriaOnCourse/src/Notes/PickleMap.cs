/*
 * PickleMap maps each source document to the note files (*.ant) that annotate it, keyed and stored
 * in lowercase, and persists the map as XML. The constructor starts loading the map on a
 * background worker and enables two file-system watchers, one for note files and one for folders.
 * The watchers add, move or remove paths and save after every change. All reads and writes of fMap
 * happen under lock(fMap). Save raises Changed, which OnChanged always delivers on the thread that
 * constructed the map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse.Notes
{
	public class PickleMap
	{
		private		string			fMapFilePath	= string.Empty;
		private		FileSystemWatcher	fWatcher	= null;
		private		FileSystemWatcher	fFolderWatcher	= null;
		private		Dictionary<string, List<string>>	fMap		= new Dictionary<string, List<string>>();
		private		BackgroundWorker	fLoadWorker	= null;
		private		Control			fInvokeControl	= null;

		public PickleMap(string directoryToWatch, string mapFilePath)
		{
			fMapFilePath = mapFilePath;

			// fInvokeControl is created on the constructing thread, so OnChanged and
			// Watcher_Created can marshal work back to that thread.
			fInvokeControl = new Control();
			fInvokeControl.CreateControl();

			fLoadWorker = new BackgroundWorker();
			fLoadWorker.DoWork += new DoWorkEventHandler(LoadWorker_DoWork);
			fLoadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadWorker_RunWorkerCompleted);
			// Loading runs while the watchers start. Load and the watcher handlers both lock fMap,
			// so they never touch the map at the same time.
			fLoadWorker.RunWorkerAsync();

			fWatcher = new FileSystemWatcher(directoryToWatch);
			fWatcher.IncludeSubdirectories = true;
			fWatcher.Filter = "*.ant";
			fWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;

			fWatcher.Created += new FileSystemEventHandler(Watcher_Created);
			fWatcher.Deleted += new FileSystemEventHandler(Watcher_Deleted);
			fWatcher.Renamed += new RenamedEventHandler(Watcher_Renamed);
			try
			{
				// If the directory cannot be watched, the exception is swallowed and the map only
				// reflects what Load read.
				fWatcher.EnableRaisingEvents = true;
			}
			catch
			{
			}

			fFolderWatcher = new FileSystemWatcher(directoryToWatch);
			fFolderWatcher.IncludeSubdirectories = true;
			// An empty filter matches every name. With DirectoryName notifications, this watcher
			// reports folder deletes and renames under the watched tree.
			fFolderWatcher.Filter = "";
			fFolderWatcher.NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
			fFolderWatcher.Deleted += new FileSystemEventHandler(FolderWatcher_Deleted);
			fFolderWatcher.Renamed += new RenamedEventHandler(FolderWatcher_Renamed);
			try
			{
				fFolderWatcher.EnableRaisingEvents = true;
			}
			catch
			{
			}
		}

		private event EventHandler fChanged;
		public event EventHandler Changed
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { fChanged += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { fChanged -= value; }
		}

		protected void OnChanged()
		{
			if (fInvokeControl.InvokeRequired)
			{
				// When called from a worker or watcher thread, OnChanged re-posts itself to the
				// control's thread and returns at once.
				VoidDelegate action = delegate() {
							OnChanged();
							};

				fInvokeControl.BeginInvoke(action);
			}
			else
			{
				if (fChanged != null) {
					fChanged(this, EventArgs.Empty);
				}
			}
		}

		private void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			fLoadWorker.Dispose();
			fLoadWorker = null;
		}

		private void LoadWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			Load();
		}

		public List<string> GetPickledNotePaths(string source)
		{
			List<string> paths = new List<string>();

			lock(fMap)
			{
				// Lookups lowercase the source to match the keys written by Load and FileCreated.
				string src = source.ToLowerInvariant();

				if (fMap.ContainsKey(src))
				{
					bool bToRemove = false;

					foreach (string path in fMap[src])
					{
						if (File.Exists(path))
						{
							paths.Add(path);
						}
						else
							bToRemove = true;
					}

					if (bToRemove)
					{
						// When any stored file has vanished, the filtered list replaces the stored
						// one and is saved. The caller then holds the same list instance that the
						// map keeps.
						fMap[src] = paths;
						Save();
					}
				}
			}

			return paths;
		}

		private void Load()
		{
			bool bToRemove = false;

			lock(fMap)
			{
				// A missing map file leaves the current contents untouched instead of clearing
				// them.
				if (!File.Exists(fMapFilePath))
					return;

				fMap.Clear();

				try {
					Stream stream = DataFile.OpenForRead(fMapFilePath);

					try {
						XmlTextReader reader = new XmlTextReader(stream);
						reader.Namespaces = false;
						reader.XmlResolver = null;

						reader.MoveToContent();
						// The expected shape is a pickleditems root holding pickleditem elements,
						// each with a source attribute and child file elements that carry a path
						// attribute. Unknown elements are skipped.
						if (!reader.IsEmptyElement && reader.Name == "pickleditems") {
							reader.Read();
							while (!reader.EOF && reader.NodeType != XmlNodeType.EndElement) {
								switch (reader.NodeType) {
								case XmlNodeType.Element:
									switch (reader.Name) {
									case "pickleditem":
										string src = string.Empty;
										List<string> paths = new List<string>();
										while (!reader.EOF && reader.MoveToNextAttribute()) {
											switch (reader.Name) {
											case "source":
												src = reader.Value;
												break;
											}
										}
										reader.MoveToElement();
										reader.Read();
										while (!reader.EOF && reader.NodeType != XmlNodeType.EndElement) {
											switch (reader.NodeType) {
											case XmlNodeType.Element:
												switch (reader.Name) {
												case "file":
													while (!reader.EOF && reader.MoveToNextAttribute()) {
														switch (reader.Name) {
														case "path":
															string path = reader.Value.ToLowerInvariant();
															// Paths of files that no longer exist are dropped,
															// and bToRemove triggers a Save after the lock is
															// released, so the stored file loses them too.
															if (File.Exists(path))
															{
																paths.Add(path);
															}
															else
																bToRemove = true;
														break;
														}
													}
													reader.MoveToElement();
													reader.Read();
												break;
												default:
													reader.Skip();
												break;
												}
											break;
											default:
												reader.Skip();
											break;
											}
										}
										// Items with no source or no surviving paths are not
										// added. A repeated source makes Add throw, which ends the
										// load in the catch below.
										if (src != null && src.Length > 0 && paths.Count > 0)
											fMap.Add(src.ToLowerInvariant(), paths);
										reader.Read();
									break;
									default:
										reader.Skip();
									break;
									}
								break;
								default:
									reader.Skip();
								break;
								}
							}
						}
						reader.Read();
					}
					finally {
						if (stream != null)	stream.Dispose();
					}
				}
				catch (Exception e) {
					Debug.WriteLine(e);
				}
			}

			if (bToRemove)
			{
				Save();
			}
		}

		private void Save()
		{
			lock(fMap)
			{
				// The XML goes through DataFile's NewFile, and Commit is called only after the
				// writer block has flushed and closed.
				using (NewFile stream = DataFile.OpenForUpdate(fMapFilePath))
				{

					using (XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
					{
						writer.Namespaces = false;
						writer.Formatting = Formatting.Indented;

						writer.WriteStartDocument();
						writer.WriteStartElement("pickleditems");

						foreach (KeyValuePair<string, List<string>> kvp in fMap)
						{
							// Sources whose list has become empty, for example after every note
							// was deleted, are left out of the file.
							if (kvp.Value != null && kvp.Value.Count > 0)
							{
								writer.WriteStartElement("pickleditem");
								writer.WriteAttributeString("source", kvp.Key);

								foreach (string path in kvp.Value)
								{
									writer.WriteStartElement("file");
									writer.WriteAttributeString("path", path);
									writer.WriteEndElement();
								}

								writer.WriteEndElement();
							}
						}

						writer.WriteEndElement();
						writer.WriteEndDocument();
						writer.Flush();
					}

					stream.Commit();

				}

				// Changed is raised while the lock is held. Off the control's thread it is only
				// queued, so handlers do not run inside the lock.
				OnChanged();
			}
		}		

		private void FileCreated(object sender, FileSystemEventArgs e)
		{
			lock (fMap)
			{
				Document document = null;
				try
				{
					int i = 0;
					// The document is opened up to five times, waiting 500 ms after each
					// IOException, to cover files still being written by another process.
					while (i < 5)
					{
						try
						{
							if (document != null) {
								document.Dispose();
							}
							document = new Document();
							document.Load(e.FullPath);
							break;
						}
						catch (System.IO.IOException)
						{
							System.Threading.Thread.Sleep(500);
							i++;
						}
					}

					// The note is recorded under the source read from it. A path that is already
					// listed causes no change and no save.
					if (document.Source != null && document.Source.Length > 0)
					{
						string source = document.Source.ToLowerInvariant();
						string path = e.FullPath.ToLowerInvariant();

						if (!fMap.ContainsKey(source))
						{
							List<string> paths = new List<string>();

							fMap[source] = paths;
						}

						if (!fMap[source].Contains(path))
						{
							fMap[source].Add(path);
							Save();
						}
					}
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex.ToString());
				}
				finally
				{
					if (document != null) {
						document.Dispose();
					}
				}
			}
		}

		delegate void VoidDelegate();

		private void Watcher_Created(object sender, FileSystemEventArgs e)
		{
			// Need to wait for a bit to give the Tabletpc operating system time to set ownership on the file so we can open it.
			System.Threading.Thread.Sleep(250);
			if (fInvokeControl.InvokeRequired)
			{
				// Control.BeginInvoke passes sender and e to FileCreated on the control's thread.
				// The sleep above still happens on the watcher's thread.
				fInvokeControl.BeginInvoke(new FileSystemEventHandler(FileCreated), new object[] { sender, e });
			}
			else
			{
				FileCreated(sender, e);
			}
		}

		private void Watcher_Deleted(object sender, FileSystemEventArgs e)
		{
			lock (fMap)
			{
				bool bToSave = false;

				string path = e.FullPath.ToLowerInvariant();
				foreach (List<string> list in fMap.Values)
				{
					for (int i = 0; i < list.Count; i++)
					{
						// Only the first matching entry in each list is removed. A list left empty
						// stays in the map, and Save omits it.
						if (list[i] == path)
						{
							bToSave = true;
							list.RemoveAt(i);
							break;
						}
					}
				}

				if (bToSave)
				{
					Save();
				}
			}
		}

		private void Watcher_Renamed(object sender, RenamedEventArgs e)
		{
			lock (fMap)
			{
				bool bToSave = false;

				string path = e.OldFullPath.ToLowerInvariant();
				foreach (List<string> list in fMap.Values)
				{
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i] == path)
						{
							// Every entry equal to the old path takes the new lowercased path, and
							// the map is then saved.
							list[i] = e.FullPath.ToLowerInvariant();
							bToSave = true;
						}
					}
				}

				if (bToSave)
				{
					Save();
				}
			}
		}

		private void FolderWatcher_Renamed(object sender, RenamedEventArgs e)
		{
			// Events whose new path is not an existing directory are ignored.
			if (!Directory.Exists(e.FullPath))
				return;

			string oldPath = e.OldFullPath.ToLowerInvariant();
			// The trailing separator stops a rename of c:\notes\a from also matching
			// c:\notes\ab\x.ant.
			if (!oldPath.EndsWith("\\"))
				oldPath += "\\";

			string newPath = e.FullPath.ToLowerInvariant();

			lock (fMap)
			{
				bool bToSave = false;

				foreach (List<string> list in fMap.Values)
				{
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i].StartsWith(oldPath))
						{
							bToSave = true;
							// The part after the old folder is kept and joined to the new one, so
							// with old folder c:\n\old and new folder c:\n\new, c:\n\old\x.ant
							// becomes c:\n\new\x.ant.
							list[i] = Path.Combine(newPath, list[i].Substring(oldPath.Length));
						}
					}
				}

				if (bToSave)
				{
					Save();
				}
			}
		}

		private void FolderWatcher_Deleted(object sender, FileSystemEventArgs e)
		{
			lock (fMap)
			{
				bool bToSave = false;

				string path = e.FullPath.ToLowerInvariant();
				if (!path.EndsWith("\\"))
					path += "\\";
				foreach (List<string> list in fMap.Values)
				{
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i].StartsWith(path))
						{
							bToSave = true;
							list.RemoveAt(i);
							// Stepping back after RemoveAt makes the loop test the entry that has
							// shifted into slot i, so adjacent matches are all removed.
							i--;
						}
					}
				}

				if (bToSave)
				{
					Save();
				}
			}
		}
	} // PickleMap
} // Garviria.OnCourse.Notes
