/*
 * Computes an MD5 hash of the bytes written to it and discards the bytes themselves. Callers write
 * the data and call Close, which finalizes the digest into Hash. After Close, fMd5 is null,
 * further writes throw, and CanWrite is false. Reading, seeking and setting the length always
 * throw, and Length and Position both report the total bytes written.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Garviria.OnCourse
{
	/// <summary>
	/// Md5HashStream calculates the MD5 checksum of any stream it wraps.
	/// </summary>
	public class Md5HashStream : Stream
	{
		private long fLength;
		/// <summary>
		/// Non-null only while the stream is open; Close sets it to null, and that marks the stream
		/// as closed.
		/// </summary>
		private MD5 fMd5;
		private Md5Hash fHash;

		public Md5HashStream()
		{
			fLength = 0;
			fMd5 = new MD5CryptoServiceProvider();
		}

		public Md5Hash Hash
		{
			get
			{
				// Hash is only available after Close has finalized the digest.
				if (fMd5 != null)
					throw new InvalidOperationException("Must close Md5HashStream before retrieving hash value.");
				return fHash;
			}
		}

		#region Stream Methods

		public override Boolean CanRead { get { return false; } }

		public override Boolean CanSeek { get { return false; } }

		public override Boolean CanWrite { get { return (fMd5 != null); } }

		public override Int64 Length { get { return fLength; } }

		public override Int64 Position { get { return fLength; } set { throw new NotSupportedException("Cannot change position in Md5HashStream."); } }

		public override Int32 Read(byte[] buffer, Int32 offset, Int32 count)
		{
			throw new NotImplementedException("Md5HashStream is write-only.");
		}

		public override Int64 Seek(Int64 offset, System.IO.SeekOrigin origin)
		{
			throw new NotImplementedException("Cannot seek on Md5HashStream.");
		}
	
		public override void SetLength(Int64 value) 
		{
			throw new NotImplementedException("Cannot set length of Md5HashStream.");
		}
	
		public override void Write(byte[] buffer, Int32 offset, Int32 count)
		{
			if (fMd5 == null) ThrowClosed();
			// Hashes the given range in place and counts it, so Length and Position grow by count.
			fMd5.TransformBlock(buffer, offset, count, buffer, offset);
			fLength += count;
		}

		void ThrowClosed()
		{
			Debug.Assert(fMd5 == null);
			throw new InvalidOperationException("Md5HashStream is closed.");
		}

		public override void WriteByte(byte value)
		{
			if (fMd5 == null) ThrowClosed();
			byte[] buffer = new byte[1];
      buffer[0] = value;
			fMd5.TransformBlock(buffer, 0, 1, buffer, 0);
			fLength++;
		}

		public override void Flush()
		{
			// nothing that needs flushing.
		}

		public override void Close()
		{
			// A second Close does nothing and keeps the first hash.
			if (fMd5 != null)
			{
				base.Close();

				byte[] buffer = new byte[1];
				// A zero-length final block finishes the digest over everything written earlier.
				fMd5.TransformFinalBlock(buffer, 0, 0);
				fHash = new Md5Hash(fMd5.Hash);
				fMd5 = null;
			}
		}

		#endregion
	}
}
