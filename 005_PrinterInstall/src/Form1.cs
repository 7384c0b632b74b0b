/*
 * Installs, repairs or removes the printers named on the command line, leaving all system work to
 * PrinterUtil. Arguments are read in one pass: /u or /i (in any case) pick the mode for every
 * printer, and the last one wins. A driverdir= argument sets the driver folder, and every other
 * argument is a printer name. When no driver folder is given, a Drivers folder beside the
 * executable is used if it holds the INF file. Each printer is then handled in argument order with
 * its own PrinterUtil.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using PrinterInstall;

namespace PrinterInstall
{
    /// <summary>
    /// Only the static entry point does any work; Main never creates or shows this form.
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
        }
        [STAThread]
        static void Main(string[] args)
        {
            bool install = true;
            string driverdir = string.Empty;
            //Get a list of printers to install
            ArrayList printers = new ArrayList();
            foreach(string s in args)
            {
                // Only the switches are compared lowercased. Printer names are kept as typed and
                // deduplicated case-sensitively, so "/U", "A", "A" uninstalls A once, while "A"
                // and "a" are both kept.
                switch (s.ToLower())
                {
                    case "/u":
                        install = false;
                        break;
                    case "/i":
                        install = true;
                        break;
                    default:
                        // The prefix test runs on the original argument, so it is case-sensitive,
                        // and a later driverdir= overrides an earlier one.
                        if (s.StartsWith("driverdir="))
                            driverdir = s.Substring("driverdir=".Length);
                        else if (!printers.Contains(s))
                            printers.Add(s);
                        break;
                }
            }
            if (driverdir== null || driverdir.Length == 0)
            {
                // check if the drivers exist beside the executable
                string filePath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                // CodeBase is a file URI; dropping its scheme prefix leaves a path that
                // Path.GetDirectoryName can split.
                filePath = filePath.Replace(@"file:///", "");
                filePath = Path.GetDirectoryName(filePath);
                filePath = Path.Combine(filePath, "Drivers");
                filePath = Path.Combine(filePath, "GBDrv.Inf");
                // The INF name only probes for the folder. If it is absent, driverdir stays empty
                // and PrinterUtil falls back to its Common Program Files paths.
                if (File.Exists(filePath) == true)
                    driverdir = Path.GetDirectoryName(filePath);
            }
            foreach (string printer in printers)
            {
                if (install)
                {
                    InstallPrinter(printer, driverdir);
                }
                else
                {
                    UninstallPrinter(printer, driverdir);
                }
            }
        }
        /// <summary>
        /// Each failed check runs its repair and flags a spooler restart. Repair results are
        /// ignored, so a failed repair still triggers the restart. The port key and the DLL are
        /// fixed before the printer is reinstalled.
        /// </summary>
        static private void InstallPrinter(string printer, string driverdir)
        {
            PrinterUtil print = new PrinterUtil(printer, driverdir);
            bool restart = false;
            // If the Port Registry key is missing, add it
            if (!print.CheckGarviriaCapturePort())
            {
                print.CreateCapturePortRegistryKey();
                restart = true;
            }

            // If the wrong version of the printer driver is installed, fix it
            if (!print.CheckBrariNiaVersion())
            {
                print.CopyBrariNia();
                restart = true;
            }
            // If the GoMail printer isn't valid, its possible that the driver got
            // removed so reinstall it.
            if (!print.CheckIfPrinterIsValid())
            {
                print.InstallPrinter();
                restart = true;
            }
            if (!print.CheckSpoolDirectoryRegistryValue())
            {
                print.CreateSpoolDirectory();
                print.CreateSpoolRegistryKey();
                restart = true;
            }
            // Runs on every install, even when the spool checks passed, and never sets the restart
            // flag.
            print.CreateSpoolDirectoryRights();
            if (!print.CheckPrinterDriverRegistryValue())
            {
                print.CreatePrinterDriverRegistryKey();
                restart = true;
            }
            if (!print.CheckKeepPrintedDocuments())
            {
                print.EnableKeepPrintedDocuments();
                restart = true;
            }

            // Cleanup Bad Registry entries
            if (print.IsRegCleanupNeeded())
            {
                print.CleanupPrinterRegistry();
                restart = true;
            }
            // The spooler is restarted at most once per printer, after all repairs.
            if (restart)
            {
                print.RestartPrintSpooler();
            }
            Trace.WriteLine(print.LogText);
        }
        static private void UninstallPrinter(string printer, string driverdir)
        {
            PrinterUtil print = new PrinterUtil(printer, driverdir);
            print.UninstallPrinter(printer);
        }

    }

}
