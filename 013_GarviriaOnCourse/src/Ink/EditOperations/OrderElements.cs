/*
 * Changes the drawing order of the selected elements of a page: bring to front moves them to the
 * end of the page's element list, send to back to its start, each keeping their order among
 * themselves. Undo puts the whole list back as it was.
 */
using System.Collections;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class OrderElements : EditOperation
	{
		private Scribble fScribble;
		private ElementSelection fSelection;
		private Page fPage;
		private DrawElement[] fOldOrder;
		private DrawElement[] fNewOrder;

		public OrderElements(Scribble scribble) : base(scribble)
		{
			fScribble = scribble;
		}

		public void BringToFront(ElementSelection selection)
		{
			Reorder(selection, true);
		}

		public void SendToBack(ElementSelection selection)
		{
			Reorder(selection, false);
		}

		private void Reorder(ElementSelection selection, bool toFront)
		{
			fSelection = selection;
			if (selection == null || selection.Count == 0)
			{
				return;
			}
			fPage = selection[0].Page;
			ArrayList selected = new ArrayList();
			foreach (ElementSelectionElement element in selection[0])
			{
				selected.Add(element.Element);
			}
			ArrayList others = new ArrayList();
			ArrayList moved = new ArrayList();
			foreach (DrawElement element in fPage.DrawElements)
			{
				(selected.Contains(element) ? moved : others).Add(element);
			}
			fOldOrder = Order();
			ArrayList order = new ArrayList();
			if (toFront)
			{
				order.AddRange(others);
				order.AddRange(moved);
			}
			else
			{
				order.AddRange(moved);
				order.AddRange(others);
			}
			fNewOrder = (DrawElement[])order.ToArray(typeof(DrawElement));
			Apply(fNewOrder);
		}

		private DrawElement[] Order()
		{
			DrawElement[] order = new DrawElement[fPage.DrawElements.Count];
			for (int i = 0; i < order.Length; i++)
			{
				order[i] = (DrawElement)fPage.DrawElements[i];
			}
			return order;
		}

		private Selection Apply(DrawElement[] order)
		{
			if (fPage == null)
			{
				return fSelection;
			}
			fPage.DrawElements.Clear();
			foreach (DrawElement element in order)
			{
				fPage.DrawElements.Add(element);
				fScribble.InternalInvalidate(fPage, element.BoundingBoxWithAdornments);
			}
			fScribble.InternalChanged();
			return fSelection;
		}

		public override Selection Undo(Selection selection)
		{
			return Apply(fOldOrder);
		}

		public override Selection Redo(Selection selection)
		{
			return Apply(fNewOrder);
		}
	}
}
