/*
 * Moves and resizes the selected elements and ink on each selected page as one undoable step, and
 * reverses it. Do records, for each selection page, the page, its strokes (kept as ids), its
 * elements and the old and new bounding rectangles, then applies the change through Redo. Both
 * directions map each element box and each page's combined stroke box from one rectangle onto the
 * other: shift by the rectangles' offset, then scale about the target rectangle's corner. Each
 * item is invalidated before and after it changes so both areas repaint. fMoveInfos is filled only
 * by Do, so Undo and Redo must not run before it.
 */
using System.Collections;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class MoveElements:EditOperation
	{
		private Scribble fScribble;
		private ElementSelection fSelection;
		/// <summary>
		/// One entry per selection page, in the same order as the rectangle arrays given to Do.
		/// </summary>
		private MoveElementInfo[] fMoveInfos;

		public MoveElements(Scribble scribble):base(scribble) { fScribble=scribble; }

		public override Selection Undo (Selection selection)
		{
			return ScaleToOld();
		}

		public override Selection Redo (Selection selection)
		{
			return ScaleToNew();
		}

		/// <summary>
		/// The selection must be an ElementSelection, and both rectangle arrays are indexed by
		/// selection page, so each needs at least fSelection.Count entries.
		/// </summary>
		public Selection Do (Selection selection, System.Drawing.Rectangle[] oldRectangles, System.Drawing.Rectangle[] newRectangles)
		{
			fSelection=selection as ElementSelection;
			ArrayList moveInfos=new ArrayList();
			for(int i=0; i<fSelection.Count; ++i)
			{
				ElementSelectionPage selectionPage=fSelection[i];
				MoveElementInfo moveInfo=new MoveElementInfo(selectionPage.Page, selectionPage.GetStrokes(), selectionPage.ToArray(), oldRectangles[i], newRectangles[i]);
				moveInfos.Add(moveInfo);
			}
			fMoveInfos=moveInfos.ToArray(typeof(MoveElementInfo)) as MoveElementInfo[];
			// The first application goes through Redo, so it follows the same path as every later
			// redo.
			return Redo(selection);
		}

		/// <summary>
		/// Inverse of ScaleToNew: maps every box from NewRectangle back onto OldRectangle, scaling
		/// about OldRectangle's corner.
		/// </summary>
		private Selection ScaleToOld()
		{
			foreach(MoveElementInfo moveInfo in fMoveInfos)
			{
				double scaleX=(double)moveInfo.OldRectangle.Width/(double)moveInfo.NewRectangle.Width;
				double scaleY=(double)moveInfo.OldRectangle.Height/(double)moveInfo.NewRectangle.Height;
				System.Drawing.Point scaleOrigin=new System.Drawing.Point(moveInfo.OldRectangle.X,moveInfo.OldRectangle.Y);

				foreach(ElementSelectionElement selectionElement in moveInfo.Elements)
				{
					System.Drawing.Rectangle rect;
					rect=selectionElement.Element.BoundingBox;
					rect.Offset(moveInfo.OldRectangle.X-moveInfo.NewRectangle.X, moveInfo.OldRectangle.Y-moveInfo.NewRectangle.Y);
					// Coordinates become relative to the target corner so that scaling keeps that
					// corner fixed.
					rect.Offset(-scaleOrigin.X, -scaleOrigin.Y);
					// The int casts truncate toward zero rather than round to the nearest unit.
					rect.Width=(int)(rect.Width*scaleX);
					rect.Height=(int)(rect.Height*scaleY);
					rect.X=(int)(rect.X*scaleX);
					rect.Y=(int)(rect.Y*scaleY);
					rect.Offset(scaleOrigin.X, scaleOrigin.Y);
					// Invalidating the adornment box both before and after the assignment clears
					// the old position and draws the new one.
					fScribble.InternalInvalidate(moveInfo.Page, selectionElement.Element.BoundingBoxWithAdornments);
					selectionElement.Element.BoundingBox=rect;
					fScribble.InternalInvalidate(moveInfo.Page, selectionElement.Element.BoundingBoxWithAdornments);
				}

				// Strokes are found again from their stored ids on every call, and all strokes of
				// the page are scaled as one group through their combined box, so their layout
				// relative to each other is kept.
				Microsoft.Ink.Strokes strokes=moveInfo.GetStrokes();
				if(strokes!=null && strokes.Count>0)
				{
					fScribble.InternalStrokesMoving(moveInfo.Page, strokes);
					System.Drawing.Rectangle rect;
					rect=strokes.GetBoundingBox();
					rect.Offset(moveInfo.OldRectangle.X-moveInfo.NewRectangle.X, moveInfo.OldRectangle.Y-moveInfo.NewRectangle.Y);
					rect.Offset(-scaleOrigin.X, -scaleOrigin.Y);
					rect.Width=(int)(rect.Width*scaleX);
					rect.Height=(int)(rect.Height*scaleY);
					rect.X=(int)(rect.X*scaleX);
					rect.Y=(int)(rect.Y*scaleY);
					rect.Offset(scaleOrigin.X, scaleOrigin.Y);
					fScribble.InternalInvalidate(moveInfo.Page, strokes.GetBoundingBox());
					strokes.ScaleToRectangle(rect);
					fScribble.InternalInvalidate(moveInfo.Page, strokes.GetBoundingBox());
					fScribble.InternalStrokesMoved(moveInfo.Page, strokes);
				}

				moveInfo.Page.UpdateSize();
			}
			// A single change notification covers all pages.
			fScribble.InternalChanged();
			return fSelection;
		}

		private Selection ScaleToNew()
		{
			foreach(MoveElementInfo moveInfo in fMoveInfos)
			{
				double scaleX=(double)moveInfo.NewRectangle.Width/(double)moveInfo.OldRectangle.Width;
				double scaleY=(double)moveInfo.NewRectangle.Height/(double)moveInfo.OldRectangle.Height;
				System.Drawing.Point scaleOrigin=new System.Drawing.Point(moveInfo.NewRectangle.X,moveInfo.NewRectangle.Y);

				foreach(ElementSelectionElement selectionElement in moveInfo.Elements)
				{
					System.Drawing.Rectangle rect;
					rect=selectionElement.Element.BoundingBox;
					rect.Offset(moveInfo.NewRectangle.X-moveInfo.OldRectangle.X, moveInfo.NewRectangle.Y-moveInfo.OldRectangle.Y);
					// Example: old (0,0,100,50), new (10,20,200,100) gives scale 2 and origin
					// (10,20); an element at (50,25,10,10) is shifted to (60,45), made relative as
					// (50,25), scaled to (100,50,20,20) and moved back to (110,70,20,20).
					rect.Offset(-scaleOrigin.X, -scaleOrigin.Y);
					rect.Width=(int)(rect.Width*scaleX);
					rect.Height=(int)(rect.Height*scaleY);
					rect.X=(int)(rect.X*scaleX);
					rect.Y=(int)(rect.Y*scaleY);
					rect.Offset(scaleOrigin.X, scaleOrigin.Y);
					fScribble.InternalInvalidate(moveInfo.Page, selectionElement.Element.BoundingBoxWithAdornments);
					selectionElement.Element.BoundingBox=rect;
					fScribble.InternalInvalidate(moveInfo.Page, selectionElement.Element.BoundingBoxWithAdornments);
				}

				Microsoft.Ink.Strokes strokes=moveInfo.GetStrokes();
				if(strokes!=null && strokes.Count>0)
				{
					fScribble.InternalStrokesMoving(moveInfo.Page, strokes);
					System.Drawing.Rectangle rect;
					rect=strokes.GetBoundingBox();
					rect.Offset(moveInfo.NewRectangle.X-moveInfo.OldRectangle.X, moveInfo.NewRectangle.Y-moveInfo.OldRectangle.Y);
					rect.Offset(-scaleOrigin.X, -scaleOrigin.Y);
					rect.Width=(int)(rect.Width*scaleX);
					rect.Height=(int)(rect.Height*scaleY);
					rect.X=(int)(rect.X*scaleX);
					rect.Y=(int)(rect.Y*scaleY);
					rect.Offset(scaleOrigin.X, scaleOrigin.Y);
					fScribble.InternalInvalidate(moveInfo.Page, strokes.GetBoundingBox());
					strokes.ScaleToRectangle(rect);
					fScribble.InternalInvalidate(moveInfo.Page, strokes.GetBoundingBox());
					fScribble.InternalStrokesMoved(moveInfo.Page, strokes);
				}
				
				moveInfo.Page.UpdateSize();
			}
			fScribble.InternalChanged();
			return fSelection;
		}
	}

	/// <summary>
	/// Holds what one page needs to replay a move; its strokes are stored as ids from the page's
	/// InkIds and turned back into Strokes by GetStrokes.
	/// </summary>
	internal class MoveElementInfo
	{
		private Page fPage;
		private StrokeIds fStrokeIds;
		private ElementSelectionElement[] fElements;
		private System.Drawing.Rectangle fOldRectangle;
		private System.Drawing.Rectangle fNewRectangle;

		public MoveElementInfo(Page page, Microsoft.Ink.Strokes strokes, ElementSelectionElement[] elements, System.Drawing.Rectangle oldRectangle, System.Drawing.Rectangle newRectangle)
		{
			fPage=page;
			fStrokeIds=fPage.InkIds.CreateStrokeIds(strokes);
			fElements=elements;
			fOldRectangle=oldRectangle;
			fNewRectangle=newRectangle;
		}

		public Page Page
		{
			get { return fPage; }
		}

		public bool AnyStrokes
		{
			get { return fStrokeIds.Count>0; }
		}

		public Microsoft.Ink.Strokes GetStrokes()
		{
			return fStrokeIds.GetStrokes();
		}

		public ElementSelectionElement[] Elements
		{
			get { return fElements; }
		}

		public System.Drawing.Rectangle OldRectangle
		{
			get { return fOldRectangle; }
		}

		public System.Drawing.Rectangle NewRectangle
		{
			get { return fNewRectangle; }
		}
	}
}
