/*
 * Holds one file entry of a resource: its href and optional metadata. Load reads the href
 * attribute and a nested metadata element from a reader placed on a file element and leaves the
 * reader past that element, skipping all other children; Save writes the entry back as a file
 * element.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Globalization;

namespace Garviria.OnCourse.Scorm {
    public class ResourceFile {
        private string fHref = string.Empty;
        private Metadata fMetadata;

        public ResourceFile() {
        }

        /// <summary>
        /// Format or argument errors while reading attributes are traced and the attribute is
        /// skipped; only href is kept.
        /// </summary>
        internal void Load(XmlReader xml) {
            for(; xml.MoveToNextAttribute();) {
                try {
                    switch(xml.Name) {
                        case "href":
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
            if(!xml.IsEmptyElement) {
                xml.Read();
                for(; (xml.NodeType != XmlNodeType.EndElement) && !xml.EOF;) {
                    if(xml.NodeType == XmlNodeType.Element) {
                        switch(xml.Name) {
                            case "metadata":
                                Metadata metadata = new Metadata();
                                metadata.Load(xml);
                                fMetadata = metadata;
                                break;
                            default:
                                xml.Skip();
                                break;
                        }
                    } else {
                        xml.Skip();
                    }
                }
                // Consumes the end tag of the file element so the caller resumes at the next
                // sibling.
                xml.Read();
            } else {
                xml.Read();
            }
        }

        /// <summary>
        /// Writes href even when it is empty, and metadata only when some was loaded or assigned.
        /// </summary>
        internal void Save(XmlTextWriter writer) {
            writer.WriteStartElement("file");
            writer.WriteAttributeString("href", fHref);
            if(fMetadata != null) {
                fMetadata.Save(writer);
            }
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

        public Metadata Metadata {
            get {
                return fMetadata;
            }
            set {
                fMetadata = value;
            }
        }
    }
}
