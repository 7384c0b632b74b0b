/*
 * Represents one resource entry of a manifest. Load resets the scalar fields and the file list,
 * reads attributes and the child file, dependency and metadata elements, and then raises a single
 * all-properties notification; Save writes them back in a fixed order. ResolveHref picks a launch
 * path, falling back to the first file with a non-empty href, and resolves it against the resource
 * base and then the manifest base. Setters notify only on a real change, while Files is a plain
 * list whose edits raise nothing.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Garviria.OnCourse.Scorm {
    public class Resource : INotifyPropertyChanged {
        private string fId = string.Empty;
        private string fType = string.Empty;
        private string fHref = string.Empty;
        private Uri fBase;
        private ScormType fScormType = ScormType.Asset;
        private bool fPersistState = false;
        private List<ResourceFile> fFiles = new List<ResourceFile>();
        private Metadata fMetadata;
        private Dependency fDependency;

        public Resource() {
        }
		
        /// <summary>
        /// The reset at the start makes a reused Resource drop its earlier id, type, href, scorm
        /// type, persist flag and files before reading; fBase, fMetadata and fDependency are not
        /// reset here.
        /// </summary>
        internal void Load(XmlReader xml) {
            fId = string.Empty;
            fType = string.Empty;
            fHref = string.Empty;
            fScormType = ScormType.Asset;
            fPersistState = false;
            fFiles = new List<ResourceFile>();
            for(; xml.MoveToNextAttribute();) {
                try {
                    switch(xml.Name) {
                        case "identifier":
                            fId = xml.Value;
                            break;
                        case "type":
                            fType = xml.Value;
                            break;
                        case "href":
                            fHref = xml.Value;
                            break;
                        case "xml:base":
                            // A malformed value makes the Uri constructor throw
                            // UriFormatException, a FormatException, which is traced below and
                            // leaves fBase unchanged.
                            fBase = new Uri(xml.Value, UriKind.RelativeOrAbsolute);
                            break;
                        case "adlcp:scormtype":
                        case "adlcp:scormType":
                            // Both spellings of the attribute are accepted; see LoadScormType for
                            // how values map.
                            fScormType = LoadScormType(xml.Value);
                            break;
                        case "adlcp:persistState":
                            fPersistState = XmlConvert.ToBoolean(xml.Value);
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
                fFiles.Clear();
                for(; (xml.NodeType != XmlNodeType.EndElement) && !xml.EOF;) {
                    if(xml.NodeType == XmlNodeType.Element) {
                        switch(xml.Name) {
                            case "metadata":
                                Metadata metadata = new Metadata();
                                metadata.Load(xml);
                                fMetadata = metadata;
                                break;
                            case "file":
                                ResourceFile file = new ResourceFile();
                                file.Load(xml);
                                fFiles.Add(file);
                                break;
                            case "dependency":
                                Dependency dependency = new Dependency();
                                dependency.Load(xml);
                                // Each dependency element replaces the previous one, so only the
                                // last is kept.
                                fDependency = dependency;
                                break;
                            default:
                                xml.Skip();
                                break;
                        }
                    } else {
                        xml.Skip();
                    }
                }
                // Consumes the resource's end tag so the caller continues at the next sibling.
                xml.Read();
            } else {
                xml.Read();
            }
            NotifyPropertyChanged(null);
        }

        internal void Save(XmlTextWriter writer) {
            writer.WriteStartElement("resource");
            writer.WriteAttributeString("identifier", fId);
            if(!String.IsNullOrEmpty(fType)) {
                writer.WriteAttributeString("type", fType);
            }
            // Always written, as the lowercased enum name, so Sco becomes "sco", which
            // LoadScormType reads back.
            writer.WriteAttributeString("adlcp:scormType", fScormType.ToString().ToLowerInvariant());
            // The base attribute is left out when the Uri's string form is empty.
            if((fBase != null) && !String.IsNullOrEmpty(fBase.ToString())) {
                writer.WriteAttributeString("xml:base", fBase.ToString());
            }
            if(!String.IsNullOrEmpty(fHref)) {
                writer.WriteAttributeString("href", fHref);
            }
            if(fPersistState) {
                writer.WriteAttributeString("adlcp:persistState", "true");
            }
            // Children are written as files, then the dependency, then metadata, whatever order
            // they were read in.
            foreach(ResourceFile file in fFiles) {
                file.Save(writer);
            }
            if(fDependency != null) {
                fDependency.Save(writer);
            }
            if(fMetadata != null) {
                fMetadata.Save(writer);
            }

            writer.WriteEndElement();
        }

        public string Id {
            get {
                return fId;
            }
            set {
                if(fId != value) {
                    fId = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public string Type {
            get {
                return fType;
            }
            set {
                if(fType != value) {
                    fType = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        public string Href {
            get {
                return fHref;
            }
            set {
                if(fHref != value) {
                    fHref = value;
                    NotifyPropertyChanged("Href");
                }
            }
        }
		
        public Uri Base {
            get {
                return fBase;
            }
            set {
                if(fBase != value) {
                    fBase = value;
                    NotifyPropertyChanged("Base");
                }
            }
        }

        public ScormType ScormType {
            get {
                return fScormType;
            }
            set {
                if(fScormType != value) {
                    fScormType = value;
                    NotifyPropertyChanged("ScormType");
                }
            }
        }

        public bool PersistState {
            get {
                return fPersistState;
            }
            set {
                if(fPersistState != value) {
                    fPersistState = value;
                    NotifyPropertyChanged("PersistState");
                }
            }
        }

        public Metadata Metadata {
            get {
                return fMetadata;
            }
            set {
                if(fMetadata != value) {
                    fMetadata = value;
                    NotifyPropertyChanged("Metadata");
                }
            }
        }

        /// <summary>
        /// The list itself is returned, so callers edit it in place; those edits raise no
        /// PropertyChanged.
        /// </summary>
        public List<ResourceFile> Files {
            get {
                return fFiles;
            }
        }

        public Dependency Dependency {
            get {
                return fDependency;
            }
            set {
                if(fDependency != value) {
                    fDependency = value;
                    NotifyPropertyChanged("Dependency");
                }
            }
        }

        /// <summary>
        /// Uses fHref, or else the first file with a non-empty href, then prefixes a relative
        /// result with the resource base and then the manifest base. Relative bases are joined by
        /// plain string concatenation, so "content/" plus "a/b.html" gives "content/a/b.html" and a
        /// manifest base "pkg/" then gives "pkg/content/a/b.html", while "content" would give
        /// "contenta/b.html". Absolute bases use Uri combining rules. With no href anywhere, fHref
        /// is returned as is.
        /// </summary>
        public string ResolveHref(Manifest manifest) {
            string href = fHref;
            if(String.IsNullOrEmpty(href)) {
                foreach(ResourceFile file in fFiles) {
                    if(!String.IsNullOrEmpty(file.Href)) {
                        href = file.Href;
                        break;
                    }
                }
            }
            if(!String.IsNullOrEmpty(href)) {
                Uri resolved = new Uri(href, UriKind.RelativeOrAbsolute);
                if(!resolved.IsAbsoluteUri && fBase != null) {
                    if(!fBase.IsAbsoluteUri) {
                        resolved = new Uri(fBase + resolved.ToString(), UriKind.RelativeOrAbsolute);
                    } else {
                        resolved = new Uri(fBase, resolved);
                    }
                }
                // Skipped when there is no manifest or the path is already absolute, for example
                // after an absolute resource base.
                if((manifest != null) && !resolved.IsAbsoluteUri && manifest.Base != null) {
                    if(!manifest.Base.IsAbsoluteUri) {
                        resolved = new Uri(manifest.Base + resolved.ToString(), UriKind.RelativeOrAbsolute);
                    } else {
                        resolved = new Uri(manifest.Base, resolved);
                    }
                }
                href = resolved.ToString();
            }
            return href;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The match is case-sensitive: only "sco" gives Sco, and every other value, including
        /// "SCO" or an empty string, gives Asset.
        /// </summary>
        internal static ScormType LoadScormType(string value) {
            switch(value) {
                case "sco": return ScormType.Sco;
                case "asset": return ScormType.Asset;
            }
            return ScormType.Asset;
        }
    }
}
