/*
 * Finds which supported applications are installed by reading registry entries, matches them to
 * installed Windows printers, and lets the user check and repair the capture printer's setup with
 * three buttons. The constructor fills fInstalledApps and fInstalledPrinters and writes what it
 * finds to the log text box. Both collections are passed to a new PrinterUtil on every check and
 * every fix. CheckForErrors stores one boolean per component in the form's status fields,
 * buttonDiagnose_Click paints the labels from those fields, and FixErrors repairs only what they
 * mark as failing. Diagnose must therefore run before Fix, which the initially disabled Fix button
 * enforces.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Microsoft.Win32; // Classes for registry access
using System.Drawing.Printing; // Classes to get printer infomation
using System.Threading;
using System.Collections.Specialized;

namespace PrinterFixer
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonDiagnose;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button buttonFix;
		private System.Windows.Forms.Button buttonExit;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label labelPrinterPort;
		private System.Windows.Forms.Label labelSpoolKey;
		private System.Windows.Forms.Label labelSpoolDirectory;
		private System.Windows.Forms.Label labelPrintDriverKey;
		private System.Windows.Forms.Label labelPrinterValid;
		private System.Windows.Forms.Button buttonCopyLog;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label labelCapturePort;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label labelKeepPrintedDocuments;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label labelPrinterRegistryClean;

		// App install info, Moved to main form because they all need access to these. 
		// Keep Backpack 2.5 local printer name here for try/catch error during legacy version check
		// Garviria apps registry path
		private string fGarviriaAppsRegistryPath = @"SOFTWARE\Garviria Labs\GoBinder\Applications";
		private string fBlackboardAppsRegistryPath = @"SOFTWARE\Blackboard\Backpack";
		private const string BackpackAppName = "Backpack 2.5";
		public const string BackpackPrinterName = "Backpack Capture";

        /// <summary>
        /// Holds the printer name from each matching fApps row, or a fixed label for each
        /// application found under the applications key. The constructor compares each entry with
        /// installed printer names. StringCollection allows duplicates, and the first two fApps
        /// rows carry the same printer name, so that name can appear twice.
        /// </summary>
        public StringCollection fInstalledApps = new StringCollection();
		/// <summary>
		/// Installed Windows printers whose names matched an entry in fInstalledApps, filled once
		/// in the constructor.
		/// </summary>
		public StringCollection fInstalledPrinters = new StringCollection();

		// Keep the legacy 2.5 app reg info in the first element of the first array! (i.e. ROW0 is legacy).
		string[][] fApps = new string[][]	{	new string[]		{	"Blackboard Backpack 2.5", 
																		@"SOFTWARE\Blackboard\Backpack", 
																		"2.5.2200", 
																		"Backpack Capture" }, 
  		                                    new string[]		{	"Blackboard Backpack 3.0", 
																		@"SOFTWARE\Blackboard\Backpack3", 
																		"3.0.0000", 
																		"Backpack Capture" }, 
											new string[]		{	"Garviria Epic", 
																		@"SOFTWARE\Garviria\Epic", 
																		"1.0.0000", 
																		"My Backpack" } };


		// Global printer fix/check statuses
		// Flag that says if the current version is in the Registry.
		public bool fLatestAgilPrtVersion = false;
		/// <summary>
		/// Status flags written only by CheckForErrors. They stay at their last checked values
		/// after FixErrors runs, so they describe the state before any repair.
		/// </summary>
		public bool fValidPrinter = false;
		public bool fValidSpoolDirectory = false;
		public bool fValidSpoolRegistry = false;
		public bool fValidPrinterDriverRegistry = false;	
		public bool fValidGarviriaCapturePort = false;

		public bool fKeepPrintedDocuments = false;
		/// <summary>
		/// Unlike the other flags, true here means a problem was found.
		/// </summary>
		public bool fIsRegCleanupNeeded = false;

		/// <summary>
		/// The Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set by FixErrors and never cleared, so every later clean diagnosis shows the reboot
		/// notice.
		/// </summary>
		public bool fFixedSomething = false;


		public Form1()
		{
			// Always initialize components first!
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Check for installed apps based on registry.

			// In Blackboard's world the registry may show a keyvalue, but the key doesn't exist. Resulting in 
			// an exception when this code is executed.
			RegistryKey rk;

			// Check the known apps by their registry version.
			foreach ( string[] AppRegInfo in fApps )
			{
				
				// A missing key leaves rk null, and a missing ProductVersion value makes GetValue
				// return null. Either case throws below and is swallowed by the empty catch, so
				// that row is simply skipped.
				rk = Registry.LocalMachine.OpenSubKey(@AppRegInfo[1]);
				try
				{
                    System.String v = rk.GetValue("ProductVersion").ToString();
					// Passes only if the installed version is the same as or newer than the row's
					// version with the same number of fields. For example, "3.0.1000" against
					// "3.0.0000" passes, and so does an exact "2.5.2200" against "2.5.2200".
					if ( VersionComparer(v,AppRegInfo[2]) )
					{
						// Stores the row's printer name (element 3), not its display name (element
						// 0), because the printer loop below matches these entries against printer
						// names.
						fInstalledApps.Add(AppRegInfo[3]);
						textBox1.Text += AppRegInfo[0] + " is installed" + Environment.NewLine;
					}
				}
				catch {}
				finally { if (rk != null) rk.Dispose(); }

			} // foreach

			// Check Garviria Epic Apps.
			rk = Registry.LocalMachine.OpenSubKey(fGarviriaAppsRegistryPath);

			try
			{
				// Each value name is compared exactly and case-sensitively. Only the existence of
				// the value name counts; its data is never read.
				foreach ( string keyvalue in rk.GetValueNames() )
				{
					if (keyvalue == "Backpack") 
					{
						fInstalledApps.Add(@"Blackboard Backpack");
						textBox1.Text += "Backpack 2.0 is installed." + Environment.NewLine;
					}
					if (keyvalue == "GoBinder 2006") 
					{
						fInstalledApps.Add("Garviria GoBinder");
						textBox1.Text += "GoBinder 2006 is installed." + Environment.NewLine;
					}
					if (keyvalue == "NordeRix for Windows") 
					{
						fInstalledApps.Add("NordeRix for Windows");
						textBox1.Text += "NordeRix for Windows 5.0 is installed." + Environment.NewLine;
					}
				}
				// The count includes anything found by the fApps loop, so this message appears
				// only when neither search found an application.
				if (fInstalledApps.Count < 1)
				{
					textBox1.Text += "There are no applications installed that use the Garviria Virtual Printer!" + Environment.NewLine;
				}
			}
			catch (Exception ex)
			{
				// Reached when the applications key is missing, because rk is null. The error is
				// logged only if nothing was found earlier; otherwise it is silently ignored.
				if (fInstalledApps.Count < 1)
				{
					textBox1.Text += "Error looking for installed Garviria products." + Environment.NewLine;
					textBox1.Text += "    " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
				}
			}
			finally { if (rk != null) rk.Dispose(); }


			// Look through all installed printers
			// If the installed app is found add the app name to a new collection
			foreach (string s in PrinterSettings.InstalledPrinters)
			{
				

				// Check for this specific printer. An app that has this printer installed will have this name
				foreach (string appname in fInstalledApps)
				{
					string gottaMatch = appname;

					// This one application's entry does not match its printer's name, so it is
					// mapped to the printer name it must match.
					if (appname == "NordeRix for Windows")
					{
						gottaMatch = "QuadeLin NordeRix for Windows";
					}

					// An exact, case-sensitive comparison with the installed printer's name.
					if (  gottaMatch == s)
					{
						fInstalledPrinters.Add(s);
						textBox1.Text += @"The printer """ + s + @""" is installed." + Environment.NewLine;
					}
				}
			
			} // foreach


		} // C'tor


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.buttonDiagnose = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.buttonFix = new System.Windows.Forms.Button();
			this.buttonExit = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.labelPrinterRegistryClean = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.labelKeepPrintedDocuments = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.labelCapturePort = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.labelPrinterValid = new System.Windows.Forms.Label();
			this.labelPrintDriverKey = new System.Windows.Forms.Label();
			this.labelSpoolDirectory = new System.Windows.Forms.Label();
			this.labelSpoolKey = new System.Windows.Forms.Label();
			this.labelPrinterPort = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonCopyLog = new System.Windows.Forms.Button();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonDiagnose
			// 
			this.buttonDiagnose.Location = new System.Drawing.Point(8, 456);
			this.buttonDiagnose.Name = "buttonDiagnose";
			this.buttonDiagnose.Size = new System.Drawing.Size(96, 23);
			this.buttonDiagnose.TabIndex = 0;
			this.buttonDiagnose.Text = "Check for Errors";
			this.buttonDiagnose.Click += new System.EventHandler(this.buttonDiagnose_Click);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(16, 256);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox1.Size = new System.Drawing.Size(336, 184);
			this.textBox1.TabIndex = 2;
			this.textBox1.Text = "";
			this.textBox1.WordWrap = false;
			// 
			// buttonFix
			// 
			this.buttonFix.Enabled = false;
			this.buttonFix.Location = new System.Drawing.Point(113, 456);
			this.buttonFix.Name = "buttonFix";
			this.buttonFix.Size = new System.Drawing.Size(72, 23);
			this.buttonFix.TabIndex = 3;
			this.buttonFix.Text = "Fix Errors";
			this.buttonFix.Click += new System.EventHandler(this.buttonFix_Click);
			// 
			// buttonExit
			// 
			this.buttonExit.Location = new System.Drawing.Point(280, 456);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.TabIndex = 4;
			this.buttonExit.Text = "Exit";
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(8, 240);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(352, 208);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Printer Diagnostic Log";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.labelPrinterRegistryClean);
			this.groupBox2.Controls.Add(this.label9);
			this.groupBox2.Controls.Add(this.labelKeepPrintedDocuments);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.labelCapturePort);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.labelPrinterValid);
			this.groupBox2.Controls.Add(this.labelPrintDriverKey);
			this.groupBox2.Controls.Add(this.labelSpoolDirectory);
			this.groupBox2.Controls.Add(this.labelSpoolKey);
			this.groupBox2.Controls.Add(this.labelPrinterPort);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(8, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(352, 216);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Printing Components";
			// 
			// labelPrinterRegistryClean
			// 
			this.labelPrinterRegistryClean.Location = new System.Drawing.Point(216, 192);
			this.labelPrinterRegistryClean.Name = "labelPrinterRegistryClean";
			this.labelPrinterRegistryClean.Size = new System.Drawing.Size(100, 16);
			this.labelPrinterRegistryClean.TabIndex = 15;
			this.labelPrinterRegistryClean.Text = "?";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(16, 192);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(192, 16);
			this.label9.TabIndex = 14;
			this.label9.Text = "Printer Registry Clean";
			// 
			// labelKeepPrintedDocuments
			// 
			this.labelKeepPrintedDocuments.Location = new System.Drawing.Point(216, 168);
			this.labelKeepPrintedDocuments.Name = "labelKeepPrintedDocuments";
			this.labelKeepPrintedDocuments.TabIndex = 13;
			this.labelKeepPrintedDocuments.Text = "?";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(16, 168);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(192, 23);
			this.label7.TabIndex = 12;
			this.label7.Text = "Keep Printed Documents";
			// 
			// labelCapturePort
			// 
			this.labelCapturePort.Location = new System.Drawing.Point(216, 144);
			this.labelCapturePort.Name = "labelCapturePort";
			this.labelCapturePort.TabIndex = 11;
			this.labelCapturePort.Text = "?";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 144);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(192, 23);
			this.label6.TabIndex = 10;
			this.label6.Text = "Garviria Capture Port";
			// 
			// labelPrinterValid
			// 
			this.labelPrinterValid.Location = new System.Drawing.Point(216, 120);
			this.labelPrinterValid.Name = "labelPrinterValid";
			this.labelPrinterValid.TabIndex = 9;
			this.labelPrinterValid.Text = "?";
			// 
			// labelPrintDriverKey
			// 
			this.labelPrintDriverKey.Location = new System.Drawing.Point(216, 96);
			this.labelPrintDriverKey.Name = "labelPrintDriverKey";
			this.labelPrintDriverKey.TabIndex = 8;
			this.labelPrintDriverKey.Text = "?";
			// 
			// labelSpoolDirectory
			// 
			this.labelSpoolDirectory.Location = new System.Drawing.Point(216, 72);
			this.labelSpoolDirectory.Name = "labelSpoolDirectory";
			this.labelSpoolDirectory.TabIndex = 7;
			this.labelSpoolDirectory.Text = "?";
			// 
			// labelSpoolKey
			// 
			this.labelSpoolKey.Location = new System.Drawing.Point(216, 48);
			this.labelSpoolKey.Name = "labelSpoolKey";
			this.labelSpoolKey.TabIndex = 6;
			this.labelSpoolKey.Text = "?";
			// 
			// labelPrinterPort
			// 
			this.labelPrinterPort.Location = new System.Drawing.Point(216, 24);
			this.labelPrinterPort.Name = "labelPrinterPort";
			this.labelPrinterPort.TabIndex = 5;
			this.labelPrinterPort.Text = "?";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 120);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(192, 23);
			this.label5.TabIndex = 4;
			this.label5.Text = "Windows reports the printer is valid";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 72);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(192, 23);
			this.label4.TabIndex = 3;
			this.label4.Text = "Spool Directory Exists";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 96);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(192, 23);
			this.label3.TabIndex = 2;
			this.label3.Text = "Printer Driver Registry Key";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(192, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "SpoolDirectory Registry Key";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(192, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Garviria Printer Port";
			// 
			// buttonCopyLog
			// 
			this.buttonCopyLog.Location = new System.Drawing.Point(194, 456);
			this.buttonCopyLog.Name = "buttonCopyLog";
			this.buttonCopyLog.TabIndex = 7;
			this.buttonCopyLog.Text = "Copy Log";
			this.buttonCopyLog.Click += new System.EventHandler(this.buttonCopyLog_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(368, 484);
			this.Controls.Add(this.buttonCopyLog);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.buttonExit);
			this.Controls.Add(this.buttonFix);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.buttonDiagnose);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "Garviria Printer Diagnostic and Fixup";
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		// The main entry point for the application.
		[STAThread]
		static void Main() 
		{
			// STAThread on Main is required for Windows Forms and for the Clipboard call in
			// buttonCopyLog_Click.
			Application.Run(new Form1());
		}


		private void buttonExit_Click(object sender, System.EventArgs e) 
		{
			// Exits by disposing the form directly, which also disposes the components container
			// through the override above.
			Dispose(true);
		}


		private void buttonCopyLog_Click(object sender, System.EventArgs e) 
		{
			// Passing true keeps the log text on the clipboard after the application exits.
			Clipboard.SetDataObject(this.textBox1.Text, true);
		}	


		private void buttonDiagnose_Click(object sender, System.EventArgs e) 
		{	

			// Check all Garviria Printer components
			CheckForErrors();
			// And display a message if an issue is found
			if ( !fLatestAgilPrtVersion || 
				!fValidPrinter ||
				!fValidSpoolDirectory  ||
				!fValidSpoolRegistry  ||
				!fValidPrinterDriverRegistry ||
				!fValidGarviriaCapturePort ||
				!fKeepPrintedDocuments ||
				fIsRegCleanupNeeded)
			{
				// The keep-documents and registry-cleanup conditions enable Fix even though their
				// labels show only a Warning.
				buttonFix.Enabled = true;

			}
			else
			{
				textBox1.Text += Environment.NewLine + "No printer installation errors detected.";
				textBox1.Text += Environment.NewLine + "If the printer still doesn't work please copy the contents of this textbox and email it to support@printer-help.example," + Environment.NewLine;
				// True only after FixErrors has run during this session, so the reboot notice
				// appears when a re-check after a fix comes back clean.
				if (fFixedSomething) {
					MessageBox.Show("This utility fixed at least one printer configuration problem."+
									Environment.NewLine +
									"A Reboot may be required to complete the fix."+
									Environment.NewLine +
									"If printing doesn't work please Restart your computer and try again."+
									Environment.NewLine +
									"     Thank You!","Reboot May Be Required");
				}
							
			}

			// And paint the printer labels with the approprieate text and color

			if (!fLatestAgilPrtVersion)
			{
				// This label shows the result of the AGIL.PRT version check, not a port check.
				labelPrinterPort.Text = "Error";
				labelPrinterPort.ForeColor = Color.Red;
			}
			else
			{
				labelPrinterPort.Text = "OK";
				labelPrinterPort.ForeColor = Color.Green;
			}

			if (!fValidSpoolDirectory)
			{
				labelSpoolDirectory.Text = "Error";
				labelSpoolDirectory.ForeColor = Color.Red;
			}
			else
			{
				labelSpoolDirectory.Text = "OK";
				labelSpoolDirectory.ForeColor = Color.Green;
			}

			if (!fValidPrinter)
			{
				labelPrinterValid.Text = "Error";
				labelPrinterValid.ForeColor = Color.Red;
			}
			else
			{
				labelPrinterValid.Text = "OK";
				labelPrinterValid.ForeColor = Color.Green;
			}
			
			// fValidSpoolRegistry always equals fValidSpoolDirectory, because CheckForErrors
			// assigns both from one call, so these two labels always agree.
			if (!fValidSpoolRegistry)
			{
				labelSpoolKey.Text = "Error";
				labelSpoolKey.ForeColor = Color.Red;
			}
			else
			{
				labelSpoolKey.Text = "OK";
				labelSpoolKey.ForeColor = Color.Green;
			}

			if (!fValidPrinterDriverRegistry)
			{
				labelPrintDriverKey.Text = "Error";
				labelPrintDriverKey.ForeColor = Color.Red;
			}
			else
			{
				labelPrintDriverKey.Text = "OK";
				labelPrintDriverKey.ForeColor = Color.Green;
			}
			
			if (!fValidGarviriaCapturePort)
			{
				labelCapturePort.Text = "Error";
				labelCapturePort.ForeColor = Color.Red;
			}
			else
			{
				labelCapturePort.Text = "OK";
				labelCapturePort.ForeColor = Color.Green;
			}

			if (!fKeepPrintedDocuments)
			{
				labelKeepPrintedDocuments.Text = "Warning";
				labelKeepPrintedDocuments.ForeColor = Color.OliveDrab;
			}
			else
			{
				labelKeepPrintedDocuments.Text = "OK";
				labelKeepPrintedDocuments.ForeColor = Color.Green;
			}

			if (fIsRegCleanupNeeded)
			{
				labelPrinterRegistryClean.Text = "Warning";
				labelPrinterRegistryClean.ForeColor = Color.OliveDrab;
			}
			else
			{
				labelPrinterRegistryClean.Text = "OK";
				labelPrinterRegistryClean.ForeColor = Color.Green;
			}

		}  // END


		private void buttonFix_Click(object sender, System.EventArgs e) 
		{

			// Fix them
			FixErrors();
			
			//Repaint the labels with the results
			if (!fValidGarviriaCapturePort)
			{
				// Each label is marked Fixed when the pre-fix flag was false. The result is not
				// re-checked; running Diagnose again is what confirms the repair. The registry
				// cleanup label is not updated here.
				labelCapturePort.Text = "Fixed";
				labelCapturePort.ForeColor = Color.DarkOrange;
			}
			
			if (!fLatestAgilPrtVersion)
			{
				labelPrinterPort.Text = "Fixed";
				labelPrinterPort.ForeColor = Color.DarkOrange;
			}
			
			if (!fValidPrinter)
			{
				labelPrinterValid.Text = "Fixed";
				labelPrinterValid.ForeColor = Color.DarkOrange;
			}
			
			if (!fValidSpoolDirectory)
			{
				labelSpoolDirectory.Text = "Fixed";
				labelSpoolDirectory.ForeColor = Color.DarkOrange;
			}
			
			if (!fValidSpoolRegistry)
			{
				labelSpoolKey.Text = "Fixed";
				labelSpoolKey.ForeColor = Color.DarkOrange;
			}
			
			if (!fValidPrinterDriverRegistry)
			{
				labelPrintDriverKey.Text = "Fixed";
				labelPrintDriverKey.ForeColor = Color.DarkOrange;
			}

			if (!fKeepPrintedDocuments)
			{
				labelKeepPrintedDocuments.Text = "Fixed";
				labelKeepPrintedDocuments.ForeColor = Color.DarkOrange;
			}
		}
	

		/// <summary>
		/// Fixes the errors.
		/// </summary>
		private void FixErrors() 
		{
			// The printer util class does the work in this case.
			PrinterUtil pUtil = new PrinterUtil(fInstalledApps,fInstalledPrinters);

			// Order here is important if user logged in as only standard user!

			// Need to add the capture print registry before anything else
			if (!fValidGarviriaCapturePort)
			{
				// Must run first. The order of the calls below follows the comment above about
				// standard users.
				pUtil.CreateCapturePortRegistryKey();
			}

			// Need the Garviria version of the AGIL.PRT file
			if (!fLatestAgilPrtVersion)
			{
				pUtil.CopyAgilPrt();
			}

			// Need a valid printer
			if (!fValidPrinter)
			{
				// After the install, a two-second pause comes before the spool key is written. If
				// fValidSpoolRegistry is also false, CreateSpoolRegistryKey runs again further
				// down.
				pUtil.InstallPrinter();
				// Wait before checking
				Thread.Sleep(2000);
				pUtil.CreateSpoolRegistryKey();

				// in Admin world creating a port causes spool directory brain damage
			}

			// Needs to be before spoolregistry key creation
			// default values
			if (!fValidSpoolDirectory)
			{
				// Runs together with CreateSpoolRegistryKey below, because both flags share one
				// check result, and it comes before that call.
				pUtil.CreateSpoolDirectory();
			}

			// Database/Printer knowledge base
		
			if (!fValidSpoolRegistry)
			{
				pUtil.CreateSpoolRegistryKey();
			}

			// Printer config knowledge base
			if (!fValidPrinterDriverRegistry)
			{
				pUtil.CreatePrinterDriverRegistryKey();
			}

			if (!fKeepPrintedDocuments)
			{
				pUtil.EnableKeepPrintedDocuments();
			}

			// spoolss printer registry cleanup
			pUtil.CleanupPrinterRegistry();

			// There is nothing left to do, they all get fixed in one click
			buttonFix.Enabled = false;

			// Flag that we need to reboot...
			fFixedSomething = true;

			textBox1.Text += pUtil.logText;

		}


		/// <summary>
		/// Checks all printer components and stores the results in the status flags.
		/// </summary>
		private void CheckForErrors()
		{
			// Show the Hour Glass
			Cursor hourglass = this.Cursor;
			// The previous cursor is saved above and restored once all checks have returned.
			this.Cursor = Cursors.WaitCursor;

			// The printer util class does the work in this case.
			PrinterUtil pUtil = new PrinterUtil(fInstalledApps,fInstalledPrinters);

			// Makes it easier to read
			fLatestAgilPrtVersion = pUtil.CheckAgilPrtVersion();
			fValidPrinterDriverRegistry = pUtil.CheckPrinterDriverRegistryValue();
			// One registry check decides both the spool directory status and the spool registry
			// status.
			fValidSpoolDirectory = fValidSpoolRegistry = pUtil.CheckSpoolDirectoryRegistryValue();
			fValidPrinter = pUtil.CheckIfPrinterIsValid();
			fValidGarviriaCapturePort = pUtil.CheckGarviriaCapturePort();
			fKeepPrintedDocuments = pUtil.CheckKeepPrintedDocuments();
			// Its result is stored directly, so true here means cleanup is needed, the reverse of
			// the other flags.
			fIsRegCleanupNeeded = pUtil.IsRegCleanupNeeded();
			textBox1.Text += pUtil.logText;

			// Hide the Hour Glass back to normal
			this.Cursor = hourglass;
		}


		/// <summary>
		/// Version comparison functions.
		/// Given two version strings in the form of 1.1.1.1 this will return true if the first version is newer
		/// than or the same as the second. Both versions must have the same number of fields, otherwise this returns false.
		/// </summary>
		/// <param name="version1"></param>
		/// <param name="version2"></param>
		/// <returns></returns>
		private bool VersionComparer(string version1, string version2)
		{
			// Split the version strings into they individual fields
			string[] v1, v2;
			// Splits on dots only. For example, "3.0.0000" becomes {"3","0","0000"}, and "0000"
			// converts to 0.
			v1 = version1.Split('.');
			v2 = version2.Split('.');

			// Must be the same
			if (v1.Length != v2.Length)
			{
				// Fields are not padded, so "2.5.2200.1" against "2.5.2200" returns false even
				// though it looks newer.
				return false;
			}

			// Compare the numbers for each field
			for (int i = 0; i < v1.Length ; i++)
			{
				// Convert.ToInt32 throws on a non-numeric field. The constructor's catch absorbs
				// that, so the row is skipped.
				if (Convert.ToInt32(v1[i]) > Convert.ToInt32(v2[i]))
				{
					// The first field that differs decides the result. With "2.6.0" against
					// "2.5.9999", the second field 6 > 5 returns true before the third field is
					// read.
					return true;
				}
				if (Convert.ToInt32(v1[i]) < Convert.ToInt32(v2[i]))
				{
					return false;
				}
			}

			// Assume they are the same version
			return true;
		}


	}  // Class Form1
} // Namespace
