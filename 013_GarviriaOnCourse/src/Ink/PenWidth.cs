/*
 * Maps pen heights to display details: nine named heights, each with a resource name, a list index
 * from 0 to 8 and a menu size, can be looked up by height or by index. Any value not in the table
 * returns one shared fallback entry with height 0.
 */
using System.Collections;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Summary description for PenWidth.
	/// </summary>
	public sealed class PenWidth
	{
		public const int ExtraFine = 10;
		public const int VeryFine = 20;
		public const int Fine = 30;
		public const int Medium = 50;
		public const int Marker1 = 100;
		public const int Marker2 = 200;
		public const int Marker3 = 350;
		public const int Marker8 = 800;
		public const int Marker10 = 1050;

		private static Hashtable fLookup;
		private static PenSizeInformation[] fInfos;
		private static PenSizeInformation fUnknown;
	
		private PenWidth()
		{
		}
	
		static PenWidth()
		{
			fLookup = new Hashtable();

			// Each Index equals its array position, so GetInfoByIndex(i) returns the entry whose
			// Index is i.
			fInfos = new PenSizeInformation[] {
				 new PenSizeInformation( PenWidth.ExtraFine, Garviria.OnCourse.Properties.Resources.ExtraFine, 0, 1 )
				,new PenSizeInformation( PenWidth.VeryFine, Garviria.OnCourse.Properties.Resources.VeryFine, 1, 1 )
				,new PenSizeInformation( PenWidth.Fine, Garviria.OnCourse.Properties.Resources.Fine, 2, 2 )
				,new PenSizeInformation( PenWidth.Medium, Garviria.OnCourse.Properties.Resources.Medium, 3, 3 )
				,new PenSizeInformation( PenWidth.Marker1, Garviria.OnCourse.Properties.Resources.Marker1, 4, 4 )
				,new PenSizeInformation( PenWidth.Marker2, Garviria.OnCourse.Properties.Resources.Marker2, 5, 6 )
				,new PenSizeInformation( PenWidth.Marker3, Garviria.OnCourse.Properties.Resources.Marker3, 6, 8 )
				,new PenSizeInformation( PenWidth.Marker8, Garviria.OnCourse.Properties.Resources.Marker8, 7, 11 )
				,new PenSizeInformation( PenWidth.Marker10, Garviria.OnCourse.Properties.Resources.Marker10, 8, 14 )
			};
		
			// The fallback takes Medium's index 3 and menu size 3, so an unknown width is shown
			// like Medium.
			fUnknown = new PenSizeInformation( 0, Garviria.OnCourse.Properties.Resources.Unknown, 3, 3 );
		
			foreach( PenSizeInformation info in fInfos )
			{
				fLookup.Add( info.Height, info );
			}
		}
	
		public static PenSizeInformation GetInfoByHeight( int height )
		{
			// Hashtable returns null for a missing key, so a height such as 40 gives null here and
			// falls through to the fallback.
			PenSizeInformation info = fLookup[height] as PenSizeInformation;

			if ( info != null )
			{
				return info;
			}

			return fUnknown;
		}

		/// <summary>
		/// Accepts 0 to 8; GetInfoByIndex(9) or any negative index returns the fallback.
		/// </summary>
		public static PenSizeInformation GetInfoByIndex( int index )
		{
		
			if ( index >= 0 && index < fInfos.Length )
			{
				return fInfos[index];
			}
		
			return fUnknown;
		}
	}
}
