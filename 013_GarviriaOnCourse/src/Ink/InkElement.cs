/*
 * Base class for elements backed by ink strokes, declaring how subclasses report their strokes,
 * ids and bounds, and supplying static helpers that turn strokes into a base64 string and back.
 * The XML overloads wrap these helpers, writing and reading that string under the name ink.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Summary description for InkElement.
	/// </summary>
	public abstract class InkElement : Element
	{
		protected InkElement( object root, Rectangle boundingBox, Elements elements ) : base( root, boundingBox, elements )
		{
		}

		public abstract StrokeIds GetStrokeIds();
		public abstract Strokes GetStrokes();
		public abstract void UpdateBoundingBox();

		internal static string SaveInk( Strokes strokes, Rectangle box )
		{
			// Three attempts in total: a failure is retried after a 100 ms pause, and the third
			// failure is rethrown.
			int attempts = 3;
		
			while ( true )
			{
				try
				{
					using ( Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink() )
					{
				
					// Copying into a temporary Ink at box means only these strokes are serialized,
					// placed within that rectangle.
					ink.AddStrokesAtRectangle( strokes, box );
				
					byte[] bytes = ink.Save( PersistenceFormat.Base64InkSerializedFormat );

					// chop off the last byte, it's a NULL char in the stream and
					// we don't want it serialized
				
					string base64 = System.Text.Encoding.UTF8.GetString( bytes, 0, bytes.Length - 1 );
				
					return base64;
					}
				}
				catch( Exception )
				{
					if ( --attempts == 0 )
					{
						throw;
					}
				}
			
				Thread.Sleep( 100 );
			}
		}
	
		/// <summary>
		/// Loads the string into a temporary Ink, extracts it as a data object without using the
		/// system clipboard, then pastes it into the target ink at box's location and scales it to
		/// fill box.
		/// </summary>
		internal static Strokes LoadInk( string base64, Microsoft.Ink.Ink ink, Rectangle box )
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes( base64 );
		
			int attempts = 3;
		
			while ( true )
			{
				try
				{
					using ( Microsoft.Ink.Ink inkTmp = new Microsoft.Ink.Ink() )
					{
				
					inkTmp.Load( bytes );
				
					System.Windows.Forms.IDataObject data = inkTmp.ClipboardCopy( InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly );
				
					Strokes strokes = ink.ClipboardPaste( box.Location, data );

					strokes.ScaleToRectangle( box );
					return strokes;
					}
				}
				catch( Exception e )
				{
					// After three failed attempts, with no pause between them, the error goes to
					// debug output and an empty stroke collection from the target ink is returned
					// instead of throwing.
					if ( --attempts == 0 )
					{
						Debug.WriteLine( String.Format( CultureInfo.InvariantCulture, "Error loading ink from base64: {0}.", e.Message ) );
						return ink.CreateStrokes();
					}
				}
			}
		}
	
		public static void SaveInk( System.Xml.XmlWriter xml, Strokes strokes, Rectangle box )
		{
			string base64 = SaveInk( strokes, box);
		
			// Write the base64 string and split it apart if it's too large
			Element.WriteLongString( xml, "ink", base64 );
		}
	
		public static Strokes LoadInk( System.Xml.XmlReader xml, Microsoft.Ink.Ink ink, Rectangle box )
		{
			string base64 = Element.ReadLongString( xml, "ink" );
		
			return LoadInk( base64, ink, box );
		}
	}
}
