/*
 * Embeds a font file's bytes under its file name, round-trips them through XML as base64, and
 * installs them as a process font resource while in use. FromXml and Save read and write the same
 * font element shape, and TrueTypeFont parses the bytes lazily. Register writes the bytes into a
 * BinderFonts folder under the temp path and adds the font resource there. Unregister removes it
 * again. A static table keyed by file name keeps the count, so only the first Register writes the
 * file and only the matching last Unregister deletes it.
 */
namespace Garviria.OnCourse.Ink
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Collections;
    using System.Globalization;
    using System.Xml;

    internal class FontWrapper
    {
		private const uint FontResourceFlags = 32;

		FontWrapper()
		{
		}

		public FontWrapper( string fileName, byte[] fontBytes )
		{
			fFileName	= fileName;
			fFontBytes	= fontBytes;
		}

		static public FontWrapper FromXml( XmlReader xml )
		{
			FontWrapper fw = new FontWrapper();

			// Only the filename attribute is used; other attributes are ignored.
			while (xml.MoveToNextAttribute())
			{
				switch (xml.Name)
				{
					case "filename": fw.fFileName = xml.Value; break;
				}
			}

			if (!xml.IsEmptyElement)
			{
				xml.Read();

				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element)
					{
						if (xml.Name == "data")
						{
							string s = xml.ReadElementString();
							// A data text prefixed with the seven characters of base64: is decoded
							// from the eighth character on, otherwise the whole text is decoded.
							if (string.Compare(s, 0, "base64:", 0, 7) == 0)
							{
								fw.fFontBytes = Convert.FromBase64String(s.Substring(7));
							}
							else
							{
								fw.fFontBytes = Convert.FromBase64String(s);
							}
						}
						else
							xml.Skip();
					}
					else
						xml.Skip();
				}
			}

			// Moves past the closing tag or the empty element, so the caller's reader sits on the
			// next node.
			xml.Read();

			return fw;
		}

		internal void Save( XmlWriter xml )
		{
			xml.WriteStartElement("font");
			xml.WriteAttributeString("filename", fFileName);
			string b64 = Convert.ToBase64String(fFontBytes);
			Element.WriteLongString(xml, "data", b64);
			xml.WriteEndElement();
		}

		public  TrueTypeFont TrueTypeFont
		{
			get 
			{
				// Parses at most once; the lock makes concurrent first callers share one instance.
				lock (this)
				{
					if (fTtf == null)
					{
						fTtf = new TrueTypeFont( fFontBytes );
					}
					return fTtf;
				}
			}
		}

		public string FileName
		{
			get
			{
				return fFileName;
			}
		}

		public void Register()
		{
			lock (RegisteredList)
			{
				// A repeat of a name already registered only bumps the count held by the first
				// wrapper, even when called on another instance.
				if (RegisteredList.Contains(fFileName))
				{
					FontWrapper fw = (FontWrapper) RegisteredList[fFileName];
					fw.fRegisterCount++;
					return;
				}

				String tempPath = System.IO.Path.GetTempPath();
				tempPath = Path.Combine( tempPath, "BinderFonts" );
				if (!Directory.Exists(tempPath))
					Directory.CreateDirectory( tempPath );

				tempPath = GetFontPath( tempPath );

				// A leftover file from an earlier registration is removed from the font table
				// before being overwritten.
				if (File.Exists( tempPath ))
				{
					bool x = Win32.RemoveFontResourceEx( tempPath, FontResourceFlags, IntPtr.Zero );

					try
					{
						File.Delete( tempPath );
					}
					catch (Exception) {}
				}

				using (FileStream fs = File.Create( tempPath ))
				{
					fs.Write( fFontBytes, 0, fFontBytes.Length );
					fs.Close();
				}

				int n = Win32.AddFontResourceEx( tempPath, FontResourceFlags, IntPtr.Zero );
				Debug.Assert( n > 0, 
					string.Format( CultureInfo.InvariantCulture, "Couldn't add font resource: {0}.", tempPath ) );

				fRegisterCount++;
				RegisteredList.Add( fFileName, this );
			}
		}

		public void Unregister()
		{
			lock (RegisteredList)
			{
				if (RegisteredList.Contains( fFileName ))
				{
					FontWrapper fw = (FontWrapper) RegisteredList[fFileName];
					// The resource and temp file go away only when the count reaches zero.
					if (--fw.fRegisterCount == 0)
					{
						RegisteredList.Remove( fFileName );

						string path = System.IO.Path.GetTempPath();
						path = Path.Combine(path, "BinderFonts");
						path = GetFontPath( path );

						bool res = Win32.RemoveFontResourceEx( path, FontResourceFlags, IntPtr.Zero );
						Debug.Assert( res, 
							string.Format( CultureInfo.InvariantCulture,
							"Couldn't remove font resource: {0}.", path ) );

						try
						{
							File.Delete( path );
						}
						catch (Exception) {}
					}
				}
			}
		}

		/// <summary>
		/// Only the last part of fFileName is kept, so a fFileName of dir\a.ttf maps to
		/// folder\a.ttf. An empty name, or one resolving outside folder, throws.
		/// </summary>
		private string GetFontPath( string folder )
		{
			string fullFolder = Path.GetFullPath( folder ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
			string path = Path.GetFullPath( Path.Combine( fullFolder, Path.GetFileName( fFileName ) ) );
			if (string.IsNullOrEmpty( Path.GetFileName( path ) ) ||
				!string.Equals( Path.GetDirectoryName( path ), fullFolder, StringComparison.OrdinalIgnoreCase ))
			{
				throw new InvalidOperationException(
					string.Format( CultureInfo.InvariantCulture, "Invalid font file name: {0}.", fFileName ) );
			}
			return path;
		}

		static Hashtable RegisteredList = new Hashtable();

		string		fFileName		= string.Empty;
		byte[]		fFontBytes		= new byte[0];
		int			fRegisterCount	= 0;
		TrueTypeFont	fTtf			= null;
	}
}
