/*
 * ChangeSelection records a selection change as an undoable step. Undo restores Doodle.Selection
 * to the old value and Redo to the new one, and both ignore their argument. Do stores both
 * selections and applies the new one by calling Redo.
 */
namespace Garviria.OnCourse.Ink.EditOperations
{
	// An EditOperation that keeps track of when the selection is altered
	internal class ChangeSelection : EditOperation
	{
		private Selection fOldSelection;
		private Selection fNewSelection;

		public ChangeSelection(Doodle doodle) : base(doodle)
		{}

		//
		// Handlers for undoing or redoing atomic operations
		//
		public override Selection Undo(Selection selection)
		{
			Doodle.Selection = fOldSelection;
			return Doodle.Selection;
		}

		public override Selection Redo(Selection selection)
		{
			Doodle.Selection = fNewSelection;
			return Doodle.Selection;
		}

		//
		// Change the doodle selection
		//
		public Selection Do(Selection oldSelection, Selection newSelection)
		{
			fOldSelection = oldSelection;
			fNewSelection = newSelection;
			return Redo(oldSelection);
		}
	}
}
