/*
 * Moves or resizes the selected strokes of a Doodle: the strokes inside the old selection box are
 * mapped onto the new box, and undo maps them back. Equal sizes make a move, different sizes a
 * resize. The strokes are kept by their ids, so the operation finds them again after other edits.
 */
using System.Drawing;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class MoveStrokes : EditOperation
	{
		private Selection fSelection;
		private StrokeIds fStrokeIds;
		private Rectangle fOldRectangle;
		private Rectangle fNewRectangle;

		public MoveStrokes(Doodle doodle) : base(doodle) { }

		public Selection Do(Selection selection, Rectangle oldRectangle, Rectangle newRectangle)
		{
			fSelection = selection;
			Strokes strokes = Doodle.InternalGetSelectionStrokes(selection);
			fStrokeIds = Doodle.InkIds.CreateStrokeIds(strokes != null ? strokes : Doodle.Ink.CreateStrokes());
			fOldRectangle = oldRectangle;
			fNewRectangle = newRectangle;
			return Redo(selection);
		}

		public override Selection Undo(Selection selection)
		{
			Map(fNewRectangle, fOldRectangle);
			return fSelection;
		}

		public override Selection Redo(Selection selection)
		{
			Map(fOldRectangle, fNewRectangle);
			return fSelection;
		}

		/// <summary>Places the strokes' box where it would be if from were moved and scaled onto to.</summary>
		private void Map(Rectangle from, Rectangle to)
		{
			Strokes strokes = fStrokeIds.GetStrokes();
			if (strokes.Count == 0 || from.Width == 0 || from.Height == 0)
			{
				return;
			}
			double scaleX = (double)to.Width / from.Width;
			double scaleY = (double)to.Height / from.Height;
			Rectangle box = strokes.GetBoundingBox();
			Rectangle target = new Rectangle(
				to.X + (int)((box.X - from.X) * scaleX),
				to.Y + (int)((box.Y - from.Y) * scaleY),
				(int)(box.Width * scaleX),
				(int)(box.Height * scaleY));
			Doodle.InternalStrokesMoving(strokes);
			Doodle.InternalInvalidate(box);
			strokes.ScaleToRectangle(target);
			Doodle.InternalInvalidate(strokes.GetBoundingBox());
			Doodle.InternalStrokesMoved(strokes);
			Doodle.InternalChanged();
		}
	}
}
