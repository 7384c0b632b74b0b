/*
 * EditStrokes records one insert or delete of ink strokes so that it can be undone and redone.
 * Each public entry point sets fInsert and fSelect, takes stroke ids and saves a serialised copy
 * of the strokes through SaveStrokes. Undo and Redo then call InsertStrokes or DeleteStrokes,
 * choosing by the recorded direction. Deleted strokes are rebuilt from the serialised copy and
 * remapped to their old ids, so the same fStrokeIds finds them on the next swap. Copy and CanPaste
 * are static clipboard helpers that do not use any instance state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	// An EditOperation for inserting and deleting ink strokes
	internal class EditStrokes : EditOperation
	{
		/// <summary>
		/// fSelection is the selection returned after undoing an insert or after putting back a
		/// deletion. For Inserted and Deleting it is always empty.
		/// </summary>
		private Selection fSelection;
		/// <summary>
		/// fInsert is true when the recorded action added strokes, so Undo deletes and Redo
		/// re-inserts. fSelect decides whether re-inserted strokes become the returned selection.
		/// </summary>
		private bool fInsert;
		private bool fSelect;
		private StrokeIds fStrokeIds;
		private IDataObject fStrokeData;
		/// <summary>
		/// This is the bounding box of the strokes when they were saved. LoadStrokes scales the
		/// pasted copy back into it, which restores the original position and size.
		/// </summary>
		private Rectangle fStrokeRectangle;
		/// <summary>
		/// This shared Ink object holds no strokes. It is used only to ask whether clipboard data
		/// holds ink that can be pasted.
		/// </summary>
		private static Microsoft.Ink.Ink fCanPasteInk = new Microsoft.Ink.Ink();

		public EditStrokes(Doodle doodle) : base(doodle)
		{
		}

		//
		// Handlers for undoing or redoing batches of operations
		//
		public override Selection Undo(Selection selection)
		{
			if(fInsert)
				return DeleteStrokes();
			else
				return InsertStrokes();
		}

		public override Selection Redo(Selection selection)
		{
			if(fInsert)
				return InsertStrokes();
			else
				return DeleteStrokes();
		}

		//
		// Retain a stroke you have just inserted
		//
		public Selection Inserted(Stroke stroke)
		{
			// The stroke has already been added by the caller, so nothing is inserted here; the
			// call only takes the snapshot for a later undo. fSelect is false, so a redo returns
			// an empty selection.
			fInsert = true;
			fSelect = false;
			fSelection = Selection.CreateSelection();
			// create ids for this stroke
			fStrokeIds = Doodle.InkIds.CreateStrokeIds(stroke);

			// remember the paste data
			Strokes strokes = fStrokeIds.GetStrokes();
			SaveStrokes(strokes);

			// update other stuff
			Doodle.InternalChanged();
			return StrokeSelection.CreateSelection(Doodle.InkIds, strokes);
		}

		//
		// Remember a stroke you are going to delete
		//
		public Selection Deleting(Stroke stroke)
		{
			// This must be called while the stroke still exists, because the ids and the
			// serialised copy are taken from the live stroke.
			fInsert = false;
			fSelect = false;
			fSelection = Selection.CreateSelection();

			fStrokeIds = Doodle.InkIds.CreateStrokeIds(stroke);
			Strokes strokes = fStrokeIds.GetStrokes();
			SaveStrokes(strokes);

			// update other stuff
			Doodle.InternalChanged();
			return StrokeSelection.CreateSelection(Doodle.InkIds, strokes);
		}

		//
		// Perform a delete of strokes
		//
		public Selection Delete(Selection selection)
		{
			fInsert = false;
			fSelect = true;
			fSelection = selection;

			// remember what to delete
			Strokes strokes = (fSelection as StrokeSelection).GetStrokes();
			fStrokeIds = Doodle.InkIds.CreateStrokeIds(strokes);
			SaveStrokes(strokes);

			// perform the delete
			return DeleteStrokes();
		}

		//
		// Perform a paste of strokes
		//
		public Selection Paste(Selection selection, int x, int y, Rectangle rectangle, IDataObject data)
		{
			fInsert = true;
			fSelect = true;
			fSelection = selection;

			// inserting any old ink strokes
			Doodle.InternalStrokesAdding();

			// insert the strokes from the clipboard
			Strokes strokes = Doodle.Ink.ClipboardPaste(new Point(x, y), data);
			// Pasted ink is only ever shrunk to fit, never enlarged. For example, a 400x100 box
			// pasted into a 200x200 rectangle gives width ratio 0.5 and height ratio 1, so the
			// scale is 0.5 and the box becomes 200x50.
			Rectangle boundingBox = strokes.GetBoundingBox();
			float widthRatio = 1.0f;
			if(boundingBox.Width > rectangle.Width)
				widthRatio = (float)rectangle.Width/(float)boundingBox.Width;
			float heightRatio = 1.0f;
			if(boundingBox.Height > rectangle.Height)
				heightRatio = (float)rectangle.Height/(float)boundingBox.Height;
			float scale = Math.Min(widthRatio, heightRatio);
			boundingBox.Width = (int)(boundingBox.Width*scale);
			boundingBox.Height = (int)(boundingBox.Height*scale);
			// If the shrunk box is not wholly inside the rectangle, it is centred in it. Right and
			// Bottom are compared with >=, so a box touching the right or bottom edge is also
			// moved. ScaleToRectangle then moves and resizes the strokes into the final box.
			if(boundingBox.Left < rectangle.Left || boundingBox.Top < rectangle.Top ||
				boundingBox.Right >= rectangle.Right || boundingBox.Bottom >= rectangle.Bottom)
				boundingBox.Offset(
					rectangle.X + (rectangle.Width - boundingBox.Width)/2 - boundingBox.X,
					rectangle.Y + (rectangle.Height - boundingBox.Height)/2 - boundingBox.Y);
			strokes.ScaleToRectangle(boundingBox);
			// The ids and the saved copy are taken after scaling, so undo and redo bring back the
			// pasted strokes where they finally landed.
			fStrokeIds = Doodle.InkIds.CreateStrokeIds(strokes);

			// remember the paste data
			SaveStrokes(strokes);
			selection = StrokeSelection.CreateSelection(Doodle.InkIds, strokes);

			// update other stuff
			Doodle.InternalStrokesAdded(strokes);
			Doodle.InternalInvalidate(boundingBox);
			Doodle.InternalChanged();
			return selection;
		}

		//
		// Copy the selected strokes to the clipboard
		//
		public static IDataObject Copy(Selection selection)
		{
			// Copy returns null when the selection is not a StrokeSelection or holds no strokes.
			// ExtractOnly copies the strokes without removing them from the ink.
			StrokeSelection strokeSelection = selection as StrokeSelection;
			if(strokeSelection != null)
			{
				Strokes strokes = strokeSelection.GetStrokes();
				if(strokes != null && strokes.Count > 0)
					return strokes.Ink.ClipboardCopy(strokes,
						InkClipboardFormats.CopyMask,
						InkClipboardModes.ExtractOnly);
			}
			return null;
		}

		//
		// Check if the clipboard data contains ink that can be pasted into the doodle
		//
		public static bool CanPaste(IDataObject data)
		{
			return fCanPasteInk.CanPaste(data);
		}

		//
		// Remember the strokes that are going to be inserted
		//
		private void SaveStrokes(Strokes strokes)
		{
			// For null or empty strokes the saved data is cleared, and LoadStrokes then returns an
			// empty collection, so re-inserting adds nothing.
			if(strokes != null && strokes.Count > 0)
			{
				fStrokeData = strokes.Ink.ClipboardCopy(strokes, InkClipboardFormats.InkSerializedFormat,
					InkClipboardModes.ExtractOnly);
				fStrokeRectangle = strokes.GetBoundingBox();
			}
			else
				fStrokeData = null;
		}

		//
		// Get the strokes that are going to be inserted
		//
		private Strokes LoadStrokes()
		{
			if(fStrokeData != null)
			{
				// The copy is pasted at the origin and then scaled into the saved rectangle. Remap
				// binds the new strokes to the recorded ids, so fStrokeIds.GetStrokes finds them
				// again when DeleteStrokes runs next.
				Strokes strokes = fStrokeIds.Ink.ClipboardPaste(new Point(0, 0), fStrokeData);
				strokes.ScaleToRectangle(fStrokeRectangle);
				Doodle.InkIds.Remap(strokes, fStrokeIds);
				return strokes;
			}
			else
				return fStrokeIds.Ink.CreateStrokes();
		}

		//
		// Perform an insert of strokes
		//
		private Selection InsertStrokes()
		{
			// inserting any old ink strokes
			Doodle.InternalStrokesAdding();

			// insert the old strokes
			Strokes strokes = LoadStrokes();
			Rectangle boundingBox = strokes.GetBoundingBox();

			// create the selection adding back the strokes we just inserted
			Selection selection = StrokeSelection.CreateSelection(Doodle.InkIds, strokes);

			// update other stuff
			Doodle.InternalStrokesAdded(strokes);
			Doodle.InternalInvalidate(boundingBox);
			Doodle.InternalChanged();

			// return the selection
			if(!fInsert)
				return fSelection;
			else if(!fSelect)
				return Selection.CreateSelection();
			else
				return selection;
		}

		//
		// Perform a delete of strokes
		//
		private Selection DeleteStrokes()
		{
			// remove the old strokes
			Strokes strokes = fStrokeIds.GetStrokes();
			// The bounding box is read before the strokes are deleted, because afterwards they no
			// longer exist to measure.
			Rectangle boundingBox = strokes.GetBoundingBox();

			// create the selection removing a reference to the strokes we deleted
			Selection selection = StrokeSelection.CreateSelection(Doodle.InkIds, strokes);

			// delete the strokes
			Doodle.InternalStrokesDeleting(strokes);
			fStrokeIds.Ink.DeleteStrokes(strokes);

			// update other stuff
			Doodle.InternalStrokesDeleted();
			Doodle.InternalInvalidate(boundingBox);
			Doodle.InternalChanged();

			// return the selection
			if(fInsert)
				return fSelection;
			else
				return Selection.CreateSelection();
		}
	}
}
