/*
 * Holds a free drawing as a leaf of the ink tree: its strokes, its bounding box and optional boxed
 * recognition alternates, with no child elements. The strokes exist in two forms, a StrokeIds set
 * tied to a shared InkIds and the base64 text written to XML, and either can be absent. FromXml
 * decodes the text at once when an InkIds is given; otherwise it keeps the text and a
 * ReconstituteHandler, and the first GetStrokeIds call runs that handler, with Reconstitute as the
 * shown place that decodes the text afterwards. Save encodes the strokes again only when the
 * cached text has been cleared, which the BoundingBox setter does.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{
    public class InkDrawingElement : InkElement
    {
        /// <summary>
        /// Null until the strokes are loaded; read it through GetStrokeIds so that a lazily loaded
        /// drawing is reconstituted first.
        /// </summary>
        private StrokeIds fStrokeIds;
        /// <summary>
        /// Cached encoded ink, either as read from XML or as last written by Save; null means Save
        /// must encode the current strokes.
        /// </summary>
        private string fBase64;
        /// <summary>
        /// Invoked on first access while fStrokeIds is still null; null for elements built with
        /// their strokes.
        /// </summary>
        private ReconstituteHandler fReconstitute;
        /// <summary>
        /// Null when none were given, or when the XML had no alternates element or an empty one.
        /// </summary>
        private Alternates fAlternates;

        /// <param name="root">Document root.</param>
        public InkDrawingElement(object root, Rectangle boundingBox, StrokeIds strokeIds)
            : this(root, boundingBox, strokeIds, null, null, null)
        {
        }
        
        /// <param name="root">Document root.</param>
        public InkDrawingElement(object root, Rectangle boundingBox, StrokeIds strokeIds, Alternates alternates)
            : this(root, boundingBox, strokeIds, null, null, alternates)
        {
        }

        /// <summary>
        /// Takes either strokeIds, or base64 with reconstitute for deferred decoding; as a leaf it
        /// gets an empty Elements collection.
        /// </summary>
        internal InkDrawingElement(object root, Rectangle boundingBox, StrokeIds strokeIds, string base64, ReconstituteHandler reconstitute, Alternates alternates)
            : base(root, boundingBox, new Elements(root, null))
        {
            fStrokeIds = strokeIds;
            fBase64 = base64;
            fReconstitute = reconstitute;
            fAlternates = alternates;
        }
        
        public override Rectangle BoundingBox
        {
            get 
            {
                return base.BoundingBox;
            }

            // Moving or resizing the drawing stretches its strokes to fill the new box, and drops
            // the cached text because it would no longer match the strokes.
            set
            {
                // GetStrokeIds runs first, so a lazily loaded drawing is decoded before it is
                // scaled.
                StrokeIds strokeIds = GetStrokeIds();
                base.BoundingBox = value;
                strokeIds.GetStrokes().ScaleToRectangle(value);
                fBase64 = null;
            }
        }

        public Alternates Alternates
        {
            get
            {
                return fAlternates;
            }
        }

        #region Interface Extensions

        public override void UpdateBoundingBox()
        {
            // Measures the box from the strokes and writes base.BoundingBox so that the override
            // above neither rescales the strokes to it nor clears the cached text.
            base.BoundingBox = GetStrokeIds().GetStrokes().GetBoundingBox();
        }

        #endregion

        #region IXmlSerialize Members


        public override void Save(XmlWriter xml)
        {
            xml.WriteStartElement("inkDrawing");
            xml.WriteAttributeString("x", BoundingBox.X.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("y", BoundingBox.Y.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("width", BoundingBox.Width.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("height", BoundingBox.Height.ToString(CultureInfo.InvariantCulture));
            // The cache is filled under SyncRoot so that concurrent saves do not both encode; the
            // cached text is reused as long as the strokes have not been rescaled since load or
            // the last save.
            lock (SyncRoot)
                if (fBase64 == null)
                    fBase64 = SaveInk(GetStrokes(), BoundingBox);
            // The same bounding box is handed to LoadInk when the text is read back.
            WriteLongString(xml, "ink", fBase64);
            // Alternates are written only when present, so reading an element without them gives
            // null rather than an empty collection.
            if (fAlternates != null && fAlternates.Count > 0)
            {
                xml.WriteStartElement("alternates");
                foreach (Alternate alternate in Alternates)
                    alternate.Save(xml);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// When fStrokeIds is null, the handler must leave it set before the return, as
        /// Reconstitute does; fReconstitute has to be non-null in that case.
        /// </summary>
        public override StrokeIds GetStrokeIds()
        {
            if (fStrokeIds == null)
                fReconstitute();
            return fStrokeIds;
        }

        public override Strokes GetStrokes()
        {
            return GetStrokeIds().GetStrokes();
        }

        public static InkDrawingElement FromXml(object root, XmlReader xml, InkIds inkIds)
        {
            return FromXml(root, xml, inkIds, null);
        }

        /// <summary>
        /// Expects the reader on the inkDrawing start tag and leaves it on the node after the
        /// element's end tag, or after the element itself when it is empty.
        /// </summary>
        internal static InkDrawingElement FromXml(object root, XmlReader xml, InkIds inkIds, ReconstituteHandler reconstitute)
        {
            Rectangle boundingBox = Rectangle.Empty;
            // Attributes that are missing stay 0, and unknown attributes are ignored.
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
            // Returns from the attributes to the element so that IsEmptyElement and Read act on
            // the element itself.
            xml.MoveToElement();
            string base64 = null;
            Alternates alternates = null;
            if (!xml.IsEmptyElement)
            {
                xml.Read(); // parent open node
                while (xml.NodeType != XmlNodeType.EndElement)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "ink": base64 = ReadLongString(xml, "ink"); break;
                            case "alternates":
                                // Only alternateBox children are read; an empty alternates tag
                                // leaves the collection null.
                                if (!xml.IsEmptyElement)
                                {
                                    alternates = new Alternates(root);
                                    xml.Read();
                                    while (xml.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (xml.NodeType == XmlNodeType.Element && xml.Name == "alternateBox")
                                            alternates.Add(Garviria.OnCourse.Ink.AlternateBox.FromXml(root, xml));
                                        else
                                            xml.Skip();
                                    }
                                }
                                // Consumes the alternates end tag, or the empty alternates element
                                // itself.
                                xml.Read();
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
            // Consumes the inkDrawing end tag, or the whole element when it is empty.
            xml.Read();

            // With an InkIds the strokes are decoded now and the text is kept as the cache;
            // without one, decoding waits for the handler.
            if (inkIds != null)
            {
                Strokes strokes;
                if (base64 != null)
                    strokes = LoadInk(base64, inkIds.Ink, boundingBox);
                else
                    strokes = inkIds.Ink.CreateStrokes();

                return new InkDrawingElement(root, boundingBox, inkIds.CreateStrokeIds(strokes), base64, null, alternates);
            }
            else
                return new InkDrawingElement(root, boundingBox, null, base64, reconstitute, alternates);
        }

        /// <summary>
        /// Decodes the kept text into strokes of the given Ink, or starts an empty set when no ink
        /// was stored, and registers them as the new fStrokeIds.
        /// </summary>
        internal override void Reconstitute(InkIds inkIds)
        {
            base.Reconstitute(inkIds);
            Strokes strokes;
            if (fBase64 != null)
                strokes = LoadInk(fBase64, inkIds.Ink, BoundingBox);
            else
                strokes = inkIds.Ink.CreateStrokes();
            fStrokeIds = inkIds.CreateStrokeIds(strokes);
        }

        /// <summary>
        /// Copies field by field, so the clone shares this element's StrokeIds, cached text,
        /// handler and Alternates, and takes SyncRoot as its root.
        /// </summary>
        public override object Clone()
        {
            return new InkDrawingElement(SyncRoot, BoundingBox, fStrokeIds, fBase64, fReconstitute, fAlternates);
        }
    }
}
