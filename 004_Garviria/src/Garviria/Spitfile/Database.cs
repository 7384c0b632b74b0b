/*
 * Named databases of records shared between programs (the add-in and the desktop gadget). A
 * database is a folder under the databases root ($SPITFILE_ROOT, else the user's local application
 * data); a record is one XML file in it, keyed by its file name, and reads as nested dictionaries:
 * each element is a key whose value is its text, or a dictionary when it has attributes or child
 * elements (its attributes under "attributes", its own text under "value"). Setting a record writes
 * its file at once (null deletes it) and raises Created, Updated or Deleted with InternalChange set;
 * changes another instance or process makes to the folder are seen by polling and raised with
 * InternalChange clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace Garviria.Spitfile
{
    /// <summary>
    /// Handlers get the Database that raised the change as sender; external changes arrive on a
    /// thread-pool thread from the poll timer, and changes made through the indexer arrive on the
    /// thread that set the record.
    /// </summary>
    public delegate void DatabaseFileChangedEvent(object sender, DatabaseFileChangedEventArgs args);

    /// <summary>
    /// Built once per change and never altered, so the same instance can be handed to every
    /// subscriber.
    /// </summary>
    public class DatabaseFileChangedEventArgs : EventArgs
    {
        private readonly string m_filename;
        private readonly IDictionary m_data;
        private readonly bool m_internalChange;

        public DatabaseFileChangedEventArgs(string filename, IDictionary data, bool internalChange)
        {
            m_filename = filename;
            m_data = data;
            m_internalChange = internalChange;
        }

        public string Filename
        {
            get { return m_filename; }
        }

        /// <summary>
        /// The record as it is now; for a deleted record, as it was last seen.
        /// </summary>
        public IDictionary Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// True when this instance made the change.
        /// </summary>
        public bool InternalChange
        {
            get { return m_internalChange; }
        }
    }

    /// <summary>
    /// m_known holds what this instance last saw of each record (write time, length, parsed data);
    /// the indexer setter updates it for its own writes, and each poll compares the folder against
    /// it, so a record this instance just wrote is not raised a second time as an external change.
    /// </summary>
    public class Database : IDisposable
    {
        private const string RecordElement = "record";
        private const string AttributesKey = "attributes";
        private const string ValueKey = "value";
        private const string TempSuffix = ".tmp";
        /// <summary>
        /// Used both as the timer period and as how long a poll waits for m_sync before giving up
        /// until the next tick.
        /// </summary>
        private const int PollMilliseconds = 500;

        /// <summary>
        /// A snapshot of one record file: a later poll treats the record as changed when either
        /// Stamp (UTC last write time) or Length differs from this.
        /// </summary>
        private sealed class KnownFile
        {
            public DateTime Stamp;
            public long Length;
            public IDictionary Data;
        }

        private readonly string m_name;
        private readonly string m_directory;
        private readonly object m_sync = new object();
        /// <summary>
        /// Keys are compared ignoring case, so "Note.xml" and "note.xml" share one entry.
        /// </summary>
        private readonly Dictionary<string, KnownFile> m_known = new Dictionary<string, KnownFile>(StringComparer.OrdinalIgnoreCase);
        private Timer m_timer;
        /// <summary>
        /// Separate from m_sync so that a poll, including the raising of its events, runs one at a
        /// time, while the setter only waits on m_sync.
        /// </summary>
        private readonly object m_polling = new object();

        public event DatabaseFileChangedEvent Created;
        public event DatabaseFileChangedEvent Updated;
        public event DatabaseFileChangedEvent Deleted;

        /// <summary>
        /// Records already in the folder are recorded in m_known without raising any event, so
        /// subscribers hear only of changes made after construction; a file that cannot be parsed
        /// yet is kept with null Data.
        /// </summary>
        public Database(string name)
        {
            m_name = name;
            m_directory = Path.Combine(RootDirectory, name);
            Directory.CreateDirectory(m_directory);
            foreach (string filename in ListFiles())
            {
                KnownFile known = Stat(filename);
                if (known != null)
                {
                    known.Data = TryRead(filename);
                    m_known[filename] = known;
                }
            }
            // The first poll runs 500 ms after construction and then every 500 ms on a thread-pool
            // thread until Dispose.
            m_timer = new Timer(delegate { Poll(); }, null, PollMilliseconds, PollMilliseconds);
        }

        /// <summary>
        /// Read again on every access, so changing SPITFILE_ROOT affects later calls; an unset or
        /// empty variable falls back to LocalApplicationData\Garviria\Spitfile.
        /// </summary>
        private static string RootDirectory
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("SPITFILE_ROOT");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garviria"), "Spitfile");
                }
                return root;
            }
        }

        /// <summary>
        /// The names of every database under the root.
        /// </summary>
        public static string[] GetAllDatabases()
        {
            // A missing root gives an empty array rather than an exception; names are sorted
            // ignoring case.
            if (!Directory.Exists(RootDirectory))
            {
                return new string[0];
            }
            string[] directories = Directory.GetDirectories(RootDirectory);
            string[] names = new string[directories.Length];
            for (int i = 0; i < directories.Length; i++)
            {
                names[i] = Path.GetFileName(directories[i]);
            }
            Array.Sort(names, StringComparer.OrdinalIgnoreCase);
            return names;
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The file names of the records.
        /// </summary>
        public string[] Files
        {
            // Lists the folder on each call rather than using m_known, so it includes files this
            // instance has not polled yet.
            get { return ListFiles(); }
        }

        /// <summary>
        /// The record kept in the file, or null; setting null deletes the record.
        /// </summary>
        public IDictionary this[string filename]
        {
            // Reads the file on every get; a missing file gives null, and so does one that fails
            // to load or parse.
            get { return TryRead(filename); }
            set
            {
                DatabaseFileChangedEventArgs args;
                DatabaseFileChangedEvent handler;
                // The handler is chosen under the lock but invoked after it is released, so
                // subscribers run without holding m_sync.
                lock (m_sync)
                {
                    string path = Path.Combine(m_directory, filename);
                    KnownFile known;
                    m_known.TryGetValue(filename, out known);
                    if (value == null)
                    {
                        // Deleting a record that has no file does nothing and raises no event.
                        if (!File.Exists(path))
                        {
                            return;
                        }
                        File.Delete(path);
                        m_known.Remove(filename);
                        // The event carries the data last known for the record, or null if this
                        // instance never saw it.
                        args = new DatabaseFileChangedEventArgs(filename, known == null ? null : known.Data, true);
                        handler = Deleted;
                    }
                    else
                    {
                        // Checked before writing: an existing file raises Updated, a new one
                        // raises Created.
                        bool existed = File.Exists(path);
                        Write(path, value);
                        KnownFile written = Stat(filename);
                        // The event data is read back from disk, so values come back as text, e.g.
                        // an int 5 set here arrives in the event as the string "5".
                        written.Data = Read(filename);
                        m_known[filename] = written;
                        args = new DatabaseFileChangedEventArgs(filename, written.Data, true);
                        handler = existed ? Updated : Created;
                    }
                }
                if (handler != null)
                {
                    handler(this, args);
                }
            }
        }

        /// <summary>
        /// Records are written when they are set; this takes in at once the changes made from
        /// outside so far, raising their events before it returns.
        /// </summary>
        public void Flush()
        {
            Poll();
        }

        /// <summary>
        /// After this, polls return without looking at the folder, so Flush raises nothing; setting
        /// records still writes files and raises events.
        /// </summary>
        public void Dispose()
        {
            lock (m_sync)
            {
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
        }

        private string[] ListFiles()
        {
            List<string> names = new List<string>();
            if (Directory.Exists(m_directory))
            {
                foreach (string path in Directory.GetFiles(m_directory))
                {
                    // Skips the temporary files that Write creates, so a half-written record is
                    // never listed.
                    if (!path.EndsWith(TempSuffix, StringComparison.OrdinalIgnoreCase))
                    {
                        names.Add(Path.GetFileName(path));
                    }
                }
            }
            names.Sort(StringComparer.OrdinalIgnoreCase);
            return names.ToArray();
        }

        /// <summary>
        /// Returns null when the file does not exist, e.g. when it was deleted after the folder was
        /// listed.
        /// </summary>
        private KnownFile Stat(string filename)
        {
            FileInfo info = new FileInfo(Path.Combine(m_directory, filename));
            if (!info.Exists)
            {
                return null;
            }
            KnownFile known = new KnownFile();
            known.Stamp = info.LastWriteTimeUtc;
            known.Length = info.Length;
            return known;
        }

        /// <summary>
        /// Compares the folder with what this instance knows and raises an event for each record
        /// created, changed or deleted from outside. One poll at a time, events included, so that
        /// Flush returns only after the changes seen so far were raised.
        /// </summary>
        private void Poll()
        {
            lock (m_polling)
            {
                PollAndRaise();
            }
        }

        private void PollAndRaise()
        {
            List<KeyValuePair<DatabaseFileChangedEvent, DatabaseFileChangedEventArgs>> changes =
                new List<KeyValuePair<DatabaseFileChangedEvent, DatabaseFileChangedEventArgs>>();
            // If the setter or Dispose holds m_sync for longer than 500 ms, this poll is skipped
            // and the next tick tries again; Flush then returns without raising anything.
            if (!Monitor.TryEnter(m_sync, PollMilliseconds))
            {
                return;
            }
            try
            {
                // A null timer means Dispose has run.
                if (m_timer == null)
                {
                    return;
                }
                string[] files = ListFiles();
                foreach (string filename in files)
                {
                    KnownFile now = Stat(filename);
                    if (now == null)
                    {
                        continue;
                    }
                    KnownFile known;
                    bool isKnown = m_known.TryGetValue(filename, out known);
                    // An unchanged write time and length means the record is taken as unchanged
                    // and is not re-read.
                    if (isKnown && known.Stamp == now.Stamp && known.Length == now.Length)
                    {
                        continue;
                    }
                    // Only reached for a new file or one whose write time or length changed;
                    // nothing goes into m_known until the file parses, so a failed read is retried
                    // at the next poll.
                    now.Data = TryRead(filename);
                    if (now.Data == null)
                    {
                        // Being written: taken in at the next poll.
                        continue;
                    }
                    m_known[filename] = now;
                    changes.Add(new KeyValuePair<DatabaseFileChangedEvent, DatabaseFileChangedEventArgs>(
                        isKnown ? Updated : Created, new DatabaseFileChangedEventArgs(filename, now.Data, false)));
                }
                // Iterates over a copy of the keys because entries are removed inside the loop.
                foreach (string filename in new List<string>(m_known.Keys))
                {
                    // A record counts as deleted only when it is missing from the listing and its
                    // file is also absent now, so a file that reappears between the two checks is
                    // kept.
                    if (Array.IndexOf(files, filename) < 0 && !File.Exists(Path.Combine(m_directory, filename)))
                    {
                        KnownFile known = m_known[filename];
                        m_known.Remove(filename);
                        changes.Add(new KeyValuePair<DatabaseFileChangedEvent, DatabaseFileChangedEventArgs>(
                            Deleted, new DatabaseFileChangedEventArgs(filename, known.Data, false)));
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_sync);
            }
            // Events are raised after m_sync is released but still under m_polling, in the order
            // the changes were found, created and updated ones before deleted ones.
            foreach (KeyValuePair<DatabaseFileChangedEvent, DatabaseFileChangedEventArgs> change in changes)
            {
                if (change.Key != null)
                {
                    change.Key(this, change.Value);
                }
            }
        }

        #region Files
        /// <summary>
        /// Turns I/O and XML failures into null; other exceptions still propagate.
        /// </summary>
        private IDictionary TryRead(string filename)
        {
            try
            {
                return Read(filename);
            }
            catch (IOException)
            {
                return null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private IDictionary Read(string filename)
        {
            string path = Path.Combine(m_directory, filename);
            if (!File.Exists(path))
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            // The root element's own name is not checked; only its attributes, text and children
            // are read.
            document.Load(path);
            return ReadDictionary(document.DocumentElement);
        }

        private static IDictionary ReadDictionary(XmlElement element)
        {
            // Child elements with the same name overwrite each other, so only the last one is
            // kept.
            Hashtable dictionary = new Hashtable();
            if (element.Attributes.Count > 0)
            {
                Hashtable attributes = new Hashtable();
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    // Names were encoded by Write with XmlConvert.EncodeLocalName, e.g. the key
                    // "my key" is stored as "my_x0020_key" and decoded back to "my key" here.
                    attributes[XmlConvert.DecodeName(attribute.Name)] = attribute.Value;
                }
                dictionary[AttributesKey] = attributes;
            }
            StringBuilder text = new StringBuilder();
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null)
                {
                    dictionary[XmlConvert.DecodeName(child.Name)] = ReadValue(child);
                }
                else if (node is XmlText || node is XmlCDataSection)
                {
                    text.Append(node.Value);
                }
            }
            // Text that is only whitespace is dropped; any other text is kept untrimmed under
            // "value".
            if (text.ToString().Trim().Length > 0)
            {
                dictionary[ValueKey] = text.ToString();
            }
            return dictionary;
        }

        /// <summary>
        /// `&lt;a&gt;hi&lt;/a&gt;` reads as the string "hi", an empty `&lt;a/&gt;` as "", and
        /// `&lt;a x="1"&gt;hi&lt;/a&gt;` as a dictionary holding attributes {x: "1"} and value
        /// "hi".
        /// </summary>
        private static object ReadValue(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    return ReadDictionary(element);
                }
            }
            if (element.Attributes.Count > 0)
            {
                return ReadDictionary(element);
            }
            return element.InnerText;
        }

        /// <summary>
        /// Writes beside the file and then moves it in place, so a reader never sees half a record.
        /// </summary>
        private static void Write(string path, IDictionary record)
        {
            // Appends a 32-digit hex GUID and .tmp to the path, so concurrent writers never share
            // a temporary file and ListFiles skips them all.
            string temp = path + "." + Guid.NewGuid().ToString("N") + TempSuffix;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(temp, settings))
            {
                writer.WriteStartElement(RecordElement);
                WriteDictionary(writer, record);
                writer.WriteEndElement();
            }
            // File.Move does not overwrite an existing target, so the old file is deleted first.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temp, path);
        }

        private static void WriteDictionary(XmlWriter writer, IDictionary dictionary)
        {
            // Attributes are written first because XmlWriter accepts attributes only before any
            // text or child element of the current element.
            IDictionary attributes = dictionary[AttributesKey] as IDictionary;
            if (attributes != null)
            {
                foreach (DictionaryEntry entry in attributes)
                {
                    if (entry.Value != null)
                    {
                        writer.WriteAttributeString(XmlConvert.EncodeLocalName(entry.Key.ToString()), ToText(entry.Value));
                    }
                }
            }
            // A non-dictionary "value" becomes the element's own text; a dictionary under "value"
            // is written below as a child element named "value".
            object value = dictionary[ValueKey];
            if (value != null && !(value is IDictionary))
            {
                writer.WriteString(ToText(value));
            }
            foreach (DictionaryEntry entry in dictionary)
            {
                string key = entry.Key.ToString();
                // Null entries are skipped entirely, so they do not come back when the record is
                // read.
                if (entry.Value == null || key == AttributesKey || (key == ValueKey && !(entry.Value is IDictionary)))
                {
                    continue;
                }
                writer.WriteStartElement(XmlConvert.EncodeLocalName(key));
                IDictionary nested = entry.Value as IDictionary;
                if (nested != null)
                {
                    WriteDictionary(writer, nested);
                }
                else
                {
                    writer.WriteString(ToText(entry.Value));
                }
                writer.WriteEndElement();
            }
        }

        private static string ToText(object value)
        {
            // Formats with the invariant culture, so 1.5 is written as "1.5" whatever the user's
            // locale.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
