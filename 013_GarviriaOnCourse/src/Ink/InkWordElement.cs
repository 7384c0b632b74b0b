/*
 * Stores one recognized word as a leaf: its strokes, its bounding box and a list of text
 * alternates whose first entry supplies Text and Confidence. Like the drawing element, it keeps
 * the strokes either as a StrokeIds set in a shared InkIds or as cached base64 text. That text is
 * decoded by FromXml when an InkIds is given, or later through the ReconstituteHandler and
 * Reconstitute. Save reuses the cached text until the BoundingBox setter rescales the strokes and
 * clears it. Unlike a drawing, FromXml always creates an Alternates collection and Save always
 * writes the alternates element.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Globalization;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// Represents a single word in a line.
    /// </summary>
    public class InkWordElement : InkElement
    {
        /// <summary>
        /// Null until loaded; read it through GetStrokeIds.
        /// </summary>
        private StrokeIds fStrokeIds;
        /// <summary>
        /// Encoded ink from XML or from the last Save; null forces Save to encode again.
        /// </summary>
        private string fBase64;
        /// <summary>
        /// Called by GetStrokeIds while fStrokeIds is still null.
        /// </summary>
        private ReconstituteHandler fReconstitute;
        private Alternates fAlternates;

        /// <param name="root">Document root.</param>
        public InkWordElement(object root, Rectangle boundingBox, StrokeIds strokeIds, Alternates alternates)
            : this(root, boundingBox, strokeIds, null, null, alternates)
        {
        }

        /// <summary>
        /// Either strokeIds is given, or base64 and reconstitute for deferred decoding; as a leaf
        /// the word gets an empty Elements collection.
        /// </summary>
        internal InkWordElement(object root, Rectangle boundingBox, StrokeIds strokeIds, string base64, ReconstituteHandler reconstitute, Alternates alternates)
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

            // Stretches the strokes to fill the new box and clears the cached text, since the
            // stored ink would no longer match the strokes.
            set
            {
                base.BoundingBox = value;
                // Loads the strokes first if they have not been decoded yet.
                GetStrokeIds().GetStrokes().ScaleToRectangle(value);
                fBase64 = null;
            }
        }

        #region Interface Extensions

        public override void UpdateBoundingBox()
        {
            // Writes base.BoundingBox so that the box measured from the strokes neither triggers a
            // rescale nor clears the cached text.
            base.BoundingBox = GetStrokeIds().GetStrokes().GetBoundingBox();
        }

        #endregion

        public Alternates Alternates
        {
            get
            {
                return fAlternates;
            }
        }

        public string Text
        {
            get
            {
                // The first alternate is taken as the recognized text; with no alternates the text
                // is empty.
                return fAlternates.Count > 0 ? fAlternates[0].Text : "";
            }
        }

        public Microsoft.Ink.RecognitionConfidence Confidence
        {
            get
            {
                // With no alternates the word reports Poor, the same value that Alternate assumes
                // when no confidence attribute is stored.
                return fAlternates.Count > 0 ? fAlternates[0].Confidence : RecognitionConfidence.Poor;
            }
        }

        #region IXmlSerialize Members

        public override void Save(XmlWriter xml)
        {
            xml.WriteStartElement("inkWord");
            xml.WriteAttributeString("x", BoundingBox.X.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("y", BoundingBox.Y.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("width", BoundingBox.Width.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("height", BoundingBox.Height.ToString(CultureInfo.InvariantCulture));
            // The cache is filled under SyncRoot, and encoding happens only when the cache was
            // cleared or never set.
            lock (SyncRoot)
                if (fBase64 == null)
                    fBase64 = SaveInk(GetStrokes(), BoundingBox);
            WriteLongString(xml, "ink", fBase64);
            // Written even when empty, so a reloaded word always has an Alternates collection.
            xml.WriteStartElement("alternates");
            foreach (Alternate alternate in Alternates)
                alternate.Save(xml);
            xml.WriteEndElement();
            xml.WriteEndElement();
        }

        #endregion

        #region Interface InkElement

        public override StrokeIds GetStrokeIds()
        {
            // The handler must leave fStrokeIds set, as Reconstitute does, before this returns.
            if (fStrokeIds == null)
                fReconstitute();
            return fStrokeIds;
        }

        public override Strokes GetStrokes()
        {
            return GetStrokeIds().GetStrokes();
        }

        public static InkWordElement FromXml(object root, XmlReader xml, InkIds inkIds)
        {
            return FromXml(root, xml, inkIds, null);
        }

        /// <summary>
        /// Expects the inkWord start tag and leaves the reader after the element; box attributes
        /// that are missing stay 0.
        /// </summary>
        internal static InkWordElement FromXml(object root, XmlReader xml, InkIds inkIds, ReconstituteHandler reconstitute)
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
            string base64 = null;
            // Created up front, so a word without alternates gets an empty collection rather than
            // null, which Text and Confidence depend on.
            Alternates alternates = new Alternates(root);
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
                                if (!xml.IsEmptyElement)
                                {
                                    xml.Read();
                                    while (xml.NodeType != XmlNodeType.EndElement)
                                    {
                                        // Only alternate children are read, in document order, so
                                        // the entry saved first is again at index 0 after
                                        // reloading.
                                        if (xml.NodeType == XmlNodeType.Element && xml.Name == "alternate")
                                            alternates.Add(Garviria.OnCourse.Ink.Alternate.FromXml(root, xml));
                                        else
                                            xml.Skip();
                                    }
                                }
                                // Consumes the alternates end tag, or the alternates element
                                // itself when it is empty.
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
            // Consumes the inkWord end tag, or the element itself when it is empty.
            xml.Read();

            // With an InkIds the ink is decoded now; otherwise only the text and the handler are
            // kept.
            if (inkIds != null)
            {
                Strokes strokes;
                if (base64 != null)
                    strokes = LoadInk(base64, inkIds.Ink, boundingBox);
                else
                    strokes = inkIds.Ink.CreateStrokes();

                return new InkWordElement(root, boundingBox, inkIds.CreateStrokeIds(strokes), base64, null, alternates);
            }
            else
                return new InkWordElement(root, boundingBox, null, base64, reconstitute, alternates);
        }

        /// <summary>
        /// Decodes the cached text into the given Ink, or starts empty strokes when none was
        /// stored, and then sets fStrokeIds.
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

        public override object Clone()
        {
            // Copies field by field, so the clone shares the StrokeIds, cached text, handler and
            // Alternates, and takes SyncRoot as its root.
            return new InkWordElement(SyncRoot, BoundingBox, fStrokeIds, fBase64, fReconstitute, fAlternates);
        }

        #endregion
    }
}
