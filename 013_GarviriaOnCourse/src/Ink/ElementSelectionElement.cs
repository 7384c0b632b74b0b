/*
 * Wraps one drawing element together with the text ranges selected inside it; an empty range array
 * means the element is selected whole. Equals compares the element reference and the ranges in any
 * order. CompareTo uses the element's own ordering so that wrappers can be sorted.
 */
using System;
using System.Collections;

namespace Garviria.OnCourse.Ink
{
	public sealed class ElementSelectionElement : IEnumerable, IComparable
	{
		DrawElement fElement;
		ElementSelectionRange[] fRanges;

		/// <summary>
		/// Used for elements selected whole, so Count is 0.
		/// </summary>
		internal ElementSelectionElement(DrawElement element)
			: this(element, new ElementSelectionRange[0])
		{
		}

		internal ElementSelectionElement(DrawElement element,
			ElementSelectionRange[] ranges)
		{
			this.fElement = element;
			this.fRanges = ranges;
		}

		public DrawElement Element
		{
			get {return fElement;}
		}

		public override bool Equals(System.Object obj)
		{
			if (obj is ElementSelectionElement) {
				ElementSelectionElement element = obj as ElementSelectionElement;
				if (this.fElement != element.fElement) {
					return false;
				}
				if (fRanges.Length != element.fRanges.Length) {
					return false;
				}
				bool foundRange;
				// Each range must equal some range in the other wrapper. Together with the length
				// check above, this makes order irrelevant.
				foreach (ElementSelectionRange range in fRanges) {
					foundRange = false;
					foreach (ElementSelectionRange selectionRange in element.fRanges) {
						if (Object.Equals(range, selectionRange)) {
							foundRange = true;
							break;
						}
					}
					if (!foundRange) {
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashes only the element, which Equals also requires to match.
			return fElement.GetHashCode();
		}

		public int Count {
			get {return fRanges.Length;}
		}

		public ElementSelectionRange this[int index] {
			get {return fRanges[index];}
		}

		public IEnumerator GetEnumerator() {
			return fRanges.GetEnumerator();
		}

		public ElementSelectionRange[] ToArray() {
			return fRanges.Clone() as ElementSelectionRange[];
		}

		public int CompareTo(Object obj) {
			// A null argument fails this type test too, so it also throws ArgumentException.
			if (!(obj is ElementSelectionElement)) {
				throw new ArgumentException("obj is not the same type as this instance.");
			}
			ElementSelectionElement element = obj as ElementSelectionElement;
			return fElement.CompareTo(element.Element);
		}
	}
}
