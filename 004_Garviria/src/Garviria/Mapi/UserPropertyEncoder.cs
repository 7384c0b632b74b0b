/*
 * Converts between a byte array of user property definitions and an in-memory list of records kept
 * sorted by name. Load parses the array, rejecting unexpected signatures or nonzero filler, and
 * sorts the records. Add inserts a record for a qualifying field at its sorted position and skips
 * names already present. Save writes the list back in the same layout Load reads. Load clears the
 * Dirty flag and only a successful Add sets it, so callers can tell whether Save is needed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Garviria.Data;

namespace Garviria.Mapi
{
	/// <summary>
	/// UserPropertyEncoder manages a PidLidPropertyDefinitionStream attachment to an MSG 
	/// file, which contains properties that are available only to the data recipient, but 
	/// are not part of the core email message format.  These user-defined properties may 
	/// be included in messages passed through Outlook, but Outlook does not have the DASL 
	/// to include them when it merges recipients into data merges.
	/// </summary>
   /// <remarks>
   /// See http://msdn.microsoft.com/en-us/library/ee160687.aspx
   /// 
   /// Much of this information appears to have been taken from an older document:
   /// http://msdn.microsoft.com/en-us/library/cc765917.aspx
	/// </remarks>
	class UserPropertyEncoder
	{
		/// <summary>
		/// This class represents Section 2.4.1 of the PidLidPropertyDefinitionStream format,
		/// which describes an individual user property.
		/// </summary>
		/// <remarks>
		/// The other property in the base spec, sPropertyGuid (2.4.1.2), isn't a field in 
		/// this structure, because all user IDs must use the same GUID, which we define in 
		/// the sUserPropertyNamespace element, and which this class uses implicitly.
		/// </remarks>
		class UserPropertyRecord : IComparable<UserPropertyRecord>
		{
			/// <summary>
			/// Property type as stored; Add narrows some incoming types before storing them here.
			/// </summary>
			public ushort fMapiType;
			/// <summary>
			/// Name as Unicode chars, written with a 16-bit character count.
			/// </summary>
			public char[] fNameA;
			/// <summary>
			/// Name as bytes in the system default encoding, written with a single-byte length.
			/// </summary>
			public byte[] fNameB;
			public uint fOtherType;
			/// <summary>
			/// Sort key and last name written; Load falls back to a copy of fNameA when the stream
			/// holds no bytes for it.
			/// </summary>
			public string fNameC;

			public UserPropertyRecord( ushort mapiType, char[] nameA, byte[] nameB, uint otherType, string nameC )
			{
				fMapiType = mapiType;
				fNameA = nameA;
				fNameB = nameB;
				fOtherType = otherType;
				fNameC = nameC;
			}

			#region IComparable<UserPropertyRecord> Members

			/// <summary>
			/// Compares only fNameC, ordinally, so Sort and BinarySearch treat two records with
			/// equal fNameC as the same whatever their other fields hold; a null fNameC sorts
			/// before any string.
			/// </summary>
			public int CompareTo( UserPropertyRecord other )
			{
				return string.CompareOrdinal( fNameC, other.fNameC );
			}

			#endregion 
		}

		/// <summary>
		/// The GUID value that the fPropertyGuid field must have (2.4.1.2).
		/// </summary>
		/// <remarks>
		/// It has hex value 0x 00062003 0000 0000 C000 000000000046.
		/// </remarks>
		static ValueType sUserPropertyNamespace = new Guid( 0x62003, 0x0000, 0x0000, new byte[] 
		{ 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } );


		/// <summary>
		/// Kept sorted by fNameC after Load and Add, which the BinarySearch in Add depends on.
		/// </summary>
		private List<UserPropertyRecord> fRecords;
		private bool							fDirty;

		public UserPropertyEncoder() { fRecords = new List<UserPropertyRecord>(); fDirty = false; }
		
		/// <summary>
		/// Replaces the current records with those parsed from the array, and a null array leaves
		/// the list empty. A bad signature or nonzero filler throws ArgumentException, and short
		/// input throws from the reader. In both cases the records parsed before the failure stay
		/// in the list.
		/// </summary>
		public void Load( byte[] userPropertyRec )
		{
			string nameC = null;
			char[] nameA = null;
			fRecords.Clear();
            if( userPropertyRec == null )
                return;
			// The Unicode encoding makes ReadChars consume two bytes per char, which the size
			// check on nameC relies on.
			using( MemoryStream strm = new MemoryStream( userPropertyRec ) )
			using( BinaryReader reader = new BinaryReader( strm, Encoding.Unicode ) )
			{
				ushort sig = reader.ReadUInt16();
				if( sig != 0x0103 )
					throw new ArgumentException( string.Format( "Unrecognized UserPropertyRecord signature: {0:X4}", sig ) );

				// A count of zero or less reads no records but still sorts and clears the dirty
				// flag.
				int count = reader.ReadInt32();
				for( int i=0; i < count; ++i )
				{
					uint userPropId = reader.ReadUInt32();
					if( userPropId != 0x45 )
						throw new ArgumentException( string.Format( "Unrecognized UserProperty signature: {0:X8}", userPropId ) );

					ushort mapiType = reader.ReadUInt16();

					uint sz = reader.ReadUInt32();
					if( sz != 0 )
						throw new ArgumentException( string.Format( "UserProperty expected zero at position A: {0:X8}", sz ) );

					// nameA is a Unicode string preceded by its character count
					ushort cchNameA = reader.ReadUInt16();
					nameA = reader.ReadChars( cchNameA );

					// nemeB is a ASCII string preceded by a byte-length
					byte cchNameB = reader.ReadByte();
					byte[] nameB = reader.ReadBytes( cchNameB );

					sz = reader.ReadUInt32();
					if( sz != 0 )
						throw new ArgumentException( string.Format( "UserProperty expected zero at position B: {0:X8}", sz ) );
        
					uint otherType = reader.ReadUInt32();

					// nameC is preceded by a UInt32 byte size; if that size is zero,
					// there are no further bytes representing it.
					uint sizeNameC = reader.ReadUInt32();
					nameC = null;
					if( sizeNameC == 0 )
						nameC = new string( nameA ); // <== Always use nameC if it is there, else use a copy of nameA
					else
					{
						byte cchNameC = reader.ReadByte();

						// sanity check - the declared # of bytes in the structure had
						// better be adequate to hold the name field we're about to
						// consume - its length, plus its length byte, expanded to the
						// assumed 2 bytes per char
						if( ((cchNameC * 2) + 1) > sizeNameC )
							throw new ArgumentException( "Unexpected data format at position C:" );

						// now I can read the name and subtract the proper number of bytes 
						// from the data remaining...
						uint readBytes = (uint)cchNameC*2 + 1; // the characters, plus the length byte

						nameC = new string( reader.ReadChars( cchNameC ) );

						// Example: cchNameC 3 gives readBytes 7; a sizeNameC of 9 leaves 2 bytes
						// to skip, while a sizeNameC of 7 skips nothing.
						if( sizeNameC > readBytes )
							reader.ReadBytes( (int)sizeNameC - (int)readBytes ); // skip the unexpected trailing bytes

						sz = reader.ReadUInt32();
						if( sz != 0 )
							throw new ArgumentException( string.Format( "UserProperty expected zero at position D: {0:X8}", sz ) );
					}

					fRecords.Add( new UserPropertyRecord( mapiType, nameA, nameB, otherType, nameC ) );
				}

				// Sorting after parsing keeps later BinarySearch calls in Add valid even if the
				// stored order differs. Sort is not stable, so records with equal fNameC may
				// change order.
				fRecords.Sort();
				// Freshly loaded records match their source, so nothing is pending to save.
				fDirty = false;
			}
		}

		/// <summary>
		/// Writes fields in the order Load reads them, so the output loads back to the same
		/// records. fNameC gets a size of two bytes per char plus one, so a 4-char name is written
		/// with size 9.
		/// </summary>
		public byte[] Save()
		{
			using( MemoryStream strm = new MemoryStream() )
			using( BinaryWriter writer = new BinaryWriter( strm, Encoding.Unicode ) )
			{
				writer.Write( (ushort)0x0103 );
				writer.Write( fRecords.Count );
				for( int i=0; i < fRecords.Count; ++i )
				{
					UserPropertyRecord rec = fRecords[i];
					writer.Write( (uint)0x45 );

					writer.Write( rec.fMapiType );

					writer.Write( (uint)0 );

					writer.Write( (ushort)rec.fNameA.Length );
					writer.Write( rec.fNameA );

					writer.Write( (byte)rec.fNameB.Length ); // Stored as a byte length only - not length + NULL
					writer.Write( rec.fNameB ); // fNameB has no NULL terminating it - just a byte length

					writer.Write( (uint)0 ); // the MSDN docs say this isn't here, but it is

					writer.Write( rec.fOtherType );

					// the fNameC field is always preceded by a 4 byte size: the
					// characters, plus the length byte.
					uint totalSize = (uint)(rec.fNameC.Length * 2 + 1);
					writer.Write( totalSize );
					writer.Write( (byte)rec.fNameC.Length );

					writer.Write( rec.fNameC.ToCharArray() );

					writer.Write( (uint)0 ); // no idea what this is
				}

				// Close flushes the writer before ToArray; a MemoryStream still returns its
				// contents after being closed.
				writer.Close();
				return strm.ToArray();
			}
		}

		/// <summary>
		/// Returns false for fields that are not user properties or whose fNameC is already
		/// present; otherwise inserts the record and marks the encoder dirty. Throws
		/// NotImplementedException when MapiTypeToOtherType has no entry for the narrowed type.
		/// </summary>
		public bool Add( FieldId fieldId )
		{
			if( !IsUserProperty( fieldId ) )
				return false;
         MapiNamedPropertyAttribute attr = fieldId.Attributes[typeof( MapiNamedPropertyAttribute )] as MapiNamedPropertyAttribute;

			// Some incoming types are narrowed before lookup; for example, 0x001F is stored as
			// 0x0008 and then maps to other type 0.
			ushort mapiType = attr.PropType;
			if( (mapiType == 0x001E) || (mapiType == 0x001F) )
				mapiType = 0x0008;
			if( mapiType == 0x0040 )
				mapiType = 0x0007;

			char[] nameA = attr.Name.ToCharArray();
			// Encoding.Default follows the machine's code page, so characters it lacks may be
			// replaced in nameB.
			byte[] nameB = Encoding.Default.GetBytes( attr.Name );
			uint otherType = MapiTypeToOtherType( mapiType );

			UserPropertyRecord newRec = new UserPropertyRecord( (ushort)mapiType, nameA, nameB, otherType, attr.Name );

			// With records A and C and a new record B, BinarySearch returns -2, whose complement 1
			// is the insertion point.
			int index = fRecords.BinarySearch( newRec );
			if( index >= 0 )
				return false; // already defined

			// binary search returns a negative integer with the bitwise complement of where its index would be 
			index = ~index;
			fRecords.Insert( index, newRec );
			fDirty = true;
			return true;
		}

		public bool Dirty { get { return fDirty; } }

		/// <summary>
		/// Determins if a fieldId is a user property by identifying it's attributes.
		/// </summary>
		/// <param name="fieldId"></param>
		/// <returns></returns>
		public static bool IsUserProperty( FieldId fieldId )
		{
         // The field needs the attribute, the namespace GUID above, a string name and a type other
         // than 0x0102. Equals on the boxed Guid compares by value.
         MapiNamedPropertyAttribute mapi = fieldId.Attributes[typeof( MapiNamedPropertyAttribute )] as MapiNamedPropertyAttribute;
			if( mapi == null )
				return false;
			if( !mapi.Namespace.Equals( sUserPropertyNamespace ) )
				return false;
			if( !mapi.IsName ) // named numeric properties don't seem supported
				return false;
			if( mapi.PropType == 0x0102 )
				return false;

			return true;
		}


		/// <summary>
		/// An empirically developed table that maps MAPI property types to the "other type" numbers needed to enable merging in the Outlook user interface.
		/// </summary>
		/// <param name="mapiType">Parameter is the fMapiType member of the user property records, not just any MAPI property type.</param>
		/// <returns></returns>
		static uint MapiTypeToOtherType( ushort mapiType )
		{
			// Any type not listed throws NotImplementedException, which propagates out of Add.
			switch( mapiType )
			{
			case 0x0005: return 1; 
			case 0x0007: return 5;
			case 0x0008:
			case 0x001E:
			case 0x001F:
				return 0;
			case 0x000B:
				return 4;
			}
			throw new NotImplementedException( string.Format( "Haven't yet found out the 'other type' value for Property Type {0:X4}", mapiType ) );
		}
	}
}
