/*
 * Pushes page elements down when one element grows taller, then repeats the same step for each
 * moved element so that moves ripple down the page. Do builds a band below the grown element's old
 * bottom, rounded up to the stationery line spacing. It collects the non-text elements that start
 * inside that band, moves them together with one MoveElements, and recursively cascades from each
 * moved element. Every move and nested cascade goes into one EditBatch, which Undo and Redo
 * replay. A shared list of handled elements keeps any element from being moved twice.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.Ink;
using System.Drawing;
using System.Windows.Forms;
using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	/// <summary>
	/// Moves the elements below a grown element down, cascading to the moved elements.
	/// </summary>
	internal class CascadeElements : EditOperation
	{
		private const int FUDGE_FACTOR = 952;

		private Scribble fScribble;
		private EditBatch fBatch;
		private ScribbleSelection fSelection;
		
		private struct Info
		{
			public Element Element; 
			public Rectangle OldRectangle;
			public Rectangle NewRectangle;
		}

		public CascadeElements(Scribble scribble) : base(scribble)
		{
			fScribble = scribble;
			fBatch = new EditBatch(scribble);
		}

		public override Selection Undo(Selection selection)
		{
			return fBatch.Undo(selection);
		}

		public override Selection Redo(Selection selection)
		{
			// The batch's result is discarded, and the selection captured by Do is returned
			// instead.
			fBatch.Redo(selection);
			return fSelection;
		}

		public Selection Do(Selection selection, Element changedElement, Rectangle oldRectangle, Rectangle newRectangle)
		{
			return Do(selection, changedElement, oldRectangle, newRectangle, new ArrayList());
		}

		/// <summary>
		/// changedElements is shared across the whole recursion and records every element already
		/// handled.
		/// </summary>
		private Selection Do(Selection selection, Element changedElement, Rectangle oldRectangle, Rectangle newRectangle, ArrayList changedElements)
		{
			// selection MUST be of type ScribbleSelection
			fSelection = selection as ScribbleSelection;
			
			// marker is DrawElement that changed
			// oldRectangle is the original marker.BoundingBox
			// newRectangle is the new marker.BoundingBox

			Debug.Assert(changedElement != null);
			Debug.Assert(fSelection.CursorPage.DrawElements.IndexOf(changedElement) != -1);

			Page page = fSelection.CursorPage;
			// Nothing moves unless the bottom edge grew, for example from 500 to 620. A shrink or
			// an unchanged bottom returns at once.
			if (oldRectangle.Bottom >= newRectangle.Bottom || page == null)
				return fSelection;

			ArrayList infos = new ArrayList();
			// The band runs from the old bottom to the new bottom and is at least 1904 wide. Its
			// height minus 2 is rounded up to the next multiple of the line spacing: old bottom
			// 500, new bottom 620 and spacing 50 give 118, then (118/50+1)*50 = 150.
			Rectangle band = newRectangle;
			band.Y = oldRectangle.Bottom;
			band.Height = newRectangle.Bottom - oldRectangle.Bottom;
			band.Width = Math.Max(band.Width, 1904);
			int lineSpaceBetween = page.Stationery.HorizontalLineSpaceBetween;
			int height = band.Height - 2;
			if (lineSpaceBetween != 0)
				height = ((height / lineSpaceBetween) + 1) * lineSpaceBetween;

			band.Height = Math.Max(height, band.Height);
		
			// generate a list of items to move
			foreach (DrawElement item in page.DrawElements)
			{
				// Chooses the grown element, plus every element that overlaps the band and whose
				// top is at or below the old top and above the new bottom. Text elements are never
				// chosen.
				if (band.IntersectsWith(item.BoundingBox)
					&& (item == changedElement 
					|| ((item.BoundingBox.Y >= oldRectangle.Bottom 
					|| item.BoundingBox.Y >= oldRectangle.Top && item.BoundingBox.Y < oldRectangle.Bottom)
					&& item.BoundingBox.Y < newRectangle.Bottom))
					&& !(item is TextElement))
				{
					infos.Add(item);
				}
			}

			int offset = band.Height;

			ArrayList finalList = new ArrayList();

			// record the old and new rectangles of each item
			foreach (DrawElement item in infos)
			{
				Info info = new Info();
				info.Element = item;
				info.OldRectangle = item.BoundingBox;
				info.NewRectangle = info.OldRectangle;
				if(info.Element != changedElement)
					info.NewRectangle.Offset(0, offset);
				finalList.Add(info);
			}
		
			// drop the changed item and items that have already been moved
			for(int i = 0; i < infos.Count;)
			{
				DrawElement item = (DrawElement)infos[i];
				bool contains = changedElements.Contains(item);

				// The grown element, and anything already moved earlier in the recursion, are
				// dropped. The rest are marked as moved.
				if(item == changedElement)
				{
					changedElements.Add(item);
					// don't move our new moved item
					infos.RemoveAt(i);
					finalList.RemoveAt(i);
				}
				else
				{
					if(contains)
					{
						// don't move the object cause its already been moved
						infos.RemoveAt(i);
						finalList.RemoveAt(i);
					}
					else
					{
						changedElements.Add(item);
						++i;
					}
				}
			}

			//
			// apply the transform all at once
			//
			if (infos.Count > 0)
			{
				// All remaining elements move as one: their union rectangle is mapped onto the
				// same rectangle shifted down by offset.
				Rectangle oldBounds = Rectangle.Empty;
				foreach (DrawElement item in infos)
				{
					oldBounds = oldBounds.IsEmpty ? item.BoundingBox : Rectangle.Union(item.BoundingBox, oldBounds);
				}

				Rectangle newBounds = oldBounds;
				newBounds.Offset(0, offset);

				MoveElements moveOperation = new MoveElements(fScribble);

				ElementSelection moveSelection = ElementSelection.CreateSelection(page, null, (DrawElement[])infos.ToArray(typeof(DrawElement)));
												
				moveOperation.Do(
					moveSelection, new Rectangle[] {oldBounds}, new Rectangle[]{newBounds});

				fBatch.PushBack(moveOperation);
			}

			// Call recursively on all our moved items to Move
			if (finalList.Count > 0)
			{
				// Each moved element is treated as having grown from its old rectangle to its new
				// one, so the elements beneath it are pushed in turn.
				foreach (Info info in finalList)
				{
					if(info.Element == changedElement)
						continue;

					CascadeElements redoOperation2 = new CascadeElements(fScribble);
					redoOperation2.Do(selection, info.Element, info.OldRectangle, info.NewRectangle, changedElements);
					fBatch.PushBack(redoOperation2);
				}
			}

			return fSelection;
		}
	}
}
