/*
 * Finds the virtual printers named by the caller, then polls their queues on a low-priority
 * thread. Each finished job's spool file is imported into a temporary file and offered to the UI
 * thread through PrintJobCaptured, or through PickleCompleted in capture mode. The job is then
 * deleted from the queue. LoadPrinters must run first, on a UI thread, because it creates the
 * hidden control that all events are marshalled through. The Pickling setter and WaitForPickle
 * coordinate with the polling thread only through static flags. Only the printer-name list is
 * guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Globalization;
using Microsoft.Win32;

using Garviria.OnCourse.Ink.Converters;
using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse.Notes
{
    /// <summary>
    /// Static-only class. All state lives in static fields shared by the calling UI thread, the
    /// polling thread and the wait worker thread.
    /// </summary>
    public class PrintSpoolMonitor
    {
        #region --== P/Invokes ==--

        [DllImport("winspool.drv")]
        private static extern Int32 OpenPrinter(
            string printerName,
            ref IntPtr printerHandle,
            IntPtr printerJobDefaults);

        [DllImport("winspool.drv")]
        private static extern Int32 ClosePrinter(
            IntPtr printerHandle);

        /// <summary>
        /// When the session query in IsUserSessionActive fails with this error code, the session is
        /// treated as active rather than inactive.
        /// </summary>
        private static uint RPC_S_INVALID_BINDING = 0x000006A6;


        /// <summary>
        /// Called with level 0, a null buffer and a control code, so only the command is applied to
        /// the job.
        /// </summary>
        [DllImport("winspool.drv")]
        private static extern Int32 SetJob(
            IntPtr printerHandle,
            Int32 JobId,
            Int32 Level,
            IntPtr pJob,
            Int32 jobControl);

        /// <summary>
        /// Control code for SetJob that removes the job from the queue.
        /// </summary>
        private const Int32 JOB_CONTROL_DELETE = 5;

        /// <summary>
        /// Always used in two calls. The first passes a null buffer to learn the size needed; the
        /// second fills a buffer of that size with level 1 (JOB_INFO_1) records, starting at index
        /// 0 and capped at 10 jobs.
        /// </summary>
        [DllImport("winspool.drv", CharSet=CharSet.Auto)]
        private static extern Int32 EnumJobs(
            IntPtr printer,           // handle to printer object
            Int32 sirstJob,             // index of first job
            Int32 NoJobs,               // number of jobs to enumerate
            Int32 Level,                // information level
            IntPtr pInfo,             // job information buffer
            Int32 cdBuf,                // size of job information buffer
            out Int32 pcbNeeded,        // bytes received or required
            out Int32 pcReturned        // number of jobs received
            );

        /// <summary>
        /// The size argument is in characters; the caller passes its buffer capacity in and gets
        /// the needed length back.
        /// </summary>
        [DllImport("winspool.drv")]
        private static extern bool GetDefaultPrinter(StringBuilder printer, ref Int32 size);

        [DllImport("winspool.drv")]
        private static extern bool SetDefaultPrinter(string printer);

        // ---

        [DllImport("kernel32.dll")]
        private static extern bool ProcessIdToSessionId(
            uint dwProcessId,
            out uint pSessionId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();

        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(
            System.IntPtr hServer,
            uint sessionId,
            WTS_INFO_CLASS wtsInfoClass,
            out IntPtr ppBuffer,
            out uint pBytesReturned
            );

        [DllImport("Wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// Values are passed straight to the native call, so member order must match the native
        /// numbering; only WTSConnectState is used.
        /// </summary>
        private enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        /// <summary>
        /// Read as a raw integer from the WTS buffer, so member order must match the native
        /// numbering; only WTSActive is compared.
        /// </summary>
        private enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// Finds the session of this process and asks Terminal Services for its connection state.
        /// Returns true for an active session, or when the query fails with RPC_S_INVALID_BINDING.
        /// Any other failure, any other state, or any exception gives false. GetActivePrintJobs
        /// calls this on every poll, so jobs are left in the queue while the session is not active.
        /// </summary>
        public static bool IsUserSessionActive()
        {
            try
            {

                uint sessionId = 0;
                ProcessIdToSessionId(GetCurrentProcessId(), out sessionId);

                IntPtr buffer;
                uint strLen;
                if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTS_INFO_CLASS.WTSConnectState, out buffer, out strLen) == false)
                {
                    // A failed query allocates no buffer, so there is nothing to free on this
                    // path.
                    return GetLastError() == RPC_S_INVALID_BINDING;
                }

                // The returned buffer holds one 32-bit connection state; it is read and then
                // released straight away.
                WTS_CONNECTSTATE_CLASS state = (WTS_CONNECTSTATE_CLASS)Marshal.ReadInt32(buffer);
                WTSFreeMemory(buffer);

                if (state == WTS_CONNECTSTATE_CLASS.WTSActive)
                {
                    return true;
                }
            }
            catch (Exception e1)
            {
                // Do nothing.
            }
            return false;
        }

        // This structure shared by GetActivePrintJobs()
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct JOB_INFO_1
        {
            /// <summary>
            /// Field order and types mirror the native JOB_INFO_1 record, so PtrToStructure can
            /// read each entry of the EnumJobs buffer. Marshal.SizeOf of this struct is the stride
            /// between entries, so adding, removing or reordering fields breaks every enumeration
            /// loop.
            /// </summary>
            public Int32 JobId;
            public String pPrinterName;
            public String pMachineName;
            public String pUserName;
            public String pDocument;
            public String pDatatype;
            public String pStatus;
            /// <summary>
            /// Cast directly to PrintJobStatus in GetActivePrintJobs, so that enum's values must
            /// match the native status bits.
            /// </summary>
            public Int32 Status;
            public Int32 Priority;
            public Int32 Position;
            public Int32 TotalPages;
            public Int32 PagesPrinted;
            /// <summary>
            /// Embedded by value; it is the last field, so its eight 16-bit members count toward
            /// the stride.
            /// </summary>
            public SYSTEMTIME Submitted;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public Int16 wYear;
            public Int16 wMonth;
            public Int16 wDayOfWeek;
            public Int16 wDay;
            public Int16 wHour;
            public Int16 wMinute;
            public Int16 wSecond;
            public Int16 wMilliseconds;
        };

        #endregion

        /// <summary>
        /// Prevents instances; everything is accessed statically.
        /// </summary>
        private PrintSpoolMonitor() { } // static only class

        #region Background monitor functions

        // Global settings.
        private static string sPrinterName = "";   // Current printer name.
        /// <summary>
        /// Holds the printers accepted by LoadPrinters. It also serves as the lock for every loop
        /// over the printers, so enumeration, clearing and removal never overlap with ClearPrinters
        /// emptying the list.
        /// </summary>
        private static List<string> sPrinterNames = new List<string>();   // Known printer names.
        /// <summary>
        /// Fixed by the first AddPrinter call and shared by all tracked printers. When it is empty
        /// the polling loop exits.
        /// </summary>
        private static string sSpoolDirectory = ""; // Common spool directory.
        /// <summary>
        /// Started by LoadPrinters; stopped only by raising sShutdown and joining, in ClearPrinters
        /// or Dispose.
        /// </summary>
        private static Thread sThread = null;     // Background thread for polling spool directory.
        /// <summary>
        /// Checked at the top of each polling pass and between jobs, so a stop waits at most for
        /// the current job and one second of sleep.
        /// </summary>
        private static bool sShutdown = false;    // Thread termination boolean.
        /// <summary>
        /// While set, the polling thread keeps sleeping in one-second steps but enumerates nothing.
        /// </summary>
        private static bool sPaused = false;      // Thread pause boolean.

        // States.
        private static bool sProcessingJob = false;       // Flag set when AMP is processing a print job.
        /// <summary>
        /// Raised by ClearPrintJobs while sProcessingJob is set. ProcessSpoolFile checks it between
        /// stages, and the polling loop resets it after every job.
        /// </summary>
        private static bool sCancelJob = false;           // Flag set when AMP should cancel print job processing. 

        /// <summary>
        /// True in capture mode; changed only through the Pickling property so the default printer
        /// is swapped and restored with it.
        /// </summary>
        private static bool sPickling = false;
        /// <summary>
        /// When not empty, replaces the imported job name in the PickleCompleted event; cleared
        /// when capture mode ends.
        /// </summary>
        private static string sPickleJobName = string.Empty;
        /// <summary>
        /// Passed to the import and to PickleCompleted while capturing; cleared when capture mode
        /// ends.
        /// </summary>
        private static string sPickleSource = string.Empty;

        /// <summary>
        /// Default printer saved when capture mode starts. An empty value means there is nothing to
        /// restore.
        /// </summary>
        private static string sOldDefaultPrinter = string.Empty;

        /// <summary>
        /// Hidden control created on the thread that first called LoadPrinters; every event is
        /// marshalled to that thread through it.
        /// </summary>
        private static System.Windows.Forms.Control sInvokeControl = null;
        private static Thread sInvokeThread = null;

        /// <summary>
        /// This flag and the next are set only on the invoke thread by OnPrintJobStarted and
        /// OnPrintJobFinished, reset when capture mode starts, and polled by the wait worker.
        /// </summary>
        private static bool sPrintJobStarted = false;
        private static bool sPrintJobFinished = false;
        
        /// <summary>
        /// Result returned by WaitForPickle. It is set by the worker when the job finishes, or by a
        /// user cancel.
        /// </summary>
        private static bool sPickleSucceeded = false;

        /// <summary>
        /// When false, WaitForPickle returns true at once without showing the panel.
        /// </summary>
        internal static bool sWaitForPickle = true;
        internal static bool sShowCloseWhenDone = true;
        /// <summary>
        /// These defaults come from resources and can be replaced through InitializeWaitForPickle;
        /// the initialize text is used as a format string with the printer name as {0}.
        /// </summary>
        internal static string sPickleTitle = Properties.Resources.PickleTitle;
        internal static string sPickleCompletedTitle = Properties.Resources.PickleCompletedTitle;
        internal static string sPickleInitializeText = Properties.Resources.PickleInitializeText;
        internal static string sPickleWaitingText = Properties.Resources.PickleWaitingText;
        internal static string sPickleFinishedText = Properties.Resources.PickleFinishedText;
        internal static string sPickleCloseWhenDoneText = Properties.Resources.PickleCloseWhenDoneText;

        #region --== Public interfaces ==--

        /// <summary>
        /// Clears queues and spool files while the printer list is still known, then stops the
        /// polling thread and waits for it. Last, it disposes the hidden control, after which
        /// OnPrintJobCaptured and OnPickleCompleted return false and posted events are dropped.
        /// </summary>
        public static void Dispose()
        {
            ClearPrintJobs();

            if (sThread != null)
            {
                sShutdown = true;
                sThread.Join();
                sThread = null;
            }

            if (sInvokeControl != null)
            {
                sInvokeControl.Dispose();
                sInvokeControl = null;
                sInvokeThread = null;
            }
        }

        /// <summary>
        /// Passes the current completed title through, so that title stays as it is.
        /// </summary>
        public static void InitializeWaitForPickle(
            bool wait,
            bool showCloseWhenDone,
            string pickleTitle,
            string pickleInitializeText,
            string pickleWaitingText,
            string pickleFinishedText,
            string pickleCloseWhenDoneText)
        {
            InitializeWaitForPickle(
                wait,
                showCloseWhenDone,
                pickleTitle,
                pickleInitializeText,
                pickleWaitingText,
                pickleFinishedText,
                pickleCloseWhenDoneText,
                sPickleCompletedTitle);
        }


        /// <summary>
        /// The two flags are always overwritten, but a null or empty text leaves the current text
        /// in place. For example, passing null for pickleWaitingText keeps the resource default.
        /// </summary>
        public static void InitializeWaitForPickle(
            bool wait,
            bool showCloseWhenDone,
            string pickleTitle,
            string pickleInitializeText,
            string pickleWaitingText,
            string pickleFinishedText,
            string pickleCloseWhenDoneText,
            string pickleFinishedTitle)
        {
            sWaitForPickle = wait;
            sShowCloseWhenDone = showCloseWhenDone;

            if (pickleTitle != null && pickleTitle.Length > 0)
            {
                sPickleTitle = pickleTitle;
            }

            if (pickleInitializeText != null && pickleInitializeText.Length > 0)
            {
                sPickleInitializeText = pickleInitializeText;
            }

            if (pickleWaitingText != null && pickleWaitingText.Length > 0)
            {
                sPickleWaitingText = pickleWaitingText;
            }

            if (pickleFinishedText != null && pickleFinishedText.Length > 0)
            {
                sPickleFinishedText = pickleFinishedText;
            }

            if (pickleCloseWhenDoneText != null && pickleCloseWhenDoneText.Length > 0)
            {
                sPickleCloseWhenDoneText = pickleCloseWhenDoneText;
            }

            if (!String.IsNullOrEmpty(pickleFinishedTitle))
            {
                sPickleCompletedTitle = pickleFinishedTitle;
            }
        }

        public static string PickleJobName
        {
            get { return sPickleJobName; }
            set { sPickleJobName = value; }
        }
        
        /// <summary>
        /// Also passed to PrintJob.ImportScribble while capture mode is on.
        /// </summary>
        public static string PickleSource
        {
            get { return sPickleSource; }
            set { sPickleSource = value; }
        }

        /// <summary>
        /// The setter always clears every tracked queue and spool file first, so leftover jobs are
        /// never taken as the capture. Turning it on saves the current default printer, makes
        /// sPrinterName the default and resets the started and finished flags. Turning it off
        /// restores the saved printer only if one was saved, so a second false does nothing more.
        /// The setter may block for up to about 1.5 seconds while the default changes.
        /// </summary>
        public static bool Pickling
        {
            get { return sPickling; }
            set
            {
                sPickling = value;
                // When this runs from ProcessSpoolFile's finally block, sProcessingJob is still
                // true, so this raises sCancelJob; the polling loop resets it right after.
                ClearPrintJobs();   // Make sure we're starting with a clean slate.

                if (value)
                {
                    sOldDefaultPrinter = SystemDefaultPrinter;
                    SystemDefaultPrinter = sPrinterName;

                    sPrintJobStarted = false;
                    sPrintJobFinished = false;
                }
                else if (sOldDefaultPrinter != null && sOldDefaultPrinter.Length > 0)
                {
                    SystemDefaultPrinter = sOldDefaultPrinter;

                    sOldDefaultPrinter = string.Empty;

                    sPickleJobName = string.Empty;
                    sPickleSource = string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads the default printer into a 1024-character buffer; the native call's result is not
        /// checked before the text is returned.
        /// </summary>
        private static string SystemDefaultPrinter
        {
            get
            {
                int bufferSize = 1024;
                StringBuilder buffer = new StringBuilder(bufferSize);
                GetDefaultPrinter(buffer, ref bufferSize);

                return buffer.ToString();
            }
            // After a successful change, the getter is polled up to 10 times, 100 ms apart, until
            // it reports the new name, and then 500 ms more are allowed. For example, if the third
            // check matches, the delay is 200 + 500 = 700 ms; if no check matches, it is 1 s.
            // Nothing waits when SetDefaultPrinter fails.
            set
            {
                bool result = SetDefaultPrinter(value);
                if (result)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (SystemDefaultPrinter != value)
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        // hack to let the spooler spin-up
                        Thread.Sleep(500);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stops any running monitor, then reads the machine's printer entries from the registry.
        /// It keeps those whose driver value equals a fixed driver name, whose spool directory
        /// exists, and whose name is one of the arguments. If any printer is kept, it picks the
        /// active printer and starts the polling thread. It must be called on a thread with a
        /// message loop, since that thread receives all events.
        /// </summary>
        public static void LoadPrinters(params string[] names)
        {
            ClearPrinters();

            // The hidden control and its thread are recorded only on the first call, so later
            // reloads keep delivering events to the original thread.
            if (sInvokeControl == null)
            {
                sInvokeControl = new Control();
                sInvokeControl.CreateControl();
                sInvokeThread = Thread.CurrentThread;
            }

            // Enumerate all registered printers looking for GoBinder printers.
            RegistryKey printers = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Print\\Printers");
            if (printers == null)
            {
                return;
            }

            String[] printerNames = printers.GetSubKeyNames();
            foreach (String printerName in printerNames)
            {
                // Is this from GoBinder?
                RegistryKey printer = printers.OpenSubKey(printerName);
                if (printer != null)
                {
                    string printerDriver = printer.GetValue("Printer Driver") as string;
                    string spoolDirectory = printer.GetValue("SpoolDirectory") as string;
                    // Each printer key is closed as soon as its two values are read.
                    printer.Close();

                    // Is this one of the printers we're interested in?
                    if (printerDriver != null && printerDriver.Equals("GoBinder") &&
                        spoolDirectory != null && spoolDirectory.Length > 0 && Directory.Exists(spoolDirectory) == true)
                    {
                        // A printer is kept only if its name appears in the argument list; with no
                        // arguments, nothing is kept and no thread starts.
                        foreach (string printerToFind in names)
                        {
                            if (printerToFind == printerName)
                            {
                                AddPrinter(printerName, spoolDirectory);
                                break;
                            }
                        }
                    }
                }
            }
            printers.Close();

            // Go ahead and fire-up the background thread if we've found at least one printer.
            if (sPrinterNames.Count > 0)
            {
                // Active printer will be the first in the list, unless one is found to match names
                foreach (string printerToFind in names)
                {
                    // The argument order decides the active printer. For example, with names ("B",
                    // "A") and both found, sPrinterName becomes "B" whatever the registry order.
                    if (sPrinterNames.Contains(printerToFind))
                    {
                        sPrinterName = printerToFind;   // first match wins
                        break;
                    }
                }
                if (sPrinterName.Length == 0)
                {
                    sPrinterName = sPrinterNames[0];
                }

                // Start the printer spool directory monitor in the background.
                if (sThread == null)
                {
                    // Not marked as a background thread, so it runs until sShutdown is raised by
                    // ClearPrinters or Dispose.
                    sThread = new Thread(new ThreadStart(BackgroundMonitorPrintJobs));
                    sThread.Name = "PrintSpoolMonitor";
                    sThread.Priority = ThreadPriority.Lowest;
                    sThread.Start();
                }
            }
        }

        /// <summary>
        /// Stops the polling thread by flag and join, then lowers the flag again so a later
        /// LoadPrinters can start a new thread. Clears the directory, list and active name.
        /// </summary>
        private static void ClearPrinters()
        {
            if (sThread != null)
            {
                sShutdown = true;
                sThread.Join();
                sThread = null;
                sShutdown = false;
            }

            sSpoolDirectory = "";

            lock (sPrinterNames)
            {
                sPrinterNames.Clear();
            }

            sPrinterName = string.Empty;
        }

        /// <summary>
        /// The first printer fixes the shared spool directory; a later printer with a different
        /// directory is skipped. For example, with A in directory X and B in directory Y, only A is
        /// kept.
        /// </summary>
        private static void AddPrinter(String printerName, String spoolDirectory)
        {
            // No mixing and matching printer directories;
            // the first determines the one to use for all.
            if (sSpoolDirectory.Length > 0 && spoolDirectory != sSpoolDirectory)
            {
                return;
            }
            else if (sSpoolDirectory.Length == 0)
            {
                sSpoolDirectory = spoolDirectory;
            }

            sPrinterNames.Add(printerName);
        }

        #region === Properties ===

        public static string PrinterName
        {
            get { return sPrinterName; }
        }

        public static string SpoolDirectory
        {
            get { return sSpoolDirectory; }
        }

        #endregion

        #region === Function ===

        /// <summary>
        /// Takes effect at the next pass; a job already being processed runs to the end.
        /// </summary>
        public static void Pause()
        {
            sPaused = true;
        }

        public static void Resume()
        {
            sPaused = false;
        }

        #endregion

        #endregion

        /// <summary>
        /// Polling loop of the background thread. Each pass enumerates the jobs of all tracked
        /// printers and processes, one at a time, those whose status is Printed or Complete. Jobs
        /// still spooling are seen again on a later pass. The loop sleeps one second between passes
        /// and exits when shutdown is raised or the spool directory is cleared.
        /// </summary>
        private static void BackgroundMonitorPrintJobs()
        {
            while (true)
            {
                // Sleep to let AMP perform its printing stuff.  Otherwise,
                // we'll worry about deleting files that are in use...
                if (sShutdown == true || sSpoolDirectory.Length == 0)
                {
                    break;
                }

                // Look for somebody to print.
                if (sPaused == false)
                {
                    List<PrintJobInfo> printJobs = GetActivePrintJobs();
                    foreach (PrintJobInfo printJob in printJobs)
                    {
                        if (sShutdown == true)
                        {
                            break;
                        }

                        if (printJob.Status == PrintJobStatus.Printed || printJob.Status == PrintJobStatus.Complete)
                        {
                            // The spool file is named after the job id, zero-padded to five
                            // digits. For example, job 42 becomes "00042.SPL".
                            string fileName = printJob.Id.ToString(CultureInfo.InvariantCulture);
                            while (fileName.Length < 5)
                            {
                                fileName = "0" + fileName;
                            }

                            string path = Path.Combine(sSpoolDirectory, fileName + ".SPL");
                            // sProcessingJob brackets the call so that ClearPrintJobs can request
                            // cancellation. sCancelJob is reset afterwards so the next job starts
                            // uncancelled.
                            sProcessingJob = true;
                            ProcessSpoolFile(printJob.Name, path);
                            sCancelJob = false;
                            sProcessingJob = false;
                        }
                    }

                    if (sShutdown == true)
                    {
                        break;
                    }
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs on the polling thread. A missing file or an earlier cancel only removes the job,
        /// with no events. Otherwise it opens the spool file and imports it into a temporary file.
        /// It then offers that file to PickleCompleted in capture mode, or to PrintJobCaptured
        /// otherwise. A handler that sets Handled takes ownership of the temporary file; otherwise
        /// it is deleted here.
        /// </summary>
        private static void ProcessSpoolFile(String printJobName, String path)
        {
            // If spool directory is bad, obvviously there's nothing to process,
            // and the print job needs to be destroyed.
            if (File.Exists(path) == false || sCancelJob == true)
            {
                RemovePrintJob(path);
                return;
            }

            FileStream input = null;
            // Up to three attempts, 500 ms apart, since the spooler may still hold the file; the
            // wait is at most about 1.5 s.
            for (int n = 0; n < 3; n++)
            {
                try
                {
                    input = new FileStream(path, FileMode.Open, FileAccess.Read);
                    break;
                }
                catch (IOException ioe)
                {
                    // Do nothing.
                }

                Thread.Sleep(500);
            }

            if (input == null || sCancelJob == true)
            {
                if (input != null)
                {
                    input.Close();
                }
                // An open failure reports an error but raises neither started nor finished.
                OnPrintJobError();
                RemovePrintJob(path);
                return;
            }

            if (sCancelJob == true)
            {
                return;
            }
            // Posted to the UI thread; the wait worker sees the flag only after that thread
            // processes the message.
            OnPrintJobStarted();

            try
            {
                // Convert print job to a temporary file.
                string tempPath = Path.GetTempFileName();
                bool result = false;
                try
                {
                    string source = string.Empty;
                    if (Pickling == true)
                    {
                        source = PickleSource;
                    }
                    // The out parameter replaces the queue's document name with the name the
                    // import returns.
                    result = PrintJob.ImportScribble(tempPath, input, source, null, out printJobName);
                }
                catch (ApplicationException ae)
                {
                }

                // Report any conversion errors.
                if (result == false)
                {
                    // Reached when the import returns false or throws ApplicationException. The
                    // finally block still removes the job, raises PrintJobFinished and ends
                    // capture mode.
                    OnPrintJobError();
                    return;
                }

                // A cancel after conversion skips the hand-off; the finally block still runs.
                if (sCancelJob == true)
                {
                    return;
                }

                // Give it away to someone else.
                bool gotIt = false;
                if (sPickling == true)
                {
                    if (sPickleJobName != null && sPickleJobName.Length > 0)
                    {
                        printJobName = sPickleJobName;
                    }
                    // Both events run synchronously on the UI thread, and their Handled flag comes
                    // back here.
                    gotIt = OnPickleCompleted(printJobName, tempPath, PickleSource);
                }
                else
                {
                    gotIt = OnPrintJobCaptured(printJobName, tempPath, string.Empty);
                }
                if (gotIt == false)
                {
                    // If we didn't remove it, we should get rid of the temporary.
                    File.Delete(tempPath);
                }
            }
            catch (Exception exc)
            {
                // Any other failure is shown in a message box from the polling thread.
                MessageBox.Show(exc.Message, Properties.Resources.PrintCaptureError,
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                if (input != null)
                {
                    input.Close();
                }

                // Always removes the queue entry and spool file, whatever the outcome, so the same
                // job is not picked up again on the next pass.
                RemovePrintJob(path);

                // Raised even after an error, which lets the wait panel move on.
                OnPrintJobFinished();

                if (Pickling == true)
                {
                    // Ending capture mode here restores the default printer whether or not the
                    // capture succeeded.
                    Pickling = false;   // The pickle's gonna quit whether finished or not.
                }
            }
        }

        #region PIInvoke List<PrintJobInfo> GetActivePrintJobs()

        // One-stop shopping for all print jobs.
        public static List<PrintJobInfo> GetActivePrintJobs()
        {
            // Collects the jobs of every tracked printer under the list lock, so it cannot run
            // while the list is being rebuilt.
            List<PrintJobInfo> printJobs = new List<PrintJobInfo>();

            lock (sPrinterNames)
            {
                foreach (string printerName in sPrinterNames)
                {
                    printJobs.AddRange(GetActivePrintJobs(printerName));
                }
            }

            return printJobs;
        }

        // This function uses P/Invokes to get a list of print jobs for a printer.

        private static List<PrintJobInfo> GetActivePrintJobs(string printerName)
        {
            // Returns an empty list when the name is empty, the session is not active or the
            // printer cannot be opened. Each call sees at most the first 10 jobs; later ones are
            // found on later passes.
            List<PrintJobInfo> printJobs = new List<PrintJobInfo>();

            if (printerName.Length > 0 && IsUserSessionActive())
            {
                IntPtr printerHandle = IntPtr.Zero;

                OpenPrinter(printerName, ref printerHandle, IntPtr.Zero);
                if (printerHandle != System.IntPtr.Zero)
                {
                    Int32 cbBuf;
                    Int32 pcRet;
                    EnumJobs(printerHandle, 0, 10, 1, System.IntPtr.Zero, 0, out cbBuf, out pcRet);

                    IntPtr jobs = Marshal.AllocHGlobal(cbBuf);
                    EnumJobs(printerHandle, 0, 10, 1, jobs, cbBuf, out cbBuf, out pcRet);

                    // Grab active print jobs currently being run.
                    if (pcRet > 0)
                    {
                        // Walks the returned array one record at a time. For example, with 3 jobs
                        // the address advances by the struct size twice after the first read.
                        int ptr = jobs.ToInt32();
                        for (int i = 0; i < pcRet; i++)
                        {
                            JOB_INFO_1 info = (JOB_INFO_1)Marshal.PtrToStructure(new System.IntPtr(ptr), typeof(JOB_INFO_1));
                            PrintJobStatus status = (PrintJobStatus)info.Status;
                            PrintJobInfo printJob = new PrintJobInfo(info.JobId, info.pDocument, status);
                            printJobs.Add(printJob);
                            ptr += Marshal.SizeOf(typeof(JOB_INFO_1));
                        }
                    }

                    Marshal.FreeHGlobal(jobs);
                    ClosePrinter(printerHandle);
                }
            }

            return printJobs;
        }

        #endregion

        /// <summary>
        /// Runs per printer under the list lock. The Pickling setter and WaitForPickle use it to
        /// start and end capture mode with empty queues.
        /// </summary>
        public static void ClearPrintJobs()
        {
            lock (sPrinterNames)
            {
                foreach (string printerName in sPrinterNames)
                {
                    ClearPrintJobs(printerName);
                }
            }
        }

        /// <summary>
        /// Requests cancellation of the job in progress before anything else, even when the name is
        /// empty. Then, in up to 10 rounds, it deletes every listed job, pausing 500 ms after each
        /// delete, and stops once the queue is empty. For example, 25 queued jobs listed 10 at a
        /// time are deleted 10, 10 and 5, and the fourth round breaks. Last, it deletes every .spl
        /// file in the shared spool directory, which also covers files of the other tracked
        /// printers.
        /// </summary>
        private static void ClearPrintJobs(string printerName)
        {
            // Cancel any job being processed serially.
            if (sProcessingJob == true)
            {
                sCancelJob = true;
            }

            if (printerName.Length == 0)
            {
                return;
            }

            IntPtr printerHandle = IntPtr.Zero;

            OpenPrinter(printerName, ref printerHandle, IntPtr.Zero);
            if (printerHandle != System.IntPtr.Zero)
            {
                // Ignore any errors - this is best-effort stuff.
                for (int i = 0; i < 10; i++)    // Only clear the queue 10 times; then we're done.
                {
                    int cbBuf;
                    int pcRet;
                    EnumJobs(printerHandle, 0, 10, 1, System.IntPtr.Zero, 0, out cbBuf, out pcRet);

                    IntPtr jobs = Marshal.AllocHGlobal(cbBuf);
                    EnumJobs(printerHandle, 0, 10, 1, jobs, cbBuf, out cbBuf, out pcRet);

                    if (pcRet == 0)
                    {
                        Marshal.FreeHGlobal(jobs);
                        break;
                    }

                    int ptr = jobs.ToInt32();
                    for (int n = 0; n < pcRet; n++)
                    {
                        JOB_INFO_1 info = (JOB_INFO_1)Marshal.PtrToStructure(new System.IntPtr(ptr), typeof(JOB_INFO_1));
                        SetJob(printerHandle, info.JobId, 0, System.IntPtr.Zero, JOB_CONTROL_DELETE);
                        Thread.Sleep(500);
                        ptr += Marshal.SizeOf(typeof(JOB_INFO_1));
                    }

                    Marshal.FreeHGlobal(jobs);
                }
                ClosePrinter(printerHandle);
            }

            // Clear the spool directory.
            if (sSpoolDirectory.Length > 0 && Directory.Exists(sSpoolDirectory) == true)
            {
                // Only remove spool files.
                DirectoryInfo directoryInfo = new DirectoryInfo(sSpoolDirectory);
                // Files the spooler still holds fail with an IOException and are left for later.
                FileInfo[] fileInfos = directoryInfo.GetFiles("*.spl");
                if (fileInfos.Length > 0)
                {
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        try
                        {
                            fileInfo.Delete();
                        }
                        catch (IOException ioe)
                        {
                            // ignore if in use - we're just trying to clear the print queue... 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries every tracked printer, since the spool path does not say which queue owns the job.
        /// </summary>
        private static void RemovePrintJob(string path)
        {
            lock (sPrinterNames)
            {
                foreach (string printerName in sPrinterNames)
                {
                    RemovePrintJob(printerName, path);
                }
            }
        }

        /// <summary>
        /// Parses the job id from the first five characters of the file name; for example,
        /// "00042.SPL" gives 42. In up to 10 rounds it deletes the matching job and waits 500 ms,
        /// repeating while the job is still listed. For example, if the job is deleted in round 1,
        /// still listed in round 2 and gone in round 3, it is deleted twice and the loop breaks.
        /// The spool file is deleted only if the job was seen in this printer's queue.
        /// </summary>
        private static void RemovePrintJob(string printerName, string path)
        {
            IntPtr printerHandle = IntPtr.Zero;

            OpenPrinter(printerName, ref printerHandle, IntPtr.Zero);

            bool done = false;
            
            if (printerHandle != System.IntPtr.Zero)
            {
                string fileName = Path.GetFileName(path);
                string strJobID = fileName.Substring(0, 5);
                int jobId = Int32.Parse(strJobID, CultureInfo.InvariantCulture);
                for (int i = 0; i < 10; i++)    // Cap the maximum number of tries at 10
                {
                    int cbBuf;
                    int pcRet;
                    EnumJobs(printerHandle, 0, 10, 1, System.IntPtr.Zero, 0, out cbBuf, out pcRet);

                    IntPtr jobs = Marshal.AllocHGlobal(cbBuf);
                    EnumJobs(printerHandle, 0, 10, 1, jobs, cbBuf, out cbBuf, out pcRet);

                    if (pcRet == 0)
                    {
                        Marshal.FreeHGlobal(jobs);
                        break;
                    }

                    int ptr = jobs.ToInt32();
                    bool found = false;
                    for (int n = 0; n < pcRet; n++)
                    {
                        JOB_INFO_1 info = (JOB_INFO_1)Marshal.PtrToStructure(new System.IntPtr(ptr), typeof(JOB_INFO_1));
                        if (info.JobId == jobId)
                        {
                            found = true;
                            done = true;

                            SetJob(printerHandle, jobId, 0, System.IntPtr.Zero, JOB_CONTROL_DELETE);
                            break;
                        }
                        ptr += Marshal.SizeOf(typeof(JOB_INFO_1));
                    }

                    Marshal.FreeHGlobal(jobs);

                    if (found == false)
                    {
                        break;
                    }

                    // Give the spooler time to spin down.
                    Thread.Sleep(500);
                }
                ClosePrinter(printerHandle);
            }

            // If print job wasn't deleted, spool file will still be there - it will queued later.
            if (done == true && File.Exists(path) == true)
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                }
            }
        }

        #endregion

        #region Wait for pickle functions

        /// <summary>
        /// Uses the default worker procedure, which tracks the started and finished flags.
        /// </summary>
        public static bool WaitForPickle(Control parent)
        {
            return WaitForPickle(parent, WaitForPickleProc, null);
        }

        /// <summary>
        /// Returns true at once when capture mode is off or waiting is disabled, and false when
        /// there is no parent. Otherwise it lays the panel across the middle of the parent, starts
        /// the worker with the panel as its argument, and pumps messages until the panel is closed.
        /// It then leaves capture mode, which restores the default printer, and clears the queues
        /// again.
        /// </summary>
        internal static bool WaitForPickle(Control parent, DoWorkEventHandler workerProc, object tag)
        {
            if (Pickling == false || sWaitForPickle == false)
            {
                return true;
            }

            if (parent == null)
            {
                return false;
            }

            sPickleSucceeded = false;

            using (PickleWaitWindow wait = new PickleWaitWindow())
            {
                wait.Parent = parent;
                // Centres the panel vertically; for example, a 600-pixel parent and a 100-pixel
                // panel give y = 250.
                wait.Location = new Point(0, (parent.Height / 2) - (wait.Height / 2));
                wait.Width = parent.ClientRectangle.Width;
                wait.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                wait.BringToFront();
                wait.Visible = true;

                // Do additional title/run configuration.
                wait.Tag = tag;
                wait.Title = sPickleTitle;
                wait.CloseWhenDoneText = sPickleCloseWhenDoneText;
                wait.StatusText = string.Format(CultureInfo.CurrentCulture, sPickleInitializeText, sPrinterName);
                wait.ShowCloseWhenDone = sShowCloseWhenDone;

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(workerProc);
                worker.RunWorkerAsync(wait);

                // Pumping messages here lets the worker's Invoke calls and the posted started and
                // finished events run when this method is called on the invoke thread; blocking
                // instead would stall them.
                while (wait.Closed == false)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }

                if (wait.Cancel == true)
                {
                    sPickleSucceeded = true;    // intentional cancel means it's done.
                }

                Pickling = false;
                wait.Parent = null;
            }

            // So we don't continue to receive print jobs sent from before when
            // we were in the Wait window. This will catch those overlap reports.
            ClearPrintJobs();

            return sPickleSucceeded;
        }

        /// <summary>
        /// Runs on the worker thread and changes the panel only through Invoke. First it waits for
        /// the job to start, then shows the waiting text and waits for it to finish. On finish it
        /// shows the finished text and title, marks success and leaves the panel open for the user;
        /// otherwise it closes the panel. A cancel at either wait returns without further updates.
        /// </summary>
        private static void  WaitForPickleProc(object sender, DoWorkEventArgs e)
        {
            I18N.SetThreadCulture();

            PickleWaitWindow wait = e.Argument as PickleWaitWindow;

            // Each delegate sets the thread culture because it runs on the panel's thread through
            // Invoke; val is ignored by setDone and close.
            PickleWindowDelegate updateStatusText = delegate(PickleWaitWindow window, string val)
            {
                I18N.SetThreadCulture();
                window.StatusText = val;
            };

            PickleWindowDelegate updateTitle = delegate(PickleWaitWindow window, string val)
            {
                I18N.SetThreadCulture();
                window.Title = val;
            };

            PickleWindowDelegate setDone = delegate(PickleWaitWindow window, string val)
            {
                I18N.SetThreadCulture();
                window.SetDone();
            };

            PickleWindowDelegate close = delegate(PickleWaitWindow window, string val)
            {
                I18N.SetThreadCulture();
                window.Closed = true;
            };

            // Don't wait until we've started - the pause between generating the print job and
            // starting it can occassionly take some time.
            if (sPrintJobStarted == false && sPrintJobFinished == false)
            {
                // true means wait for the started flag; the wait has no timeout and ends only on
                // start or cancel.
                SleepUnlessCancelled(wait, true);
                if (wait.Cancel == true) return; // exit wait window
            }

            if (sPrintJobStarted == true && sPrintJobFinished == false)
            {
                wait.Invoke(updateStatusText, new object [] { wait, sPickleWaitingText });  // could take a while...

                SleepUnlessCancelled(wait, false);

                if (wait.Cancel == true) return; // exit wait window
            }

            // Capture window?  Well, let form finish here.
            if (sPrintJobFinished == true)
            {
                wait.Invoke(updateStatusText, new object [] { wait, sPickleFinishedText });
                wait.Invoke(updateTitle, new object[] { wait, sPickleCompletedTitle });

                sPickleSucceeded = true;
                wait.Invoke(setDone, new object[] { wait, null });

                // WinSPoolMon.PickleCompleted hasn't occured yet, but will probably occur
                // well before the use hits the OK button.
            }
            else
            {
                // Closes the panel without marking success when the finished flag is not set.
                wait.Invoke(close, new object[] { wait, null });
            }
        } 

        /// <summary>
        /// Polls every 100 ms with no timeout. It returns when the awaited flag is set, with
        /// started choosing between the started and finished flags, or when the panel is cancelled.
        /// With a null panel it waits only for the flag.
        /// </summary>
        private static void SleepUnlessCancelled(PickleWaitWindow wait, bool started)
        {
            while (true)
            {
                Thread.Sleep(100);
                if (started == true && sPrintJobStarted == true)
                {
                    return;
                }
                else if (started == false && sPrintJobFinished == true)
                {
                    return;
                }
                else if (wait != null && wait.Cancel)
                {
                    return;
                }
            }
        }

        #endregion

        #region --== Events ==--

        /// <summary>
        /// All events are raised on the thread that first called LoadPrinters, with a null sender.
        /// </summary>
        public static event EventHandler PrintJobStarted;

        /// <summary>
        /// From any other thread it posts itself through the hidden control and returns at once;
        /// without the control, the event is dropped. The flag is set only on the invoke thread.
        /// </summary>
        private static void OnPrintJobStarted()
        {
            if (sInvokeThread != System.Threading.Thread.CurrentThread)
            {
                if (sInvokeControl != null)
                {
                    sInvokeControl.BeginInvoke(new VoidDelegate(OnPrintJobStarted));
                }
                return;
            }

            sPrintJobStarted = true;

            if (PrintJobStarted != null)
            {
                PrintJobStarted(null, new EventArgs());
            }
        }

        public static event EventHandler PrintJobFinished;

        /// <summary>
        /// Same posting pattern as OnPrintJobStarted. The wait worker's second stage ends once this
        /// sets the flag.
        /// </summary>
        private static void OnPrintJobFinished()
        {
            if (sInvokeThread != System.Threading.Thread.CurrentThread)
            {
                if (sInvokeControl != null)
                {
                    sInvokeControl.BeginInvoke(new VoidDelegate(OnPrintJobFinished));
                }
                return;
            }

            sPrintJobFinished = true;

            if (PrintJobFinished != null)
            {
                PrintJobFinished(null, new EventArgs());
            }
        }

        public static event EventHandler PrintJobError;

        /// <summary>
        /// Same posting pattern; sets no flag, so the wait panel relies on the finished event that
        /// ProcessSpoolFile still raises.
        /// </summary>
        private static void OnPrintJobError()
        {
            if (sInvokeThread != System.Threading.Thread.CurrentThread)
            {
                if (sInvokeControl != null)
                {
                    sInvokeControl.BeginInvoke(new VoidDelegate(OnPrintJobError));
                }
                return;
            }

            if (PrintJobError != null)
            {
                PrintJobError(null, EventArgs.Empty);
            }
        }

        public static event PrintJobEventHandler PrintJobCaptured;

        /// <summary>
        /// Uses a blocking Invoke rather than BeginInvoke so the handler's Handled value reaches
        /// the polling thread. Returns false with no hidden control or no subscriber, which makes
        /// ProcessSpoolFile delete the temporary file.
        /// </summary>
        public static bool OnPrintJobCaptured(string jobName, string fileName, string source)
        {
            if (sInvokeThread != System.Threading.Thread.CurrentThread)
            {
                if (sInvokeControl != null)
                {
                    return (bool)sInvokeControl.Invoke(
                        new PrintJobCapturedDelegate(OnPrintJobCaptured),
                        new object[] { jobName, fileName, source });
                }
                else
                    return false;
            }

            if (PrintJobCaptured != null)
            {
                PrintJobEventArgs eventArgs = new PrintJobEventArgs(jobName, fileName, source);
                PrintJobCaptured(null, eventArgs);                   
                return eventArgs.Handled;
            }
            else
                return false;
        }
        
        public static event PrintJobEventHandler PickleCompleted;

        /// <summary>
        /// Same as OnPrintJobCaptured but for capture mode. Handled tells ProcessSpoolFile whether
        /// the subscriber kept the temporary file.
        /// </summary>
        public static bool OnPickleCompleted(string jobName, string fileName, string source)
        {
            if (sInvokeThread != System.Threading.Thread.CurrentThread)
            {
                if (sInvokeControl != null)
                {
                    return (bool) sInvokeControl.Invoke(new PrintJobCapturedDelegate(OnPickleCompleted), 
                        new object [] { jobName, fileName, source });
                }
                else
                    return false;
            }

            if (PickleCompleted != null)
            {
                PrintJobEventArgs eventArgs = new PrintJobEventArgs(jobName, fileName, source);
                PickleCompleted(null, eventArgs);
                return eventArgs.Handled;
            }
            else
                return false;
        }

        #endregion

        #region --== Delegates ==--

        /// <summary>
        /// Lets the event raisers post themselves to the invoke thread.
        /// </summary>
        private delegate void VoidDelegate();

        /// <summary>
        /// Signature shared by the panel-update lambdas in WaitForPickleProc.
        /// </summary>
        private delegate void PickleWindowDelegate(PickleWaitWindow window, string val);

        /// <summary>
        /// Matches OnPrintJobCaptured and OnPickleCompleted so they can invoke themselves and
        /// return Handled.
        /// </summary>
        private delegate bool PrintJobCapturedDelegate(
            string jobName,
            string fileName,
            string source);

        #endregion
    }
}
