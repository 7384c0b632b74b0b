/*
 * Keeps an element of a note that this version cannot show (an embedded object, or an element
 * name it does not know): its XML is read whole and written back unchanged, so opening and saving
 * a note loses nothing. Its box, when the XML gives x, y, width and height, is drawn as a frame.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Garviria.OnCourse.Ink
{
	public class ObjectElement : DrawElement
	{
		private string fXml;

		public ObjectElement(Page page, Rectangle boundingBox, string xml)
			: base(page, boundingBox)
		{
			fXml = xml;
		}

		public static ObjectElement FromXml(Page page, XmlReader xml)
		{
			Rectangle box = new Rectangle(Attribute(xml, "x"), Attribute(xml, "y"), Attribute(xml, "width"), Attribute(xml, "height"));
			xml.MoveToElement();
			return new ObjectElement(page, box, xml.ReadOuterXml());
		}

		private static int Attribute(XmlReader xml, string name)
		{
			int value;
			return int.TryParse(xml.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		public override void Save(XmlWriter xml)
		{
			using (XmlReader reader = XmlReader.Create(new StringReader(fXml)))
			{
				reader.MoveToContent();
				xml.WriteNode(reader, false);
			}
		}

		public override object Clone()
		{
			return new ObjectElement(Page, BoundingBox, fXml);
		}

		public override void Draw(DrawElementArgs args)
		{
			Rectangle box = BoundingBox;
			if (box.Width > 0 && box.Height > 0 && box.IntersectsWith(args.ClipRectangle))
			{
				using (Pen pen = new Pen(Color.Gray, 26))
				{
					args.Graphics.DrawRectangle(pen, box);
				}
			}
		}
	}
}
