/*
 * Checks and repairs the Windows setup of one printer that prints to a capture port. The pieces
 * are values under the spooler's Printers and Ports registry keys, a DLL in the system spool
 * folder, a spool directory under common application data, and the printer itself, added or
 * removed through printui.dll run by rundll32. The Check methods only read and return true when a
 * setting is already right; the matching Create, Enable or Copy methods write it, so callers pair
 * them and restart the spooler afterwards. Failures are caught and logged to one shared text
 * rather than thrown. The spooler is controlled through the Service Control Manager API.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Security.Principal;
using System.Security.AccessControl;

namespace PrinterInstall
{
    /// <summary>
    /// An instance is tied to one printer name for its lifetime, and its driver paths are fixed by
    /// the constructor.
    /// </summary>
    public class PrinterUtil
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; per-printer keys are formed by appending a backslash and
        /// the printer name.
        /// </summary>
        private string fSpoolRegistryPath = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        /// <summary>
        /// Appended directly to Environment.SystemDirectory, which has no trailing separator, hence
        /// the leading backslash.
        /// </summary>
        private string fBrariNiaSystemPath = @"\spool\prtprocs\w32x86\BrariNia.dll";
        /// <summary>
        /// Relative to Common Program Files while fUseCommonFiles is true; the constructor replaces
        /// it with an absolute path when a valid driver folder is given.
        /// </summary>
        private string fBrariNiaDriverPath = @"\Garviria\GoBinder\Drivers\BrariNia.dll";
        /// <summary>
        /// Same rule as fBrariNiaDriverPath; InstallPrinter passes this INF path to printui.
        /// </summary>
        private string fGBDrvInfPath = @"\Garviria\GoBinder\Drivers\GBDrv.INF";
        private string fGarviriaCapturePortKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports";
        private string fKeepPrintedDocumentsKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        /// <summary>
        /// Decides whether the driver and INF paths still need the Common Program Files prefix.
        /// </summary>
        private bool fUseCommonFiles = true;
        /// <summary>
        /// Grows with every logged message and is never cleared.
        /// </summary>
        private string fLogText = "";
        private const string SPOOLER_SERVICE_NAME = "Spooler";
        private string fPrinter = string.Empty;
        /// <summary>
        /// Name that InstallPrinter removes first when it differs from fPrinter.
        /// </summary>
        private string fAppName = string.Empty;
        /// <param name="printer">Name of the printer to work with.  Must be in the standard list.</param>
        /// <param name="driversPath">If empty the Common files are used otherwise a directory to the drivers is expected.</param>
        public PrinterUtil(string printer, string driversPath)
        {
            fPrinter = printer;
            fAppName = printer;
            // Only this printer name maps to a different app name; for every other name the two
            // are equal, and no prior uninstall happens.
            if (printer == "QuadeLin NordeRix for Windows")
                fAppName = "NordeRix for Windows";
            // A null, empty or non-existent folder is silently ignored, keeping the relative paths
            // and the common-files lookup.
            if (driversPath != null && driversPath.Length > 0 && Directory.Exists(driversPath))
            {
                fBrariNiaDriverPath = Path.Combine(driversPath, "BrariNia.dll");
                fGBDrvInfPath = Path.Combine(driversPath, "GBDrv.INF");
                fUseCommonFiles = false;
            }
        }

        /// <summary>
        /// Gets the text of all logging messages for this utility instance.
        /// </summary>
        public string LogText
        {
            get
            {
                return fLogText;
            }
        }

        #region read-only registry checks

        /// <summary>
        /// Returns true only when bit 0x100 of the printer's Attributes value is set. A missing
        /// printer key makes OpenSubKey return null, so GetValue throws and the catch returns
        /// false.
        /// </summary>
        public bool CheckKeepPrintedDocuments()
        {
            bool keepEnabled = true;
            try
            {
                string keyPath = fKeepPrintedDocumentsKey + '\\' + fPrinter;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    // Convert.ToUInt32(null) gives 0, so an absent Attributes value is handled by
                    // the "does not exist" branch rather than throwing.
                    uint attribs = System.Convert.ToUInt32(regKey.GetValue("Attributes"));
                    if (attribs != 0)
                    {
                        uint keepPrintedDocs = 0x00000100;
                        // Example: Attributes 0x240 ANDed with 0x100 gives 0, so it reports
                        // disabled; 0x340 gives 0x100, so it reports enabled.
                        if ((attribs & keepPrintedDocs) != 0)
                        {
                            fLogText += "Keep Printed Documents is enabled for the printer: " + fPrinter + Environment.NewLine;
                        }
                        else
                        {
                            keepEnabled = false;
                            fLogText += "Keep Printed Documents is disabled for the printer: " + fPrinter + Environment.NewLine;
                        }
                    }
                    else
                    {
                        keepEnabled = false;
                        fLogText += "The registry key for printer attributes does NOT exist: " + fPrinter + Environment.NewLine;
                        fLogText += "    " + keyPath + @"\" + fPrinter + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                fLogText += "Exception checking for 'Keep Printed Documents' attribute: " + fPrinter + Environment.NewLine;
                fLogText += "    " + ex.Message + Environment.NewLine;
                return false;
            }

            return keepEnabled;
        }
        /// <summary>
        /// Checks registry for BrariNia (Garviria Capture Port)
        /// </summary>
        /// <returns></returns>
        public bool CheckGarviriaCapturePort()
        {
            bool result = false;
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(fGarviriaCapturePortKey))
                {
                    // GetValue returns null only when the value is absent, so the empty string
                    // written by CreateCapturePortRegistryKey counts as present.
                    if (regKey.GetValue("Garviria Capture Port") != null)
                    {
                        result = true;
                        fLogText += "HKLM\\...\\CurrentVersion\\Ports = \"Garviria Capture Port\"" + Environment.NewLine;
                    }
                    else
                    {
                        result = false;
                        fLogText += "The Garviria Capture Port does NOT exist." + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                fLogText += "Exception when checking the registry for the Garviria Capture Port." + Environment.NewLine;
                fLogText += "    " + ex.Message + Environment.NewLine;
                return false;
            }
            return result;
        }
        /// <summary>
        /// Checks for the correct BrariNia (Garviria Capture Port) version
        /// </summary>
        /// <returns></returns>
        public bool CheckBrariNiaVersion()
        {
            bool result = false;
            String targetPath = Environment.SystemDirectory + fBrariNiaSystemPath;

            try
            {
                if (File.Exists(targetPath))
                {
                    FileVersionInfo versInfo = FileVersionInfo.GetVersionInfo(targetPath);
                    fLogText += Environment.NewLine + "The version of BrariNia is " + versInfo.FileVersion + Environment.NewLine;
                    // Plain string equality with no version parsing: any other FileVersion text,
                    // higher or lower, returns false.
                    if (versInfo.FileVersion == "2.1.0 Build 700")
                    {
                        fLogText += "    This is the correct version." + Environment.NewLine;
                        result = true;
                    }
                    else
                    {
                        fLogText += "    There is a newer version available." + Environment.NewLine;
                        result = false;
                    }
                }
                else
                {
                    fLogText += "Garviria Capture Port (BrariNia.dll) doesn't exist." + Environment.NewLine;
                    result = false;
                }

            }
            catch (Exception e)
            {
                fLogText += " Exception checking the driver version: " + e.Message + Environment.NewLine;
                return false;
            }
            return result;
        }
        /// <summary>
        /// Checks  the registry setting for "Printer Driver" to make sure BrariNia (Garviria Capture Port) is setup correctly
        /// </summary>
        /// <returns></returns>
        public bool CheckPrinterDriverRegistryValue()
        {
            bool printerDriverValueIsCorrect = true;
            string stringValue;
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath + "\\" + fPrinter))
                {
                    stringValue = regKey.GetValue("Printer Driver").ToString();
                    if (stringValue != "GoBinder")
                    {
                        printerDriverValueIsCorrect = false;
                    }
                    fLogText += "HKLM\\..." + @"\" + fPrinter + @"\Printer Driver = """ + stringValue + @"""" + Environment.NewLine;
                }
            }
            catch (Exception)
            {
                fLogText += "The " + fPrinter + " registry key for \"Printer Driver\" could not be found." + Environment.NewLine;
                return false;
            }
            return printerDriverValueIsCorrect;
        }
        /// <summary>
        /// Checks the registry setting for the spool directory value and if the directory exists
        /// </summary>
        /// <returns></returns>
        public bool CheckSpoolDirectoryRegistryValue()
        {
            bool directoryValueIsCorrect = true;
            bool directoryExists = true;
            // The same path is rebuilt in CreateSpoolDirectory, CreateSpoolDirectoryRights and
            // CreateSpoolRegistryKey; all four must stay identical or this check never passes.
            string correctSpoolDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Garviria\\Spool";
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath + "\\" + fPrinter))
                {
                    string spoolDirValue = regKey.GetValue("SpoolDirectory").ToString();
                    // If SpoolDirectory value is incorrect
                    if (spoolDirValue != correctSpoolDirectory)
                    {
                        fLogText += "    The value for " + fPrinter + @" SpoolDirectory is incorrect." + Environment.NewLine;
                        directoryValueIsCorrect = false;
                    }
                    else
                    {
                        fLogText += "HKLM\\..." + @"\" + fPrinter + @"\SpoolDirectory = """ + spoolDirValue + @"""" + Environment.NewLine;
                        if (Directory.Exists(spoolDirValue))
                        {
                            fLogText += "    The directory already exists on the file system." + Environment.NewLine;
                        }
                        else
                        {
                            directoryExists = false;
                            fLogText += "    The directory does NOT exist on the file system." + Environment.NewLine;
                            fLogText += "    " + spoolDirValue + Environment.NewLine;
                        }
                    }
                }
            }
            catch (Exception)
            {
                directoryValueIsCorrect = false;
                fLogText += "The " + fPrinter + " registry key for \"SpoolDirectory\" could not be found." + Environment.NewLine;
                return false;
            }
            // Example: a correct value whose folder was deleted returns false, so the caller
            // recreates both the folder and the value.
            if (directoryValueIsCorrect)
            {
                return directoryExists;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Checks if the installed printer is valid.
        /// </summary>
        /// <returns></returns>
        public bool CheckIfPrinterIsValid()
        {
            bool valid = true;
            try
            {
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = fPrinter;
                if (pd.PrinterSettings.IsValid)
                {
                    fLogText += "Windows reports that the printer is valid: \"" + fPrinter + "\"" + Environment.NewLine;
                }
                else
                {
                    fLogText += "Windows reports the printer is INVALID: \"" + fPrinter + "\"" + Environment.NewLine;
                    valid = false;
                }
            }
            catch (Exception ex)
            {
                fLogText += "Exception when calling PrinterSettings.IsValid." + Environment.NewLine;
                fLogText += "    " + ex.Message + Environment.NewLine;
                return false;
            }
            return valid;
        }

        #endregion

        #region Change registry methods

        /// <summary>
        /// Opens the printer key for writing and sets bit 0x100 with OR, leaving the other bits
        /// untouched. It returns true even when the bit was already set and nothing was written.
        /// </summary>
        public bool EnableKeepPrintedDocuments()
        {
            try
            {
                string keyPath = fKeepPrintedDocumentsKey + '\\' + fPrinter;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyPath, true))
                {
                    uint attribs = System.Convert.ToUInt32(regKey.GetValue("Attributes"));
                    uint keepPrintedDocs = 0x00000100;
                    if ((attribs & keepPrintedDocs) == 0)
                    {
                        // Example: 0x240 | 0x100 = 0x340.
                        uint newValue = attribs | keepPrintedDocs;
                        // Note: Must convert uint to an Int32 or a bad registry value type will be written.
                        regKey.SetValue("Attributes", System.Convert.ToInt32(newValue));

                        fLogText += "Enabled 'Keep Printed Documents' for the printer: " + fPrinter + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                fLogText += "Exception setting the 'Keep Printed Documents' attribute: " + fPrinter + Environment.NewLine;
                fLogText += "    " + ex.Message + Environment.NewLine;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes an empty string value; its presence alone satisfies CheckGarviriaCapturePort. A
        /// missing Ports key makes SetValue throw and returns false.
        /// </summary>
        public bool CreateCapturePortRegistryKey()
        {
            //HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports "Garviria Capture Port"=""
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(fGarviriaCapturePortKey, true))
                {
                    regKey.SetValue("Garviria Capture Port", "");
                }
                fLogText += "Set the registry value for the Garviria Capture Port" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                string exceptionString = "The registry key for \"Garviria Capture Port\" could not be created." + Environment.NewLine;
                exceptionString += @"/t" + ex.Message;
                fLogText += exceptionString + Environment.NewLine;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copy BrariNia from common dir install the file system (needed for GoBinder & GoMail Plus)
        /// </summary>
        /// <returns></returns>
        public bool CopyBrariNia()
        {
            StopSpooler();
            // With common files, the path is Common Program Files followed by the relative driver
            // path; otherwise it is the absolute path chosen in the constructor.
            string brariNiaDriverPath = fUseCommonFiles ? Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + fBrariNiaDriverPath : fBrariNiaDriverPath;
            bool copied = false;
            if (File.Exists(brariNiaDriverPath))
            {
                String brariNiaSystemPath = Environment.SystemDirectory + fBrariNiaSystemPath;
                try
                {
                    // The true argument allows overwriting an existing DLL of another version.
                    File.Copy(brariNiaDriverPath, brariNiaSystemPath, true);
                    copied = true;
                }
                catch (Exception e)
                {
                    string message = "Unable to copy the latest version of the Garviria Printer Port (BrariNia.dll)" + Environment.NewLine;
                    fLogText += message;
                    fLogText += "  Exception: " + e.Message + Environment.NewLine;
                }
            }
            else
            {
                fLogText += "The file BrariNia.dll does not exist in the Drivers directory for the installed product. Please reinstall." + Environment.NewLine;
            }
            // Reached on every path, so the spooler is restarted even when the copy failed or was
            // skipped.
            StartSpooler();
            if (!copied)
                return false;
            fLogText += "Fixed the Garviria Printer Port (BrariNia.dll)" + Environment.NewLine;
            return true;
        }
        /// <summary>
        /// Uninstalls specified printer for GoBinder.
        /// </summary>
        public void UninstallPrinter(string printer)
        {
            try
            {
                StartSpooler();
                PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;
                foreach (string localPrinter in printers)
                {
                    if (localPrinter == printer)
                    {
                        // Double quotes are removed from the name so they cannot end the quoted /n
                        // argument early.
                        string args = " printui.dll,PrintUIEntry /dl /n \"" + localPrinter.Replace("\"", string.Empty) + "\"";

                        Console.WriteLine(args);
                        Process printUI = Process.Start("rundll32.exe", args);
                        printUI.WaitForExit();
                        fLogText += "Uninstalled the printer " + localPrinter + Environment.NewLine;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionString = "The printer '" + printer + "' could not be removed." + Environment.NewLine;
                exceptionString += @"/t" + ex.Message;
                fLogText += exceptionString + Environment.NewLine;
            }
        }
        /// <summary>
        /// Installs the GoBinder printer
        /// </summary>
        /// <returns></returns>
        public bool InstallPrinter()
        {
            try
            {
                //  Need to uninstall GoMail+ in order to get the correct name in the printers list
                //  QuadeLin NordeRix for Windows must be uninstalled not just the printer setting
                if (fAppName != fPrinter)
                {
                    UninstallPrinter(fAppName);
                }

                StartSpooler();

                // If printer isn't valid reinstall
                if (!CheckIfPrinterIsValid())
                {
                    // printui /if installs from an INF: /b is the printer name, /f the INF, /r the
                    // port and /m the driver model, which must match the value
                    // CreatePrinterDriverRegistryKey writes.
                    String subArgs = " printui.dll,PrintUIEntry /if /b \"" + fPrinter.Replace("\"", string.Empty) + "\" /f \"";
                    // The relative INF path starts with a backslash, so plain concatenation with
                    // the common files folder yields a full path.
                    if (fUseCommonFiles)
                        subArgs += Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    subArgs += fGBDrvInfPath;
                    subArgs += "\" /r \"Garviria Capture Port\" /m \"GoBinder\"";

                    Console.WriteLine(subArgs);
                    Process printProc = Process.Start("rundll32.exe", subArgs);
                    // Waiting lets the later registry checks see the newly created printer key.
                    printProc.WaitForExit();
                    fLogText += "Re-installed the " + fPrinter + " Printer." + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                string exceptionString = "The printer '" + fPrinter + "' could not be installed." + Environment.NewLine;
                exceptionString += @"/t" + ex.Message;
                fLogText += exceptionString + Environment.NewLine;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Creates the common dir
        /// </summary>
        /// <returns></returns>
        public bool CreateSpoolDirectory()
        {
            string directoryName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Garviria\\Spool";
            try
            {
                Directory.CreateDirectory(directoryName);
            }
            catch (Exception ex)
            {
                string exceptionString = "Unable to create the spool directory: " + directoryName + Environment.NewLine;
                exceptionString += ex.Message;
                fLogText += exceptionString + Environment.NewLine;
                return false;
            }
            fLogText += "Created the spool directory." + Environment.NewLine;
            return true;
        }
        /// <summary>
        /// Creates the correct directory rites 
        /// </summary>
        /// <returns></returns>
        public bool CreateSpoolDirectoryRights()
        {
            string directoryName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Garviria\\Spool";
            if (!Directory.Exists(directoryName))
            {
                CreateSpoolDirectory();
            }
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(directoryName);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.Modify | FileSystemRights.Synchronize, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                // The added rule takes effect only when the modified descriptor is written back
                // here.
                Directory.SetAccessControl(directoryName, dSecurity);
            }
            catch (Exception ex)
            {
                string exceptionString = "Unable to set access to the spool directory: " + directoryName + Environment.NewLine;
                exceptionString += ex.Message;
                fLogText += exceptionString + Environment.NewLine;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Creates the correct "SpoolDirectory" registry key
        /// </summary>
        /// <returns></returns>
        public bool CreateSpoolRegistryKey()
        {
            string directoryName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Garviria\\Spool";
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath + "\\" + fPrinter, true))
                {
                    regKey.SetValue("SpoolDirectory", directoryName);
                }
                fLogText += "Set the registry value for the " + fPrinter + @" SpoolDirectory to """ + directoryName + @"""" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                string exceptionString = "The " + fPrinter + " registry key for \"SpoolDirectory\" could not be created." + Environment.NewLine;
                exceptionString += @"/t" + ex.Message;
                fLogText += exceptionString + Environment.NewLine;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Creates teh correct registry setting for "Printer Driver"
        /// </summary>
        /// <returns></returns>
        public bool CreatePrinterDriverRegistryKey()
        {
            bool printerDriverValueIsCorrect = true;
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath + "\\" + fPrinter, true))
                {
                    regKey.SetValue("Printer Driver", "GoBinder");
                }
                fLogText += "Set the registry value for " + fPrinter + " \"Printer Driver\"." + Environment.NewLine;
            }
            catch (Exception ex)
            {
                printerDriverValueIsCorrect = false;
                string exceptionString = "The registry key for \"Printer Driver\" could not be created." + Environment.NewLine;
                exceptionString += @"    " + ex.Message + Environment.NewLine;
                fLogText += exceptionString;
                return false;
            }
            return printerDriverValueIsCorrect;
        }
        /// <summary>
        /// Deletes the printer spool directory from the registry
        /// if the printer registry key is pointing at a non-existent folder 
        /// </summary>
        public void CleanupPrinterRegistry()
        {
            try
            {
                System.Diagnostics.Debug.WriteLine("Checking printer spool directory in the registry");
                // The spooler must be running for InstalledPrinters to list the real printers;
                // otherwise every key could look orphaned.
                StartSpooler();
                using (RegistryKey badRegKey = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath, true))
                {
                    String[] printerRegistryKey = badRegKey.GetSubKeyNames();
                    foreach (String regValue in printerRegistryKey)
                    {
                        bool found = false;
                        foreach (String installedPrinter in PrinterSettings.InstalledPrinters)
                        {
                            if (String.Compare(installedPrinter, regValue, true) == 0)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found == false)
                        {
                            String printerPort;
                            using (RegistryKey printKey = badRegKey.OpenSubKey(regValue))
                            {
                                // OpenSubKey returns null when a listed subkey cannot be opened;
                                // such entries are skipped.
                                if (printKey == null)
                                    continue;
                                printerPort = printKey.GetValue("Port", string.Empty).ToString();
                            }
                            if (printerPort == "Garviria Capture Port")
                            {
                                // DeleteSubKeyTree removes the key with all its subkeys, which
                                // needs the parent opened for writing.
                                badRegKey.DeleteSubKeyTree(regValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                fLogText += ex.Message;
            }
        }
        /// <summary>
        /// Returns true if a printer registry entry on the capture port belongs to a printer that is no longer installed.
        /// </summary>
        /// <returns></returns>
        public bool IsRegCleanupNeeded()
        {
            try
            {
                StartSpooler();
                using (RegistryKey badRegKey = Registry.LocalMachine.OpenSubKey(fSpoolRegistryPath))
                {
                    String[] printerRegistryKey = badRegKey.GetSubKeyNames();
                    foreach (String regValue in printerRegistryKey)
                    {
                        bool found = false;
                        foreach (String installedPrinter in PrinterSettings.InstalledPrinters)
                        {
                            if (String.Compare(installedPrinter, regValue, true) == 0)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found == false)
                        {
                            using (RegistryKey printKey = badRegKey.OpenSubKey(regValue))
                            {
                                if (printKey == null)
                                    continue;
                                String printerPort = printKey.GetValue("Port", string.Empty).ToString();
                                if (printerPort == "Garviria Capture Port")
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                fLogText += ex.Message;
            }
            return false;
        }

        #endregion

        #region Stop/Start Print Spooler Methods

        /// <summary>
        /// Mirrors the Win32 SERVICE_STATUS layout: seven 32-bit fields in this order, filled in by
        /// QueryServiceStatus and ControlService.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SERVICE_STATUS
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        };

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatus(IntPtr hService, ref SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        [DllImport("advapi32", SetLastError = true)]
        private static extern bool StartService(IntPtr hService, int dwNumServiceArgs, string[] lpServiceArgVectors);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool ControlService(IntPtr hService, uint dwControl, ref SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32", SetLastError = true)]
        static extern bool CloseServiceHandle(IntPtr hSCObject);

        /// <summary>
        /// Values of dwCurrentState; WaitForService treats the four pending values as "still
        /// changing".
        /// </summary>
        private const uint SERVICE_STOPPED = 0x00000001;
        private const uint SERVICE_START_PENDING = 0x00000002;
        private const uint SERVICE_STOP_PENDING = 0x00000003;
        private const uint SERVICE_RUNNING = 0x00000004;
        private const uint SERVICE_CONTINUE_PENDING = 0x00000005;
        private const uint SERVICE_PAUSE_PENDING = 0x00000006;
        private const uint SERVICE_PAUSED = 0x00000007;
        private const uint SERVICE_CONTROL_STOP = 0x00000001;
        private const uint STANDARD_RIGHTS_REQUIRED = 0xF0000;

        /// <summary>
        /// Waits until the service is no longer in a pending state.
        /// </summary>        
        void WaitForService(IntPtr scService)
        {
            while (true)
            {
                SERVICE_STATUS status = new SERVICE_STATUS();
                QueryServiceStatus(scService, ref status);
                if (status.dwCurrentState != SERVICE_CONTINUE_PENDING &&
                    status.dwCurrentState != SERVICE_PAUSE_PENDING &&
                    status.dwCurrentState != SERVICE_START_PENDING &&
                    status.dwCurrentState != SERVICE_STOP_PENDING)
                {
                    break;
                }

                if (status.dwWaitHint > 1000)
                {
                    status.dwWaitHint = 1000;
                }
                if (status.dwWaitHint == 0)
                {
                    status.dwWaitHint = 10;
                }

                // The number of milliseconds to wait before calling the QueryServiceStatus function again to get the service's status.
                System.Threading.Thread.Sleep((int)status.dwWaitHint);
            }
        }
        /// <summary>
        /// First waits out any pending change, such as a stop in progress, then starts the service
        /// and waits again. When the spooler is already running, StartService fails and no second
        /// wait happens. If either handle cannot be opened, nothing is done.
        /// </summary>
        void StartSpooler()
        {
            IntPtr service = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (service != IntPtr.Zero)
            {
                IntPtr spoolerService = OpenService(service, SPOOLER_SERVICE_NAME, SC_MANAGER_ALL_ACCESS);
                if (spoolerService != IntPtr.Zero)
                {
                    WaitForService(spoolerService);
                    if (StartService(spoolerService, 0, null))
                    {
                        WaitForService(spoolerService);
                    }
                    // The service handle is closed before the manager handle it was opened from.
                    CloseServiceHandle(spoolerService);
                    //  Needs little extra time or does not stay open
                    System.Threading.Thread.Sleep(250);
                }
                CloseServiceHandle(service);
            }
        }
        /// <summary>
        /// Sends the stop control and waits only when the service accepted it; a service that is
        /// already stopped is left as is.
        /// </summary>
        void StopSpooler()
        {
            IntPtr service = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (service != IntPtr.Zero)
            {
                IntPtr spoolerService = OpenService(service, SPOOLER_SERVICE_NAME, SC_MANAGER_ALL_ACCESS);
                if (spoolerService != IntPtr.Zero)
                {
                    SERVICE_STATUS status = new SERVICE_STATUS();
                    if (ControlService(spoolerService, SERVICE_CONTROL_STOP, ref status))
                    {
                        WaitForService(spoolerService);
                    }
                    CloseServiceHandle(spoolerService);
                    //  Needs little extra time or does not stay open
                    System.Threading.Thread.Sleep(250);
                }
                CloseServiceHandle(service);
            }
        }

        const uint SC_MANAGER_CONNECT = 0x0001;
        const uint SC_MANAGER_CREATE_SERVICE = 0x0002;
        const uint SC_MANAGER_ENUMERATE_SERVICE = 0x0004;
        const uint SC_MANAGER_LOCK = 0x0008;
        const uint SC_MANAGER_QUERY_LOCK_STATUS = 0x0010;
        const uint SC_MANAGER_MODIFY_BOOT_CONFIG = 0x0020;
        /// <summary>
        /// Passed as the desired access to both OpenSCManager and OpenService.
        /// </summary>
        const uint SC_MANAGER_ALL_ACCESS = 983103;

        /// <summary>
        /// Stops and starts the print spooler so that changes such as
        /// registry values or files the service requires are picked up.
        /// </summary>
        /// <returns>Always true.</returns>
        public bool RestartPrintSpooler()
        {
            //  Allow the registry updates to be completed that way no end processing is required,
            StopSpooler();
            StartSpooler();
            return true;
        }

        #endregion
    }
}
