/*
 * Reads, writes and merges the adlseq:constrainedChoiceConsiderations element, which holds two
 * booleans: preventActivation and constrainChoice, both false by default. Load records which
 * attributes the manifest supplied, so that Merge lets a second definition override only those.
 * Save writes just the attributes that are true and skips the element when neither is.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// Represents an adlseq:constrainedChoiceConsiderations element in IMS Sequencing and Navigation.
    /// </summary>
    public class ConstrainedChoiceConsiderations
    {
        public static ConstrainedChoiceConsiderations Merge(ConstrainedChoiceConsiderations first, ConstrainedChoiceConsiderations second)
        {
            ConstrainedChoiceConsiderations result = new ConstrainedChoiceConsiderations();

            result.PreventActivation = first.PreventActivation;
            if (second.fPreventActivationLoaded)
            {
                result.PreventActivation = second.PreventActivation;
            }

            result.ConstrainChoice = first.ConstrainChoice;
            if (second.fConstrainChoiceLoaded)
            {
                result.ConstrainChoice = second.ConstrainChoice;
            }

            return result;
        }

        public ConstrainedChoiceConsiderations()
        { }

        /// <summary>
        /// The reader must be positioned on the adlseq:constrainedChoiceConsiderations element;
        /// after return it is on the node that follows it.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fPreventActivation = false;
            fConstrainChoice = false;
            fPreventActivationLoaded = false;
            fConstrainChoiceLoaded = false;

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "preventActivation":
                            fPreventActivation = XmlConvert.ToBoolean(xml.Value);
                            fPreventActivationLoaded = true;
                            break;
                        case "constrainChoice":
                            fConstrainChoice = XmlConvert.ToBoolean(xml.Value);
                            fConstrainChoiceLoaded = true;
                            break;
                    }
                }
                catch (FormatException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
                }
            }
            xml.MoveToElement();
            if (xml.IsEmptyElement == false)
            {
                xml.Read();
                while ((xml.NodeType != XmlNodeType.EndElement) && (xml.EOF == false))
                {
                    xml.Skip();
                }

                // Move past end element
                xml.Read();
            }
            else
            {
                // skip empty element
                xml.Read();
            }
        }

        internal bool IsEmpty()
        {
            return !fPreventActivation && !fConstrainChoice;
        }

        internal void Save(XmlTextWriter writer)
        {
            if (IsEmpty() == false)
            {
                writer.WriteStartElement("adlseq:constrainedChoiceConsiderations");
                if (fPreventActivation)
                {
                    writer.WriteAttributeString("preventActivation", "true");
                }
                if (fConstrainChoice)
                {
                    writer.WriteAttributeString("constrainChoice", "true");
                }
                writer.WriteEndElement();
            }
        }

        public bool PreventActivation
        {
            get { return fPreventActivation; }
            set { fPreventActivation = value; }
        }

        public bool ConstrainChoice
        {
            get { return fConstrainChoice; }
            set { fConstrainChoice = value; }
        }

        private bool fPreventActivation = false;
        private bool fConstrainChoice = false;
        private bool fPreventActivationLoaded = false;
        private bool fConstrainChoiceLoaded = false;
    }
}
