/*
 * Holds the descriptive metadata block of a manifest entry and moves it between XML and memory.
 * Load walks a forward-only XmlReader that sits on the metadata start element. It hands each known
 * child to its own reader: LOM general, technical and educational, learning objectives, and custom
 * data. Every reader keeps the same contract: it starts on its element and leaves the reader just
 * past that element's end. Save writes the same structure back, skips any part that holds nothing,
 * and writes nothing at all when IsEmpty is true. Setters raise PropertyChanged only on a real
 * change, and Load raises it once with a null name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Garviria.OnCourse.Scorm
{
    public class Metadata : INotifyPropertyChanged
    {
        public static readonly string sGoCourseNamespace = "http://www.garviria.example/xsd/GoCourse";

        /// <summary>
        /// Every string field starts empty rather than null, so the IsNullOrEmpty checks in IsEmpty
        /// and Save treat an unloaded object as holding nothing.
        /// </summary>
        private string fSchema = string.Empty;
        private string fSchemaVersion = string.Empty;
        private string fTitle = string.Empty;
        private string fDescription = string.Empty;
        /// <summary>
        /// Null means no adlcp:location element was read; Save then omits the element and IsEmpty
        /// counts it as unset.
        /// </summary>
        private Uri fLocation;
        /// <summary>
        /// Keyed by the goc:data id. Load replaces this whole dictionary, so a reference taken from
        /// CustomData before Load does not show the loaded entries.
        /// </summary>
        private Dictionary<string, string> fCustomData = new Dictionary<string, string>();
        /// <summary>
        /// Holds only the value half of each LOM learningResourceType; the source is dropped on
        /// load and written back as a fixed string on save.
        /// </summary>
        private ObservableCollection<string> fLearningResourceTypes = new ObservableCollection<string>();
        /// <summary>
        /// Replaced wholesale when Load meets a goc:learningobjectives element.
        /// </summary>
        private LearningObjectives fLearningObjectives = new LearningObjectives();
        /// <summary>
        /// Filled from lom:location elements in document order; Load appends to it without clearing
        /// it first.
        /// </summary>
        private List<string> fLocations = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The subscriber check means raising with no handlers attached does nothing, instead of
        /// throwing.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Instances are built inside the package model, as Organization does for each metadata
        /// element it reads.
        /// </summary>
        internal Metadata()
        {
        }

        /// <summary>
        /// Reads a LOM langstring wrapper such as lom:title and returns the text of its lom:string
        /// child. For &lt;lom:title&gt;&lt;lom:string&gt;Intro&lt;/lom:string&gt;&lt;/lom:title&gt;
        /// it returns "Intro". With several lom:string children the last one wins; with none, or an
        /// empty one, it returns the empty string. Expects the reader on the wrapper's start tag
        /// and leaves it just past the wrapper's end tag, the contract every loader in this class
        /// keeps.
        /// </summary>
        private string LoadGeneralStringMetadata(XmlReader xml)
        {
            string value = string.Empty;
            // Returns from any attribute to the element node so that IsEmptyElement describes the
            // wrapper itself.
            xml.MoveToElement();

            // A self-closing wrapper has no end tag, so the single Read in the else branch is all
            // it takes to step past it.
            if (!xml.IsEmptyElement)
            {
                xml.Read();

                // Each pass consumes one whole child node, so the loop stops on the wrapper's end
                // tag; the EOF check also stops it on truncated input.
                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "lom:string":
                                if (!xml.IsEmptyElement)
                                {
                                    // Read moves onto the text node. ReadContentAsString collects
                                    // the text and stops on the lom:string end tag, and Skip then
                                    // steps past that end tag.
                                    xml.Read();
                                    value = xml.ReadContentAsString();
                                    xml.Skip();
                                }
                                else
                                {
                                    xml.Skip();
                                }
                                break;

                            default:
                                // Unknown child elements are skipped whole, subtree included, so
                                // they never disturb the loop's position.
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        // Text, whitespace and comments between children are stepped over one node
                        // at a time.
                        xml.Skip();
                    }
                }

                // Steps past the wrapper's end tag so the caller's loop sees the next sibling.
                xml.Read();
            }
            else
            {
                xml.Read();
            }

            return value;
        }

        /// <summary>
        /// Reads a LOM vocabulary pair such as lom:learningResourceType. It returns the lom:source
        /// text as the key and the lom:value text as the value. For
        /// &lt;lom:source&gt;LOMv1.0&lt;/lom:source&gt;&lt;lom:value&gt;exercise&lt;/lom:value&gt;
        /// the result is ("LOMv1.0", "exercise"). A missing or empty child leaves its half empty,
        /// and a repeated child keeps the last one. Reader positioning follows the same contract as
        /// LoadGeneralStringMetadata.
        /// </summary>
        private KeyValuePair<string, string> LoadSourceValueMetadata(XmlReader xml)
        {
            string source = string.Empty;
            string value = string.Empty;

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "lom:source":
                                if (!xml.IsEmptyElement)
                                {
                                    xml.Read();
                                    source = xml.ReadContentAsString();
                                    xml.Skip();
                                }
                                else
                                {
                                    xml.Skip();
                                }
                                break;

                            case "lom:value":
                                if (!xml.IsEmptyElement)
                                {
                                    xml.Read();
                                    value = xml.ReadContentAsString();
                                    xml.Skip();
                                }
                                else
                                {
                                    xml.Skip();
                                }
                                break;

                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }

                xml.Read();
            }
            else
            {
                xml.Read();
            }

            return new KeyValuePair<string, string>(source, value);
        }

        /// <summary>
        /// Reads lom:general and keeps only title and description. A child that does not appear
        /// leaves its field at whatever value it already held.
        /// </summary>
        private void LoadGeneralMetadata(XmlReader xml)
        {
            // metadata
            // general

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "lom:title":
                                // general
                                fTitle = LoadGeneralStringMetadata(xml);
                                break;

                            case "lom:description":
                                // general
                                fDescription = LoadGeneralStringMetadata(xml);
                                break;

                            default:
                                // general
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        // general
                        xml.Skip();
                    }
                }

                // general
                xml.Read();
            }
            else
            {

                // general

                xml.Read();
            }
        }

        /// <summary>
        /// Reads lom:technical and appends the text of every lom:location child to fLocations in
        /// document order; an empty lom:location adds nothing.
        /// </summary>
        private void LoadTechnicalMetadata(XmlReader xml)
        {
            // metadata
            // technical

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "lom:location":
                                // technical
                                // location
                                if (!xml.IsEmptyElement)
                                {
                                    xml.Read();
                                    fLocations.Add(xml.ReadContentAsString());
                                    // location
                                    xml.Skip();
                                }
                                else
                                {
                                    xml.Skip();
                                }
                                break;

                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }

                // technical
                xml.Read();
            }
            else
            {
                // technical

                xml.Read();
            }
        }

        /// <summary>
        /// Reads lom:educational and adds the value of each lom:learningResourceType. Duplicates
        /// are kept, and an entry with no value adds an empty string.
        /// </summary>
        private void LoadEducationalMetadata(XmlReader xml)
        {
            // metadata
            // educational

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "lom:learningResourceType":
                                // educational
                                fLearningResourceTypes.Add(LoadSourceValueMetadata(xml).Value);
                                break;

                            default:
                                // educational
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        // educational
                        xml.Skip();
                    }
                }

                // educational
                xml.Read();
            }
            else
            {
                // educational

                xml.Read();
            }
        }

        /// <summary>
        /// Sends the children of lom:lom to the general, technical and educational readers and
        /// skips other LOM categories whole. Names are matched as written, prefix included, so
        /// these elements are read only when they carry the lom prefix.
        /// </summary>
        private void LoadLomMetadata(XmlReader xml)
        {
            // metadata
            // lom

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "lom:general":
                                // lom
                                // general
                                LoadGeneralMetadata(xml);
                                break;

                            case "lom:technical":
                                // lom
                                // technical
                                LoadTechnicalMetadata(xml);
                                break;

                            case "lom:educational":
                                // lom
                                // educational
                                LoadEducationalMetadata(xml);
                                break;

                            default:
                                // lom
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        // lom
                        xml.Skip();
                    }
                }

                // lom
                xml.Read();
            }
            else
            {
                // lom

                xml.Read();
            }
        }
        /// <summary>
        /// Fills this object from a metadata element. The reader must be on that element's start
        /// tag or on one of its attributes; on return it sits just past the end tag, so the caller
        /// can go on with the next sibling. Title, description, schema and location are overwritten
        /// only when their elements appear, while locations and resource types are added to what is
        /// already held.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            while (xml.MoveToNextAttribute())
            {
                try
                {
                    string name = xml.Name;

                }
                catch (System.FormatException ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ex));
                }
                catch (System.ArgumentException ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ex));
                }
            }

            // Back on the element node whether or not any attributes were visited, so
            // IsEmptyElement is accurate.
            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            // For schema, schemaversion and location, Read moves onto the text
                            // node, ReadContentAsString stops on the end tag, and Skip steps past
                            // it.
                            case "schema":
                                // metadata
                                xml.Read();
                                fSchema = xml.ReadContentAsString();
                                // schema
                                xml.Skip();
                                break;

                            case "schemaversion":
                                // metadata
                                xml.Read();
                                fSchemaVersion = xml.ReadContentAsString();
                                // schemaversion
                                xml.Skip();
                                break;

                            case "adlcp:location":
                                // metadata
                                xml.Read();
                                // RelativeOrAbsolute keeps a package-relative path as a relative
                                // Uri instead of requiring a full address.
                                fLocation = new Uri(xml.ReadContentAsString(), UriKind.RelativeOrAbsolute);
                                // adlcp:location
                                xml.Skip();
                                break;

                            case "lom:lom":
                                // metadata
                                LoadLomMetadata(xml);
                                break;

                            case "goc:learningobjectives":
                                // LearningObjectives.Load consumes this element, and its result
                                // replaces any earlier objectives.
                                fLearningObjectives = LearningObjectives.Load(xml);
                                break;

                            case "goc:custom":
                                // The whole dictionary is replaced, so only entries from the last
                                // goc:custom element survive.
                                fCustomData = LoadCustomData(xml);
                                break;
                            default:
                                // metadata
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        // metadata
                        xml.Skip();
                    }
                }

                // metadata
                xml.Read();
            }
            else
            {
                // metadata

                xml.Read();
            }

            // A null property name tells bound listeners that every property may have changed, so
            // one event covers all the fields set above.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Builds a fresh dictionary from the goc:data children of goc:custom, taking each entry's
        /// id and value attributes. For &lt;goc:data id="a" value="1"/&gt;&lt;goc:data id="a"
        /// value="2"/&gt; the result is {a: "2"}, because a repeated id replaces the earlier entry.
        /// An entry missing either attribute stores the empty string for that half.
        /// </summary>
        private Dictionary<string, string> LoadCustomData(XmlReader xml)
        {
            Dictionary<string, string> customData = new Dictionary<string, string>();
            while (xml.MoveToNextAttribute())
            {
                string name = xml.Name;
            }

            xml.MoveToElement();
            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        string id, value;
                        switch (xml.Name)
                        {
                            case "goc:data":
                                id = string.Empty;
                                value = string.Empty;

                                // The first pass looks at the element itself, whose name matches
                                // neither case. Each later pass sits on one attribute, until
                                // MoveToNextAttribute reports that none are left.
                                while (true)
                                {
                                    switch (xml.Name)
                                    {
                                        case "id":
                                        id = xml.Value;
                                        break;
                                        case "value":
                                        value = xml.Value;
                                        break;
                                    }

                                    if (!xml.MoveToNextAttribute())
                                        break;
                                }

                                // Removing first lets a repeated id overwrite the earlier entry
                                // instead of making Add throw.
                                if (customData.ContainsKey(id))
                                {
                                    customData.Remove(id);
                                }
                                customData.Add(id, value);
                                // The attribute walk leaves the reader on an attribute, so it must
                                // return to the element before Skip can pass the whole goc:data
                                // element.
                                xml.MoveToElement();
                                xml.Skip();
                                break;
                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }
                xml.Read();
            }
            else
            {
                xml.Read();
            }

            return customData;
        }

        /// <summary>
        /// True when no schema, version, location, LOM content, learning objectives or custom data
        /// is held; Save relies on it to decide whether to write a metadata element at all.
        /// </summary>
        internal bool IsEmpty()
        {
            return string.IsNullOrEmpty(fSchema) && string.IsNullOrEmpty(fSchemaVersion) && IsLomEmpty() && fLocation == null && fCustomData.Count == 0 && (fLearningObjectives == null || fLearningObjectives.Count == 0);
        }

        /// <summary>
        /// LOM counts as empty only when its general, educational and technical parts are all
        /// empty; these are the same per-part checks Save uses to decide which lom elements to
        /// open.
        /// </summary>
        private bool IsLomEmpty()
        {
            return IsLomGeneralEmpty() && IsLomEducationalEmpty() && IsLomTechnicalEmpty();
        }

        private bool IsLomGeneralEmpty()
        {
            return string.IsNullOrEmpty(fTitle) && string.IsNullOrEmpty(fDescription);
        }

        private bool IsLomEducationalEmpty()
        {
            return fLearningResourceTypes.Count == 0;
        }

        private bool IsLomTechnicalEmpty()
        {
            return fLocations.Count == 0;
        }

        /// <summary>
        /// Writes in canonical form, the same as Save(writer, true).
        /// </summary>
        public void Save(XmlTextWriter writer)
        {
            Save(writer, true);
        }

        /// <summary>
        /// Writes the metadata element with its children in this order: schema, schemaversion,
        /// location, lom, learning objectives, custom data. Each part is written only when it holds
        /// something. Element names are passed with their prefixes included.
        /// </summary>
        public void Save(XmlTextWriter writer, bool canonical)
        {
            if (!IsEmpty())
            {
                writer.WriteStartElement("metadata");
                
                if (!string.IsNullOrEmpty(fSchema))
                {
                    // With canonical set, schema and schemaversion are written as fixed values
                    // whenever any value is held, so a stored variant is normalised on output. The
                    // non-canonical path writes the stored text unchanged.
                    if (!canonical)
                    {
                        writer.WriteElementString("schema", fSchema);
                    }
                    else
                    {
                        writer.WriteElementString("schema", "ADL SCORM");
                    }
                }
                if (!string.IsNullOrEmpty(fSchemaVersion))
                {
                    if (!canonical)
                    {
                        writer.WriteElementString("schemaversion", fSchemaVersion);
                    }
                    else
                    {
                        writer.WriteElementString("schemaversion", "2004 3rd Edition");
                    }
                }
                if (fLocation != null)
                {
                    writer.WriteElementString("adlcp:location", fLocation.ToString());
                }
                if (!IsLomEmpty())
                {
                    writer.WriteStartElement("lom:lom");
                    if (!IsLomGeneralEmpty())
                    {
                        writer.WriteStartElement("lom:general");
                        {
                            if (!string.IsNullOrEmpty(fTitle))
                            {
                                writer.WriteStartElement("lom:title");
                                writer.WriteElementString("lom:string", fTitle);
                                writer.WriteEndElement();
                            }
                            if (!string.IsNullOrEmpty(fDescription))
                            {
                                writer.WriteStartElement("lom:description");
                                writer.WriteElementString("lom:string", fDescription);
                                writer.WriteEndElement();
                            }
                        }
                        writer.WriteEndElement();
                    }

                    if (!IsLomEducationalEmpty())
                    {
                        writer.WriteStartElement("lom:educational");
                        if (fLearningResourceTypes.Count > 0)
                        {
                            foreach (string lrt in fLearningResourceTypes)
                            {
                                writer.WriteStartElement("lom:learningResourceType");
                                // Every resource type gets the same fixed source because only
                                // values are kept in memory; loading and then saving turns any
                                // source into this one.
                                writer.WriteElementString("lom:source", "LOMv1.0");
                                writer.WriteElementString("lom:value", lrt);
                                writer.WriteEndElement();
                            }
                        }
                        writer.WriteEndElement();
                    }
                    if (!IsLomTechnicalEmpty())
                    {
                        writer.WriteStartElement("lom:technical");
                        foreach (string locRelative in fLocations)
                        {
                            writer.WriteElementString("lom:location", locRelative);

                        }
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
                // Learning objectives write themselves; nothing is written for a null or empty
                // collection.
                if (fLearningObjectives != null && fLearningObjectives.Count > 0)
                {
                    fLearningObjectives.Save(writer);
                }
                if (fCustomData.Count > 0)
                {
                    writer.WriteStartElement("goc:custom");
                    foreach (KeyValuePair<string, string> data in fCustomData)
                    {
                        // Entries with an empty id or value are dropped, so when every entry is
                        // blank an empty goc:custom element is written.
                        if (!string.IsNullOrEmpty(data.Key) && !string.IsNullOrEmpty(data.Value))
                        {
                            writer.WriteStartElement("goc:data");
                            writer.WriteAttributeString("id", data.Key);
                            writer.WriteAttributeString("value", data.Value);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Uri's != compares addresses by value, so assigning an equal Uri raises no event.
        /// </summary>
        public Uri Location
        {
            get
            {
                return fLocation;
            }
            set
            {
                if (fLocation != value)
                {
                    fLocation = value;
                    NotifyPropertyChanged("Location");
                }
            }
        }
        /// <summary>
        /// Like the other string setters, it compares by content and raises PropertyChanged only
        /// when the text actually differs.
        /// </summary>
        public string Schema
        {
            get
            {
                return fSchema;
            }
            set
            {
                if (fSchema != value)
                {
                    fSchema = value;
                    NotifyPropertyChanged("Schema");
                }
            }
        }
        public string SchemaVersion
        {
            get
            {
                return fSchemaVersion;
            }
            set
            {
                if (fSchemaVersion != value)
                {
                    fSchemaVersion = value;
                    NotifyPropertyChanged("SchemaVersion");
                }
            }
        }
        public string Title
        {
            get
            {
                return fTitle;
            }
            set
            {
                if (fTitle != value)
                {
                    fTitle = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }
        public string Description
        {
            get
            {
                return fDescription;
            }
            set
            {
                if (fDescription != value)
                {
                    fDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Returns the live list; changes made through it raise no PropertyChanged and are written
        /// by the next Save.
        /// </summary>
        public List<string> Locations
        {
            get
            {
                return fLocations;
            }
        }
        /// <summary>
        /// Live collection: its own CollectionChanged fires on edits, but this object raises no
        /// PropertyChanged for them.
        /// </summary>
        public ObservableCollection<string> LearningResourceTypes
        {
            get
            {
                return fLearningResourceTypes;
            }
        }
        public LearningObjectives LearningObjectives
        {
            get
            {
                return fLearningObjectives;
            }
        }
        /// <summary>
        /// Live dictionary that Load replaces, so callers must read this property again after a
        /// load.
        /// </summary>
        public Dictionary<string, string> CustomData
        {
            get
            {
                return fCustomData;
            }
        }
    }
}
