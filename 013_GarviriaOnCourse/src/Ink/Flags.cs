/*
 * Keeps an ordered list of Flag objects behind the IList interface, stored in an ArrayList. A
 * shared set of standard flags is built once by the static constructor and can be copied into new
 * lists. Add and AddRange store clones, while Insert and the indexer store the given instance.
 * Load and Save turn the list into and out of a <flags> element, and Flag.Load and Flag.Save
 * handle each child element.
 */
namespace Garviria.OnCourse.Ink
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Xml;

    /// <summary>
    /// Summary description for Flags.
    /// </summary>
    public sealed class Flags : IList
    {
        // This list of standard flags will only be created once on first use!
        private static Flags sStandardFlags;
        /// <summary>
        /// Holds only Flag items. Load replaces this list as a whole instead of changing it item by
        /// item.
        /// </summary>
        private ArrayList    fFlags   ;

        ///////////////////////////////////////////////////////////////////////
        public Flags()
        {
            // Start with no flags
            this.fFlags = new ArrayList();
        }

        ///////////////////////////////////////////////////////////////////////
        public Flags(bool standard)
        {
            // Start with standard flags
            this.fFlags = new ArrayList();
            // The standard flags are added as clones, so this list does not share Flag instances
            // with StandardFlags.
            if (standard)
            {
                foreach (Flag flag in StandardFlags)
                {
                    this.fFlags.Add((Flag)flag.Clone());
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////
        static Flags()
        {
            // Create standard flags
            sStandardFlags = new Flags();
            // Add clones each new flag, so the static list holds its own copies.
            sStandardFlags.Add(new Flag("Flag"     , 58, 58, false, Color.Empty, Color.Empty));
            sStandardFlags.Add(new Flag("To Do"    ,128,136, false, Color.Empty, Color.Empty));
            sStandardFlags.Add(new Flag("Important", 68, 68, false, Color.Empty, Color.Empty));
            sStandardFlags.Add(new Flag("Question" ,102,102, false, Color.Empty, Color.Empty));
        }

        ///////////////////////////////////////////////////////////////////////
        public static Flags StandardFlags
        {
            get
            {
                // Always returns the same instance, so changes to it affect every later
                // Flags(true).
                return sStandardFlags;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        public int Count
        {
            get
            {
                return this.fFlags.Count;
            }
        }

        ///////////////////////////////////////////////////////////////////////
	    bool ICollection.IsSynchronized
		{
			get 
			{
				return false;
			}
		}

        /////////////////////////////////////////////////////////////////////////
	    object ICollection.SyncRoot
		{
			get 
			{
				return this;
			}
		}

        ///////////////////////////////////////////////////////////////////////
        bool IList.IsFixedSize
		{
			get 
			{
				return false;
			}
		}

        ///////////////////////////////////////////////////////////////////////
        bool IList.IsReadOnly
		{
			get 
			{
				return false;
			}
		}

        ///////////////////////////////////////////////////////////////////////
        public Flag this[int index]
        {
            get
            {
                // Returns null for an item that is not a Flag. The setter stores the given
                // instance without cloning it.
                return this.fFlags[index] as Flag;
            }
            set
            {
                this.fFlags[index] = value;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        object IList.this[int index]
		{
			get 
			{
				return this[index];
			}
			set 
			{
				// Casting anything that is not a Flag throws InvalidCastException.
				this[index] = (Flag)value;
			}
		}

        ///////////////////////////////////////////////////////////////////////
        void ICollection.CopyTo(Array array, int index)
        {
            // ArrayList.CopyTo throws if the array is too small or has the wrong element type.
            this.fFlags.CopyTo(array, index);
        }

        ///////////////////////////////////////////////////////////////////////
        public void CopyTo(Flag[] array, int index)
        {
            // Actually this is just the exact same code as Collection, but it
            // works!
            ((ICollection)this).CopyTo(array, index);
        }

        ///////////////////////////////////////////////////////////////////////
        public void Clear()
        {
            this.fFlags.Clear();
        }

        ///////////////////////////////////////////////////////////////////////
        public int Add(Flag flag)
        {
            // Stores a clone, so later changes to the caller's flag do not reach the list. Returns
            // the clone's index, and a null flag throws.
            return this.fFlags.Add((Flag)flag.Clone());
        }

        ///////////////////////////////////////////////////////////////////////
        int IList.Add(object item)
        {
            return this.Add((Flag)item);
        }

        ///////////////////////////////////////////////////////////////////////
        public void AddRange(Flags flags)
        {
            foreach (Flag flag in flags)
            {
                this.fFlags.Add((Flag)flag.Clone());
            }
        }

        ///////////////////////////////////////////////////////////////////////
        public void Remove(Flag flag)
        {
            // Remove, Contains and IndexOf all match through ArrayList's use of Equals. Because
            // Add stores clones, an instance passed to Add only matches if Flag's Equals treats
            // its clone as equal.
            this.fFlags.Remove(flag);
        }

        ///////////////////////////////////////////////////////////////////////
        void IList.Remove(object item)
        {
            this.Remove((Flag)item);
        }

        ///////////////////////////////////////////////////////////////////////
        public void RemoveAt(int index)
        {
            this.fFlags.RemoveAt(index);
        }

        ///////////////////////////////////////////////////////////////////////
        public void Insert(int index, Flag flag)
        {
            // Unlike Add, the given instance is stored as it is.
            this.fFlags.Insert(index, flag);
        }

        ///////////////////////////////////////////////////////////////////////
        void IList.Insert(int index, object item)
        {
            this.Insert(index, (Flag)item);
        }

        ///////////////////////////////////////////////////////////////////////
        public bool Contains(Flag flag)
        {
            return this.fFlags.Contains(flag);
        }

        ///////////////////////////////////////////////////////////////////////
        bool IList.Contains(object item)
        {
            return this.Contains((Flag)item);
        }

        ///////////////////////////////////////////////////////////////////////
        public int IndexOf(Flag flag)
        {
            return this.fFlags.IndexOf(flag);
        }

        ///////////////////////////////////////////////////////////////////////
        int IList.IndexOf(object item)
        {
            return this.IndexOf((Flag)item);
        }

        ///////////////////////////////////////////////////////////////////////
        public void Load(string data)
        {
            // A null or empty string leaves the current flags unchanged.
            if (data == null || data.Length == 0)
            {
                return;
            }

            try {
                // Parses into a temporary list and assigns it only at the end, so an XmlException
                // leaves the existing flags untouched.
                ArrayList flags = new ArrayList();
                XmlTextReader reader = new XmlTextReader(data, XmlNodeType.Document, new XmlParserContext(null, null, null, XmlSpace.None));
                // A document containing a DTD raises XmlException, which the catch below absorbs,
                // so the list is kept as it was.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;

                reader.MoveToContent();
                // If the root is not "flags", or is an empty element such as "<flags/>", the loop
                // is skipped and the list ends up empty.
                if (
                    reader.Name == "flags" &&
                    !reader.IsEmptyElement
                    )
                {
                    // Moves to the first child. The loop stops at </flags> and depends on
                    // Flag.Load leaving the reader past each flag element.
                    reader.Read();
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        if (
                            reader.NodeType == XmlNodeType.Element &&
                            reader.Name == "flag"
                            )
                        {
                            flags.Add(Flag.Load(reader));
                        }
                        else
                        {
                            // Whitespace, text, comments and unknown elements are skipped.
                            reader.Skip();
                        }
                    }
                }

                reader.Close();
                this.fFlags = flags;
            }
            catch (XmlException)
            {
            }
        }

        ///////////////////////////////////////////////////////////////////////
        public string Save()
        {
            // No XML declaration is written. With no flags, the output is the empty element
            // "<flags />", which Load reads back as an empty list.
            StringBuilder    builder = new StringBuilder();
            StringWriter     sw      = new StringWriter(builder, CultureInfo.InvariantCulture);
            XmlTextWriter    writer  = new XmlTextWriter(sw);
            writer.WriteStartElement("flags");
            {
                foreach (Flag flag in this.fFlags)
                {
                    flag.Save(writer);
                }
            }
            writer.WriteEndElement();
            writer.Close();
            return builder.ToString();
        }

        ///////////////////////////////////////////////////////////////////////
        public IEnumerator GetEnumerator()
        {
            // This is the ArrayList enumerator, so changing the list while enumerating throws
            // InvalidOperationException.
            return this.fFlags.GetEnumerator();
        }
    }
}
