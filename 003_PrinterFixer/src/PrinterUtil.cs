/*
 * Checks and repairs the printer queues whose names come from the app list given to the
 * constructor. It reads and writes their keys under the spooler's Printers registry path, along
 * with the capture port value, the spool folder and the print processor file. Most checks come in
 * pairs: a Check method returns false when something is off, and the matching Create, Enable, Copy
 * or Install method writes the expected value back. Every method appends its findings to the
 * shared logText string rather than throwing, so the caller reads that text for details. Several
 * fixes stop and start the print spooler after changing a file or port.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Collections.Specialized;

namespace PrinterFixer
{

    /// <summary>
    /// All methods read the same app list and append to the same log. Apart from logText they keep
    /// no state between calls, so the caller decides the order of checks and fixes.
    /// </summary>
    public class PrinterUtil
    {
        private StringCollection fInstalledApps = null;
        private StringCollection fInstalledPrinters = null;
        /// <summary>
        /// Parent key with one subkey per printer queue, named after the printer. The per-printer
        /// methods append a backslash and the printer name to reach that printer's values.
        /// </summary>
        private String fSpoolRegistryPath = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        /// <summary>
        /// Appended to Environment.SystemDirectory, so on a typical system it resolves under
        /// System32\spool\prtprocs\w32x86. Both the version check and the copy target use this
        /// path.
        /// </summary>
        private String fAgilPrtSystemPath = @"\spool\prtprocs\w32x86\AgilPrt.dll";
        /// <summary>
        /// Appended to the common program files folder to give the source file that CopyAgilPrt
        /// copies into the system path above.
        /// </summary>
        private String fAgilPrtDriverPath = @"\Garviria\GoBinder\Drivers\AgilPrt.dll";
        /// <summary>
        /// Default INF for InstallPrinter, also under common program files. A copy in a Drivers
        /// folder beside the running program wins if present.
        /// </summary>
        private String fGBDrvInfPath = @"\Garviria\GoBinder\Drivers\GBDrv.INF";
        private String fBPDrvInfPath = @"\Blackboard\Backpack\Drivers\GBDrv.INF";
        /// <summary>
        /// Key whose value names list the spooler's ports. The capture port is one value name under
        /// it.
        /// </summary>
        private String fGarviriaCapturePortKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports";
        /// <summary>
        /// Same path as fSpoolRegistryPath. The Attributes value of each printer subkey under it is
        /// read and written.
        /// </summary>
        private String fKeepPrintedDocumentsKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        /// <summary>
        /// File name alone, joined onto the program's own Drivers folder in InstallPrinter.
        /// </summary>
        private String fGBDrvName = @"GBDrv.INF";

        /// <summary>
        /// Log shared by all methods. Each method only appends lines, usually ending in
        /// Environment.NewLine, and none clears it, so text from earlier calls stays in front.
        /// </summary>
        public string logText = "";

        /// <summary>
        /// Both collections are kept by reference, not copied, so later changes by the caller are
        /// seen by every method. fInstalledApps drives every per-printer loop.
        /// </summary>
        public PrinterUtil(StringCollection fApps, StringCollection fPrinters)
        {
            // Set the list of installed printers that we care about - GoBinder, BbBackpack, and NordeRix.
            fInstalledApps = fApps;
            // Get the list of available printers on the system.
            fInstalledPrinters = fPrinters;
        }

        /// <summary>
        /// Returns true only if every listed printer has the keep-printed-documents bit set in its
        /// Attributes value. EnableKeepPrintedDocuments is the matching fix.
        /// </summary>
        public Boolean CheckKeepPrintedDocuments()
        {
            bool retVal = true;

            // Each app name is used as the printer queue name, except one app whose queue carries
            // a fixed prefix. The same mapping is repeated in every per-printer method and must
            // stay identical in all of them.
            foreach (string printer in fInstalledApps)
            {
                // Special case
                String printerName = printer;
                // Exact, case-sensitive comparison, so any other spelling of that app name is used
                // unchanged.
                if (printer == "NordeRix for Windows")
                {
                    printerName = "QuadeLin " + printer;
                }

                try
                {
                    String registryPath = fKeepPrintedDocumentsKey + @"\" + printerName;

                    // Opened read-only. If the printer key is missing, OpenSubKey returns null and
                    // the next line throws, which lands in the catch below.
                    using (RegistryKey driverKey = Registry.LocalMachine.OpenSubKey(registryPath))
                    {
                        // A missing Attributes value gives null, and Convert.ToUInt32(null)
                        // returns 0, which takes the "does not exist" branch.
                        UInt32 uintVal = Convert.ToUInt32(driverKey.GetValue("Attributes"));

                        // Note that CheckKeepPrintedDocuments opens the key Read Only!
                        if (uintVal != 0)
                        {
                            // The "Attributes" bit for "Keep printed documents"
                            const UInt32 mask = 256;
                            // Bit 256 (0x100) is tested alone. For example, Attributes 576 (0x240)
                            // & 256 = 256, so it is enabled; Attributes 64 (0x40) & 256 = 0, so it
                            // is disabled.
                            if ((uintVal & mask) != 0) // Test the "Keep printed documents" bit for the "Attributes" property.
                            {
                                // Keep Printed Documents is already enabled
                                logText += "Keep Printed Documents is enabled for the printer: " + printerName + Environment.NewLine;
                            }
                            else
                            {
                                // The loop keeps going so every printer gets a log line, but the
                                // result is false if any printer fails.
                                retVal = false;
                                logText += "Keep Printed Documents is disabled for the printer: " + printerName + Environment.NewLine;
                            }
                        }
                        else
                        {
                            retVal = false;
                            logText += "The registry key for printer attributes does NOT exist: " + printerName + Environment.NewLine;
                            logText += "    " + registryPath + "\\" + printerName + Environment.NewLine;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    logText += "Exception checking for 'Keep Printed Documents' attribute: " + printerName + Environment.NewLine;
                    logText += "    " + e.Message + Environment.NewLine;
                    // An exception ends the whole check at once, so printers later in the list are
                    // neither checked nor logged.
                    return false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Matching check for CreateCapturePortRegistryKey. If the Ports key can't be opened, key
        /// is null and GetValue throws, which the catch reports as false.
        /// </summary>
        public Boolean CheckGarviriaCapturePort()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(fGarviriaCapturePortKey))
                {
                    // Only the presence of the value name matters. Its data is not examined, which
                    // fits CreateCapturePortRegistryKey writing an empty string.
                    if (key.GetValue("Garviria Capture Port") != null)
                    {
                        logText += @"HKLM\...\CurrentVersion\Ports = ""Garviria Capture Port""" + Environment.NewLine;

                        return true;
                    }
                    else
                    {
                        logText += "The Garviria Capture Port does NOT exist." + Environment.NewLine;

                        return false;
                    }
                }
            }
            catch (System.Exception e)
            {
                logText += "Exception when checking the registry for the Garviria Capture Port." + Environment.NewLine;
                logText += "    " + e.Message + Environment.NewLine;

                return false;
            }
        }

        /// <summary>
        /// Compares the installed print processor file with one expected version. CopyAgilPrt is
        /// the matching fix.
        /// </summary>
        public Boolean CheckAgilPrtVersion()
        {
            bool retVal = false;

            try
            {
                // Check the version of the Garviria Printer Driver
                String filePath = System.Environment.SystemDirectory + fAgilPrtSystemPath;

                // A missing file is reported as false without an exception.
                if (File.Exists(filePath))
                {
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(filePath);

                    logText += Environment.NewLine + "The version of AgilPrt is " + versionInfo.FileVersion + Environment.NewLine;

                    // Exact match against the file's version resource text. Any other version,
                    // older or newer, or a null version string returns false, and the "newer
                    // version" message is logged for every mismatch.
                    if (versionInfo.FileVersion == "2.1.0 Build 700")
                    {
                        logText += "    This is the correct version." + Environment.NewLine;
                        retVal = true;
                    }
                    else
                    {
                        logText += "    There is a newer version available." + Environment.NewLine;
                        retVal = false;
                    }

                }
                else
                {
                    logText += @"Garviria Capture Port (AgilPrt.dll) doesn't exist." + Environment.NewLine;
                    retVal = false;
                }
            }
            catch (System.Exception e)
            {
                logText += " Exception checking the driver version: " + e.Message + Environment.NewLine;
                return false;
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only if every listed printer's Printer Driver value equals the expected
        /// model name.
        /// </summary>
        public Boolean CheckPrinterDriverRegistryValue()
        {
            bool retVal = true;

            foreach (string printer in fInstalledApps)
            {
                // Special case
                String printerName = printer;
                if (printer == "NordeRix for Windows")
                {
                    printerName = "QuadeLin " + printer;
                }

                try
                {
                    // A missing key or a missing value makes this line or the next throw. The
                    // catch then returns false, and later printers go unchecked.
                    using (RegistryKey driverKey = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath + @"\" + printerName))
                    {
                        String registryValue = driverKey.GetValue("Printer Driver").ToString();
                        // Case-sensitive exact match with the model name that
                        // CreatePrinterDriverRegistryKey writes and InstallPrinter passes with /m.
                        if (registryValue != "GoBinder")
                        {
                            retVal = false;
                        }

                        logText += @"HKLM\...\" + printerName + @"\Printer Driver = """ + registryValue + @"""" + Environment.NewLine;
                    }
                }
                catch (System.Exception)
                {
                    logText += "The " + printerName + " registry key for \"Printer Driver\" could not be found." + Environment.NewLine;

                    return false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only if every listed printer's SpoolDirectory equals the expected folder
        /// and that folder exists. CreateSpoolRegistryKey and CreateSpoolDirectory are the matching
        /// fixes.
        /// </summary>
        public Boolean CheckSpoolDirectoryRegistryValue()
        {
            bool retValue = true;
            bool directoryExists = true;
            // Built the same way as in CreateSpoolDirectory and CreateSpoolRegistryKey, so a value
            // written by the fixer compares equal here. For example, with CommonApplicationData at
            // C:\ProgramData, the expected value is that folder followed by the fixed Spool
            // subpath.
            String spoolDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Garviria\Spool";

            // Two results are tracked separately: retValue for any printer whose registry value is
            // wrong, and directoryExists for a correct value whose folder is missing.
            foreach (string printer in fInstalledApps)
            {
                // Special case
                bool printerValue = true;
                String printerName = printer;
                if (printer == "NordeRix for Windows")
                {
                    printerName = "QuadeLin " + printer;
                }

                try
                {
                    using (RegistryKey driverKey = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath + @"\" + printerName))
                    {
                        String registryValue = driverKey.GetValue("SpoolDirectory").ToString();
                        // Plain string comparison, so a value that differs only in case or by a
                        // trailing backslash counts as incorrect.
                        if (registryValue != spoolDirectory)
                        {
                            logText += "    The value for " + printerName + " SpoolDirectory is incorrect." + Environment.NewLine;
                            printerValue = false;
                        }
                        else
                        {
                            logText += @"HKLM\...\" + printerName + @"\SpoolDirectory = """ + registryValue + @"""" + Environment.NewLine;

                            // Check to make sure that the spool exists
                            if (Directory.Exists(registryValue))
                            {
                                logText += "    The directory already exists on the file system." + Environment.NewLine;
                            }
                            else
                            {
                                // The folder is only looked at when the registry value is correct,
                                // because only then is it the expected path.
                                directoryExists = false;
                                logText += "    The directory does NOT exist on the file system." + Environment.NewLine;
                                logText += "    " + registryValue + Environment.NewLine;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    printerValue = false;

                    logText += "The " + printerName + " registry key for \"SpoolDirectory\" could not be found." + Environment.NewLine;

                    // An exception ends the loop and returns false for the whole check.
                    return false;
                }

                if (printerValue == false)
                {
                    retValue = false;
                }
            }

            // A wrong value takes priority; only when every value matches does the folder test
            // decide. For example, all values correct but folder missing gives false, and one
            // wrong value gives false whatever the folder state.
            if (retValue == false)
                return false;

            return directoryExists;
        }

        /// <summary>
        /// Returns true only if Windows recognizes every listed printer name. InstallPrinter
        /// rebuilds the ones it does not.
        /// </summary>
        public Boolean CheckIfPrinterIsValid()
        {
            bool retVal = true;

            try
            {
                foreach (string printer in fInstalledApps)
                {
                    String printerName = printer;
                    if (printer == "NordeRix for Windows")
                    {
                        printerName = "QuadeLin " + printer;
                    }

                    // A new PrintDocument is made per app. Setting PrinterName and reading IsValid
                    // asks Windows whether a printer with that name is installed.
                    System.Drawing.Printing.PrintDocument printDoc = new System.Drawing.Printing.PrintDocument();
                    printDoc.PrinterSettings.PrinterName = printerName;
                    if (printDoc.PrinterSettings.IsValid)
                    {
                        logText += @"Windows reports that the printer is valid: """ + printerName + @"""" + Environment.NewLine;
                    }
                    else
                    {
                        logText += @"Windows reports the printer is INVALID: """ + printerName + @"""" + Environment.NewLine;
                        // The loop continues so every printer is logged.
                        retVal = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                logText += "Exception when calling PrinterSettings.IsValid." + Environment.NewLine;
                logText += "    " + e.Message + Environment.NewLine;

                // Any exception returns false, and the remaining printers are skipped.
                return false;
            }

            return retVal;
        }

        public Boolean EnableKeepPrintedDocuments()
        {
            foreach (string printer in fInstalledApps)
            {
                // Special case
                String printerName = printer;
                if (printer == "NordeRix for Windows")
                {
                    printerName = "QuadeLin " + printer;
                }

                try
                {
                    String registryPath = fKeepPrintedDocumentsKey + @"\" + printerName;

                    // Opened writable. A null key for a missing printer throws and is caught
                    // below.
                    using (RegistryKey driverKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
                    {
                        UInt32 uintVal = Convert.ToUInt32(driverKey.GetValue("Attributes"));

                        // Set the "Attributes" bit for "Keep printed documents"
                        const UInt32 mask = 256;
                        // Writes only when the bit is clear, so a second run changes nothing and
                        // skips the spooler restart.
                        if ((uintVal & mask) == 0)
                        {
                            // Keep Printed Documents is not enabled, add the registry entry
                            UInt32 newval = uintVal | mask;
                            // For example, 64 | 256 = 320. Passing an Int32 makes SetValue store a
                            // DWORD value.
                            driverKey.SetValue("Attributes", Convert.ToInt32(newval));
                            logText += "Enabled 'Keep Printed Documents' for the printer: " + printerName + Environment.NewLine;

                            // The restart happens once per changed printer, so two changed
                            // printers mean two restarts.
                            RestartPrintSpooler();
                        }
                    }
                }
                catch (System.Exception e)
                {
                    logText += "Exception setting the 'Keep Printed Documents' attribute: " + printerName + Environment.NewLine;
                    logText += "    " + e.Message + Environment.NewLine;

                    return false;
                }
            }

            // True means every printer either already had the bit or got it.
            return true;
        }

        /// <summary>
        /// Runs net.exe to stop and then start the service named "Print Spooler". It does not wait
        /// for either command to finish: it pauses about one to three seconds in total and always
        /// returns true.
        /// </summary>
        public Boolean RestartPrintSpooler()
        {
            // Restart the print spooler
            Process cmd1 = Process.Start("net.exe", @" STOP ""Print Spooler""");
            if (!cmd1.HasExited)
            {
                // Refresh discards cached process information, and the pause then gives the
                // command time to run.
                cmd1.Refresh();
                Thread.Sleep(1000);
            }

            Thread.Sleep(1000);

            Process cmd2 = Process.Start("net.exe", @" START ""Print Spooler""");
            if (!cmd2.HasExited)
            {
                cmd2.Refresh();
                Thread.Sleep(1000);
            }

            return true;
        }

        public Boolean CreateCapturePortRegistryKey()
        {
            try
            {
                // Writable open of the Ports key. A null key throws and is caught below.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(fGarviriaCapturePortKey, true))
                {
                    // The value name alone marks the port, and its data is an empty string.
                    key.SetValue("Garviria Capture Port", "");
                }

                logText += "Set the registry value for the Garviria Capture Port" + Environment.NewLine;
            }
            catch (System.Exception e)
            {
                String errMsg = "The registry key for \"Garviria Capture Port\" could not be created." + Environment.NewLine;
                errMsg += @"/t" + e.Message;
                logText += errMsg + Environment.NewLine;
                return false;
            }

            // Reached only after a successful write, because the catch returns first.
            RestartPrintSpooler();

            return true;
        }

        public Boolean CopyAgilPrt()
        {
            // Stop the print spooler
            Process cmd1 = Process.Start("net.exe", @" STOP ""Print Spooler""");
            if (!cmd1.HasExited)
            {
                cmd1.Refresh();
                Thread.Sleep(1000);
            }

            String strSourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + fAgilPrtDriverPath;
            bool copied = false;

            if (File.Exists(strSourcePath))
            {
                String strPrtFilePath = System.Environment.SystemDirectory + fAgilPrtSystemPath;

                try
                {
                    // The third argument true lets the copy overwrite the existing file.
                    File.Copy(strSourcePath, strPrtFilePath, true);
                    copied = true;
                }
                catch (System.Exception e)
                {
                    String MSG_FILE_COPY_ERROR = "Unable to copy the latest version of the Garviria Printer Port (AgilPrt.dll)" + Environment.NewLine;
                    logText += MSG_FILE_COPY_ERROR;
                    logText += "  Exception: " + e.Message + Environment.NewLine;
                }
            }
            else
            {
                logText += "The file AgilPrt.dll does not exist in the Drivers directory for the installed product. Please reinstall." + Environment.NewLine;
            }

            Process cmd2 = Process.Start("net.exe", @" START ""Print Spooler""");
            if (!cmd2.HasExited)
            {
                cmd2.Refresh();
                System.Threading.Thread.Sleep(1000);
            }

            if (!copied)
                return false;
            logText += "Fixed the Garviria Printer Port (AgilPrt.dll)" + Environment.NewLine;

            return true;
        }

        public Boolean InstallPrinter()
        {
            // Only printers that Windows does not report as valid get rebuilt; valid ones are left
            // alone.
            foreach (string printer in fInstalledApps)
            {
                // Special case
                String printerName = printer;
                if (printer == "NordeRix for Windows")
                {
                    printerName = "QuadeLin " + printer;
                }

                System.Drawing.Printing.PrintDocument printDoc = new System.Drawing.Printing.PrintDocument();
                try
                {
                    printDoc.PrinterSettings.PrinterName = printer;
                }
                catch (NullReferenceException)
                {
                    // Mono, unlike Windows, throws for a printer that the print system does not
                    // list, after taking the name; IsValid then reports it invalid, as Windows does.
                }
                if (!printDoc.PrinterSettings.IsValid)
                {
                    // First check and make sure that the printer doesn't exist already.
                    foreach (String p in PrinterSettings.InstalledPrinters)
                    {
                        if (p.IndexOf(printer) >= 0)
                        {
                            // Remove the printer from the installed printers.
                            String command = @" printui.dll,PrintUIEntry /dl /n """ + p + @"""";
                            Console.WriteLine(command);

                            Process cmd1 = Process.Start("rundll32.exe", command);
                            // Each removal is waited for, so the install below does not start
                            // while a removal is still running.
                            cmd1.WaitForExit();

                            logText += "Uninstalled the printer " + p + Environment.NewLine;
                        }
                    }

                    // /if installs from an INF, /b gives the queue name, /f the INF path appended
                    // below, /r the port and /m the driver model. The opening quote for the INF
                    // path is closed after the path is appended.
                    String parameters = @" printui.dll,PrintUIEntry /if /b """ + printerName + @""" /f """;

                    // Use the INF from the common program files, or the one beside this program if present
                    String infFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + fGBDrvInfPath;

                    String assemblyPath = Assembly.GetExecutingAssembly().CodeBase;
                    assemblyPath = assemblyPath.Replace("file:///", "");
                    assemblyPath = Path.GetDirectoryName(assemblyPath);
                    assemblyPath = Path.Combine(assemblyPath, "Drivers");
                    assemblyPath = Path.Combine(assemblyPath, fGBDrvName);


                    if (File.Exists(assemblyPath))
                    {
                        infFile = assemblyPath;
                    }
                    parameters += infFile;

                    // The port and model here must match the capture port value and the driver
                    // name that the checks expect.
                    parameters += @""" /r ""Garviria Capture Port"" /m ""GoBinder""";

                    Console.WriteLine(parameters);
                    Process cmd = Process.Start("rundll32.exe", parameters);
                    // The install is waited for before moving on to the next app.
                    cmd.WaitForExit();

                    logText += "Re-installed the " + printerName + " Printer." + Environment.NewLine;
                }
            }

            // Always returns true; rundll32 exit codes are not read, so only a later
            // CheckIfPrinterIsValid shows whether the install worked.
            return true;
        }

        public Boolean CreateSpoolDirectory()
        {
            // Same path that CheckSpoolDirectoryRegistryValue expects.
            String directory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Garviria\Spool";
            try
            {
                // Also creates missing parent folders and has no effect if the folder already
                // exists, so rerunning it changes nothing.
                Directory.CreateDirectory(directory);
            }
            catch (System.Exception e)
            {
                String msgErr = "Unable to create the spool directory: " + directory + Environment.NewLine;
                msgErr += e.Message;
                logText += msgErr + Environment.NewLine;
                return false;
            }

            logText += "Created the spool directory." + Environment.NewLine;
            return true;
        }

        public Boolean CreateSpoolRegistryKey()
        {
            String directory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Garviria\Spool";

            foreach (string printer in fInstalledApps)
            {
                // Special case
                String printerName = printer;
                if (printer == "NordeRix for Windows")
                {
                    printerName = "QuadeLin " + printer;
                }

                try
                {
                    // Writable open. A missing printer key gives null, SetValue throws, and the
                    // method returns false with printers earlier in the list already updated.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath + @"\" + printerName, true))
                    {
                        // Written as a string value with exactly the text that the check compares
                        // against.
                        key.SetValue("SpoolDirectory", directory);
                    }

                    logText += @"Set the registry value for the " + printerName + @" SpoolDirectory to """ + directory + @"""" + Environment.NewLine;
                }
                catch (System.Exception e)
                {
                    String errMsg = @"The " + printerName + @" registry key for ""SpoolDirectory"" could not be created." + Environment.NewLine;
                    errMsg += @"/t" + e.Message;
                    logText += errMsg + Environment.NewLine;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the expected model name for every listed printer.
        /// </summary>
        public Boolean CreatePrinterDriverRegistryKey()
        {
            Boolean retVal = true;

            // One try covers the whole loop, so the first failing printer stops the rest while
            // earlier writes stay in place.
            try
            {
                foreach (string printer in fInstalledApps)
                {
                    // Special case
                    String printerName = printer;
                    if (printer == "NordeRix for Windows")
                    {
                        printerName = "QuadeLin " + printer;
                    }

                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath + @"\" + printerName, true))
                    {
                        // Same text that CheckPrinterDriverRegistryValue requires.
                        key.SetValue("Printer Driver", "GoBinder");
                    }

                    logText += @"Set the registry value for " + printerName + @" ""Printer Driver""." + Environment.NewLine;
                }
            }
            catch (System.Exception e)
            {
                retVal = false;
                String errMsg = @"The registry key for ""Printer Driver"" could not be created." + Environment.NewLine;
                errMsg += "    " + e.Message + Environment.NewLine;
                logText += errMsg;
                return false;
            }

            return retVal;
        }

        /// <summary>
        /// Deletes printer subkeys that are no longer in Windows' installed printer list and that
        /// point at the capture port. The spooler restart comes first.
        /// </summary>
        public void CleanupPrinterRegistry()
        {
            try
            {
                RestartPrintSpooler();
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath, true))
                {
                    // Each subkey name is a queue name. A key counts as orphaned when no name in
                    // PrinterSettings.InstalledPrinters equals it, ignoring case as registry key names do.
                    String[] driverNames = key.GetSubKeyNames();

                    foreach (String registryDriver in driverNames)
                    {
                        bool keyExists = false;

                        // This is a pretty clunky method below, but it's the only foolproof way to check for very long printer names. The
                        //  registry keys greater than 79 characters are truncated if you try to use the built-in
                        //  PrinterSettings.PrinterName so string comparison (using either "==" or "=<") doesn't work.
                        // Indexof works but returns a list of all installed printers that start with a specific string. If we delete the
                        //  registry entry for our printer by accident we will delete all of the printers that start with the string
                        //  GoBinder, etc.
                        foreach (String printer in PrinterSettings.InstalledPrinters)
                        {
                            if (String.Compare(printer, registryDriver, true) == 0)
                            {
                                keyExists = true;
                                break;
                            }
                        }

                        // If the printer doesn't exist in the Printers collection and uses the capture port, delete its key.
                        if (!keyExists)
                        {
                            // Opened read-only just to read Port. Because a missing Port defaults
                            // to an empty string, such keys are never deleted.
                            String printerPort = string.Empty;
                            using (RegistryKey printerKey = key.OpenSubKey(registryDriver))
                            {
                                if (printerKey != null)
                                    printerPort = printerKey.GetValue("Port", string.Empty).ToString();
                            }
                            if (printerPort == "Garviria Capture Port")
                            {
                                // Removes the subkey and everything below it through the
                                // writable parent key.
                                key.DeleteSubKeyTree(registryDriver);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the scan, and keys already deleted stay deleted.
                logText += ex.Message;
            }
        }

        /// <summary>
        /// Decides whether CleanupPrinterRegistry would find any orphaned key. It has no catch, so
        /// a failure to open the Printers key throws out to the caller.
        /// </summary>
        public Boolean IsRegCleanupNeeded()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath))
            {
                String[] driverNames = key.GetSubKeyNames();

                foreach (String registryDriver in driverNames)
                {
                    bool keyExists = false;

                    // This is a pretty clunky method below, but it's the only foolproof way to check for very long printer names. The
                    //  registry keys greater than 79 characters are truncated if you try to use the built-in
                    //  PrinterSettings.PrinterName so string comparison (using either "==" or "=<") doesn't work.
                    // Indexof works but returns a list of all installed printers that start with a specific string. If we delete the
                    //  registry entry for our printer by accident we will delete all of the printers that start with the string
                    //  GoBinder, etc.
                    foreach (String printer in PrinterSettings.InstalledPrinters)
                    {
                        if (String.Compare(printer, registryDriver, true) == 0)
                        {
                            keyExists = true;
                            break;
                        }
                    }

                    // If the printer doesn't exist in the Printers collection, return true.
                    if (!keyExists)
                    {
                        // Unlike the cleanup, the port is not checked here, so any key without a
                        // match in the installed list returns true at once.
                        return true;
                    }
                }
            }

            // False only when every subkey matches an installed printer name.
            return false;
        }
    }
}
