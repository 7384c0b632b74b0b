/*
 * Maps highlighter heights to display details: five named heights, each with a resource name, a
 * list index and a menu size, can be looked up by height or by index. Any lookup outside the table
 * returns one shared fallback entry with height 0.
 */
using System.Collections;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Summary description for HighlighterWidth.
	/// </summary>
	public sealed class HighlighterWidth
	{
		public const int ExtraThin = 200;
		public const int Thin = 350;
		public const int Medium = 500;
		public const int Thick = 800;
		public const int ExtraThick = 1050;

		private static Hashtable fLookup;
		private static PenSizeInformation[] fInfos;
		private static PenSizeInformation fUnknown;

		private HighlighterWidth()
		{
		}
	
		/// <summary>
		/// Fills the array and the height table once before first use; Hashtable.Add throws on a
		/// repeated height, so each entry needs a distinct height.
		/// </summary>
		static HighlighterWidth()
		{
			fLookup = new Hashtable();
			
			fInfos = new PenSizeInformation[] {
				 new PenSizeInformation( HighlighterWidth.ExtraThin, Garviria.OnCourse.Properties.Resources.ExtraThin, 0, 4 )
				,new PenSizeInformation( HighlighterWidth.Thin, Garviria.OnCourse.Properties.Resources.Thin, 1, 6 )
				,new PenSizeInformation( HighlighterWidth.Medium, Garviria.OnCourse.Properties.Resources.Medium, 2, 8 )
				,new PenSizeInformation( HighlighterWidth.Thick, Garviria.OnCourse.Properties.Resources.Thick, 3, 11 )
				,new PenSizeInformation( HighlighterWidth.ExtraThick, Garviria.OnCourse.Properties.Resources.ExtraThick, 4, 14 )
			};

			// The fallback borrows Medium's index 2 and menu size 8, so an unknown height is shown
			// like Medium.
			fUnknown = new PenSizeInformation( 0, Garviria.OnCourse.Properties.Resources.Unknown, 2, 8 );
		
			foreach( PenSizeInformation info in fInfos )
			{
				fLookup.Add( info.Height, info );
			}
		}
	
		/// <summary>
		/// Exact match only: 500 returns the Medium entry, while 600 returns the fallback.
		/// </summary>
		public static PenSizeInformation GetInfoByHeight( int height )
		{
			PenSizeInformation info = fLookup[height] as PenSizeInformation;

			if ( info != null )
			{
				return info;
			}

			return fUnknown;
		}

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
