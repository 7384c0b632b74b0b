/*
 * Last-chance handling of unhandled exceptions. Initialize hooks the UI thread's exceptions and
 * the domain's unhandled exceptions; OnUnhandledException writes the exception to the trace and
 * shows the crash message, then, when restartOnCrash was given, starts the application again and
 * ends this process.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse
{
	public static class Shutdown
	{
		private static string sProductName = string.Empty;
		private static bool sRestartOnCrash;
		private static bool sHandling;

		public static void Initialize(string productName, bool restartOnCrash)
		{
			sProductName = productName;
			sRestartOnCrash = restartOnCrash;
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			OnUnhandledException(e.Exception);
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			OnUnhandledException(e.ExceptionObject as Exception);
		}

		public static void OnUnhandledException(Exception ex)
		{
			if (sHandling)
			{
				return;
			}
			sHandling = true;
			try
			{
				Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: unhandled exception: {1}", sProductName, ex));
				MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.CrashMessage, sProductName, ex != null ? ex.Message : string.Empty),
					sProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				if (sRestartOnCrash)
				{
					Application.Restart();
					Environment.Exit(1);
				}
			}
			finally
			{
				sHandling = false;
			}
		}
	}
}
