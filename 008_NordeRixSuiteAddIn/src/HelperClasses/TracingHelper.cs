/*
 * Writes the add-in's trace lines, each tagged with the category of the code that wrote it, to the
 * trace listeners of the process (none by default; a .config file or a test may add one).
 */
using System;
using System.Diagnostics;

namespace NordeRixSuiteAddIn.HelperClasses
{
    public sealed class TracingHelper
    {
        public static readonly string s_Connect = "Connect";
        public static readonly string s_VistaGadget = "VistaGadget";
        public static readonly string s_SqlQueries = "SqlQueries";
        public static readonly string s_ProjectList = "ProjectList";

        public static void WriteInfo(string message, string category)
        {
            Trace.WriteLine(String.Format("{0:s} INFO {1}", DateTime.Now, message), category);
        }

        public static void WriteError(string message, string category)
        {
            Trace.WriteLine(String.Format("{0:s} ERROR {1}", DateTime.Now, message), category);
        }
    }
}
