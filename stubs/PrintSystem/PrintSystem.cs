/*
 * Plain stand-in for the Windows print system's printer administration, run as "rundll32.exe printui.dll,PrintUIEntry"
 * (the rundll32.exe script beside this program calls it). It keeps the host's state where the tools look for it:
 * the printer list in <print system>/printers (what Mono's System.Drawing.Printing shows, through the libcups.so.2
 * stand-in), the spooler state in <print system>/spooler (written by the net.exe script and the advapi32 stand-in),
 * and each printer's key under HKLM\SYSTEM\CurrentControlSet\Control\Print\Printers in Mono's registry.
 * <print system> is $PRINT_SYSTEM_DIR, else ~/.printsystem.
 *
 *   /if /b <name> /f <inf> /r <port> /m <model>   installs a printer: the INF must exist and name the model, the port
 *                                                 must be registered and the spooler running
 *   /dl /n <name>                                 removes a printer
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace PrintSystem
{
    public class Program
    {
        const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        const string PortsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports";
        const int PRINTER_ATTRIBUTE_LOCAL = 0x40;
        const int PRINTER_ATTRIBUTE_DO_COMPLETE_FIRST = 0x200;

        static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            string command = null;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "/if" || arg == "/dl")
                    command = arg;
                else if (arg.StartsWith("/") && i + 1 < args.Length)
                    options[arg] = args[++i];
            }
            try
            {
                if (command == "/if")
                    return Install(Get(options, "/b"), Get(options, "/f"), Get(options, "/r"), Get(options, "/m"));
                if (command == "/dl")
                    return Remove(Get(options, "/n"));
                Console.Error.WriteLine("printui: unknown command: " + string.Join(" ", args));
                return 87;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("printui: " + ex.Message);
                return 1;
            }
        }

        static string Get(Dictionary<string, string> options, string name)
        {
            string value;
            if (!options.TryGetValue(name, out value) || value.Length == 0)
                throw new ArgumentException("missing " + name);
            return value;
        }

        static string StateFile(string name)
        {
            string dir = Environment.GetEnvironmentVariable("PRINT_SYSTEM_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".printsystem");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        static bool SpoolerRunning()
        {
            string file = StateFile("spooler");
            return !File.Exists(file) || !File.ReadAllText(file).StartsWith("stopped");
        }

        static List<string> Printers()
        {
            string file = StateFile("printers");
            List<string> printers = new List<string>();
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                    if (line.Length > 0)
                        printers.Add(line);
            return printers;
        }

        static int Install(string name, string inf, string port, string model)
        {
            if (!SpoolerRunning())
                throw new InvalidOperationException("the print spooler is not running");
            inf = inf.Replace('\\', '/');
            if (!File.Exists(inf))
                throw new FileNotFoundException("the driver INF does not exist: " + inf);
            if (File.ReadAllText(inf).IndexOf("\"" + model + "\"", StringComparison.OrdinalIgnoreCase) < 0)
                throw new ArgumentException("the INF " + inf + " has no model \"" + model + "\"");
            using (RegistryKey ports = Registry.LocalMachine.OpenSubKey(PortsKey))
            {
                if (ports == null || ports.GetValue(port) == null)
                    throw new ArgumentException("the port does not exist: " + port);
            }

            List<string> printers = Printers();
            if (!printers.Contains(name))
                printers.Add(name);
            File.WriteAllLines(StateFile("printers"), printers.ToArray());
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PrintersKey + @"\" + name))
            {
                key.SetValue("Name", name);
                key.SetValue("Port", port);
                key.SetValue("Printer Driver", model);
                key.SetValue("Attributes", PRINTER_ATTRIBUTE_LOCAL | PRINTER_ATTRIBUTE_DO_COMPLETE_FIRST);
            }
            Console.WriteLine("printui: installed \"" + name + "\" (" + model + " on " + port + ")");
            return 0;
        }

        static int Remove(string name)
        {
            if (!SpoolerRunning())
                throw new InvalidOperationException("the print spooler is not running");
            List<string> printers = Printers();
            if (!printers.Remove(name))
                throw new ArgumentException("no such printer: " + name);
            File.WriteAllLines(StateFile("printers"), printers.ToArray());
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PrintersKey, true))
            {
                if (key != null && key.OpenSubKey(name) != null)
                    key.DeleteSubKeyTree(name);
            }
            Console.WriteLine("printui: removed \"" + name + "\"");
            return 0;
        }
    }
}
