/*
 * Minimal UTF-8 line reader over a caller-owned stream; Dispose does nothing, so the stream stays
 * open.
 */
using System;
using System.Text;
using System.IO;

namespace Garviria.OnCourse.Ink
{
    internal class StreamReader : IDisposable
    {
        private Stream fStream;

        public void Dispose() { }

        public StreamReader(Stream stream)
        {
            fStream = stream;
        }

        public String ReadLine()
        {
            // Null signals the end of the stream; a last line without a newline is still returned.
            if (fStream.Position == fStream.Length) { return null; }

            using (MemoryStream stream = new MemoryStream())
            {
                int data = fStream.ReadByte();
                // Every '\r' is dropped, not only one before '\n'; for the bytes "ab\r\ncd", the
                // calls return "ab", then "cd", then null.
                while (data != -1 && data != '\n')
                {
                    if (data != '\r')
                    {
                        stream.WriteByte((byte)data);
                    }

                    data = fStream.ReadByte();
                }
                
                byte[] bytes = stream.ToArray();
                return Encoding.UTF8.GetString(bytes);
            }
        }

        public String ReadToEnd()
        {
            // Returns the remaining bytes decoded as UTF-8, or an empty string at the end.
            if (fStream.Position == fStream.Length) { return ""; }

            byte[] data = new byte[fStream.Length - fStream.Position];

            fStream.Read(data, 0, data.Length);
            return Encoding.UTF8.GetString(data);
        }

        public Stream BaseStream
        {
            get { return fStream; }
        }
    }
}
