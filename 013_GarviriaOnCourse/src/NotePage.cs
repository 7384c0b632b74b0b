/*
 * Defines UriEventArgs, which carries a single Uri. Also defines I18N, which keeps one
 * process-wide culture, applies it to the calling thread, and finds resources for it. A resource
 * lookup first tries files in culture-named folders beside the assembly, walking from specific to
 * neutral culture. It falls back to the resource embedded in the assembly.
 */
#region Using Directives and License

using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Garviria.Win32;
using Garviria.OnCourse.Ink;

using mshtml;

#endregion

namespace Garviria.OnCourse
{
	#region UriEventArgs

	public class UriEventArgs : EventArgs
	{
		public UriEventArgs( Uri uri )
		{
			fUri = uri;
		}

		public Uri Uri
		{
			get { return fUri; }
		}

		private Uri fUri;
	}
	#endregion


    public static class I18N
    {
        #region Construction

        /// <summary>
        /// Starts as the culture of whichever thread first touches I18N, until Culture is set.
        /// </summary>
        static CultureInfo sCulture = Thread.CurrentThread.CurrentCulture;

        public static CultureInfo Culture
        {
            get { return sCulture; }
            set { sCulture = value; }
        }

        #endregion

        #region Set Thread Culture

        /// <summary>
        /// Affects only the calling thread, so each thread that needs the culture must call it.
        /// </summary>
        public static void SetThreadCulture()
        {
            Thread.CurrentThread.CurrentCulture = sCulture;
            Thread.CurrentThread.CurrentUICulture = sCulture;
        }

        #endregion

		#region GetLocalizedResourceStream

		public static Stream GetLocalizedResourceStream( string name, System.Reflection.Assembly assembly )
		{
			// For sCulture "fr-CA" this checks <assembly dir>/fr-CA/name, then <assembly
			// dir>/fr/name. It stops before the invariant culture. The caller owns and must close
			// the stream it gets.
			for( CultureInfo culture = sCulture; culture != null && !CultureInfo.InvariantCulture.Equals( culture ); culture = culture.Parent )
			{
				string translatedResourcePath = Path.Combine( Path.GetDirectoryName( assembly.Location ), culture.ToString() );
				translatedResourcePath = Path.Combine( translatedResourcePath, name );
				if( File.Exists( translatedResourcePath ) )
					return new FileStream( translatedResourcePath, FileMode.Open, FileAccess.Read, FileShare.Read );
			}
			// Returns null when the assembly has no embedded resource by that name.
			return assembly.GetManifestResourceStream( name );
		}

		#endregion

		#region GetLocalizedImage

		public static Image GetLocalizedImage( string name, System.Reflection.Assembly assembly )
		{
			Stream s = GetLocalizedResourceStream( name, assembly );
			if( s == null )
				return null;
			// The stream stays open here, as Image.FromStream needs it for the image's lifetime.
			return Image.FromStream( s );
		}

		#endregion

		#region LocalizeControl

		/// <summary>
		/// Localizing a control currently means only assigning its hot keys.
		/// </summary>
		public static void LocalizeControl( System.Windows.Forms.Control control )
        {
            HotKeyAssignment.AssignHotKeys( control );
        }

        #endregion

	}
}
