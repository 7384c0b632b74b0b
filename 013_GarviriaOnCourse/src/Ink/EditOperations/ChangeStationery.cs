/*
 * Undoable change of a page's stationery. Do records the page, its current stationery, the new
 * stationery and the selection, then applies the change through Redo. Undo and Redo switch between
 * the two values, notify and repaint the Doodle, and return the selection saved by Do.
 */
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink.EditOperations
{
	/// <summary>
	/// Changes the stationery of a page.
	/// </summary>
	internal class ChangeStationery : EditOperation
	{
		private Selection fSelection;
		private Stationery fOldStationery = null;
		private Stationery fNewStationery = null;
		private Page fPage = null;

		public ChangeStationery(Doodle doodle) : base(doodle)
		{
		}

		public override Selection Undo(Selection selection)
		{
			// Until Do has run, fPage is null, so only the notify and the repaint happen.
			if (fPage != null)
				fPage.Stationery = fOldStationery;
			Doodle.InternalChanged();
			Doodle.Invalidate();
			return fSelection;
		}

		public override Selection Redo(Selection selection)
		{
			if (fPage != null)
				fPage.Stationery = fNewStationery;
			Doodle.InternalChanged();
			Doodle.Invalidate();
			return fSelection;
		}

		public Selection Do(Selection selection, Page page, Stationery newStationery)
		{
			fOldStationery = page.Stationery;
			fNewStationery = newStationery;
			fPage = page;
			fSelection = selection;
			return Redo(selection);
		}
	}
}
