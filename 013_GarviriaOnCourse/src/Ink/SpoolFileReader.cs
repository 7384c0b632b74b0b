namespace Garviria.OnCourse.Ink
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Globalization;

	/// <summary>
	/// An attempt to read EMF data from a standard Windows spool file.  The crutial
	/// pieces of information are:
	///
	///    - The Job Name, which is taken straight out of the file without
	///        interpretation.
	///
	///    - The number of images contained in the spool file.
	///
	///    - ReadEmf, which returns the next emf record per each call.  This flow is
	///        critical and should be called only n times where n is the value
	///		    returned by ImageCount.  Once EOF has been reached, calling again
	///		    will return null.
	/// </summary>
	internal class SpoolFileReader
	{
        private enum SpoolCommand
        {
            Eof				= 0,
            Print_status	= 3,
            Emf_record		= 12,
            Prev_link		= 13,
            Prev_link2		= 14,
            Unknown2		= 15,
            Unknown			= 16,
            Private_font	= 21,
	        Job_info		= 65536,	/* 0x00010000 */
        }

		#region Member Data
		Stream		fSpoolFile		= null;
		BinaryReader	fSpoolStream	= null;
		string		fPrintJobName	= "<unknown>";
		int			fImageCount		= 0;
		#endregion

		/// <summary>
		/// Construct a SpoolFileReader object around a stream object.  A
		/// spool file reader object allows reading but not writing a spool file and
		/// also takes care of extracting certain information from the stream during
		/// construction.
		/// </summary>
		/// <param name="spoolFile">
		/// The spool file stream object.  This MUST be a seekable stream!!  (No network streams!)
		/// </param>
		public SpoolFileReader( Stream spoolFile )
		{
			fSpoolFile		= spoolFile;
			fSpoolStream	= new BinaryReader( spoolFile );

			for (;;)
			{
				int nBytes = SeekToEMFAndReturnSize(fSpoolStream);
				if (nBytes == 0)
					break;

				fImageCount++;
				fSpoolFile.Seek( nBytes, SeekOrigin.Current );
			}
			fSpoolFile.Seek( 0, SeekOrigin.Begin );
		}

		/// <summary>
		/// Returns the next EMF record as an array of bytes, or null
		/// if no more EMF records are in the file.
		/// </summary>
		/// <returns>An array of bytes, or null if no more EMF records exist.</returns>
		public byte[] ReadEmf()
		{
			int nBytes = SeekToEMFAndReturnSize( fSpoolStream );
			if (nBytes == 0)
				return null;

			byte[] emf = new byte[ nBytes ];
			int n = fSpoolStream.Read( emf, 0, nBytes );
			Debug.Assert( n == nBytes );

			emf = Converters.Image.CompressEmf( emf );

			return emf;
		}

		/// <summary>
		/// Gets the print job name contained in this spool file.  This is a non interpreted value
		/// taken straight from the file.
		/// </summary>
		public string PrintJobName
		{
			get { lock (this) {	return fPrintJobName; } }
			set { lock (this) { fPrintJobName = value; } }
		}

		/// <summary>
		/// Gets the number of imagecount contained in this spool file.  The first call to the
		/// constructor will scan the entire spool file and extract the image count.  From here
		/// on you may call ReadEmf exactly ImageCount times before an EndOfFile condition is reached.
		/// </summary>
		public int ImageCount
		{
			get { lock (this) { return fImageCount; } }
		}

		#region Private Methods ---------------------------------------------------

		/// <summary>
		/// This function will move the file pointer to the point in
		/// the spool file where the next EMF record is located.
		/// </summary>
		private int SeekToEMFAndReturnSize( BinaryReader fSpoolStream )
		{
			while ( fSpoolStream.BaseStream.Position != fSpoolStream.BaseStream.Length )
			{
				SpoolCommand cmd = (SpoolCommand) fSpoolStream.ReadInt32();

				switch( cmd )
				{
					case SpoolCommand.Eof:
						return 0;

					case SpoolCommand.Print_status:
						int skipCount = fSpoolStream.ReadInt32();
						fSpoolStream.BaseStream.Seek( skipCount, SeekOrigin.Current );
						break;

					case SpoolCommand.Emf_record:
						return fSpoolStream.ReadInt32();

					case SpoolCommand.Prev_link:
					case SpoolCommand.Prev_link2:
						int jobid = fSpoolStream.ReadInt32();
						int prevId = fSpoolStream.ReadInt32();
						int prevOffset = fSpoolStream.ReadInt32();
						break;

					case SpoolCommand.Unknown2:
						int unknownx = fSpoolStream.ReadInt32();
						int unknowny = fSpoolStream.ReadInt32();
						int unknowndata = fSpoolStream.ReadInt32();
						break;

					case SpoolCommand.Unknown:
						int unknown = fSpoolStream.ReadInt32();
						break;

					case SpoolCommand.Private_font:
						int privSize = fSpoolStream.ReadInt32();
						int privFlags = fSpoolStream.ReadInt32();
						int privCreate = fSpoolStream.ReadInt32();
						break;

					case SpoolCommand.Job_info:
						Int64 ipos = fSpoolStream.BaseStream.Position;
						int size = fSpoolStream.ReadInt32();
						int ff = fSpoolStream.ReadInt32();
						int pid = fSpoolStream.ReadInt32();

						int len = size;
						if (len > 256)
							len = 256;

						fPrintJobName = "";

						// read the string, which is unicode, not ascii as we might expect
						for (int i=0; i< len; i++)
						{
							short ch = fSpoolStream.ReadInt16();
							if (ch == 0x00)
								break;

							fPrintJobName = fPrintJobName + (char) ch;
						}

						fSpoolStream.BaseStream.Position = ipos + size - 4;

						break;

					default:
						Int64 pos = fSpoolStream.BaseStream.Position;
						Debug.Assert( false, 
							String.Format( CultureInfo.InvariantCulture,
							"Unknown spool file command {0:X8} at offset {1:X8}.", 
							(int) cmd, pos ) );
						int unknownSize = fSpoolStream.ReadInt32();
						fSpoolStream.BaseStream.Seek( unknownSize, SeekOrigin.Current );
						break;
				}
			}
			return 0;
		}
		#endregion
	}
}
