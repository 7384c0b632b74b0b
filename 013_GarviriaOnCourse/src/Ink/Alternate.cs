/*
 * Holds one recognition candidate, made of its text and a RecognitionConfidence, and writes and
 * reads it as an XML element whose content is the text. AlternateBox adds a bounding box, stored
 * as x, y, width and height attributes, and uses its own element name. In both classes Poor is the
 * default: it is left out on save and assumed on load, so it round trips without an attribute.
 */
using System;
using System.Xml;
using Microsoft.Ink;
using System.Drawing;
using System.Globalization;

namespace Garviria.OnCourse.Ink
{
    public class Alternate
    {
        /// <summary>
        /// Exposed as SyncRoot.
        /// </summary>
        private object fRoot;
        private string fText;
        private Microsoft.Ink.RecognitionConfidence fConfidence;

        public Alternate(object root, string alternateText, Microsoft.Ink.RecognitionConfidence confidence)
        {
            fRoot = root;
            fText = alternateText;
            fConfidence = confidence;
        }

        public object SyncRoot
        {
            get
            {
                return fRoot;
            }
        }

        public string Text
        {
            get
            {
                return fText;
            }
        }

        public Microsoft.Ink.RecognitionConfidence Confidence
        {
            get
            {
                return fConfidence;
            }
        }

        public virtual void Save(XmlWriter xml)
        {
            xml.WriteStartElement("alternate");
            // Confidence is written by its enum name, for example Strong, and is omitted for Poor.
            if (fConfidence != RecognitionConfidence.Poor)
                xml.WriteAttributeString("confidence", fConfidence.ToString());
            // WriteString escapes the text, so markup characters in a recognized word are stored
            // as plain text.
            xml.WriteString(fText);
            xml.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the alternate start tag and ignores unknown attributes; confidence
        /// names are parsed ignoring case, and an unknown name throws ArgumentException.
        /// </summary>
        public static Alternate FromXml(object root, XmlReader xml)
        {
            Microsoft.Ink.RecognitionConfidence confidence = Microsoft.Ink.RecognitionConfidence.Poor;
            while (xml.MoveToNextAttribute())
            {
                switch (xml.Name)
                {
                    case "confidence": confidence = (Microsoft.Ink.RecognitionConfidence)Enum.Parse(typeof(Microsoft.Ink.RecognitionConfidence), xml.Value, true); break;
                }
            }
            xml.MoveToElement();
            // ReadElementString returns the text content and moves past the end tag, which the
            // callers' loops depend on; an element with child elements throws.
            string alternateText = xml.ReadElementString();
            return new Alternate(root, alternateText, confidence);
        }
    }

    public class AlternateBox : Alternate
    {
        private Rectangle fBoundingBox;

        public AlternateBox(object root, string alternateText, RecognitionConfidence confidence, Rectangle boundingBox)
            : base(root, alternateText, confidence)
        {
            fBoundingBox = boundingBox;
        }
        
        public Rectangle BoundingBox
        {
            get
            {
                return fBoundingBox;
            }
        }

        public override void Save(XmlWriter xml)
        {
            xml.WriteStartElement("alternateBox");
            // Poor is omitted, as in the base class.
            if (Confidence != RecognitionConfidence.Poor)
                xml.WriteAttributeString("confidence", Confidence.ToString());
            xml.WriteAttributeString("x", BoundingBox.X.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("y", BoundingBox.Y.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("width", BoundingBox.Width.ToString(CultureInfo.InvariantCulture));
            xml.WriteAttributeString("height", BoundingBox.Height.ToString(CultureInfo.InvariantCulture));
            xml.WriteString(Text);
            xml.WriteEndElement();
        }

        /// <summary>
        /// Hides the base FromXml and is declared to return Alternate even though it builds an
        /// AlternateBox, so callers need a cast to reach BoundingBox.
        /// </summary>
        public static new Alternate FromXml(object root, XmlReader xml)
        {
            Microsoft.Ink.RecognitionConfidence confidence = Microsoft.Ink.RecognitionConfidence.Poor;
            // Box attributes that are missing stay 0.
            Rectangle boundingBox = Rectangle.Empty;
            while (xml.MoveToNextAttribute())
            {
                switch (xml.Name)
                {
                    case "confidence": confidence = (Microsoft.Ink.RecognitionConfidence)Enum.Parse(typeof(Microsoft.Ink.RecognitionConfidence), xml.Value, true); break;
                    case "x": boundingBox.X = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture); break;
                    case "y": boundingBox.Y = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture); break;
                    case "width": boundingBox.Width = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture); break;
                    case "height": boundingBox.Height = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture); break;
                }
            }
            xml.MoveToElement();
            string alternateText = xml.ReadElementString();
            return new AlternateBox(root, alternateText, confidence, boundingBox);
        }
    }
}
