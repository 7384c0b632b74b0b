/*
 * Tests of the printer tools (003 PrinterFixer, 005 PrinterInstall) over the print system stand-in in stubs/PrintSystem.
 * The machine is set up once: a temporary Mono registry seeded with Windows' keys, a temporary print system folder,
 * the stand-in's programs first on PATH and its libcups.so.2 loaded before System.Drawing asks CUPS for printers.
 * The Windows folders are those the tools reach under Mono: /spool/prtprocs/w32x86, /Garviria/GoBinder/Drivers and
 * /usr/share/Garviria/Spool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using FixerUtil = PrinterFixer.PrinterUtil;
using InstallUtil = PrinterInstall.PrinterUtil;

namespace PrinterTools.Tests
{
	/// <summary>
	/// All tests but the install test share the one "fixer" machine set up by the static
	/// constructor. The absolute Windows folders are shared by every test, so a test's changes stay
	/// visible to the tests run after it.
	/// </summary>
	public class PrinterToolsTests
	{
		const string Printer = "Garviria GoBinder";
		const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
		static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		static readonly string StandIn = Path.Combine(Root, "stubs/PrintSystem");
		static readonly string Drivers = Path.Combine(StandIn, "bin/Debug/Drivers");
		static readonly string Machine = Path.Combine(Path.GetTempPath(), "printertools-" + Guid.NewGuid().ToString("N"));
		static readonly string SpoolFolder = "/usr/share/Garviria/Spool";

		[DllImport("libdl.so.2")]
		static extern IntPtr dlopen(string file, int mode);

		static PrinterToolsTests()
		{
			// The P1 machine: registry and print system, with the printer installed by PrinterInstall before this
			// process first touches the registry (Mono reads MONO_REGISTRY_PATH then and keeps keys it loaded).
			string ps = Path.Combine(Machine, "fixer");
			PrepareMachine(ps);
			Environment.SetEnvironmentVariable("PRINT_SYSTEM_DIR", ps);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(ps, "registry"));
			// The print system's programs go first on PATH, so commands the tools run resolve to
			// them.
			Environment.SetEnvironmentVariable("PATH", Path.Combine(StandIn, "bin/Debug") + ":" + Environment.GetEnvironmentVariable("PATH"));
			// The library is loaded by its full path and its handle is never closed, so it stays
			// loaded for the whole process.
			dlopen(Path.Combine(StandIn, "bin/Debug/libcups.so.2"), 0x102);
			// These folders are created at absolute paths, so every machine copy shares them.
			Directory.CreateDirectory("/spool/prtprocs/w32x86");
			Directory.CreateDirectory("/Garviria/GoBinder/Drivers");
			foreach (string file in new string[] { "AgilPrt.dll", "BrariNia.dll", "GBDrv.INF" })
				File.Copy(Path.Combine(Drivers, file), Path.Combine("/Garviria/GoBinder/Drivers", file), true);
			// PrinterInstall runs in a child process with the driver folder and the printer name.
			// If its success line is missing, the constructor throws and every test in the class
			// fails.
			Assert.Contains("Re-installed the Garviria GoBinder Printer.", RunInstall(ps, "/i", "driverdir=" + Drivers, Printer));
			// Key folders of Mono's registry are lower case, as RegistryFile also expects.
			string apps = Path.Combine(ps, "registry/LocalMachine/software/garviria labs/gobinder/applications");
			Directory.CreateDirectory(apps);
			// Mono keeps each key's values in a values.xml file; this one holds a single string
			// value.
			File.WriteAllText(Path.Combine(apps, "values.xml"), "<values>\n<value name=\"GoBinder 2006\" type=\"string\">installed</value>\n</values>\n");
		}

		/// <summary>
		/// Mirrors the seeded registry into ps/registry, copying all folders first so every file
		/// copy has its target folder. Each path loses the StandIn prefix plus "/registry/"; for
		/// example, StandIn/registry/LocalMachine/software becomes LocalMachine/software.
		/// </summary>
		static void PrepareMachine(string ps)
		{
			Directory.CreateDirectory(ps);
			foreach (string dir in Directory.GetDirectories(Path.Combine(StandIn, "registry"), "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(Path.Combine(ps, "registry", dir.Substring(StandIn.Length + "/registry/".Length)));
			foreach (string file in Directory.GetFiles(Path.Combine(StandIn, "registry"), "*", SearchOption.AllDirectories))
				File.Copy(file, Path.Combine(ps, "registry", file.Substring(StandIn.Length + "/registry/".Length)), true);
		}

		/// <summary>Runs PrinterInstall as its users do, over the print system in folder ps; returns its output.</summary>
		static string RunInstall(string ps, params string[] args)
		{
			string bin = Path.Combine(StandIn, "bin/Debug");
			ProcessStartInfo start = new ProcessStartInfo("mono");
			start.Arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrinterInstall.exe") + "\"";
			// Each argument is quoted, so paths and printer names with spaces stay a single
			// argument.
			foreach (string arg in args)
				start.Arguments += " \"" + arg + "\"";
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			// MONO_IOMAP=all lets Mono map Windows-style paths onto the files whatever their
			// separators and case.
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(ps, "registry");
			start.EnvironmentVariables["PRINT_SYSTEM_DIR"] = ps;
			start.EnvironmentVariables["LD_LIBRARY_PATH"] = bin;
			start.EnvironmentVariables["PATH"] = bin + ":" + Environment.GetEnvironmentVariable("PATH");
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		/// <summary>
		/// Maps a key path to its Mono values file by turning backslashes into slashes and
		/// lower-casing the path. For example, SOFTWARE\Microsoft\X becomes
		/// registry/LocalMachine/software/microsoft/x/values.xml under ps.
		/// </summary>
		static string RegistryFile(string ps, string key)
		{
			return File.ReadAllText(Path.Combine(ps, "registry/LocalMachine", key.Replace('\\', '/').ToLowerInvariant(), "values.xml"));
		}

		static object Field(object form, string name)
		{
			return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
		}

		/// <summary>
		/// Calls a private event handler with a null sender and empty arguments instead of a real
		/// click.
		/// </summary>
		static void Click(object form, string handler)
		{
			form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
		}

		[Fact]
		public void InstallSetsUpTheCapturePrinterFromTheDriverFolderAndUninstallRemovesIt()
		{
			// A separate "install" copy keeps install and uninstall off the shared machine. The
			// print processor folder is still shared, so the install must put back the file
			// deleted here.
			string ps = Path.Combine(Machine, "install");
			PrepareMachine(ps);
			File.Delete("/spool/prtprocs/w32x86/BrariNia.dll");

			string log = RunInstall(ps, "/i", "driverdir=" + Drivers, Printer);

			Assert.Contains("printui: installed", log);
			// The INF passed to printui with /f must be the one in the given driver folder.
			Assert.Contains("/f \"" + Drivers + "/GBDrv.INF\"", log);
			Assert.Equal(Printer, File.ReadAllText(Path.Combine(ps, "printers")).Trim());
			Assert.Contains("name=\"Garviria Capture Port\"", RegistryFile(ps, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Ports"));
			string values = RegistryFile(ps, PrintersKey + @"\" + Printer);
			Assert.Contains("type=\"string\">GoBinder</value>", values);
			// The spool value is compared as the exact text written, with its mix of a slash and
			// backslashes.
			Assert.Contains("type=\"string\">/usr/share\\Garviria\\Spool</value>", values);
			Assert.Contains("type=\"int\">832</value>", values);
			Assert.Equal("2.1.0 Build 700", FileVersionInfo.GetVersionInfo("/spool/prtprocs/w32x86/BrariNia.dll").FileVersion);
			Assert.True(Directory.Exists(SpoolFolder));
			Assert.Equal("running", File.ReadAllText(Path.Combine(ps, "spooler")).Trim());

			RunInstall(ps, "/u", Printer);

			Assert.Equal("", File.ReadAllText(Path.Combine(ps, "printers")).Trim());
			Assert.False(Directory.Exists(Path.Combine(ps, "registry/LocalMachine/system/currentcontrolset/control/print/printers/garviria gobinder")));
		}

		[Fact]
		public void CheckShowsEachBrokenSettingAndFixRepairsThem()
		{
			// Three settings are broken on the shared machine. After Fix, a new form's diagnose
			// must show every check OK and Fix disabled, so Fix must repair all of them and not
			// only the driver key whose label reads Fixed.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PrintersKey + @"\" + Printer, true))
				key.SetValue("Printer Driver", "Generic");
			Directory.Delete(SpoolFolder, true);
			File.Delete("/spool/prtprocs/w32x86/AgilPrt.dll");

			// The form is built but never shown, and its handlers are called directly through
			// Click.
			using (Form form = (Form)Activator.CreateInstance(typeof(PrinterFixer.Form1)))
			{
				Click(form, "buttonDiagnose_Click");
				Assert.Equal("Error", ((Label)Field(form, "labelPrinterPort")).Text);
				Assert.Equal("Error", ((Label)Field(form, "labelSpoolDirectory")).Text);
				Assert.Equal("Error", ((Label)Field(form, "labelPrintDriverKey")).Text);
				Assert.Equal("OK", ((Label)Field(form, "labelPrinterValid")).Text);
				Assert.Equal("OK", ((Label)Field(form, "labelCapturePort")).Text);
				Assert.Equal("OK", ((Label)Field(form, "labelKeepPrintedDocuments")).Text);
				Assert.Equal("OK", ((Label)Field(form, "labelPrinterRegistryClean")).Text);
				Assert.Contains("HKLM\\...\\Garviria GoBinder\\Printer Driver = \"Generic\"", ((TextBox)Field(form, "textBox1")).Text);
				Assert.True(((Button)Field(form, "buttonFix")).Enabled);

				Click(form, "buttonFix_Click");
				Assert.Equal("Fixed", ((Label)Field(form, "labelPrintDriverKey")).Text);
			}

			using (Form form = (Form)Activator.CreateInstance(typeof(PrinterFixer.Form1)))
			{
				Click(form, "buttonDiagnose_Click");
				foreach (string label in new string[] { "labelPrinterPort", "labelSpoolKey", "labelSpoolDirectory", "labelPrintDriverKey", "labelPrinterValid", "labelCapturePort", "labelKeepPrintedDocuments", "labelPrinterRegistryClean" })
					Assert.Equal("OK", ((Label)Field(form, label)).Text);
				Assert.False(((Button)Field(form, "buttonFix")).Enabled);
			}
		}

		[Fact]
		public void FixReinstallsARemovedPrinter()
		{
			// The machine's default printer is another one: Mono keeps the default printer it first read for the whole
			// process, and in this process that may be the printer removed here.
			string ps = Path.Combine(Machine, "fixer");
			File.WriteAllText(Path.Combine(ps, "printers"), "Office Printer\n" + File.ReadAllText(Path.Combine(ps, "printers")));
			// Uninstalling through the child process leaves the printer for the Fix button to
			// bring back.
			RunInstall(ps, "/u", Printer);

			using (Form form = (Form)Activator.CreateInstance(typeof(PrinterFixer.Form1)))
			{
				Click(form, "buttonDiagnose_Click");
				Assert.Equal("Error", ((Label)Field(form, "labelPrinterValid")).Text);

				Click(form, "buttonFix_Click");
				Assert.Contains("Re-installed the Garviria GoBinder Printer.", ((TextBox)Field(form, "textBox1")).Text);
			}
			Assert.Contains(Printer, File.ReadAllLines(Path.Combine(ps, "printers")));

			using (Form form = (Form)Activator.CreateInstance(typeof(PrinterFixer.Form1)))
			{
				Click(form, "buttonDiagnose_Click");
				Assert.Equal("OK", ((Label)Field(form, "labelPrinterValid")).Text);
			}
		}

		[Fact]
		public void RegistryCleanupDropsOnlyCapturePortKeysOfPrintersNoLongerInstalled()
		{
			// One key uses the capture port and one uses LPT1:. Neither printer is installed, and
			// only the capture-port key is expected to be dropped.
			foreach (string name in new string[] { "Old Capture", "Other Printer" })
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PrintersKey + @"\" + name))
					key.SetValue("Port", name == "Old Capture" ? "Garviria Capture Port" : "LPT1:");
			InstallUtil util = new InstallUtil(Printer, Drivers);

			// The utility's log is the failure message, so a failing check shows why it failed.
			Assert.True(util.IsRegCleanupNeeded(), util.LogText);
			util.CleanupPrinterRegistry();

			Assert.Null(Registry.LocalMachine.OpenSubKey(PrintersKey + @"\Old Capture"));
			Assert.NotNull(Registry.LocalMachine.OpenSubKey(PrintersKey + @"\Other Printer"));
			// The installed printer's key, whose name Mono's registry gives back in lower case, stays.
			Assert.NotNull(Registry.LocalMachine.OpenSubKey(PrintersKey + @"\" + Printer));
			Assert.False(util.IsRegCleanupNeeded());
			Registry.LocalMachine.DeleteSubKeyTree(PrintersKey + @"\Other Printer");
		}

		[Fact]
		public void AnInstalledVersionEqualToTheListedOneIsFound()
		{
			// The version is written with a build part. The form's report names only the first two
			// parts, so it still counts as the listed version.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Blackboard\Backpack"))
				key.SetValue("ProductVersion", "2.5.2200");
			// The key is removed even when the assertion fails, because the registry is shared by
			// the whole process.
			try
			{
				// The check runs as the form is built, so no handler is called before the text is
				// read.
				using (Form form = (Form)Activator.CreateInstance(typeof(PrinterFixer.Form1)))
					Assert.Contains("Blackboard Backpack 2.5 is installed", ((TextBox)Field(form, "textBox1")).Text);
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Blackboard\Backpack");
			}
		}

		[Fact]
		public void ChecksRejectWhatDiffersFromTheCapturePrinterSetup()
		{
			// A separate key is used so the shared printer's settings stay unchanged.
			string name = "Rule Printer";
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PrintersKey + @"\" + name))
			{
				// By the rule below, 0x240 & 0x100 is 0, so Keep Printed Documents is off; 0x340 &
				// 0x100 is 0x100, so it is on.
				key.SetValue("Attributes", 0x240);
				key.SetValue("Printer Driver", "GoBinder ");
				key.SetValue("SpoolDirectory", "/usr/share/Garviria/Spool");
			}
			// The spool folder exists, so the spool check fails only on the value's spelling and
			// not on a missing folder.
			Directory.CreateDirectory(SpoolFolder);
			InstallUtil util = new InstallUtil(name, null);

			// Keep Printed Documents is bit 0x100 of Attributes; the model must be "GoBinder" exactly; the spool
			// folder value must be the path the tools build, even where another spelling names the same folder.
			Assert.False(util.CheckKeepPrintedDocuments());
			Assert.False(util.CheckPrinterDriverRegistryValue());
			Assert.False(util.CheckSpoolDirectoryRegistryValue());
			Assert.False(util.CheckIfPrinterIsValid());
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PrintersKey + @"\" + name, true))
			{
				key.SetValue("Attributes", 0x340);
				key.SetValue("Printer Driver", "GoBinder");
				key.SetValue("SpoolDirectory", "/usr/share\\Garviria\\Spool");
			}
			Assert.True(util.CheckKeepPrintedDocuments());
			Assert.True(util.CheckPrinterDriverRegistryValue());
			Assert.True(util.CheckSpoolDirectoryRegistryValue());
			Registry.LocalMachine.DeleteSubKeyTree(PrintersKey + @"\" + name);

			// A print processor of another file version is reported for replacement.
			File.Copy(typeof(PrinterToolsTests).Assembly.Location, "/spool/prtprocs/w32x86/AgilPrt.dll", true);
			Assert.False(new FixerUtil(new System.Collections.Specialized.StringCollection(), null).CheckAgilPrtVersion());
			File.Copy(Path.Combine(Drivers, "AgilPrt.dll"), "/spool/prtprocs/w32x86/AgilPrt.dll", true);
			Assert.True(new FixerUtil(new System.Collections.Specialized.StringCollection(), null).CheckAgilPrtVersion());
		}
	}
}
