/*
 * Models a line as an ordered set of ink words that shares its paragraph's InkIds, using the same
 * lazy scheme: a null InkIds plus a ReconstituteHandler until Reconstitute is called. Its strokes
 * and its box are gathered from the words on demand, and FromXml reads only inkWord children,
 * passing the InkIds and the handler on to each one.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Globalization;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// Represents a single line made up of one or more words (ink word elements).
    /// </summary>
    public class InkLineElement : InkElement
    {
        /// <summary>
        /// Null for a lazily loaded line until Reconstitute sets it.
        /// </summary>
        private InkIds fInkIds;
        /// <summary>
        /// Used only while fInkIds is null.
        /// </summary>
        private ReconstituteHandler fReconstitute;

        /// <param name="root">Document root.</param>
        public InkLineElement(object root, Rectangle boundingBox, InkIds inkIds, Elements elements)
            : this(root, boundingBox, inkIds, null, elements)
        {
        }

        internal InkLineElement(object root, Rectangle boundingBox, InkIds inkIds, ReconstituteHandler reconstitute, Elements elements)
            : base(root, boundingBox, elements)
        {
            fInkIds = inkIds;
            fReconstitute = reconstitute;
        }

        public InkIds InkIds
        {
            get
            {
                // Runs the handler the first time the InkIds is needed on a lazily loaded line.
                if (fInkIds == null)
                    fReconstitute();
                return fInkIds;
            }
        }

        public Microsoft.Ink.Ink Ink
        {
            get
            {
                return InkIds.Ink;
            }
        }

        #region Interface Extensions

        /// <summary>
        /// Unions the word boxes: for example, (5,20,30,10) and (40,18,25,14) give (5,18,60,14).
        /// With no words the box stays Rectangle.Empty.
        /// </summary>
        public override void UpdateBoundingBox()
        {
            Rectangle boundingBox = Rectangle.Empty;
            foreach (Element element in Elements)
            {
                if (boundingBox.IsEmpty)
                    boundingBox = element.BoundingBox;
                else
                    boundingBox = Rectangle.Union(boundingBox, element.BoundingBox);
            }
            base.BoundingBox = boundingBox;
        }

        #endregion

        #region IXmlSerialize Members

        public override void Save(XmlWriter xml)
        {
            // Only the box and the words are written; the InkIds is not part of the line's XML.
            xml.WriteStartElement("inkLine");
            xml.WriteAttributeString("x", BoundingBox.X.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("y", BoundingBox.Y.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("width", BoundingBox.Width.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("height", BoundingBox.Height.ToString(CultureInfo.InvariantCulture));
            foreach (InkWordElement element in Elements)
                element.Save(xml);
            xml.WriteEndElement();
        }

        #endregion

        public override StrokeIds GetStrokeIds()
        {
            // Builds a new StrokeIds from InkIds on every call and holds the ids of every word;
            // the foreach casts each child to InkWordElement.
            StrokeIds strokeIds = InkIds.CreateStrokeIds();
            foreach (InkWordElement element in Elements)
                strokeIds.Add(element.GetStrokeIds());
            return strokeIds;
        }

        public override Microsoft.Ink.Strokes GetStrokes()
        {
            // Returns a new Strokes collection of the shared Ink holding all the words' strokes.
            Microsoft.Ink.Strokes strokes = InkIds.Ink.CreateStrokes();
            foreach (InkWordElement element in Elements)
                strokes.Add(element.GetStrokes());
            return strokes;
        }

        public static InkLineElement FromXml(object root, XmlReader xml, InkIds inkIds)
        {
            return FromXml(root, xml, inkIds, null);
        }

        /// <summary>
        /// The reader starts on the inkLine start tag; any child other than inkWord, and any node
        /// that is not an element, is skipped.
        /// </summary>
        internal static InkLineElement FromXml(object root, XmlReader xml, InkIds inkIds, ReconstituteHandler reconstitute)
        {
            Rectangle boundingBox = Rectangle.Empty;
            while (xml.MoveToNextAttribute())
            {
                switch (xml.Name)
                {
                    case "x": boundingBox.X = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture); break;
                    case "y": boundingBox.Y = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture); break;
                    case "width": boundingBox.Width = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture); break;
                    case "height": boundingBox.Height = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture); break;
                }
            }
            xml.MoveToElement();

            Elements elements = new Elements(root, typeof(InkWordElement));
            if (!xml.IsEmptyElement)
            {
                xml.Read(); // parent open node
                while (xml.NodeType != XmlNodeType.EndElement)
                {
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "inkWord")
                    {
                        InkWordElement inkWord = InkWordElement.FromXml(root, xml, inkIds, reconstitute);
                        elements.Add(inkWord);
                    }
                    else
                        xml.Skip();
                }
            }
            // Consumes the end tag, or the inkLine element itself when it is empty.
            xml.Read();
            return new InkLineElement(root, boundingBox, inkIds, reconstitute, elements);
        }

        internal override void Reconstitute(InkIds inkIds)
        {
            base.Reconstitute(inkIds);
            // Once set, later reads of InkIds no longer run the handler.
            fInkIds = inkIds;
        }

        public override object Clone()
        {
            // Words are cloned deeply; reading InkIds below may run reconstitution, and the clone
            // keeps no handler.
            Elements elements = new Elements(SyncRoot, Elements.Type);
            foreach (Element element in Elements)
                elements.Add((Element)element.Clone());
            return new InkLineElement(SyncRoot, BoundingBox, InkIds, elements);
        }
    }
}
