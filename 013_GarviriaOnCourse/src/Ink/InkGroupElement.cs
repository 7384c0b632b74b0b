/*
 * An ink group element that passes page, bounds and children straight to GroupElement.
 */
using System.Drawing;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink {
	public class InkGroupElement : GroupElement {
		public InkGroupElement(Page page, Rectangle boundingBox, Elements elements) 
		: base(page, boundingBox, elements) {
		}
	}
}
