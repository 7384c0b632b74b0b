/*
 * Holds the pages of a handwritten notebook and reads and writes them as XML. The XML may sit
 * behind a binary header whose front part stores embedded images and fonts. It also runs one
 * low-priority worker thread that turns stroke edits into layout and recognition results.
 * Foreground callers report stroke additions, deletions and moves as jobs on a shared queue
 * guarded by Monitor; the worker consolidates them per page, divides the strokes, optionally runs
 * background recognition, and hands the resulting element tree back to the page. Batch numbers tie
 * divide and recognition jobs to the stroke state they were started for, so stale ones are
 * dropped. An idle event tells waiters and savers when all queued work has drained.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security;
using System.Drawing;
using System.Drawing.Drawing2D;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{
  /// <summary>
  /// Ink Document.
  /// </summary>
  public class Document : IDisposable
  {
    /// <summary>
    /// Marks a combined file: a binary header, then the XML at an offset stored in that header.
    /// When the same file is reopened as a binder store, this value is also accepted as the store's
    /// signature.
    /// </summary>
    internal const uint BinarySignature = 0xB9DA0213;
    /// <summary>
    /// Must match exactly; any other version makes Load(string) read the whole file as XML.
    /// </summary>
    internal const int  BinaryVersion   = 1;
    /// <summary>
    /// Signature of a standalone binder store stream passed to Load beside the XML; its header is
    /// read as signature, version, then the font table offset.
    /// </summary>
    internal const uint BinderSignature = 0xB9DA0210;
    internal const int  BinderVersion   = 1;

    /// <summary>
    /// Tags each embedded image record at the position GetBinder is given: this signature, an Int32
    /// byte count, then that many bytes.
    /// </summary>
    internal const uint EmfSignature    = 0xB9DA0211;
    /// <summary>
    /// Tags the font table at the offset held in the store's third header field: a count, then for
    /// each entry a name string, an Int32 size and the font bytes.
    /// </summary>
    internal const uint FontSignature   = 0xB9DA0212;

    // Pages
    private Pages fPages;

    // Recognition
    private RecognizerContext fContext;
    /// <summary>
    /// Created on first use of the RecognizerContext property; the context stays null when no
    /// recognizer is installed.
    /// </summary>
    private Recognizers       fRecognizers;

    // Analysis
    private int            fAnalysisSuspended;
    /// <summary>
    /// Guards the running flag, the thread reference and the suspension count kept in
    /// fAnalysisSuspended; Start, Stop and most of WaitForBackgroundAnalysis hold it so they never
    /// interleave.
    /// </summary>
    private object         fAnalysisThreadMutex;
    /// <summary>
    /// Pending jobs in arrival order; every access, plus each Monitor.Wait and Pulse, goes through
    /// a lock on this list, which also guards fExitAnalysis.
    /// </summary>
    private ArrayList      fAnalysisQueue;
    private bool           fExitAnalysis;
    private bool           fAnalysisRunning;
    /// <summary>
    /// Set while the worker has nothing queued and no divide or recognition outstanding; every
    /// enqueue resets it and only the worker sets it. It starts set, so a document with no analysis
    /// reads as idle.
    /// </summary>
    private ManualResetEvent fAnalysisIdleEvent;
    private Thread         fAnalysisThread;

    /// <summary>
    /// Open stream holding the image records and font table; GetBinder seeks in it, so it must stay
    /// open while pages may ask for images.
    /// </summary>
    private Stream     fBinderStoreReader;
    private int        fBinderVersion;
    /// <summary>
    /// Set only when Load(string) found a combined file; Save(string) then keeps the binary prefix
    /// that comes before fXmlOffset.
    /// </summary>
    private string     fFilename;
    /// <summary>
    /// Byte position where the XML starts inside a combined file; zero for plain XML.
    /// </summary>
    private uint       fXmlOffset;
    /// <summary>
    /// Font name to raw bytes, read once at load and handed to every EmfImage that GetBinder
    /// builds. Names must be unique, since SortedList.Add throws on a duplicate key.
    /// </summary>
    private SortedList fBinderFonts;
    /// <summary>
    /// One-entry cache keyed by store position; asking again for the same image skips the seek and
    /// the read.
    /// </summary>
    private int        fCachedBinderId;
    private IBinder    fCachedBinder;

    // Session Variables
    private DateTime   fDate;
    /// <summary>
    /// Not set by the constructor, so it is null until assigned or loaded; Save writes the
    /// attribute only when it is non-empty.
    /// </summary>
    private string     fSource;

    /// <summary>
    /// Leaves the worker stopped and the idle event set; the date starts as today with no time
    /// part.
    /// </summary>
    public Document()
    {
      fPages                = new Pages(this);
      fContext              = null;
      fRecognizers          = null;
      fAnalysisSuspended    = 0;
      fAnalysisThreadMutex  = new object();
      fAnalysisQueue        = new ArrayList();
      fAnalysisRunning      = false;
      fAnalysisIdleEvent    = new ManualResetEvent(true);
      fAnalysisThread       = null;
      fBinderStoreReader    = null;
      fBinderVersion        = 0;
      fFilename             = string.Empty;
      fXmlOffset            = 0;
      fBinderFonts          = null;
      fCachedBinderId       = 0;
      fCachedBinder         = null;
      fDate                 = DateTime.Now.Date;
    }

    public Pages Pages
    {
      get { return fPages; }
    }

    public DateTime Date
    {
      get { return fDate; }
      // Drops the time part so the stored value always matches what Save writes and Load reads
      // back.
      set { fDate = value.Date; }
    }

    public string Source
    {
      get { return fSource; }
      set { fSource = value; }
    }

    public bool IsAnalysisRunning
    {
      get
      {
        // Zero-timeout check: true while the idle event is reset, which includes stroke jobs
        // queued before any worker has been started.
        return !fAnalysisIdleEvent.WaitOne(0, false);
      }
    }

    public RecognizerContext RecognizerContext
    {
      get
      {
        // Lazy creation under the document lock, so concurrent first calls create only one
        // context.
        lock (this)
        {
          if (fContext == null)
          {
            if (fRecognizers == null)
              fRecognizers = new Recognizers();
            // With no recognizers installed, the context stays null and every get repeats this
            // check and returns null.
            if (fRecognizers != null && fRecognizers.Count > 0)
            {
              try
              {
                fContext = fRecognizers.GetDefaultRecognizer().CreateRecognizerContext();
              }
              catch (InvalidOperationException)
              {
                // No default recognizer is set, so the first installed one is used instead.
                fContext = fRecognizers[0].CreateRecognizerContext();
              }
            }
          }
          return fContext;
        }
      }
      set
      {
        lock (this)
        {
          // Replaces the shared context; assigning null makes the next get create a fresh default
          // one.
          fContext = value;
        }
      }
    }

    private void LogVerbose(string message)
    {
      // Writes only when the shared trace switch is at verbose level, so the many progress
      // messages cost nothing otherwise.
      if (Doodle.TraceSwitch.TraceVerbose)
      {
        Trace.WriteLine(message);
      }
    }

    public void StartBackgroundAnalysis()
    {
      // A second call while the worker runs does nothing; the started event fires only on a real
      // start and is raised while the mutex is still held.
      lock (fAnalysisThreadMutex)
      {
        if (!fAnalysisRunning)
        {
          fExitAnalysis                 = false;
          fAnalysisRunning              = true;
          // A fresh worker starts unsuspended, whatever count was left from before.
          fAnalysisSuspended            = 0;
          fAnalysisThread               = new Thread(new ThreadStart(AnalysisThreadProc));
          fAnalysisThread.Name          = "Ink Analysis";
          // Lowest priority also turns on the worker's five-second quiet-period wait before each
          // job, so bursts of pen input are batched together.
          fAnalysisThread.Priority      = ThreadPriority.Lowest;
          fAnalysisThread.Start();

          if (this.BackgroundAnalysisStarted != null)
            this.BackgroundAnalysisStarted(this, new EventArgs());
        }
      }
    }

    public void StopBackgroundAnalysis()
    {
      lock (fAnalysisThreadMutex)
      {
        if (fAnalysisRunning)
        {
          fAnalysisRunning = false;
          fAnalysisSuspended = 0;

          // Priority is raised first so the worker gets CPU time to finish, and so its
          // quiet-period loop ends at the next pulse instead of waiting through more five-second
          // timeouts.
          fAnalysisThread.Priority = ThreadPriority.Normal;

          lock (fAnalysisQueue)
          {
            // The exit flag is set under the queue lock so the worker sees it at its next check.
            // The idle event is reset so that only the worker's own Set on exit marks completion.
            // The pulse wakes a worker blocked in Monitor.Wait.
            fExitAnalysis = true;
            fAnalysisIdleEvent.Reset();
            Monitor.Pulse(fAnalysisQueue);
          }

          // Blocks until the worker has disposed its recognizer context and divider and left its
          // loop; the mutex is still held, so no start can race with this.
          fAnalysisThread.Join();
          fAnalysisThread = null;

          if (this.BackgroundAnalysisStopped != null)
            this.BackgroundAnalysisStopped(this, new EventArgs());
        }
      }
    }

    /// <summary>
    /// Blocks until queued stroke work and both passes have finished. If no worker runs, it starts
    /// one and stops it again afterwards. The nested StartBackgroundAnalysis call re-enters
    /// fAnalysisThreadMutex, which Monitor allows on the same thread, and the stop in the finally
    /// block runs after the mutex is released.
    /// </summary>
    public void WaitForBackgroundAnalysis()
    {
      LogVerbose("Enter WaitForBackgroundAnalysis.");
      bool analysisStart = false;
      int saveAnalysisSuspended = 0;
      bool suspensionSaved = false;
      try
      {
        lock (fAnalysisThreadMutex)
        {
          // The page scan is under the document lock, the same lock Load and Save take, so the
          // page list cannot change while it is read.
          bool needAnalysis = false;
          lock (this)
          {
            // Look for pages that need analysis.
            foreach (Page page in fPages)
            {
              if (page.AnalysisNeeded)
              {
                needAnalysis = true;
                break;
              }
            }
          }

          lock (fAnalysisQueue)
          {
            // If no pages need analysis and the background thread is not running and the jobs
            // queue is empty, then there is nothing to do.
            if (!needAnalysis && !fAnalysisRunning && fAnalysisQueue.Count == 0)
            {
              LogVerbose("Leave WaitForBackgroundAnalysis (Nothing to analyze).");
              return;
            }
          }

          // Save the suspension before we disable the background thread.  We need to be sure that the
          // background thread is running at the lowest priority (i.e. not suspended).  We will restore
          // it on the way out.
          saveAnalysisSuspended = fAnalysisSuspended;
          suspensionSaved = true;
          // Zeroing the count keeps the worker's sleep loops from stalling this wait; the saved
          // count is put back in the finally block even when an exception escapes.
          fAnalysisSuspended = 0;

          // If the background analysis thread is not running, then start it.
          if (!fAnalysisRunning)
          {
            analysisStart = true;
            LogVerbose("Starting background analysis thread.");
            StartBackgroundAnalysis();
            LogVerbose("Background analysis thread started.");
          }

          // Set background analysis thread at the foreground priority so that it will not be preempted
          // by the main thread.
          fAnalysisThread.Priority = Thread.CurrentThread.Priority;

          // Wake up the background analysis thread in case it has nothing to do (divide the strokes
          // into paragraphs, lines, words, and drawings.
          lock (fAnalysisQueue)
          {
            // A pulse with an empty queue just makes the worker re-run its idle check. It also
            // ends a quiet-period wait, now that the worker's priority is no longer lowest.
            Monitor.Pulse(fAnalysisQueue);
          }

          // Wait for the background analysis thread to finish pass 1.
          LogVerbose("Waiting for background analysis (Pass 1).");
          // Returns once the worker reports idle, which needs an empty queue and no divide or
          // recognition outstanding.
          fAnalysisIdleEvent.WaitOne();
          LogVerbose("Background analysis complete (Pass 1).");

          // Tell every page to start the second pass.
          lock (this)
          {
            foreach (Page page in fPages)
            {
              // Each page is asked to start its analysis; any job this queues resets the idle
              // event before the next wait.
              page.StartBackgroundAnalysis();
            }
          }

          // Wait for the background analysis thread to finish pass 2.
          LogVerbose("Waiting for background analysis (Pass 2).");
          // The second wait covers the work queued by the pages in the step before.
          fAnalysisIdleEvent.WaitOne();
          LogVerbose("Background analysis complete (Pass 2).");

          // Set the background analysis thread at the lowest priority because there is no more reason
          // to be in a hurry.
          fAnalysisThread.Priority = ThreadPriority.Lowest;
        }
      }
      finally
      {
        // If we started the background analysis thread, then we need to stop it now that we are done.
        if (analysisStart)
        {
          LogVerbose("Stopping background analysis thread.");
          // Only a worker started by this call is stopped, so a worker the caller started keeps
          // running.
          StopBackgroundAnalysis();
          LogVerbose("Background analysis thread stopped.");
        }

        // Restore the suspension.
        if (suspensionSaved)
          fAnalysisSuspended = saveAnalysisSuspended;
      }
      LogVerbose("Leave WaitForBackgroundAnalysis.");
    }

    internal void SuspendBackgroundAnalysis()
    {
      lock (fAnalysisThreadMutex)
      {
        // Nested calls count up. The worker sleeps in 100 ms steps while the count is above zero,
        // checking before stroke updates, division, recognition handling and each word it builds.
        fAnalysisSuspended++;
      }
    }

    internal void ResumeBackgroundAnalysis()
    {
      lock (fAnalysisThreadMutex)
      {
        // Must pair with an earlier Suspend; the worker continues only once the count is back to
        // zero.
        fAnalysisSuspended--;
      }
    }

    /// <summary>
    /// A missing or zero-length file returns without touching the document, so pages and file state
    /// stay as they were.
    /// </summary>
    public void Load(string filename)
    {
      // Sanity.
      if (!File.Exists(filename))
        return;
      FileInfo info = new FileInfo(filename);
      if (info.Length == 0)
        return;

      // Reset so that a plain XML file leaves no combined-file state; only the binary branch sets
      // these again.
      fFilename  = string.Empty;
      fXmlOffset = 0;
      Stream xmlStream     = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
      Stream binderStream  = null;
      try
      {

      // Check the file format.
      BinaryReader reader = new BinaryReader(xmlStream, System.Text.Encoding.UTF8);
      // Combined-file header: signature, version, a field read here as reserved, then the XML
      // offset. Any other first four bytes make the whole file XML.
      if (reader.ReadUInt32() == BinarySignature)
      {
        int version = reader.ReadInt32();
        if (version == Document.BinaryVersion)
        {
          // The binder store reader later reads this same field as its font table offset, because
          // it receives this stream from position zero.
          uint reserved1 = reader.ReadUInt32();   // RESERVED
          fXmlOffset     = reader.ReadUInt32();
          fFilename      = filename;
          binderStream   = xmlStream;
          // Everything from the XML offset to the end is copied into memory, so the XML reader and
          // the binder store can seek independently. Example: with an offset of 4096 in a
          // 10000-byte file, 5904 bytes of XML are copied in 4096-byte reads.
          binderStream.Position = fXmlOffset;
          xmlStream      = new MemoryStream();
          byte [] buffer = new byte[4096];
          while (true)
          {
            int count = binderStream.Read(buffer, 0, buffer.Length);
            if (count <= 0)
              break;
            xmlStream.Write(buffer, 0, count);
          }
          // Rewound so Load(Stream, Stream) sees the header at position zero; this file stream
          // stays open as the binder store.
          binderStream.Position = 0;
        }
      }
      // Needed in both cases: the memory copy was written to its end, and a plain file was moved
      // four bytes on by the signature check.
      xmlStream.Position = 0;

      Load(xmlStream, binderStream);
      }
      finally
      {
      // Closes the XML source; in the combined case that is the memory copy, and the file
      // stays open for images once the binder store has taken it.
      xmlStream.Close();
      if (binderStream != null && binderStream != fBinderStoreReader)
        binderStream.Close();
      }
    }

    public void Load(Stream stream)
    {
      Load(stream, null);
    }

    /// <summary>
    /// Holds the document lock for the whole read, so Save and the page scan in
    /// WaitForBackgroundAnalysis never see a half-loaded page list.
    /// </summary>
    public void Load(Stream stream, Stream binderStoreReader)
    {
      lock (this)
      {
        // Sanity.
        if (stream == null || stream.Length == 0)
        {
          // A null or empty stream yields a single blank page instead of an empty document.
          Pages.Clear();
          Pages.Add(new Page(this));
          return;
        }

        // A store shorter than sixteen bytes, or one with an unknown signature or version, is
        // ignored: no fonts are loaded, but the XML still loads.
        if (binderStoreReader != null && binderStoreReader.Length >= 16)
        {
          // Check the file format.
          BinaryReader binaryReader = new BinaryReader(binderStoreReader, System.Text.Encoding.UTF8);
          uint signature = binaryReader.ReadUInt32();
          if (signature == BinderSignature || signature == BinarySignature)
          {
            int version = binaryReader.ReadInt32();
            if (version == BinderVersion)
            {
              // The stream is adopted only after the version check, and the document keeps it open
              // from here; Dispose closes it only when Load(string) opened it.
              fBinderStoreReader = binderStoreReader;
              fBinderVersion     = version;
              fBinderFonts       = new SortedList();

              uint binderOffset  = binaryReader.ReadUInt32();
              // Seeks to the font table; when no font signature is found there, the font list
              // stays empty.
              fBinderStoreReader.Position = binderOffset;
              signature          = binaryReader.ReadUInt32();
              if (signature == FontSignature)
              {
                int cFonts = binaryReader.ReadInt32();
                for (int i = 0; i < cFonts; i++)
                {
                  string name     = binaryReader.ReadString();
                  int    size     = binaryReader.ReadInt32();
                  // A negative size or one reaching past the end of the stream throws
                  // EndOfStreamException instead of allocating a huge buffer or reading short.
                  if (size < 0 || size > fBinderStoreReader.Length - fBinderStoreReader.Position)
                    throw new EndOfStreamException();
                  byte[] fontData = binaryReader.ReadBytes(size);
                  fBinderFonts.Add(name, fontData);
                }
              }
            }
          }
        }

        // Load the document.
        XmlTextReader reader = new XmlTextReader(stream);
        // No external resources are resolved, and namespaces are off, so the xmlns attribute that
        // Save writes is read as an ordinary attribute and falls through the switch below.
        reader.XmlResolver = null;
        reader.Namespaces = false;
        reader.MoveToContent();
        // An empty or differently named root loads no pages, and nothing is cleared on this path,
        // so pages already in the document remain.
        if (!reader.IsEmptyElement && reader.Name == "document")
        {
          while (reader.MoveToNextAttribute())
          {
            switch (reader.Name)
            {
              case "date":
                // The date is parsed in the invariant culture and cut to its day; this matches the
                // RFC 1123 form that Save writes.
                fDate = DateTime.Parse(reader.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).Date;
                break;
              case "source":
                fSource = reader.Value;
                break;
            }
          }
          reader.MoveToElement();

          // Steps past the start tag into the children; the loop then runs until it reaches the
          // root's end tag.
          reader.Read();
          // Stationeries must come before the pages that use them, as Save writes them; each page
          // is loaded against the list read so far.
          ArrayList stationeries = new ArrayList();
          while (reader.NodeType != XmlNodeType.EndElement)
          {
            if (reader.NodeType == XmlNodeType.Element)
            {
              switch (reader.Name)
              {
              case "stationeries":
                // An empty stationeries element has no end tag; without this step the inner loop
                // would stop at the root's end tag and the Read after it would step past that tag.
                if (reader.IsEmptyElement) { reader.Read(); break; }
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                  if (reader.NodeType == XmlNodeType.Element)
                  {
                    switch (reader.Name)
                    {
                    case "stationery":
                      Stationery stationery = new Stationery();
                      stationery.Load(reader);
                      stationeries.Add(stationery);
                      break;
                    default:
                      reader.Skip();
                      break;
                    }
                  }
                  else
                    reader.Skip();
                }
                // Consumes the stationeries end tag.
                reader.Read();
                break;
              case "page":
                Page page = new Page(this);
                // Each page is appended once it has loaded; pages already in the collection are
                // kept.
                page.Load(reader, stationeries);
                fPages.Add(page);
                break;
              default:
                reader.Skip();
                break;
              }
            }
            else
              reader.Skip();
          }
        }
        // Moves past the root end tag.
        reader.Read();
      }
    }

    /// <summary>
    /// Writes to a file, keeping the binary image and font prefix when the document came from a
    /// combined file. A null or empty name is ignored.
    /// </summary>
    public void Save(string filename, bool waitForBackgroundAnalysis)
    {
      // Sanity.
      if (filename == null || filename.Length == 0)
        return;

      bool reopenBinderStoreReader = false;
      // Saving over the file whose stream is held open as the binder store: that handle is closed
      // first because the write below opens with FileShare.None, and it is reopened read-only at
      // the end.
      if (filename == fFilename && fBinderStoreReader != null)
      {
        fBinderStoreReader.Close();
        fBinderStoreReader = null;
        reopenBinderStoreReader = true;
      }

      using (Stream stream = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
      {
        // fFilename is set only for combined files, so this branch keeps the binary prefix.
        if (fFilename != null && fFilename.Length > 0)
        {
          if (fBinderStoreReader != null)
          {
            stream.SetLength(0);
            // Saving to a different file: the prefix up to fXmlOffset is copied from the
            // still-open store, then the XML follows. Example: an offset of 9000 is copied as
            // reads of 4096, 4096 and then min(4096, 808) = 808 bytes.
            fBinderStoreReader.Position = 0;
            byte [] buffer = new byte[4096];
            while (fBinderStoreReader.Position < fXmlOffset)
            {
              int count = fBinderStoreReader.Read(buffer, 0, (int)Math.Min(buffer.Length, fXmlOffset - fBinderStoreReader.Position));
              if (count <= 0)
                break;
              stream.Write(buffer, 0, count);
            }
            Save(stream, waitForBackgroundAnalysis, true);
          }
          else
          {
            // Same file: the prefix is already on disk, so the XML is written in place from its
            // offset, and the file is cut where the XML ends, dropping any longer old tail.
            stream.Position = fXmlOffset;
            Save(stream, waitForBackgroundAnalysis, true);
            stream.SetLength(stream.Position);
          }
        }
        else
        {
          // Plain XML from position zero; SetLength trims leftovers, because OpenOrCreate keeps
          // the old content of an existing file.
          Save(stream, waitForBackgroundAnalysis, false);
          stream.SetLength(stream.Position);
        }
        stream.Close();
      }

      if (reopenBinderStoreReader)
      {
        // The prefix bytes were not rewritten, so positions passed to GetBinder still point at the
        // same records.
        fBinderStoreReader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
      }
    }

    /// <summary>
    /// Always waits for analysis before writing, and keeps binder references.
    /// </summary>
    public void Save(Stream stream)
    {
      Save(stream, true);
    }

    /// <summary>
    /// Keeps binder references and returns true when analysis was still busy as writing began.
    /// </summary>
    public bool Save(Stream stream, bool waitForBackgroundAnalysis)
    {
      return Save(stream, waitForBackgroundAnalysis, true);
    }

    /// <summary>
    /// Returns whether analysis was still busy when writing began, so the caller can tell the
    /// output may lack pending recognition. The writer is flushed but not closed, which leaves the
    /// stream open for the caller.
    /// </summary>
    public bool Save(Stream stream, bool waitForBackgroundAnalysis, bool useBinderStore)
    {
      if (waitForBackgroundAnalysis)
        WaitForBackgroundAnalysis();

      bool analysisRunning = false;
      lock (this)
      {
        // Checked under the document lock, at the same moment the pages are captured for writing.
        analysisRunning = !fAnalysisIdleEvent.WaitOne(0, false);

        XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
        writer.Formatting = Formatting.Indented;
        writer.WriteStartElement("document");
        writer.WriteAttributeString("xmlns", "http://www.garviria.com/namespace/ink");
        writer.WriteAttributeString("version", "1.0");
        // RFC 1123 date form in the invariant culture; Load parses it back and keeps only the day.
        writer.WriteAttributeString("date", Date.Date.ToString("r", CultureInfo.InvariantCulture));
        if (fSource != null && fSource.Length > 0)
          writer.WriteAttributeString("source", fSource);

        // Distinct stationeries in the order pages first use them; ArrayList.Contains compares
        // with Equals, so pages sharing a stationery cause it to be written once.
        ArrayList stationeries = new ArrayList();
        foreach (Page page in fPages)
        {
          if (!stationeries.Contains(page.Stationery))
            stationeries.Add(page.Stationery);
        }

        writer.WriteStartElement("stationeries");
        foreach (Stationery stationery in stationeries)
        {
          stationery.Save(writer);
        }
        writer.WriteEndElement();

        foreach (Page page in fPages)
        {
          // Each page gets the shared list and the caller's choice of whether binder references
          // may be written.
          page.Save(writer, stationeries, useBinderStore);
        }
        writer.WriteEndElement();
        writer.Flush();
      }
      return analysisRunning;
    }

    public event            EventHandler BackgroundAnalysisStarted;
    public event            EventHandler BackgroundAnalysisStopped;

    public event PageEventHandler RecognitionChanged;
    public event PageEventHandler SizeChanged;
    public event PageEventHandler StationeryChanged;

    /// <summary>
    /// Each call returns a new tokenizer over this document.
    /// </summary>
    public DocumentTokenizer GetTokenizer()
    {
      return new DocumentTokenizer(this);
    }

    /// <summary>
    /// Reports whether a worker thread exists, unlike IsAnalysisRunning, which reports queued or
    /// unfinished work.
    /// </summary>
    internal bool AnalysisRunning
    {
      get
      {
        lock (fAnalysisThreadMutex)
        {
          return fAnalysisRunning;
        }
      }
    }

    /// <summary>
    /// Called when ink is added to a page. The strokes are converted on the calling thread at
    /// enqueue time. The idle event is reset before the pulse, so a waiter never sees idle while
    /// this job is unprocessed.
    /// </summary>
    internal void StrokesAdded(AnalysisInfo analysis, Strokes strokes, Size minSize)
    {
      lock (fAnalysisQueue)
      {
        fAnalysisQueue.Add(new StrokeJob(StrokeJobType.Added, analysis, analysis.StrokeInfoFromInkStrokes(strokes), minSize));
        fAnalysisIdleEvent.Reset();
        Monitor.Pulse(fAnalysisQueue);
      }
    }

    /// <summary>
    /// Converted on the calling thread; the worker later removes the matching strokes from its
    /// analysis collections and, when it updates it stroke by stroke, from the divider.
    /// </summary>
    internal void StrokesDeleting(AnalysisInfo analysis, Strokes strokes, Size minSize)
    {
      lock (fAnalysisQueue)
      {
        fAnalysisQueue.Add(new StrokeJob(StrokeJobType.Deleting, analysis, analysis.StrokeInfoFromInkStrokes(strokes), minSize));
        fAnalysisIdleEvent.Reset();
        Monitor.Pulse(fAnalysisQueue);
      }
    }

    /// <summary>
    /// The worker handles a move as a removal followed by an add of the same strokes, and then
    /// recomputes the page size in full.
    /// </summary>
    internal void StrokesMoved(AnalysisInfo analysis, Strokes strokes, Size minSize)
    {
      lock (fAnalysisQueue)
      {
        fAnalysisQueue.Add(new StrokeJob(StrokeJobType.Moved, analysis, analysis.StrokeInfoFromInkStrokes(strokes), minSize));
        fAnalysisIdleEvent.Reset();
        Monitor.Pulse(fAnalysisQueue);
      }
    }

    /// <summary>
    /// Raises SizeChanged while holding the document lock, so handlers run one at a time with Load
    /// and Save.
    /// </summary>
    internal void UpdateSize(Page page)
    {
      lock (this)
      {
        if (SizeChanged != null)
          SizeChanged(this, new PageEventArgs(page));
      }
    }

    /// <summary>
    /// Raises StationeryChanged under the same document lock as SizeChanged.
    /// </summary>
    internal void StationeryChange(Page page)
    {
      lock (this)
      {
        if (StationeryChanged != null)
          StationeryChanged(this, new PageEventArgs(page));
      }
    }

    /// <summary>
    /// Reads one embedded image by its byte position in the binder store. Any position other than
    /// the cached one seeks, checks the image signature and reads a length-prefixed block. A wrong
    /// signature, a length past the end, or no store at all gives null. The cache starts at
    /// position zero with no image.
    /// </summary>
    internal IBinder GetBinder(int id)
    {
      if (id == fCachedBinderId)
        return fCachedBinder;
      else
      {
        if (fBinderStoreReader != null)
        {
          fBinderStoreReader.Position = id;
          BinaryReader reader = new BinaryReader(fBinderStoreReader, System.Text.Encoding.UTF8);
          uint signature = reader.ReadUInt32();
          if (signature == EmfSignature)
          {
            int cb      = reader.ReadInt32();
            // Example: at position 5000 in a 20000-byte store, 14992 bytes remain after the
            // eight-byte prefix, so a cb up to 14992 is read and anything larger returns null.
            if (cb < 0 || cb > fBinderStoreReader.Length - fBinderStoreReader.Position)
              return null;
            byte [] emf = reader.ReadBytes(cb);
            // Only a successful read replaces the cache, so a failed lookup keeps the previous
            // image cached.
            fCachedBinder   = new EmfImage(emf, fBinderFonts);
            fCachedBinderId = id;
            return fCachedBinder;
          }
        }
      }
      return null;
    }

    // Background Analysis Thread Loop
    private void AnalysisThreadProc()
    {
      // State kept across iterations: the page being analysed, its private stroke collections, the
      // divider and recognizer context, the pending-pass flags and the batch counter. skippedJobs
      // holds the stroke jobs taken in the current run. strokeJobs parks jobs for another page
      // until the current page's outstanding pass finishes.
      AnalysisInfo    analysis        = null;
      Strokes         strokes         = null;
      Strokes         highlightings   = null;
      RecognizerContext context       = null;
      Divider         divider         = null;
      // divideRequired means a DivideJob for the current batch is queued; recognitionJob means
      // background recognition for it is running. While either is true, the worker does not set
      // the idle event.
      bool            divideRequired  = false;
      bool            recognitionJob  = false;
      ArrayList       skippedJobs     = new ArrayList();
      ArrayList       strokeJobs      = new ArrayList();
      DivisionResult  divideResult    = null;
      RecognitionResult recognizeResult = null;
      DivisionUnits   activeRoot      = null;
      Elements        analyzeResult   = null;
      // Incremented for every set of stroke changes; divide and recognition jobs carry the value
      // they were started with and are dropped once it no longer matches.
      int             batch           = 0;
      // When true, the next pass skips the queue and processes the parked stroke jobs already
      // moved into skippedJobs.
      bool            resumeStrokeJobs = false;

      LogVerbose("Enter AnaylsisThreadProc");
      while (true)
      {
        try
        {
          Job job = null;
          if (!resumeStrokeJobs)
          {
            lock (fAnalysisQueue)
            {
              // Exit is checked first under the queue lock. Any queued jobs are abandoned, the
              // recognizer and divider are released, and the idle event is set so
              // StopBackgroundAnalysis and any waiter return.
              if (fExitAnalysis)
              {
                // If there is a Recognizer context, then we need to cancel the background recognition
                // and release resources if we were recognizing. Also dispose the divider if there is one.
                if (context != null)
                {
                  if (recognitionJob)
                  {
                    context.StopBackgroundRecognition();
                  }
                  context.Dispose();
                }
                if (divider != null) divider.Dispose();

                // Notify that we are finished.
                fAnalysisIdleEvent.Set();
                break;
              }
              if (fAnalysisQueue.Count == 0)
              {
                // Notify that we are done because nothing else is queued for the moment.
                // If our current job is re-division or re-recognition, then we don't change
                // the event since it is still busy.
                if (!divideRequired && !recognitionJob)
                  fAnalysisIdleEvent.Set();

                // Wait for more work to be queued.
                LogVerbose("Waiting for analysis job.");
                // Wait releases the queue lock and takes it back when pulsed by an enqueue, a
                // stop, a wait request or a recognition result.
                Monitor.Wait(fAnalysisQueue);

                // Just in case the Monitor pulse is acting badly and returns uspriasingly.
                if (fAnalysisQueue.Count == 0)
                  continue;
              }
              // Quiet period at lowest priority: every pulse within five seconds restarts the
              // wait, so queued input is held until five seconds pass with nothing new queued.
              // Raising the priority ends this loop at the next pulse or timeout.
              while (Thread.CurrentThread.Priority == ThreadPriority.Lowest)
              {
                // While running at the lowest priority, wait until no new job has been queued for
                // five seconds.
                if (!Monitor.Wait(fAnalysisQueue, 5000))
                  break;
              }

              // Get the next job.
              job = fAnalysisQueue[0] as Job;
              fAnalysisQueue.RemoveAt(0);

              // If it's a divide job, then make sure it's batch number is correct.
              if (job is DivideJob)
              {
                // Example: while the worker handles one set of strokes, more strokes are queued,
                // and DivideJob(4) is appended behind them. Handling those strokes clears
                // divideRequired and queues DivideJob(5), so DivideJob(4) fails this check and is
                // dropped.
                if (!divideRequired || ((DivideJob)job).Batch != batch)
                  continue;
              }
              // If its a recognition job, then make sure its batch number is correct, then retreive the
              // recognition.
              else if (job is RecognitionJob)
              {
                // A result is accepted only for the recognition this worker started for the
                // current batch, and results from a stopped run are discarded. A failed run
                // arrives with a null result and is still accepted.
                if (recognitionJob && ((RecognitionJob)job).Batch == batch)
                {
                  recognizeResult = ((RecognitionJob)job).Recognition;
                }
                else
                {
                  continue;
                }
              }
              else
              {
                // Otherwise, it's a stroke job, then we consolidate all adjacent stroke jobs.
                while (true)
                {
                  // Takes the whole run of stroke jobs at the head of the queue, up to the first
                  // divide or recognition job, into skippedJobs in order.
                  skippedJobs.Add(job);

                  if (fAnalysisQueue.Count == 0)
                    break;

                  Job next = fAnalysisQueue[0] as Job;
                  if (!(next is StrokeJob))
                    break;

                  fAnalysisQueue.RemoveAt(0);
                  job = next;
                }
              }
            }
          }
          // Cleared here so the parked jobs are replayed only once.
          resumeStrokeJobs = false;

          // A null job, as when replaying parked jobs, also takes this branch.
          if (!(job is DivideJob) && !(job is RecognitionJob))
          {
            // At this point we have one or more adjacent stroke jobs
            LogVerbose("Processing analysis stroke job.");
            StrokeJob strokeJob = skippedJobs[0] as StrokeJob;
            if (strokeJob.Analysis != analysis)
            {
              // A page change must wait while the current page has a pass outstanding, since
              // switching disposes the divider and context that pass uses. The jobs are parked in
              // order and replayed after that page's result is delivered.
              if (divideRequired || recognitionJob)
              {
                // Skip jobs not for our page because we are about to change pages for analysis.
                // Save them, in order, for a later go, once we are done.
                strokeJobs.AddRange(skippedJobs);
                skippedJobs.Clear();
                continue;
              }

              // Ok, we just switched to a different page.  First we need to discard the results for
              // our old page from analysis and then create a fresh analysis context if a new page.
              if (context != null) { context.Dispose(); context = null; }
              if (divider != null) divider.Dispose();

              analysis   = strokeJob.Analysis;
              strokes    = analysis.CreateAnalysisStrokes(false);
              highlightings
                         = analysis.CreateAnalysisStrokes(true);
              Strokes t  = analysis.CreateAnalysisStrokes(false);
              if (analysis.Context != null)
              {
                divider  = new Divider(t, analysis.Context.Clone());
                context  = analysis.Context.Clone();
                context.RecognitionWithAlternates += new RecognizerContextRecognitionWithAlternatesEventHandler(Context_RecognitionWithAlternates);
                context.Strokes = divider.Strokes;
              }
              else
              {
                divider  = new Divider(t);
              }
            }
            else
            {
              // Ok, we have new strokes and either our page results from pass 1 or 2 are now obsolete,
              // so discard them and start all over for this page.
              if (divideRequired)
              {
                // Divide job on our page is obsolete because the new strokes will force it.
                divideRequired = false;
              }
              // The running recognition is for the old stroke set, so it is stopped. The paragraph
              // transforms applied before it are undone by their inverses, returning the divider's
              // strokes to page coordinates before they are edited. Its late result will fail the
              // recognitionJob check.
              if (recognitionJob)
              {
                // Recognizer job on our page is obsolete because the new strokes will force it.
                context.StopBackgroundRecognition();
                recognitionJob = false;
                foreach (DivisionUnit unit in activeRoot)
                {
                  if (unit.Transform.IsInvertible)
                  {
                    Matrix matrix = (Matrix) unit.Transform.Clone();
                    matrix.Invert();
                    unit.Strokes.Transform(matrix);
                  }
                }
              }
            }

            // Make sure there are no background operations going on in the foreground. Note that
            // this will not actually wait until the foreground thread transitions from running to
            // not running, but rather that it is not running at the instance of time that we check
            // fAnalysisSuspended.  It's good enough for rock-n-roll.
            while (fAnalysisSuspended > 0)
              Thread.Sleep(100);

            // All adjacent stroke jobs for our page are consolidated and in order, so read them all.
            ArrayList newStrokeJobs = new ArrayList();
            // Takes the leading jobs for the current page out of skippedJobs; the first job for
            // another page ends the run, and the rest are parked for later.
            while (true)
            {
              newStrokeJobs.Add(strokeJob);
              skippedJobs.RemoveAt(0);
              if (skippedJobs.Count == 0)
                break;

              strokeJob = skippedJobs[0] as StrokeJob;
              if (strokeJob.Analysis != analysis)
              {
                // Resave skipped stroke jobs for next time... just in case we didn't detect a change!
                strokeJobs.AddRange(skippedJobs);
                skippedJobs.Clear();
                break;
              }
            }

            // Now delete old strokes and add new strokes.
            Size minSize        = Size.Empty;
            // needsResize records any removal or move, after which the size is recomputed from all
            // strokes; bounds grows with added strokes and is used only when nothing was removed.
            bool needsResize    = false;
            Size bounds         = Size.Empty;
            // With more than 100 jobs in one run, the divider is rebuilt once at the end instead
            // of being updated stroke by stroke.
            bool addDivideStrokes
                                = newStrokeJobs.Count > 100;
            while (newStrokeJobs.Count > 0)
            {
              // Same check as above.  Not 100% right, but good enough.
              while (fAnalysisSuspended > 0)
                Thread.Sleep(100);

              strokeJob           = newStrokeJobs[0] as StrokeJob;
              newStrokeJobs.RemoveAt(0);
              // Each job overwrites the minimum size, so the last job's value is the one applied.
              minSize             = strokeJob.MinSize;
              if (strokeJob.Type == StrokeJobType.Deleting || strokeJob.Type == StrokeJobType.Moved)
              {
                // Strokes are handled in two groups, ordinary ink and highlighting. Only ordinary
                // ink reaches the divider; highlighting feeds only the size and a single drawing
                // element.
                StrokeInfo [] sinfo = analysis.FilterStrokeInfo(strokeJob.Strokes, false);
                if (sinfo.Length > 0)
                {
                  Strokes s = analysis.RemoveAnalysisStrokeInfo(sinfo);
                  strokes.Remove(s);
                  if (!addDivideStrokes)
                  {
                    divider.Strokes.Remove(s);
                  }
                }
                sinfo = analysis.FilterStrokeInfo(strokeJob.Strokes, true);
                if (sinfo.Length > 0)
                {
                  Strokes s = analysis.RemoveAnalysisStrokeInfo(sinfo);
                  highlightings.Remove(s);
                }
                needsResize = true;
              }
              if (strokeJob.Type == StrokeJobType.Added || strokeJob.Type == StrokeJobType.Moved)
              {
                StrokeInfo [] sinfo = analysis.FilterStrokeInfo(strokeJob.Strokes, false);
                if (sinfo.Length > 0)
                {
                  Strokes s = analysis.AddAnalysisStrokeInfo(sinfo);
                  if (!needsResize)
                  {
                    Rectangle s_bounds = s.GetBoundingBox();
                    bounds.Width  = Math.Max(bounds.Width,  s_bounds.Right);
                    bounds.Height = Math.Max(bounds.Height, s_bounds.Bottom);
                  }
                  strokes.Add(s);
                  if (!addDivideStrokes)
                  {
                    divider.Strokes.Add(s);
                  }
                }
                sinfo = analysis.FilterStrokeInfo(strokeJob.Strokes, true);
                if (sinfo.Length > 0)
                {
                  Strokes s = analysis.AddAnalysisStrokeInfo(sinfo);
                  if (!needsResize)
                  {
                    Rectangle s_bounds = s.GetBoundingBox();
                    bounds.Width  = Math.Max(bounds.Width,  s_bounds.Right);
                    bounds.Height = Math.Max(bounds.Height, s_bounds.Bottom);
                  }
                  highlightings.Add(s);
                }
              }
            }
            // Example: ink size 800 by 600 with only added strokes ending at right 900, bottom 500
            // gives 900 by 600. After any removal the size is recomputed from the remaining
            // strokes, so it can shrink, but never below the job's minimum size.
            int new_width  = analysis.Page.InkWidth;
            int new_height = analysis.Page.InkHeight;
            if (needsResize)
            {
              Rectangle s_bounds = strokes.GetBoundingBox();
              new_width          = Math.Max(s_bounds.Right,  minSize.Width );
              new_height         = Math.Max(s_bounds.Bottom, minSize.Height);
              s_bounds           = highlightings.GetBoundingBox();
              new_width          = Math.Max(new_width,  s_bounds.Right);
              new_height         = Math.Max(new_height, s_bounds.Bottom);
            }
            else
            {
              new_width          = Math.Max(bounds.Width,  new_width );
              new_height         = Math.Max(bounds.Height, new_height);
            }
            analysis.Page.InkWidth  = new_width;
            analysis.Page.InkHeight = new_height;
            analysis.Page.UpdateSize();

            // If there were too many stroke jobs to update the divider one by one, then replace the
            // divider with a new divider over all the strokes.
            if (addDivideStrokes)
            {
              // Rebuilt over a new collection holding all current strokes; the context, if there
              // is one, is pointed at the new divider's strokes.
              divider.Dispose();
              Strokes dUpdate = strokes.Ink.CreateStrokes();
              dUpdate.Add(strokes);
              if (analysis.Context != null)
              {
                divider       = new Divider(dUpdate, analysis.Context.Clone());
              }
              else
              {
                divider       = new Divider(dUpdate);
              }
              if (context != null)
              {
                context.Strokes = divider.Strokes;
              }
            }

            // Start process to divide.
            batch++;
            // Division is deferred to a queued DivideJob, so stroke jobs already waiting in the
            // queue run first and can make it stale. With no ordinary strokes left, the page
            // result holds only the highlighting.
            if (divider.Strokes.Count > 0)
            {
              lock (fAnalysisQueue)
              {
                fAnalysisQueue.Add(new DivideJob(batch));
              }
              divideRequired = true;
              continue;
            }

            // Otherwise if nothing to analyze, then we are done for this page.
            analyzeResult = DivideAndRecognize(analysis, null, null, highlightings);
          }
          else if (job is DivideJob)
          {
            // The time has come to divide our page of strokes into separate regions.  We then
            // determine whether or not to proceed with pass 2 recognition to help findlines, words and
            // drawings or to just use what we have because we just read in the document and there was
            // enough information obtained from the bounding boxes in the file to do the layout.
            LogVerbose("Processing analysis divide job.");

            // Make sure there are no background operations going on in the foreground. Note that
            // this will not actually wait until the foreground thread transitions from running to not
            // not running, but rather that it is not running at the instance of time that we check
            // fAnalysisSuspended.  It's good enough for rock-n-roll.
            while (fAnalysisSuspended > 0)
              Thread.Sleep(100);

            // Divide our strokes into regions.
            divideResult   = divider.Divide();
            divideRequired = false;

            // With a recognizer this starts pass 2: each paragraph's strokes are moved by its
            // transform, and the batch number is passed as custom data so the result comes back
            // tagged with it. Without a recognizer, the division alone becomes the result.
            if (context != null)
            {
              activeRoot = divideResult.ResultByType(InkDivisionType.Paragraph);
              foreach (DivisionUnit unit in activeRoot)
              {
                // Apply each paragraph's transform to its strokes before recognition.
                if (unit.Transform.IsInvertible)
                {
                  unit.Strokes.Transform(unit.Transform);
                }
              }
              // And now queue a recognizer job to do pass 2.
              context.BackgroundRecognizeWithAlternates(batch);
              recognitionJob = true;
              continue;
            }

            // Otherwise, go to pass 1 presentation.
            analyzeResult = DivideAndRecognize(analysis, divideResult, null, highlightings);
            // Cleared so a later recognition result never reuses a stale division.
            divideResult  = null;
          }
          else
          {
            // Finish pass 2.
            LogVerbose("Processing analysis recognition job.");

            // Make sure there are no background operations going on in the foreground. Note that
            // this will not actually wait until the foreground thread transitions from running to not
            // not running, but rather that it is not running at the instance of time that we check
            // fAnalysisSuspended.  It's good enough for rock-n-roll.
            while (fAnalysisSuspended > 0)
              Thread.Sleep(100);

            // Restore strokes as backup from the background recognition. This means we have to undo
            // the matrix transform on the copy of the strokes. The strokes in the strokes and
            // highlightings colletions are read only to background thread. The strokes in the
            // Divider's Strokes collection are read only to the background thread. Thus, it is
            // guaranteed by design that we only have to undo a locally modified copy of the strokes.
            recognitionJob = false;
            // The inverse of each paragraph transform restores the strokes to page coordinates
            // before the element tree is built from them.
            foreach (DivisionUnit unit in activeRoot)
            {
              if (unit.Transform.IsInvertible)
              {
                Matrix matrix = (Matrix) unit.Transform.Clone();
                matrix.Invert();
                unit.Strokes.Transform(matrix);
              }
            }

            // Now finish up and display pass 2 presentation.
            analyzeResult     = DivideAndRecognize(analysis, divideResult, recognizeResult, highlightings);
            divideResult      = null;
            recognizeResult   = null;
          }

          LogVerbose("Signal analysis completion.");
          // Both passes end here: the page receives the new element tree, and RecognitionChanged
          // is raised on this worker thread.
          analysis.Page.UpdateRecognition(analyzeResult);
          if (RecognitionChanged != null)
            RecognitionChanged(this, new PageEventArgs(analysis.Page));

          // If we skipped any jobs or saved any jobs, then requeue them in order and start over.
          if (strokeJobs.Count > 0)
          {
            // Parked jobs for another page are replayed now that the current page has no pass
            // outstanding.
            skippedJobs.AddRange(strokeJobs);
            strokeJobs.Clear();
            resumeStrokeJobs = true;
            continue;
          }
        }
        catch (Exception ex)
        {
          // A failure in one job is logged and the loop goes on to the next; the pending-pass flags
          // are cleared, and stroke collections are left in whatever state they reached.
          divideRequired = false;
          recognitionJob = false;
          Debug.WriteLine("Garviria.OnCourse.Ink.Document analysis thread error: " + ex.Message);
        }
      }
      LogVerbose("Leave AnaylsisThreadProc");
    }

    /// <summary>
    /// A null division gives a result with only the highlighting element, and a null recognition
    /// gives words with no alternates.
    /// </summary>
    private Elements DivideAndRecognize(AnalysisInfo analysis, DivisionResult division, RecognitionResult recognition, Strokes highlighting)
    {
      LogVerbose("Enter DivideAndRecognize.");

      Elements analyzeResult = new Elements(this, typeof(InkElement));
      AddAnalysisElements(analyzeResult, analysis, division, recognition, highlighting);

      LogVerbose("Leave DivideAndRecognize.");
      return analyzeResult;
    }

    /// <summary>
    /// Builds paragraph, line and word elements from a division, then drawings and highlighting. It
    /// returns early, leaving a partial result, as soon as an exit is requested.
    /// </summary>
    private void AddAnalysisElements(Elements analyzeResult, AnalysisInfo analysis, DivisionResult division, RecognitionResult recognition, Strokes highlighting)
    {
      if (division != null)
      {
        // Build a tree structure from the respective objects returned from the divider and the
        // recognizer in order to build an output presentation either according to pass 1 or pass 2.
        DivisionUnits paragraphs    = division.ResultByType(InkDivisionType.Paragraph);
        // A child unit is placed under the first parent whose strokes contain the child's first
        // stroke.
        DivisionUnits lines         = division.ResultByType(InkDivisionType.Line);
        DivisionUnits words         = division.ResultByType(InkDivisionType.Segment);
        DivisionUnits drawings      = division.ResultByType(InkDivisionType.Drawing);

        // Accodring to the primitives returned from the Tablet PC SDK, we need to link up all
        // paragraphs to lines to words to strokes with alternates as the leaves.
        RecognitionAlternate r_alt  = null;
        if (recognition != null)
        {
          r_alt = recognition.TopAlternate;
        }
        ArrayList tree = new ArrayList();
        foreach (DivisionUnit unit in paragraphs )
        {
          if (fExitAnalysis) return;
          // Paragraphs with no strokes are left out of the tree.
          if (unit.Strokes.Count > 0)
          {
            tree.Add(new Node(unit));
          }
        }
        foreach (DivisionUnit unit in lines)
        {
          if (unit.Strokes.Count > 0)
          {
            bool found = false;
            foreach (Node node in tree)
            {
              if (fExitAnalysis) return;
              if (node.Unit.Strokes.Contains(unit.Strokes[0]))
              {
                node.Nodes.Add(new Node(unit));
                found = true;
                break;
              }
            }
            // A line inside no paragraph becomes its own paragraph node, holding itself as its
            // only line.
            if (!found)
            {
              Node node = new Node(unit);
              tree.Add(node);
              node.Nodes.Add(new Node(unit));
            }
          }
        }
        foreach (DivisionUnit unit in words)
        {
          if (unit.Strokes.Count > 0)
          {
            bool found = false;
            foreach (Node node in tree)
            {
              foreach (Node leaf in node.Nodes)
              {
                if (fExitAnalysis) return;
                if (leaf.Unit.Strokes.Contains(unit.Strokes[0]))
                {
                  leaf.Nodes.Add(new Node(unit));
                  found = true;
                  break;
                }
              }
              if (found) break;
            }
            // A word inside no line is wrapped the same way, in a new paragraph node and line node
            // made from the word's own unit.
            if (!found)
            {
              Node node = new Node(unit);
              tree.Add(node);
              Node leaf = new Node(unit);
              node.Nodes.Add(leaf);
              leaf.Nodes.Add(new Node(unit));
            }
          }
        }
        // Set after the first failed Confidence read; for the rest of this call, confidence is no
        // longer queried and fixed defaults are used.
        bool confidence_few = false;
        foreach (Node node in tree)
        {
          Rectangle p_bounds = Rectangle.Empty;
          Elements p_lines   = new Elements(this, typeof(InkLineElement));
          foreach (Node leaf in node.Nodes)
          {
            Rectangle l_bounds  = Rectangle.Empty;
            Elements l_words    = new Elements(this, typeof(InkWordElement));
            foreach (Node subleaf in leaf.Nodes)
            {
              if (fExitAnalysis) return;
              // Waits out any foreground suspension before each word, since building a word reads
              // its strokes.
              while (fAnalysisSuspended > 0)
                Thread.Sleep(100);
              StrokeIds ids     = analysis.StrokeIdsFromAnalysisStrokes(subleaf.Unit.Strokes);
              InkWordElement w  = new InkWordElement(this, subleaf.Unit.Strokes.GetBoundingBox(), ids, new Alternates(this));
              // A line's bounds are the union of its words' bounds, and a paragraph's bounds the
              // union of its lines.
              l_bounds          = (l_bounds.IsEmpty) ? w.BoundingBox : Rectangle.Union(l_bounds, w.BoundingBox);
              l_words.Add(w);
              // The divider's own text for the word, which the recognizer's alternates are
              // compared against.
              string comparison = subleaf.Unit.RecognitionString;

              // Add in a few alternates because pass 2 rocks! If we have recognition (i.e. only in
              // pass 2) and the leaf has strokes, then use the recognizer to get the alternates.
              if (r_alt != null)
              {
                // The word's first stroke locates its character range in the top alternate; up to
                // ten alternates for that range are requested.
                Strokes r_strokes = subleaf.Unit.Strokes.Ink.CreateStrokes();
                r_strokes.Add(subleaf.Unit.Strokes[0]);
                int start         = 0;
                int length        = 0;
                r_alt.GetTextRangeFromStrokes(r_strokes, ref start, ref length);
                if (length > 0)
                {
                  RecognitionAlternates alts = recognition.GetAlternatesFromSelection(start, length, 10);
                  if (alts.Count > 0)
                  {
                    RecognitionConfidence conf
                               = RecognitionConfidence.Strong;
                    if (!confidence_few)
                    {
                      try
                      {
                        conf   = alts[0].Confidence;
                      }
                      catch (Exception)
                      {
                        // If accessing confidence throws an exception, then this oem does not have any fancy
                        // support.  Turn and run now for first error.
                        confidence_few
                               = true;
                      }
                    }
                    // Example: Strong keeps 3, Intermediate 5, Poor or anything else 10, capped by
                    // the number returned, so Intermediate with 4 alternates keeps 4.
                    int known = 0;
                    switch (conf)
                    {
                    case RecognitionConfidence.Strong:        known = 3;  break;
                    case RecognitionConfidence.Intermediate:  known = 5;  break;
                    default:
                    case RecognitionConfidence.Poor:          known = 10; break;
                    }
                    known             = Math.Min(known, alts.Count);
                    for (int i = 0; i < known; i++)
                    {
                      RecognitionAlternate alt
                               = alts[i];
                      // Default when confidence cannot be read: Strong for the top alternate, Poor
                      // for the rest.
                      conf     = (i == 0) ? RecognitionConfidence.Strong : RecognitionConfidence.Poor;
                      if (!confidence_few)
                      {
                        try
                        {
                          conf = alt.Confidence;
                        }
                        catch (Exception)
                        {
                          // If accessing confidence throws an exception, then this oem does not have any fancy
                          // support.  Turn and run now for first error.
                          confidence_few
                               = true;
                        }
                      }
                      if (i == 0)
                      {
                        // When the recognizer's top differs from the divider's text, the divider's
                        // text goes first with that confidence and the top follows as Poor; later
                        // alternates equal to the divider's text are skipped. Example: divider
                        // text cat and Strong top alternate cot give cat Strong, then cot Poor.
                        if (alt.ToString() != comparison)
                        {
                          w.Alternates.Add(new Alternate(this, comparison, conf));
                          conf = RecognitionConfidence.Poor;
                        }
                        w.Alternates.Add(new Alternate(this, alt.ToString(), conf));
                      }
                      else if (alt.ToString() != comparison)
                      {
                        w.Alternates.Add(new Alternate(this, alt.ToString(), conf));
                      }
                    }
                  }
                }
              }
            }
            // Lines and paragraphs carry analysis.InkIds rather than per-word stroke ids, and
            // paragraphs also keep their division transform.
            InkLineElement line
                               = new InkLineElement(this, l_bounds, analysis.InkIds, l_words);
            p_bounds           = (p_bounds.IsEmpty) ? line.BoundingBox : Rectangle.Union(p_bounds, line.BoundingBox);
            p_lines.Add(line);
          }
          InkParagraphElement paragraph
                               = new InkParagraphElement(this, p_bounds, analysis.InkIds, node.Unit.Transform, p_lines);
          analyzeResult.Add(paragraph);
        }
        // Drawings become elements with their own stroke ids, added after all paragraphs.
        foreach (DivisionUnit unit in drawings)
        {
          if (fExitAnalysis) return;
          if (unit.Strokes.Count > 0)
          {
            analyzeResult.Add(new InkDrawingElement(this, unit.Strokes.GetBoundingBox(), analysis.StrokeIdsFromAnalysisStrokes(unit.Strokes)));
          }
        }
      }
      // All highlighting forms a single drawing element with the combined bounds, in both passes
      // and even with no division.
      if (highlighting.Count > 0)
      {
        analyzeResult.Add(new InkDrawingElement(this, highlighting.GetBoundingBox(), analysis.StrokeIdsFromAnalysisStrokes(highlighting)));
      }
    }

    /// <summary>
    /// Raised by the recognizer when a background run started by a DivideJob ends. A failed status
    /// queues a null result, which still clears the worker's busy state. The custom data is the
    /// batch number passed when recognition started.
    /// </summary>
    private void Context_RecognitionWithAlternates(object sender, RecognizerContextRecognitionWithAlternatesEventArgs e)
    {
      lock (fAnalysisQueue)
      {
        RecognitionResult result = null;
        if (e.RecognitionStatus == RecognitionStatus.NoError)
        {
          result = e.Result;
        }
        RecognitionJob job       = new RecognitionJob(result, (int) e.CustomData);
        fAnalysisQueue.Add(job);
        Monitor.Pulse(fAnalysisQueue);
      }
    }

    #region IDisposable Members

    /// <summary>
    /// Stops and joins the worker, then closes the binder store only when Load(string) opened it; a
    /// store handed to Load(Stream, Stream) is left to its owner.
    /// </summary>
    public void Dispose()
    {
      StopBackgroundAnalysis();
      if (fFilename != null && fFilename.Length > 0)
      {
        if (fBinderStoreReader != null)
        {
          fBinderStoreReader.Close();
          fBinderStoreReader = null;
        }
      }
    }

    #endregion

    #region Private Types

    /// <summary>
    /// Base of everything on the analysis queue; the worker tells the kinds apart by type.
    /// </summary>
    abstract class Job
    {
      public Job()
      {
      }
    }

    enum StrokeJobType
    {
      Added, Deleting, Moved
    }

    /// <summary>
    /// Carries the converted strokes and the page's minimum ink size as they were at the time of
    /// the edit.
    /// </summary>
    class StrokeJob : Job
    {
      public readonly StrokeJobType Type;
      public readonly AnalysisInfo  Analysis;
      public readonly StrokeInfo [] Strokes;
      public readonly Size          MinSize;

      public StrokeJob(StrokeJobType type, AnalysisInfo analysis, StrokeInfo [] strokes, Size minSize)
      {
        Type     = type;
        Analysis = analysis;
        Strokes  = strokes;
        MinSize  = minSize;
      }
    }

    /// <summary>
    /// Tells the worker to divide the current page if its batch is still current.
    /// </summary>
    class DivideJob : Job
    {
      public readonly int Batch;

      public DivideJob(int batch)
      {
        Batch = batch;
      }
    }

    /// <summary>
    /// Result of one background recognition run, null on failure, tagged with the batch it was
    /// started for.
    /// </summary>
    class RecognitionJob : Job
    {
      public readonly RecognitionResult Recognition;
      public readonly int Batch;

      public RecognitionJob(RecognitionResult recognition, int batch)
      {
        Recognition = recognition;
        Batch       = batch;
      }
    }

    class RecognitionCustomData
    {
      public readonly AnalysisInfo Analysis;
      public readonly Elements Elements;

      public RecognitionCustomData(AnalysisInfo analysis, Elements elements)
      {
        Analysis = analysis;
        this.Elements = elements;
      }
    }

    /// <summary>
    /// Node in the paragraph, line and word tree; Nodes holds the children one level down.
    /// </summary>
    class Node
    {
      public DivisionUnit Unit;
      public ArrayList Nodes;

      public Node(DivisionUnit unit)
      {
        Unit  = unit;
        Nodes = new ArrayList();
      }
    }

    #endregion
  }
}
