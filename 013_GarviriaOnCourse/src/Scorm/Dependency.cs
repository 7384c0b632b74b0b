/*
 * Holds one dependency entry of a resource. Load keeps only the identifierref attribute and skips
 * any child content, leaving the reader past the element, and Save writes it back as a dependency
 * element with no children.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Globalization;

namespace Garviria.OnCourse.Scorm {
    public class Dependency {
        /// <summary>
        /// Despite the name, this holds the identifierref attribute value, and Save writes it under
        /// identifierref again.
        /// </summary>
        private string fHref = string.Empty;

        public Dependency() {
        }

        internal void Load(XmlReader xml) {
            for(; xml.MoveToNextAttribute();) {
                try {
                    switch(xml.Name) {
                        case "identifierref":
                            fHref = xml.Value;
                            break;
                    }
                } catch(FormatException fe) {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", new object[] { xml.ToString(), fe }));
                } catch(ArgumentException ae) {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", new object[] { xml.ToString(), ae }));
                }
            }
            xml.MoveToElement();
            // Child elements carry nothing that is kept, so every child node is skipped until the
            // end tag.
            if(!xml.IsEmptyElement) {
                xml.Read();
                for(; (xml.NodeType != XmlNodeType.EndElement) && !xml.EOF;) {
                    if(xml.NodeType == XmlNodeType.Element) {
                        switch(xml.Name) {
                            default:
                                xml.Skip();
                                break;
                        }
                    } else {
                        xml.Skip();
                    }
                }
                xml.Read();
            } else {
                xml.Read();
            }
        }

        internal void Save(XmlTextWriter writer) {
            writer.WriteStartElement("dependency");
            // Written even when empty, since the element has no other content.
            writer.WriteAttributeString("identifierref", fHref);
            writer.WriteEndElement();
        }

        public string Href {
            get {
                return fHref;
            }
            set {
                fHref = value;
            }
        }
    }
}
