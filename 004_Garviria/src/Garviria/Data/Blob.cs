/*
 * Large binary values (message bodies, attachments, ink documents) handed around as streams instead
 * of arrays. TempBlob keeps its bytes in a temporary file, which it deletes when it is disposed or
 * collected unless Detach hands the file over to the caller. Opening a blob for writing replaces
 * its contents.
 */
using System;
using System.IO;

namespace Garviria.Data
{
    public enum BlobAccess
    {
        Read,
        Write,
    }

    public abstract class Blob
    {
        public abstract long Length { get; }

        public abstract Stream Open(BlobAccess access, FileShare share);

        public void CopyTo(Stream destination)
        {
            using (Stream source = Open(BlobAccess.Read, FileShare.Read))
            {
                byte[] buffer = new byte[81920];
                int count;
                while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destination.Write(buffer, 0, count);
                }
            }
        }

        public void CopyTo(Blob destination)
        {
            using (Stream stream = destination.Open(BlobAccess.Write, FileShare.None))
            {
                CopyTo(stream);
            }
        }

        internal byte[] ToArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                CopyTo(stream);
                return stream.ToArray();
            }
        }
    }

    public class TempBlob : Blob, IDisposable
    {
        private string m_fileName;
        private bool m_owned;

        public TempBlob()
        {
            m_fileName = Path.GetTempFileName();
            m_owned = true;
        }

        internal TempBlob(byte[] contents)
            : this()
        {
            File.WriteAllBytes(m_fileName, contents);
        }

        ~TempBlob()
        {
            DeleteFile();
        }

        /// <summary>
        /// The temporary file; a caller may write it directly.
        /// </summary>
        public string GetFileName()
        {
            return m_fileName;
        }

        /// <summary>
        /// Gives the file up to the caller: it is no longer deleted with the blob.
        /// </summary>
        public string Detach()
        {
            m_owned = false;
            GC.SuppressFinalize(this);
            return m_fileName;
        }

        public override long Length
        {
            get
            {
                FileInfo info = new FileInfo(m_fileName);
                return info.Exists ? info.Length : 0L;
            }
        }

        public override Stream Open(BlobAccess access, FileShare share)
        {
            if (access == BlobAccess.Read)
            {
                return new FileStream(m_fileName, FileMode.OpenOrCreate, FileAccess.Read, share);
            }
            return new FileStream(m_fileName, FileMode.Create, FileAccess.Write, share);
        }

        public void Dispose()
        {
            DeleteFile();
            GC.SuppressFinalize(this);
        }

        private void DeleteFile()
        {
            if (m_owned)
            {
                m_owned = false;
                try
                {
                    File.Delete(m_fileName);
                }
                catch (IOException)
                {
                    // A file still open elsewhere stays behind in the temporary folder.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
