/*
 * Models one course organization: its identifier, title, metadata, sequencing and tree of items.
 * Load reads an organization element from a forward-only reader and hands metadata, item and
 * sequencing children to their own loaders. Save writes the same parts back in a fixed order. The
 * remaining methods walk the item tree recursively: FindItem searches it depth-first, and the two
 * Hide methods mark items through SetIsHiddenInMemory without removing them from the tree.
 */
using System.Collections.ObjectModel;
using System.Xml;

namespace Garviria.OnCourse.Scorm
{
    public class Organization
    {
        private string fId;
        private string fTitle;
        private ObservableCollection<Item> fItems = new ObservableCollection<Item>();
        private Sequencing fSequencing = new Sequencing();
        private Metadata fMetadata = new Metadata();
        /// <summary>
        /// Set by the owner through the Manifest property; Load leaves it untouched.
        /// </summary>
        private Manifest fManifest = null;
        /// <summary>
        /// Defaults to true, and Load restores that before reading the attribute, so a missing or
        /// unparsable value means true.
        /// </summary>
        private bool fObjectiveGlobalToSystem = true;

        internal Organization()
        {

        }

        /// <summary>
        /// Reads an organization element after resetting id, title, items, sequencing and the
        /// global-objectives flag; metadata is replaced only if a metadata child appears. The
        /// reader must start on the element and ends just past its end tag.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fId = string.Empty;
            fTitle = string.Empty;
            fItems.Clear();
            fSequencing = new Sequencing();
            fObjectiveGlobalToSystem = true;


            Metadata meta;
            Item item;
            Sequencing sequencing;

            string name;
            while (xml.MoveToNextAttribute())
            {
                try
                {
                    name = xml.Name;

                    switch (name)
                    {
                        case "identifier":
                            fId = xml.Value;
                            break;
                        case "structure":
                            break;
                        case "adlseq:objectivesGlobalToSystem":
                            // XmlConvert accepts true, false, 1 and 0. Any other text throws
                            // FormatException, which is traced below while the flag keeps its
                            // default.
                            fObjectiveGlobalToSystem = System.Xml.XmlConvert.ToBoolean(xml.Value);
                            break;
                    }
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

            xml.MoveToElement();
            if (!xml.IsEmptyElement)
            {
                xml.Read();
                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        name = xml.Name;

                        switch (name)
                        {
                            case "title":
                                if (!xml.IsEmptyElement)
                                {
                                    xml.Read();
                                    fTitle = xml.ReadContentAsString();
                                    xml.Skip();
                                }
                                else
                                {
                                    xml.Skip();
                                }
                                break;

                            case "metadata":
                                // The new metadata object is assigned only after it has loaded,
                                // and it replaces the one this organization was created with.
                                meta = new Metadata();
                                meta.Load(xml);
                                fMetadata = meta;
                                break;

                            case "item":
                                // Top-level items are appended in document order; each Item.Load
                                // consumes its own subtree, nested items included.
                                item = new Item();
                                item.Load(xml);
                                fItems.Add(item);
                                break;

                            case "imsss:sequencing":
                                sequencing = new Sequencing();
                                sequencing.Load(xml);
                                fSequencing = sequencing;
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
        }

        /// <summary>
        /// Writes the identifier, title, metadata, items and sequencing in that order. Metadata
        /// always goes through its canonical overload, whatever canonical says, and writes nothing
        /// when empty. The canonical flag is passed on to each item.
        /// </summary>
        internal void Save(XmlTextWriter writer, bool canonical)
        {
            writer.WriteStartElement("organization");
            if (!string.IsNullOrEmpty(fId))
            {
                // id = identifier
                writer.WriteAttributeString("identifier", fId);
            }
            if (!string.IsNullOrEmpty(fTitle))
            {
                writer.WriteElementString("title", fTitle);
            }

            fMetadata.Save(writer);

            if (fItems.Count > 0)
            {
                foreach (Item item in fItems)
                {

                    item.Save(writer, canonical);
                }
            }
            // Load always leaves a sequencing object in place, so only an explicit null from the
            // setter skips this call.
            if (fSequencing != null)
            {
                fSequencing.Save(writer);
            }
            writer.WriteEndElement();
        }

        public string Id
        {
            get
            {
                return fId;
            }
            set
            {
                fId = value;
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
                fTitle = value;
            }
        }

        public Manifest Manifest
        {
            get
            {
                return fManifest;
            }
            set
            {
                fManifest = value;
            }
        }

        public ObservableCollection<Item> Items
        {
            get
            {
                return fItems;
            }
        }

        public Sequencing Sequencing
        {
            get
            {
                return fSequencing;
            }
            set
            {
                fSequencing = value;
            }
        }

        public Metadata Metadata
        {
            get
            {
                return fMetadata;
            }
            set
            {
                fMetadata = value;
            }
        }

        public bool ObjectiveGlobalToSystem
        {
            get
            {
                return fObjectiveGlobalToSystem;
            }
            set
            {
                fObjectiveGlobalToSystem = value;
            }
        }

        /// <summary>
        /// True when a first top-level item exists and is not visible.
        /// </summary>
        public bool HasStub
        {
            get
            {
                return Items.Count > 0 && !Items[0].IsVisible;
            }
        }

        public Item FindItem(string id)
        {
            return FindItem(fItems, id);
        }

        /// <summary>
        /// Searches depth-first in document order and returns the first item whose Id matches. For
        /// top-level items A (with children B and C) and D, a search for C checks A, then B, then
        /// C, and never reaches D. Null means no match anywhere in the tree.
        /// </summary>
        private static Item FindItem(System.Collections.ObjectModel.ObservableCollection<Item> items, string id)
        {
            Item newItem;
            foreach (Item item in items)
            {
                if (item.Id == id)
                {
                    return item;
                }
                else if (item.Items.Count > 0)
                {
                    newItem = FindItem(item.Items, id);
                    if (newItem != null)
                        return newItem;
                }
            }

            return null;
        }

        public void HideEmptyItems()
        {
            foreach (Item item in fItems)
            {
                HideEmptyItems(item);
            }
        }

        /// <summary>
        /// Only leaves are candidates. A leaf with no resource, or whose resource resolves to an
        /// empty href, is hidden. A parent is never hidden here, even when all its children are.
        /// </summary>
        private void HideEmptyItems(Item item)
        {
            if (item.Items.Count == 0)
            {
                if (item.Resource == null || string.IsNullOrEmpty(item.Resource.ResolveHref(null)))
                {
                    item.SetIsHiddenInMemory();
                }
            }
            else
            {
                foreach (Item i in item.Items)
                {
                    HideEmptyItems(i);
                }
            }
        }

        public void HideHiddenFromStudentItems()
        {
            foreach (Item item in fItems)
            {
                HideHiddenFromStudentItems(item);
            }
        }

        /// <summary>
        /// Once an item is hidden its subtree is not visited, so its descendants are not marked
        /// individually.
        /// </summary>
        private void HideHiddenFromStudentItems(Item item)
        {
            if (item.IsHiddenFromStudent)
            {
                item.SetIsHiddenInMemory();
            }
            else
            {
                foreach (Item i in item.Items)
                {
                    HideHiddenFromStudentItems(i);
                }
            }
        }
    }
}
