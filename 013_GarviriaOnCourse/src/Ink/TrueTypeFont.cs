/*
 * Reads a TrueType font from a byte array, stream or file, all during construction. It walks the
 * table directory and sends the 'name' and 'OS/2' tables to their readers. Those readers fill the
 * family, style, full name, style mask and average character width that the read-only properties
 * return. Every field in the file is big-endian, so each structure is byte-swapped right after
 * being deserialized into memory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// This class parses the binary data of a TrueType Font (http://partners.adobe.com/asn/developer/pdfs/tn/5116.TrueType.pdf).
	/// It is primarly intended to gather Font naming information for client fonts that are referenced by name in EMF files.
	/// A windows companion class is Microsoft.Windows.Support.FontResource (look in your GAC).
	/// </summary>
	internal class TrueTypeFont
	{
		/// <summary>
		/// TTF Name IDs that are of interest to us
		/// </summary>
		private enum NameId : int
		{
			COPYRIGHT = 0,
			FAMILY = 1,
			STYLE = 2,
			STYLE_ID = 3,
			FULL_NAME = 4,
			VERSION = 5,
			POSTSCRIPT_NAME = 6,
			TRADEMARK = 7,
			MANUFACTURER = 8,
			DESIGNER = 9,
			DESCRIPTION = 10,
			VENDOR_URL = 11,
			DESIGNER_URL = 12,
			LICENSE = 13,
			LICENSE_URL = 14,
			RESERVED = 15,
			PREF_FAMILY = 16,
			PREF_STYLE = 17,
			MAC_MENU = 18,
			SAMPLE_TEXT = 19
		}

		//Created from TTF specification as C# structures

		[StructLayout(LayoutKind.Sequential,Pack=1,CharSet = CharSet.Unicode)]
		private struct TTF_HEAD
		{
			/// <summary>
			/// The 12-byte file header, read with Pack=1 so the field order and sizes match the
			/// bytes on disk. The 16-byte table records follow it directly.
			/// </summary>
			public uint dwScalerType;
			public ushort wNumberOfTables;
			public ushort wSearchRange;
			public ushort wEntrySelector;
			public ushort wRangeShift;
		}

		/// <summary>
		/// One 12-byte name record. The records follow the 6-byte name table preamble one after
		/// another.
		/// </summary>
		[StructLayout(LayoutKind.Sequential,Pack=1,CharSet = CharSet.Unicode)]
		private struct TTF_NAME_RECORD
		{
			public ushort wPlatformId;
			public ushort wSpecificEncoding;
			public ushort wLanguageId;
			public ushort wNameId;
			public ushort wLength;
			/// <summary>
			/// This offset is relative to wStringOffset, not to the start of the file.
			/// </summary>
			public ushort wOffsetFromStringOffset;
		}

		[StructLayout(LayoutKind.Sequential,Pack=1,CharSet = CharSet.Unicode)]
		private struct TTF_NAME_TABLE
		{
			public ushort wFormat;
			public ushort wCount;
			/// <summary>
			/// The start of the string storage, measured from the start of the name table.
			/// </summary>
			public ushort wStringOffset;
		}

		[StructLayout(LayoutKind.Sequential,Pack=1,CharSet = CharSet.Unicode)]
		private struct TTF_OS2_TABLE
		{
			public ushort wVersion;
			/// <summary>
			/// Only wAvgCharWidth is read out of this table. The fields before it must keep their
			/// sizes so that it lands at the correct byte.
			/// </summary>
			public ushort wAvgCharWidth;
			public ushort wWeightClass;
			public ushort wWidthClass;
			public ushort wTypeFlags;
			public ushort wSubscriptXSize;
			public ushort wSubscriptYSize;
			public ushort wSubscriptXOffset;
			public ushort wSubscriptYOffset;
			public ushort wSuperscriptXSize;
			public ushort wSuperscriptYSize;
			public ushort wSuperscriptXOffset;
			public ushort wSuperscriptYOffset;
			public ushort wStrikeoutSize;
			public ushort wStrikeoutPosition;
			public ushort wFamilyClass;
			public ushort wPanose1;
			public ushort wPanose2;
			public ushort wPanose3;
			public ushort wPanose4;
			public ushort wPanose5;
			public uint dwCharRange1;
			public uint dwCharRange2;
			public uint dwCharRange3;
			public uint dwCharRange4;
			public uint dwVendorId;
			public ushort wSelection;
			public ushort wFirstCharIndex;
			public ushort wLastCharIndex;
		}

		[StructLayout(LayoutKind.Sequential,Pack=1,CharSet = CharSet.Unicode)]
		private struct TTF_TABLE
		{
			/// <summary>
			/// Compared with the TAG constants only after the value has been swapped.
			/// </summary>
			public uint dwTag; 
			public uint dwChecksum; 
			public uint dwOffset;
			public uint dwLength;
		}

		private const int NAME_ID_SAMPLE_TEXT = 19;
		private const int TAG_OS_2 = 0x4F532F32; //big-endian 'OS/2'
		private const int TAG_NAME = 0x6E616D65; //big-endian 'name'
		private const int PLATFORM_ID_UNICODE = 0;
		private const int PLATFORM_ID_MAC = 1;
		private const int PLATFORM_ID_WINDOWS = 3;

		#region Big-Endian/Little-Endian Swappers
		/// <summary>
		/// Reverses the byte order of a 32-bit value. For example, 0x12345678 becomes 0x78563412.
		/// </summary>
		private uint Swap(uint value)
		{
			uint byte0 = (value >> 0 ) & 0xff;
			uint byte1 = (value >> 8 ) & 0xff;
			uint byte2 = (value >> 16) & 0xff;
			uint byte3 = (value >> 24) & 0xff;

			uint result = 0;
			result += byte0 << 24;
			result += byte1 << 16;
			result += byte2 <<  8;
			result += byte3;
			return result;
		}

		/// <summary>
		/// Reverses the two bytes of a 16-bit value. For example, 0x0102 becomes 0x0201.
		/// </summary>
		private ushort Swap(ushort value)
		{
			uint byte0 = (uint)((value >> 0 ) & 0xff);
			uint byte1 = (uint)((value >> 8 ) & 0xff);

			ushort result = 0;
			result += (ushort)(byte0 << 8);
			result += (ushort)byte1;
			return result;
		}
		#endregion

		/// <summary>
		/// These defaults are what the properties return when a table or name record is missing.
		/// </summary>
		private string  fFamilyName = "";
		private string  fStyle = "";
		private string  fFullName = "";
		private string  fDescription = "";
		private FontStyle fStyleMask = FontStyle.Regular;
		private int   fAvgCharWidth = 0;
		/// <summary>
		/// Set to true only when a Macintosh VERSION name record is found.
		/// </summary>
		private bool	fShouldSwap = false;

		/// <summary>
		/// Generally intended to build a font specification using TTF files.
		/// </summary>
		public TrueTypeFont()
		{
		}

		/// <summary>
		/// Loads font information from local buffer
		/// </summary>
		/// <param name="data"></param>
		public TrueTypeFont(byte[] data)
		{
			// A MemoryStream over the whole buffer is seekable, which the table readers need
			// because they jump to table offsets.
			MemoryStream stream = new MemoryStream(data,0,data.Length);
			Load(stream);
		}

		/// <summary>
		/// Loads font information from a stream
		/// </summary>
		/// <param name="stream"></param>
		public TrueTypeFont(Stream stream)
		{
			Load(stream);
		}

		/// <summary>
		/// Loads font information from a file
		/// </summary>
		/// <param name="path"></param>
		public TrueTypeFont(string path)
		{
			// FileShare.ReadWrite allows a font file that another process has open for writing to
			// still be read.
			using (FileStream stream = new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.ReadWrite))
			{
				Load(stream);
			}
		}

		/// <summary>
		/// Helper method to reprort the TTF spec
		/// </summary>
		/// <param name="stream"></param>
		private void Load(Stream stream)
		{
			// Load is called only from the constructors, so the lock covers a single parse of this
			// instance.
			lock(this)
			{
				//least the table of tables
				TTF_HEAD header = new TTF_HEAD();
				header = (TTF_HEAD) EmfImage.RawDeserialize(stream,header.GetType());

				//swap header bytes
				header.dwScalerType     = Swap(header.dwScalerType);
				header.wNumberOfTables  = Swap(header.wNumberOfTables);
				header.wSearchRange     = Swap(header.wSearchRange);
				header.wEntrySelector   = Swap(header.wEntrySelector);
				header.wRangeShift      = Swap(header.wRangeShift);

				//parse the tables
				for (int t=0; t<header.wNumberOfTables; t++)
				{
					//read table
					TTF_TABLE table = new TTF_TABLE();
					// Each pass reads the next directory record. This depends on the table readers
					// putting the stream position back where they found it.
					table = (TTF_TABLE) EmfImage.RawDeserialize(stream,table.GetType());

					//swap table bytes
					table.dwTag      = Swap(table.dwTag);
					table.dwChecksum = Swap(table.dwChecksum);
					table.dwOffset   = Swap(table.dwOffset);
					table.dwLength   = Swap(table.dwLength);

					//parse tables we care about
					switch (table.dwTag)
					{
						// dwOffset counts from the start of the file, which is why the readers
						// seek from SeekOrigin.Begin.
						case TAG_NAME: ReadNameTable(stream,table.dwOffset); break;
						case TAG_OS_2: ReadOS2Table (stream,table.dwOffset); break;
					}//switch
				}//foreach
			}//lock
		}

		/// <summary>
		/// Read the naming conventions of the font
		/// </summary>
		/// <param name="stream"></param>
		private void ReadNameTable(Stream stream, long tableOffset)
		{
			// The position is saved so that the directory loop in Load can continue after this
			// read.
			long pos = stream.Position;
			stream.Seek(tableOffset,SeekOrigin.Begin);

			//read the preamble
			TTF_NAME_TABLE nameTable = new TTF_NAME_TABLE();
			nameTable =	(TTF_NAME_TABLE) EmfImage.RawDeserialize(stream,nameTable.GetType());
			nameTable.wFormat       = Swap(nameTable.wFormat);
			nameTable.wCount        = Swap(nameTable.wCount);
			nameTable.wStringOffset = Swap(nameTable.wStringOffset);

			//read the name records
			TTF_NAME_RECORD[] nameRec = new TTF_NAME_RECORD[nameTable.wCount];
			// Reads all the records first. They sit directly after the preamble, so they must be
			// read before any string.
			for (int i=0; i<nameTable.wCount; i++)
			{
				nameRec[i] = (TTF_NAME_RECORD) EmfImage.RawDeserialize(stream, nameRec[i].GetType());
				nameRec[i].wPlatformId          = Swap(nameRec[i].wPlatformId);
				nameRec[i].wSpecificEncoding    = Swap(nameRec[i].wSpecificEncoding);
				nameRec[i].wLanguageId          = Swap(nameRec[i].wLanguageId);
				nameRec[i].wNameId              = Swap(nameRec[i].wNameId);
				nameRec[i].wLength              = Swap(nameRec[i].wLength);
				nameRec[i].wOffsetFromStringOffset = Swap(nameRec[i].wOffsetFromStringOffset);
			}

			//walk through the names
			for (int i=0; i<nameTable.wCount; i++)
			{
				//for now only Macintosh names are supported
				if (nameRec[i].wPlatformId != PLATFORM_ID_MAC)
					continue;

				//name
				stream.Seek(tableOffset + nameTable.wStringOffset + nameRec[i].wOffsetFromStringOffset,SeekOrigin.Begin);
				string name = EmfImage.ReadAsciiString(stream,nameRec[i].wLength);

				//see http://developer.apple.com/fonts/TTRefMan/RM06/Chap6name.html
				//test cases: OnCourse.ttf, Baker.ttf, ZTR66.ttf

				switch ((NameId)nameRec[i].wNameId)
				{
					// A Macintosh version string sets ShouldSwap, whatever text it holds.
					case NameId.VERSION:
						fShouldSwap = true;
						break;
			
					// FAMILY and PREF_FAMILY only fill an empty family name. POSTSCRIPT_NAME
					// always overwrites it, so a PostScript name wins in whichever order the
					// records appear.
					case NameId.FAMILY:
						//Notes:
						//OnCourseTR.ttf: NAME(1) says foo-courseregular, and this crashes with "Parameter is not valid".
						//Does not set the name.  Luckily, Family is also specified.
						if (fFamilyName.Length == 0)
							fFamilyName = name;
						break;

					case NameId.STYLE:
						//OnCourseTR.ttf specifies 'Book' which might upset apple
						if (fStyle.Length == 0)
							fStyle = name;
						break;

					// If there are several full-name records, the last one wins.
					case NameId.FULL_NAME:
						fFullName = name;
						break;
			
					case NameId.POSTSCRIPT_NAME:
						//Notes: 
						//	Subset Fonts (that end in a result of "{5-carachter random alphabetical string)+"}-{basefont name without spacres}")
						//	LucidaSansUnicode, does not have a NAME(1), but does have a NAME(6): "LucidaSansUnicode"
						//	PostScript style compound Family-style font naming conventions:
						//	* CCCCCC+family-style (indicates a subset font)
						//	* family-style
						//	* family_style
						//	* family,style
						//	* family-style,

						//find where string changes from family to style
						int li = 0;
						// For example, "ABCDEF+TimesNewRoman-Bold": the '+' is at index 6, so li
						// is 7. There is no comma or space, and "-bold" passes the prefix test.
						// This gives the family "TimesNewRoman" and the style "-Bold".
						int idx  = name.IndexOf('+');
						if (idx > -1)
							li = idx+1;
						//look for transitions in the following order
						idx = name.IndexOf(',',li);
						if (idx == -1) 
							idx = name.IndexOf(' ', li); //not sure about names with a space before a cap
						if (idx == -1)
						{
							idx = name.IndexOf('-',li);
							if (idx >= 0)
							{
								//Example Anolis Elan ITC-Book: but Love-Ya is the family, not a subrange
								//TimesNewRoman-Bold, TimesNewRoman-Italic, TimesNewRoman-BoldItalic
								string style2 = name.Substring(idx);
								style2 = style2.ToLower(CultureInfo.InvariantCulture);
								// A dash followed by anything else is treated as part of the
								// family. For example, "Love-Ya" keeps the whole name as the
								// family and leaves the style empty.
								if (!style2.StartsWith("-reg") 
									&& !style2.StartsWith("-bol")
									&& !style2.StartsWith("-ita")
									&& !style2.StartsWith("-und")) 
									idx=-1;
							}
						}
						//no break characters, assume family is entire thing
						if (idx == -1)
							idx = name.Length;

						fFamilyName = name.Substring(li,idx-li);
						// The style keeps its separator, such as "-Bold" or ",Italic". The style
						// mask below only looks for substrings, so this does not matter there.
						fStyle = name.Substring(idx);
						break;

					case NameId.PREF_FAMILY:
						if (fFamilyName.Length == 0)
							fFamilyName = name;
						break;

					case NameId.PREF_STYLE:
						if (fStyle.Length == 0)
							fStyle = name;
						break;

					case NameId.STYLE_ID:
						break;
				}//select Name ID
			}//foreach name record

			//compute style mask if not given by table :(
			fStyleMask = FontStyle.Regular;
			// The mask is rebuilt from substrings after all records are read. For example,
			// "-BoldItalic" gives Bold | Italic. A font with no Macintosh style name stays
			// Regular.
			string styleOut = fStyle.ToLower(CultureInfo.InvariantCulture);
			if (styleOut.IndexOf("bold")>=0)		fStyleMask |= FontStyle.Bold;
			if (styleOut.IndexOf("italic")>=0)		fStyleMask |= FontStyle.Italic;
			if (styleOut.IndexOf("under")>=0)		fStyleMask |= FontStyle.Underline;
			if (styleOut.IndexOf("strike")>=0)		fStyleMask |= FontStyle.Strikeout;

			//trim hypens and blanks from base name
			fFamilyName = EmfImage.StripChars(fFamilyName,new char[] {' ','-'});

			// Puts the stream back at the next directory record.
			stream.Seek(pos,SeekOrigin.Begin);
		}

		/// <summary>
		/// Read OS/2 table for Average Char Width
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="tableOffset"></param>
		private void ReadOS2Table(Stream stream, long tableOffset)
		{
			// Saves the position so Load's loop can continue from its next directory record.
			long pos = stream.Position;
			stream.Seek(tableOffset,SeekOrigin.Begin);

			TTF_OS2_TABLE os2Table = new TTF_OS2_TABLE();
			os2Table = (TTF_OS2_TABLE) EmfImage.RawDeserialize(stream,os2Table.GetType());

			os2Table.wAvgCharWidth    = Swap(os2Table.wAvgCharWidth);
			// Stored in the font's own design units, without any scaling.
			fAvgCharWidth = os2Table.wAvgCharWidth;

			stream.Seek(pos,SeekOrigin.Begin);
		}

		/// <summary>
		/// Return the naming conventions of the font
		/// </summary>
		public string FamilyName
		{
			get {return fFamilyName;}
		}

		/// <summary>
		/// Return the current style
		/// </summary>
		public string Style
		{
			get {return fStyle;}
		}

		/// <summary>
		/// Full Name is Family Name and Style
		/// </summary>
		public string FullName
		{
			get {return fFullName;}
		}

		public string Description
		{
			get { return fDescription; }
		}

		public FontStyle StyleMask
		{
			get { return fStyleMask; }
		}

		/// <summary>
		/// Returns Average Character Width of font
		/// </summary>
		public int AverageCharWidth
		{
			get {return fAvgCharWidth;}
		}

		public bool ShouldSwap
		{
			get {return fShouldSwap;}
		}

		/// <summary>
		/// Checks the parser against a sample font file
		/// </summary>
		/// <param name="failCount"></param>
		public static void UnitTest(ref int failCount)
		{
			// Reads "ztr66.tmp" from the current directory. Each failed check adds one to
			// failCount, so the assert fires because failCount can no longer be zero.
			TrueTypeFont ttf = new TrueTypeFont("ztr66.tmp");
			if (ttf.AverageCharWidth != 478)
				Debug.Assert(++failCount==0);
			if (ttf.Description.Length != 0)
				Debug.Assert(++failCount==0);
			if (!ttf.FamilyName.Equals("TimesNewRoman"))
				Debug.Assert(++failCount==0);
			if (!ttf.FullName.Equals("ZTR66.tmp"))
				Debug.Assert(++failCount==0);
			if (!ttf.ShouldSwap)
				Debug.Assert(++failCount==0);
			if (!ttf.Style.EndsWith("Bold"))
				Debug.Assert(++failCount==0);
			if (ttf.StyleMask != FontStyle.Bold)
				Debug.Assert(++failCount==0);
			// Checks the 32-bit swap on a known value.
			if (ttf.Swap(0x12345678) != 0x78563412)
				Debug.Assert(++failCount==0);
		}
	}//TrueTypeFont
}
