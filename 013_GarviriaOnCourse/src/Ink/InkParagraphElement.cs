/*
 * Models a paragraph as a container of ink lines, together with the InkIds whose Ink holds all
 * their strokes and an optional 2D transform. It owns no strokes itself: GetStrokeIds and
 * GetStrokes gather fresh collections from each line on every call, and UpdateBoundingBox derives
 * its box from the lines' boxes. FromXml reads the box attributes, an optional transform and the
 * inkLine children, and hands the same InkIds and ReconstituteHandler to every line, so the whole
 * subtree loads either eagerly or lazily together. The InkIds property runs that handler on first
 * use when the paragraph was loaded without an InkIds.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Globalization;
using System.Drawing.Drawing2D;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// Represents a single paragraph which is composed of one or more ink lines.
    /// </summary>
    public class InkParagraphElement : InkElement
    {
        /// <summary>
        /// Null for a lazily loaded paragraph until Reconstitute sets it; read it through InkIds.
        /// </summary>
        private InkIds fInkIds;
        /// <summary>
        /// When loading lazily, this is the same handler that every line and word under this
        /// paragraph receives.
        /// </summary>
        private ReconstituteHandler fReconstitute;
        /// <summary>
        /// Identity when the XML had no transform element.
        /// </summary>
        private Matrix fTransform;

        /// <param name="root">Document root.</param>
        public InkParagraphElement(object root, Rectangle boundingBox, InkIds inkIds, Matrix transform, Elements elements)
            : this(root, boundingBox, inkIds, null, transform, elements)
        {
        }

        /// <summary>
        /// reconstitute matters only while inkIds is null; the public constructor passes none.
        /// </summary>
        internal InkParagraphElement(object root, Rectangle boundingBox, InkIds inkIds, ReconstituteHandler reconstitute, Matrix transform, Elements elements)
            : base(root, boundingBox, elements)
        {
            fInkIds = inkIds;
            fReconstitute = reconstitute;
            fTransform = transform;
        }

        public InkIds InkIds
        {
            get 
            {
                // Runs the handler when no InkIds is set yet; the handler must lead to
                // Reconstitute for the return to be non-null.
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
        /// Unions the lines' boxes: for example, (10,10,20,5) and (40,12,30,8) give (10,10,60,10).
        /// With no lines the box stays Rectangle.Empty.
        /// </summary>
        public override void UpdateBoundingBox()
        {
            Rectangle boundingBox = Rectangle.Empty;
            foreach (Element element in Elements)
            {
                // While the running box is still empty it is replaced rather than unioned, so the
                // all-zero start does not stretch the result to the origin.
                if (boundingBox.IsEmpty)
                    boundingBox = element.BoundingBox;
                else
                    boundingBox = Rectangle.Union(boundingBox, element.BoundingBox);
            }
            // Assigns base.BoundingBox directly, so any BoundingBox override is bypassed.
            base.BoundingBox = boundingBox;
        }

        #endregion

        public Matrix Transform
        {
            get
            {
                return fTransform;
            }
        }

        public override void Save(XmlWriter xml)
        {
            xml.WriteStartElement("inkParagraph");
            xml.WriteAttributeString("x", BoundingBox.X.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("y", BoundingBox.Y.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("width", BoundingBox.Width.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("height", BoundingBox.Height.ToString(CultureInfo.InvariantCulture));
            // The transform is written only when it is not identity; when the element is absent on
            // reading, an identity Matrix is used.
            if (!fTransform.IsIdentity)
            {
                xml.WriteStartElement("transform");
                // Matrix.Elements is ordered m11, m12, m21, m22, dx, dy; for example, a doubling
                // scale moved by (10,5) writes 2, 0, 0, 2, 10, 5.
                float[] values = fTransform.Elements;
                xml.WriteAttributeString("m11", values[0].ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("m12", values[1].ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("m21", values[2].ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("m22", values[3].ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("dx", values[4].ToString(CultureInfo.InvariantCulture));
                xml.WriteAttributeString("dy", values[5].ToString(CultureInfo.InvariantCulture));
                xml.WriteEndElement();
            }
            // The foreach casts each child to InkLineElement, so a child of any other type throws
            // InvalidCastException here.
            foreach (InkLineElement element in Elements)
                element.Save(xml);
            xml.WriteEndElement();
        }

        /// <summary>
        /// Builds a new StrokeIds from InkIds on every call and adds each line's ids, which the
        /// lines gather from their words; this may run reconstitution.
        /// </summary>
        public override StrokeIds GetStrokeIds()
        {
            StrokeIds strokeIds = InkIds.CreateStrokeIds();
            foreach (InkLineElement element in Elements)
                strokeIds.Add(element.GetStrokeIds());
            return strokeIds;
        }

        /// <summary>
        /// Returns a new Strokes collection of the shared Ink holding every line's strokes.
        /// </summary>
        public override Microsoft.Ink.Strokes GetStrokes()
        {
            Microsoft.Ink.Strokes strokes = InkIds.Ink.CreateStrokes();
            foreach (InkLineElement element in Elements)
                strokes.Add(element.GetStrokes());
            return strokes;
        }

        public static InkParagraphElement FromXml(object root, XmlReader xml, InkIds inkIds)
        {
            return FromXml(root, xml, inkIds, null);
        }

        /// <summary>
        /// Expects the reader on the inkParagraph start tag and leaves it after the element; the
        /// given inkIds and reconstitute are passed unchanged to each line.
        /// </summary>
        internal static InkParagraphElement FromXml(object root, XmlReader xml, InkIds inkIds, ReconstituteHandler reconstitute)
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

            // Lines are collected in document order.
            Elements elements = new Elements(root, typeof(InkLineElement));
            Matrix transform = new Matrix();
            if (!xml.IsEmptyElement)
            {
                xml.Read(); // parent open node
                while (xml.NodeType != XmlNodeType.EndElement)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "transform":
                                // Each of the six values defaults to 0 when its attribute is
                                // absent.
                                float m11 = 0, m12 = 0, m21 = 0, m22 = 0, dx = 0, dy = 0;
                                while (xml.MoveToNextAttribute())
                                {
                                    switch (xml.Name)
                                    {
                                        case "m11": m11 = Convert.ToSingle(xml.Value, CultureInfo.InvariantCulture); break;
                                        case "m12": m12 = Convert.ToSingle(xml.Value, CultureInfo.InvariantCulture); break;
                                        case "m21": m21 = Convert.ToSingle(xml.Value, CultureInfo.InvariantCulture); break;
                                        case "m22": m22 = Convert.ToSingle(xml.Value, CultureInfo.InvariantCulture); break;
                                        case "dx": dx = Convert.ToSingle(xml.Value, CultureInfo.InvariantCulture); break;
                                        case "dy": dy = Convert.ToSingle(xml.Value, CultureInfo.InvariantCulture); break;
                                    }
                                }
                                transform = new Matrix(m11, m12, m21, m22, dx, dy);
                                // Back on the element, Skip moves past the transform element and
                                // anything inside it.
                                xml.MoveToElement();
                                xml.Skip();
                                break;
                            case "inkLine":
                                InkLineElement inkLine = InkLineElement.FromXml(root, xml, inkIds, reconstitute);
                                elements.Add(inkLine);
                                break;
                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                        xml.Skip();
                }
            }
            // Consumes the inkParagraph end tag, or the element itself when it is empty.
            xml.Read();
            return new InkParagraphElement(root, boundingBox, inkIds, reconstitute, transform, elements);
        }

        /// <summary>
        /// Finishes lazy loading with the document's InkIds; the base call comes before fInkIds is
        /// set.
        /// </summary>
        internal override void Reconstitute(InkIds inkIds)
        {
            base.Reconstitute(inkIds);
            fInkIds = inkIds;
        }

        public override object Clone()
        {
            // Lines are cloned deeply; reading InkIds below runs reconstitution first if needed,
            // and the clone gets no handler and the same Transform object.
            Elements elements = new Elements(SyncRoot, Elements.Type);
            foreach (Element element in Elements)
                elements.Add((Element)element.Clone());
            return new InkParagraphElement(SyncRoot, this.BoundingBox, this.InkIds, Transform, elements);
        }
    }
}
