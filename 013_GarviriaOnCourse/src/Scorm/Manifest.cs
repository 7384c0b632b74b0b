/*
 * Loads a content package's imsmanifest.xml, from a package folder or from a .zip file, into its
 * organizations, resources and manifest-level metadata. After the parse every item is tied to its
 * parent item and to the resource its identifierref names, and every sequencing block that names
 * an entry of the sequencingCollection by IDRef is merged with that entry, and an item with no
 * primary objective gets the implied one. Organizations keeps the organizations in document order
 * and knows which one is the default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// The organizations element of a manifest.
    /// </summary>
    public class Organizations
    {
        private string fDefault = string.Empty;
        private List<Organization> fList = new List<Organization>();

        public List<Organization> List
        {
            get
            {
                return fList;
            }
        }

        public string Default
        {
            get
            {
                return fDefault;
            }
            set
            {
                fDefault = value;
            }
        }

        /// <summary>
        /// The organization the default attribute names, else the first; null when there is none.
        /// </summary>
        public Organization GetDefault()
        {
            foreach (Organization organization in fList)
            {
                if (organization.Id == fDefault)
                {
                    return organization;
                }
            }
            return fList.Count > 0 ? fList[0] : null;
        }

        internal void Load(XmlReader xml, Manifest manifest)
        {
            fDefault = xml.GetAttribute("default") ?? string.Empty;
            if (!xml.IsEmptyElement)
            {
                xml.Read();
                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "organization")
                    {
                        Organization organization = new Organization();
                        organization.Load(xml);
                        organization.Manifest = manifest;
                        fList.Add(organization);
                    }
                    else
                    {
                        xml.Skip();
                    }
                }
            }
            xml.Read();
        }
    }

    /// <summary>
    /// A content package manifest.
    /// </summary>
    public class Manifest
    {
        public const string sManifest = "imsmanifest.xml";

        private string fId = string.Empty;
        private string fVersion = string.Empty;
        private Uri fBase;
        private Metadata fMetadata = new Metadata();
        private Organizations fOrganizations = new Organizations();
        private List<Resource> fResources = new List<Resource>();
        private Dictionary<string, Sequencing> fSequencingCollection = new Dictionary<string, Sequencing>();

        private Manifest()
        {
        }

        /// <summary>
        /// Loads the manifest of the package at path: a folder holding imsmanifest.xml, or a .zip
        /// file holding it. folder names the package's folder the manifest sits in, relative to
        /// the package (empty: its root). Null when there is no manifest or it cannot be parsed.
        /// </summary>
        public static Manifest Load(string path, string folder)
        {
            string name = string.IsNullOrEmpty(folder) ? sManifest : folder.Replace('\\', '/').Trim('/') + "/" + sManifest;
            try
            {
                if (File.Exists(path) && Path.GetExtension(path).ToLowerInvariant() == ".zip")
                {
                    ZipFile zip = new ZipFile(path);
                    try
                    {
                        int index = zip.FindEntry(name, true);
                        if (index < 0)
                        {
                            return null;
                        }
                        using (Stream stream = zip.GetInputStream(zip[index]))
                        {
                            return Load(stream);
                        }
                    }
                    finally
                    {
                        zip.Close();
                    }
                }
                string file = Path.Combine(path, name);
                if (!File.Exists(file))
                {
                    return null;
                }
                using (Stream stream = File.OpenRead(file))
                {
                    return Load(stream);
                }
            }
            catch (XmlException ex)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", path, ex));
                return null;
            }
        }

        private static Manifest Load(Stream stream)
        {
            Manifest manifest = new Manifest();
            using (XmlTextReader xml = new XmlTextReader(stream))
            {
                xml.XmlResolver = null;
                xml.WhitespaceHandling = WhitespaceHandling.None;
                xml.MoveToContent();
                manifest.Load(xml);
            }
            manifest.Resolve();
            return manifest;
        }

        private void Load(XmlReader xml)
        {
            fId = xml.GetAttribute("identifier") ?? string.Empty;
            fVersion = xml.GetAttribute("version") ?? string.Empty;
            string xmlBase = xml.GetAttribute("xml:base");
            if (!string.IsNullOrEmpty(xmlBase))
            {
                fBase = new Uri(xmlBase, UriKind.RelativeOrAbsolute);
            }
            if (xml.IsEmptyElement)
            {
                return;
            }
            xml.Read();
            while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
            {
                if (xml.NodeType != XmlNodeType.Element)
                {
                    xml.Skip();
                    continue;
                }
                switch (xml.Name)
                {
                    case "metadata":
                        Metadata metadata = new Metadata();
                        metadata.Load(xml);
                        fMetadata = metadata;
                        break;
                    case "organizations":
                        fOrganizations.Load(xml, this);
                        break;
                    case "resources":
                        LoadResources(xml);
                        break;
                    case "imsss:sequencingCollection":
                        LoadSequencingCollection(xml);
                        break;
                    default:
                        xml.Skip();
                        break;
                }
            }
        }

        /// <summary>
        /// The resources' xml:base is joined to the manifest's, so that Resource.ResolveHref
        /// prefixes both.
        /// </summary>
        private void LoadResources(XmlReader xml)
        {
            string xmlBase = xml.GetAttribute("xml:base");
            if (!string.IsNullOrEmpty(xmlBase))
            {
                Uri resourcesBase = new Uri(xmlBase, UriKind.RelativeOrAbsolute);
                if (fBase == null || resourcesBase.IsAbsoluteUri)
                {
                    fBase = resourcesBase;
                }
                else if (fBase.IsAbsoluteUri)
                {
                    fBase = new Uri(fBase, resourcesBase);
                }
                else
                {
                    fBase = new Uri(fBase + resourcesBase.ToString(), UriKind.RelativeOrAbsolute);
                }
            }
            if (!xml.IsEmptyElement)
            {
                xml.Read();
                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "resource")
                    {
                        Resource resource = new Resource();
                        resource.Load(xml);
                        fResources.Add(resource);
                    }
                    else
                    {
                        xml.Skip();
                    }
                }
            }
            xml.Read();
        }

        private void LoadSequencingCollection(XmlReader xml)
        {
            if (!xml.IsEmptyElement)
            {
                xml.Read();
                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "imsss:sequencing")
                    {
                        Sequencing sequencing = new Sequencing();
                        sequencing.Load(xml);
                        fSequencingCollection[sequencing.Id] = sequencing;
                    }
                    else
                    {
                        xml.Skip();
                    }
                }
            }
            xml.Read();
        }

        /// <summary>
        /// Ties the items of every organization to their parents and resources, merges the
        /// sequencing blocks that refer to the collection and adds implied primary objectives.
        /// </summary>
        private void Resolve()
        {
            foreach (Organization organization in fOrganizations.List)
            {
                organization.Sequencing = ResolveSequencing(organization.Sequencing);
                foreach (Item item in organization.Items)
                {
                    Resolve(item, null);
                }
            }
        }

        private void Resolve(Item item, Item parent)
        {
            item.Parent = parent;
            if (!string.IsNullOrEmpty(item.fIdentifierRef))
            {
                Resource resource = FindResource(item.fIdentifierRef);
                if (resource != null)
                {
                    item.Resource = resource;
                }
            }
            item.Sequencing = ResolveSequencing(item.Sequencing);
            // An activity with no primary objective has an implied one, which rollup reads.
            if (item.Sequencing.PrimaryObjective == null)
            {
                item.Sequencing.Objectives.Add(new Objective(true));
            }
            foreach (Item child in item.Items)
            {
                Resolve(child, item);
            }
        }

        private Sequencing ResolveSequencing(Sequencing sequencing)
        {
            Sequencing shared;
            if (sequencing != null && !string.IsNullOrEmpty(sequencing.fIdRef) && fSequencingCollection.TryGetValue(sequencing.fIdRef, out shared))
            {
                return Sequencing.Merge(shared, sequencing);
            }
            return sequencing;
        }

        public Resource FindResource(string id)
        {
            foreach (Resource resource in fResources)
            {
                if (resource.Id == id)
                {
                    return resource;
                }
            }
            return null;
        }

        public string Id
        {
            get
            {
                return fId;
            }
        }

        /// <summary>
        /// The manifest element's version attribute.
        /// </summary>
        public string Version
        {
            get
            {
                return fVersion;
            }
        }

        /// <summary>
        /// The xml:base of the manifest joined with that of its resources; null when neither is
        /// set.
        /// </summary>
        public Uri Base
        {
            get
            {
                return fBase;
            }
        }

        public Metadata Metadata
        {
            get
            {
                return fMetadata;
            }
        }

        public Organizations Organizations
        {
            get
            {
                return fOrganizations;
            }
        }

        public List<Resource> Resources
        {
            get
            {
                return fResources;
            }
        }
    }
}
