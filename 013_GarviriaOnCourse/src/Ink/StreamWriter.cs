/*
 * Writes strings as UTF-8 bytes straight to a caller-owned stream, ending lines with CRLF; Dispose
 * leaves the stream open.
 */
using System;
using System.Text;
using System.IO;

namespace Garviria.OnCourse.Ink
{
    internal class StreamWriter : IDisposable
    {
        private Stream fStream;

        public void Dispose() { }

        public StreamWriter( Stream stream )
        {
            fStream = stream;
        }

        public void WriteLine(String value)
        {
            Write(value);
            WriteLine();
        }

        public void WriteLine()
        {
            Write("\r\n");
        }
        
        public void Write(String value)
        {
            // Null writes nothing, so WriteLine(null) emits only CRLF.
            if (value == null) { return; }

            byte[] data = Encoding.UTF8.GetBytes(value);
            fStream.Write(data, 0, data.Length);
        }

        public void Flush()
        {
            fStream.Flush();
        }
    }
}
