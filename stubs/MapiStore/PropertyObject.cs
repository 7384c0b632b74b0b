/*
 * Stand-in for the MAPI subsystem: the property bag shared by the store, folders, messages and
 * attachments (IMAPIProp). Values are keyed by property id; a read in another type than the one
 * written is converted where the two fit (an int read as double, a string read as PT_STRING8).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MapiStore
{
    /// <summary>Anything whose properties can be read by tag: objects and table rows.</summary>
    public interface IPropertySource
    {
        /// <summary>The value of the property, or null when it is not set.</summary>
        object GetProp(uint propTag);
    }

    public abstract class PropertyObject : IPropertySource
    {
        readonly Store m_store;

        internal PropertyObject(Store store)
        {
            m_store = store ?? (Store)this;
        }

        public Store Store
        {
            get { return m_store; }
        }

        internal abstract Dictionary<ushort, PropValue> Values { get; }

        /// <summary>A value the store keeps without its being set (entry ids, counts), or null.</summary>
        internal virtual object Computed(ushort id)
        {
            return null;
        }

        /// <summary>Called under the store's lock after a property was set or deleted.</summary>
        internal virtual void OnPropsChanged()
        {
        }

        /// <summary>Called outside the store's lock after a property was set or deleted.</summary>
        internal virtual void AfterPropsChanged()
        {
        }

        public object GetProp(uint propTag)
        {
            lock (m_store.m_sync)
            {
                ushort id = PropTag.Id(propTag);
                ushort type = PropTag.Type(propTag);
                object value = Computed(id);
                if (value == null)
                {
                    PropValue stored;
                    if (!Values.TryGetValue(id, out stored))
                    {
                        return null;
                    }
                    value = stored.Value;
                }
                try
                {
                    return PropTag.Coerce(value, type);
                }
                catch (Exception)
                {
                    return value;
                }
            }
        }

        /// <summary>Sets a property; a null value deletes it.</summary>
        public void SetProp(uint propTag, object value)
        {
            if (value == null)
            {
                DeleteProp(propTag);
                return;
            }
            ushort type = PropTag.Type(propTag);
            if (type == PropTag.PT_STRING8)
            {
                type = PropTag.PT_UNICODE;
            }
            else if (type == PropTag.PT_MV_STRING8)
            {
                type = PropTag.PT_MV_UNICODE;
            }
            object coerced = PropTag.Coerce(value, type);
            lock (m_store.m_sync)
            {
                Values[PropTag.Id(propTag)] = new PropValue(type, coerced);
                OnPropsChanged();
            }
            AfterPropsChanged();
        }

        public void DeleteProp(uint propTag)
        {
            bool removed;
            lock (m_store.m_sync)
            {
                removed = Values.Remove(PropTag.Id(propTag));
                if (removed)
                {
                    OnPropsChanged();
                }
            }
            if (removed)
            {
                AfterPropsChanged();
            }
        }

        /// <summary>The tags of the properties set on the object (with the type they were set in).</summary>
        public uint[] GetPropTags()
        {
            lock (m_store.m_sync)
            {
                List<uint> tags = new List<uint>();
                foreach (KeyValuePair<ushort, PropValue> pair in Values)
                {
                    tags.Add(PropTag.Make(pair.Key, pair.Value.Type));
                }
                return tags.ToArray();
            }
        }

        /// <summary>
        /// A stream over a binary or string property (strings as UTF-16). A writable stream starts
        /// empty and sets the property when it is closed.
        /// </summary>
        public Stream OpenPropertyStream(uint propTag, bool write)
        {
            if (write)
            {
                return new PropertyStream(this, propTag);
            }
            object value = GetProp(propTag);
            if (value == null)
            {
                return null;
            }
            byte[] bytes = value as byte[];
            if (bytes == null)
            {
                bytes = Encoding.Unicode.GetBytes(value.ToString());
            }
            return new MemoryStream(bytes, false);
        }

        public virtual void SaveChanges()
        {
        }

        sealed class PropertyStream : MemoryStream
        {
            PropertyObject m_owner;
            readonly uint m_tag;

            public PropertyStream(PropertyObject owner, uint tag)
            {
                m_owner = owner;
                m_tag = tag;
            }

            protected override void Dispose(bool disposing)
            {
                if (m_owner != null)
                {
                    byte[] bytes = ToArray();
                    ushort type = PropTag.Type(m_tag);
                    object value = (type == PropTag.PT_UNICODE || type == PropTag.PT_STRING8)
                        ? (object)Encoding.Unicode.GetString(bytes) : bytes;
                    m_owner.SetProp(m_tag, value);
                    m_owner = null;
                }
                base.Dispose(disposing);
            }
        }
    }
}
