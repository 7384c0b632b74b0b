/*
 * Sets the width of one column of the text element holding the caret (a table drawn with
 * columns); undo gives the column its old width back.
 */
namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class SizeColumn : EditOperation
	{
		private Scribble fScribble;
		private ScribbleSelection fSelection;
		private TextElement fText;
		private int fColumn;
		private int fOldWidth;
		private int fNewWidth;

		public SizeColumn(Scribble scribble) : base(scribble)
		{
			fScribble = scribble;
		}

		public Selection Do(Selection selection, int column, int newWidth)
		{
			fSelection = selection as ScribbleSelection;
			fText = fSelection.CursorElement;
			fColumn = column;
			fOldWidth = fText.GetColumnWidth(column);
			fNewWidth = newWidth;
			return Redo(selection);
		}

		private Selection Apply(int width)
		{
			fScribble.InternalInvalidate(fSelection.CursorPage, fText.BoundingBoxWithAdornments);
			fText.SetColumnWidth(fColumn, width);
			fScribble.InternalInvalidate(fSelection.CursorPage, fText.BoundingBoxWithAdornments);
			fSelection.CursorPage.UpdateSize();
			fScribble.InternalChanged();
			return fSelection;
		}

		public override Selection Undo(Selection selection)
		{
			return Apply(fOldWidth);
		}

		public override Selection Redo(Selection selection)
		{
			return Apply(fNewWidth);
		}
	}
}
