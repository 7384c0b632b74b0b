/*
 * Keeps a list of file paths saved as XML and drops any path whose file is deleted or renamed,
 * using one FileSystemWatcher per file. The constructor loads the saved list on a
 * BackgroundWorker. AddDocument, RemoveDocument and ClearDocuments then change the list, rewrite
 * the file through Save and raise Changed. Every use of the dictionary locks on it because
 * loading, watcher callbacks and callers can run on different threads. Watcher removals and
 * Changed are passed to the thread that built the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using Garviria;
using Garviria.Win32;

namespace Garviria.OnCourse.Notes {
  /// <summary>
  /// One per printed document list that we refresh using a timer.
  /// </summary>
  public class PrintedDocumentList {
    /// <summary>
    /// A document that we will create list of.
    /// </summary>
    private class Document {
      public string Path;
      public System.IO.FileSystemWatcher Watcher;

      public Document(string path, FileSystemWatcher watcher) {
        Path = path;
        Watcher = watcher;
      }
    } // class Document

    string fListFilePath = string.Empty;
    /// <summary>
    /// Keyed by the lower-cased path, so paths that differ only in case share one entry; the value
    /// keeps the original spelling, which is what gets saved and returned.
    /// </summary>
    Dictionary<string, Document> fList = new Dictionary<string, Document>();
    BackgroundWorker fLoadWorker = null;
    Control fInvokeControl = null;

    public PrintedDocumentList(string listFilePath) {
      fListFilePath = listFilePath;
      // Creating the handle here ties the control to the constructing thread, so later BeginInvoke
      // calls from worker or watcher threads run there.
      fInvokeControl = new Control();
      fInvokeControl.CreateControl();
      
      fLoadWorker = new BackgroundWorker();
      fLoadWorker.DoWork += new DoWorkEventHandler(LoadWorker_DoWork);
      fLoadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadWorker_RunWorkerCompleted);
      fLoadWorker.RunWorkerAsync();
    }

    public event EventHandler Changed;

    protected void OnChanged() {
      // Off that thread, the call is queued to it and re-enters this method there, so handlers run
      // on the control's thread.
      if (fInvokeControl.InvokeRequired) {
        fInvokeControl.BeginInvoke(
          new VoidDelegate(
            delegate() {
              OnChanged();
            }));
      } else {
        if (Changed != null) {
          Changed(this, EventArgs.Empty);
        }
      }
    } // OnChanged

    void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      fLoadWorker.Dispose();
      fLoadWorker = null;
    } // LoadWorker_RunWorkerCompleted

    void LoadWorker_DoWork(object sender, DoWorkEventArgs e) {
      Load();
    } // LoadWorker_DoWork

    void Load() {
      bool legacy = false;

      lock (fList) {
        if (!File.Exists(fListFilePath)) {
          return;
        }
        foreach (Document d in fList.Values) {
          d.Watcher.Dispose();
        }
        fList.Clear();

        try {
          using (Stream stream = DataFile.OpenForRead(fListFilePath)) {
            XmlTextReader xml = new XmlTextReader(stream);
            xml.Namespaces = false;
            xml.MoveToContent();
            // Only a non-empty root named printeddocuments is read; its document children supply a
            // path attribute, and any other node is skipped whole.
            if (!xml.IsEmptyElement && xml.Name == "printeddocuments") {
              xml.Read();
              while (!xml.EOF && xml.NodeType != XmlNodeType.EndElement) {
                if (xml.NodeType == XmlNodeType.Element && xml.Name == "document") {
                  string path = string.Empty;
                  while (!xml.EOF  && xml.MoveToNextAttribute()) {
                    switch (xml.Name) {
                      case "path":
                        path = xml.Value;
                        if (File.Exists(path)) {
                          // Passing true for loading holds back the per-item Save and Changed
                          // while the file is still being read.
                          AddDocument(path, true);
                        } else {
                          // A path whose file is gone is not added, and the flag makes the list
                          // file be rewritten without it.
                          legacy = true;
                        }
                        break;
                    }
                  }
                  xml.MoveToElement();
                  xml.Read();
                } else {
                  xml.Skip();
                }
              }
            }
            xml.Read();
          }
        } catch (Exception e) {
          // A malformed file is only traced; documents added before the error stay in the list.
          Trace.WriteLine(e);
        }
      }
      if (legacy) {
        // Runs after the lock is released, still on the worker thread; OnChanged inside Save
        // passes the notification to the control's thread.
        Save();
      } else {
        OnChanged();
      }
    } // Load
    
    public void AddDocument(string path) {
      AddDocument(path, false);
    }

    void AddDocument(string path, bool loading) {
      FileSystemWatcher w;

      lock (fList) {
        if (File.Exists(path) && !fList.ContainsKey(path.ToLowerInvariant())) {
          // The filter is the file's own name, and NotifyFilters.FileName limits events to name
          // changes, which covers both deletes and renames.
          w = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
          w.NotifyFilter = NotifyFilters.FileName;
          w.Deleted += new FileSystemEventHandler(Watcher_Deleted);
          w.Renamed += new RenamedEventHandler(Watcher_Renamed);
          try {
            w.EnableRaisingEvents = true;
            fList.Add(path.ToLowerInvariant(), new Document(path, w));
            if (!loading) {
              Save();
            }
          } catch { }
        }
      }
    } // AddDocument

    public void RemoveDocument(string path) {
      string key;
      Document d;

      lock (fList) {
        key = path.ToLowerInvariant();
        if (fList.ContainsKey(key)) {
          d = fList[key];
          d.Watcher.Dispose();
          fList.Remove(key);
          Save();
        }
      }
    } // RemoveDocument

    public void ClearDocuments() {
      lock (fList) {
        if (fList.Count > 0) {
          foreach (Document d in fList.Values) {
            d.Watcher.Dispose();
          }
          fList.Clear();
          Save();
        }
      }
    } // ClearDocuments

    public string[] GetDocuments() {
      List<string> list;
      lock (fList) {
        list = new List<string>();
        foreach (Document d in fList.Values) {
          list.Add(d.Path);
        }
        return list.ToArray();
      }
    } // GetDocuments

    void Watcher_Renamed(object sender, RenamedEventArgs e) {
      VoidDelegate a;
      // The old path is used because the entry is keyed by the name the file had before the
      // rename.
      a = delegate() { RemoveDocument(e.OldFullPath); };
      if (fInvokeControl.InvokeRequired) {
        fInvokeControl.BeginInvoke(a);
      } else {
        a();
      }
    } // Watcher_Renamed

    void Watcher_Deleted(object sender, FileSystemEventArgs e) {
      VoidDelegate a;
      a = delegate() { RemoveDocument(e.FullPath); };
      if (fInvokeControl.InvokeRequired) {
        fInvokeControl.BeginInvoke(a);
      } else {
        a();
      }
    } // Watcher_Deleted

    private void Save() {
      lock (fList) {
        using (NewFile file = DataFile.OpenForUpdate(fListFilePath)) {
          using (XmlTextWriter xml = new XmlTextWriter(file, Encoding.UTF8)) {
            xml.Namespaces = false;
            xml.Formatting = Formatting.Indented;

            xml.WriteStartDocument();
            xml.WriteStartElement("printeddocuments");
            // Entries whose file no longer exists are left out of the written file, although they
            // stay in memory.
            foreach (KeyValuePair<string, Document> item in fList) {
              if (item.Value != null &&
                  !string.IsNullOrEmpty(item.Value.Path) &&
                  File.Exists(item.Value.Path)) {
                xml.WriteStartElement("document");
                xml.WriteAttributeString("path", item.Value.Path);
                xml.WriteEndElement();
              }
            }
            xml.WriteEndElement();
            xml.WriteEndDocument();
            xml.Flush();
          }
          file.Commit();
        }
        OnChanged();
      }
    } // Save

    private delegate void VoidDelegate();
  } // class PrintedDocumentList

} // namespace Garviria.OnCourse.Notes
