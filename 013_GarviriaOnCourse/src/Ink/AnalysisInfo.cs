/*
 * Builds a separate copy of a page's handwriting for the recognizer and keeps the links needed to
 * trace results back to the page. StrokeInfo captures one stroke's id, its StrokeId from InkIds,
 * its points and a clone of its drawing attributes. AnalysisInfo creates a new Ink object and
 * copies into it every page stroke that is not part of a group element. It keeps two tables: page
 * stroke id to copy stroke, and copy stroke id to StrokeId. Strokes must be added through
 * AddAnalysisStrokeInfo before they can be removed or mapped back.
 */
using System.Collections;
using System.Drawing;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{
	internal class StrokeInfo
	{
		private int             fId;
		private StrokeId        fStrokeId;
		private Point[]         fPoints;
		private DrawingAttributes fDrawingAttributes;
		private bool            fHighlighter;

		public StrokeInfo(
			InkIds inkIds,
			Stroke stroke
			)
		{
			fId                = stroke.Id;
			fStrokeId          = inkIds.GetStrokeId( fId );
			fPoints            = stroke.GetPoints();
			// The attributes are cloned so the copy keeps its own settings even if the source
			// stroke's attributes change later.
			fDrawingAttributes = stroke.DrawingAttributes.Clone();
			// Strokes drawn with MaskPen count as highlighter strokes; the same test splits
			// strokes in FilterStrokeInfo and CreateAnalysisStrokes.
			fHighlighter       = ( fDrawingAttributes.RasterOperation == RasterOperation.MaskPen );
		}

		public int Id
		{
			get
			{
				return fId;
			}
		}
		
		public StrokeId StrokeId
		{
			get
			{
				return fStrokeId;
			}		
		}
		
		public Point[] Points
		{
			get
			{
				return fPoints;
			}
		}
		
		public DrawingAttributes DrawingAttributes
		{
			get
			{
				return fDrawingAttributes;
			}
		}
		
		public bool Highlighter
		{
			get
			{
				return fHighlighter;
			}
		}
	}


	internal class AnalysisInfo
	{
		private Page                  fPage;
		private InkIds                fInkIds;
		private Microsoft.Ink.Ink     fAnalysisInk;
		private Hashtable             fInkToAnalysisMap;
		private Hashtable             fAnalysisToInkMap;
		private RecognizerContext     fContext;

		public AnalysisInfo(
			Page   page,
			InkIds inkIds
			)
		{
			fPage = page;
			fInkIds = inkIds;
			fAnalysisInk = new Microsoft.Ink.Ink();
			fInkToAnalysisMap = new Hashtable();
			fAnalysisToInkMap = new Hashtable();
			fContext = page.Document.RecognizerContext;
			
			
			// Strokes returned by each group element's GetStrokes(true) are taken out of the
			// working collection, so grouped ink never reaches the analysis copy.
			Strokes strokes = inkIds.Ink.Strokes;
			foreach ( DrawElement element in page.DrawElements )
				if ( element is GroupElement )
					strokes.Remove( (element as GroupElement).GetStrokes( true ) );
			
			StrokeInfo[] info = StrokeInfoFromInkStrokes( strokes );

			AddAnalysisStrokeInfo( info );
		}

		public Page Page
		{
			get
			{
				return fPage;
			}
		}
		
		public InkIds InkIds
		{
			get
			{
				return fInkIds;
			}
		}

		public RecognizerContext Context
		{
			get
			{
				return fContext;
			}
		}

		public StrokeInfo[] StrokeInfoFromInkStrokes(
			Strokes strokes
			)
		{
			StrokeInfo[] info = new StrokeInfo[ strokes.Count ];
			
			for ( int i = 0; i < strokes.Count; i++ )
				info[i] = new StrokeInfo( fInkIds, strokes[i] );
				
			return info;
		}
		
		public StrokeInfo[] FilterStrokeInfo(
			StrokeInfo[] info,
			bool         highlighter
			)
		{
			ArrayList list = new ArrayList();
			
			// Keeps strokes whose highlighter flag matches the argument: with three pen strokes
			// and one highlighter stroke, true returns one and false returns three.
			foreach ( StrokeInfo i in info )
				if ( ( highlighter && i.Highlighter ) ||
					 ( !highlighter && !i.Highlighter ) )
					list.Add( i );
					
			return list.ToArray( typeof(StrokeInfo) ) as StrokeInfo[];
		}
		
		public Strokes CreateAnalysisStrokes(
			bool highlighter
			)
		{
			Strokes strokes = fAnalysisInk.CreateStrokes();
			
			foreach ( Stroke s in fAnalysisInk.Strokes )
				if ( ( highlighter && s.DrawingAttributes.RasterOperation == RasterOperation.MaskPen ) ||
					 ( !highlighter && s.DrawingAttributes.RasterOperation != RasterOperation.MaskPen ) )
					strokes.Add( s );
			
			return strokes;
		}

		public Strokes AddAnalysisStrokeInfo(
			StrokeInfo[] info
			)
		{
			Strokes strokes = fAnalysisInk.CreateStrokes();
			
			for ( int i = 0; i < info.Length; i++ )
			{
				Stroke stroke = fAnalysisInk.CreateStroke( info[i].Points );
				stroke.DrawingAttributes = info[i].DrawingAttributes;
				strokes.Add( stroke );
				// Hashtable.Add throws on a duplicate key, so adding the same page stroke twice
				// fails partway through the loop, with the earlier strokes already added.
				fInkToAnalysisMap.Add( info[i].Id, stroke );
				fAnalysisToInkMap.Add( stroke.Id, info[i].StrokeId );
			}
			
			return strokes;
		}

		public Strokes RemoveAnalysisStrokeInfo(
			StrokeInfo[] info
			)
		{
			Strokes strokes = fAnalysisInk.CreateStrokes();
			
			for ( int i = 0; i < info.Length; i++ )
			{
				Stroke stroke = fInkToAnalysisMap[ info[i].Id ] as Stroke;
				strokes.Add( stroke );
				fInkToAnalysisMap.Remove( info[i].Id );
				// Both table entries are dropped using stroke.Id while the stroke still belongs to
				// the analysis ink, before DeleteStroke removes it.
				fAnalysisToInkMap.Remove( stroke.Id );
				fAnalysisInk.DeleteStroke( stroke );
			}
			
			return strokes;
		}

		public StrokeIds StrokeIdsFromAnalysisStrokes(
			Strokes strokes
			)
		{
			StrokeIds strokeIds = fInkIds.CreateStrokeIds();
			
			foreach ( Stroke stroke in strokes )
				strokeIds.Add( fAnalysisToInkMap[ stroke.Id ] as StrokeId );
			
			return strokeIds;
		}
	}
}
