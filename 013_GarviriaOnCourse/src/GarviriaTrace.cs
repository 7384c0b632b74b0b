/*
 * Holds one process-wide TraceSwitch named "GarviriaGeneral", whose level comes from the
 * application configuration, and exposes static properties that report which levels it enables.
 * HexDump writes a stream's bytes to the trace listeners as rows of offset, hex bytes and
 * printable characters. All members are static and share that single switch, and the type cannot
 * be instantiated.
 */
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace Garviria.OnCourse
{
    /// <summary>
    /// Assembly global trace scope.
    /// </summary>
    /// <remarks>
    /// To enable tracing depending on code block:
    /// <example>
    /// if (GarviriaTrace.TraceInfo)
    /// {
    ///     // Code
    /// }
    /// </example>
    /// To actually trace a message:
    /// <example>
    /// System.Diagnostics.Trace.WriteLineIf(GarviriaTrace.TraceSwitch.TraceInfo, "My message");
    /// </example>
    /// To set the trace level, please set it in your app exe configuration. To find it 
    /// see GarviriaGeneral in the configuration. Edit your application config like such:
    /// <code>
    /// &lt;?xml version="1.0" encoding="utf-8" ?&gt;
    /// &lt;configuration&gt;
    ///   &lt;system.diagnostics&gt;
    ///     &lt;switches&gt;
    ///       &lt;add name="GarviriaGeneral"  value="0" /&gt;
    ///     &lt;/switches&gt;
    ///   &lt;/system.diagnostics&gt;
    /// &lt;/configuration&gt;
    /// </code>
    /// </remarks>
    public sealed class GarviriaTrace
    {
        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private GarviriaTrace()
        { }

        // General trace switch
        static TraceSwitch sGeneralSwitch = new TraceSwitch("GarviriaGeneral", "General switch for enabling tracing");
        /// <summary>
        /// Contains reference to the trace switch used for determining tracing levels.
        /// </summary>
        public static TraceSwitch TraceSwitch
        {
            get { return sGeneralSwitch; }
        }

        /// <summary>
        /// Obtains the trace level.
        /// </summary>
        public static TraceLevel Level
        {
            get { return sGeneralSwitch.Level; }
        }

        /// <summary>
        /// Obtains whether error tracing is turned on.
        /// </summary>
        public static bool TraceError
        {
            // As with any TraceSwitch, each flag is true when the configured level is at least
            // that level, so Verbose turns on all four.
            get { return sGeneralSwitch.TraceError; }
        }

        /// <summary>
        /// Obtains whether warning tracing is turned on.
        /// </summary>
        public static bool TraceWarning
        {
            get { return sGeneralSwitch.TraceWarning; }
        }

        /// <summary>
        /// Obtains whether informational tracing is turned on.
        /// </summary>
        public static bool TraceInfo
        {
            get { return sGeneralSwitch.TraceInfo; }
        }

        /// <summary>
        /// Obtains whether verbose tracing is turned on.
        /// </summary>
        public static bool TraceVerbose
        {
            get { return sGeneralSwitch.TraceVerbose; }
        }

        /// <summary>
        /// Dumps a hex blast of the stream.
        /// </summary>
        /// <param name="stream">Stream to dump.</param>
        /// <param name="max">Maximum number of bytes to blast.</param>
        /// <param name="traceCategory">Category.</param>
        public static void HexDump(Stream stream, int max, string traceCategory)
        {
            // Each row shows 16 bytes, split into two groups of 8 by the half-way checks below.
            int bytesPerLine = 16; // Must be evenly divisible into 16
            byte[] buf = new byte[bytesPerLine]; // must be evenly divisble into 16.
            int printed = 0;
            // The starting position is restored at the end so callers can still read the stream;
            // getting and setting Position requires a seekable stream.
            long pos = stream.Position;

            // max is checked once per row, so output is rounded up to whole rows: with max 20 the
            // loop runs at 0 and 16 and can dump up to 32 bytes.
            while (printed < max)
            {
                int read = stream.Read(buf, 0, bytesPerLine);
                if (read == 0)
                {
                    break; // Done
                }

                // The offset column is the row count times 16 in four hex digits, so rows read
                // 0000, 0010, 0020; only this write carries the category.
                Trace.Write(string.Format(CultureInfo.InvariantCulture, "{0:X4}: ", printed), traceCategory);

                // Print out the raw contents
                for (int i = 0; i < bytesPerLine; i++)
                {
                    if (i == (bytesPerLine / 2))
                    {
                        // Trace an extra space to separate 8 bytes
                        Trace.Write(" ");
                    }

                    // Past the end of a short read, three spaces stand in for each missing byte so
                    // the character column stays aligned.
                    if (i < read)
                    {
                        Trace.Write(string.Format(CultureInfo.InvariantCulture, "{0:X2} ", buf[i]));
                    }
                    else
                    {
                        // Trace an extra space
                        Trace.Write("   ");
                    }
                }

                Trace.Write("   "); // double space for the line numbers

                // Print out the ascii equivalent
                for (int i = 0; i < bytesPerLine; i++)
                {
                    if (i == (bytesPerLine / 2))
                    {
                        // Trace an extra space to separate 8 bytes
                        Trace.Write(" ");
                    }

                    if (i < read)
                    {
                        // Each byte becomes the char with the same code, and control codes below
                        // 32 are shown as a middle dot so they can't break the row.
                        char printedChar = (char)buf[i];
                        if (printedChar < 32)
                        {
                            printedChar = '\u00B7';
                        }
                        Trace.Write(printedChar);
                    }
                    else
                    {
                        Trace.Write(' ');
                    }
                }
                Trace.WriteLine("");
                // Advances a full row even after a short read; a short read doesn't end the loop,
                // only a read of zero does.
                printed += bytesPerLine;
            }

            stream.Position = pos;
        }
    }
}
