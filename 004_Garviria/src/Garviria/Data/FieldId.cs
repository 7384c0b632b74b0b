/*
 * Describes one field of the data layer: its name, the type of its values and the attributes that
 * tie it to a store (for the mail store, a MapiPropertyAttribute or MapiNamedPropertyAttribute).
 * Every field is registered under its name, which is also what ToString returns, so a field spliced
 * into query text parses back to the same instance. ValueInstance names the two values a Row keeps
 * per column: the one loaded from the store and the one assigned since.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garviria.Data
{
    public enum ValueInstance
    {
        Original = 0,
        Current = 1,
        Instance0 = Original,
        Instance1 = Current,
    }

    public sealed class FieldId
    {
        /// <summary>
        /// Names are matched ordinally, so a query must spell a field exactly as ToString does.
        /// </summary>
        private static readonly Dictionary<string, FieldId> s_fields = new Dictionary<string, FieldId>(StringComparer.Ordinal);

        private readonly string m_name;
        private readonly Type m_type;
        private readonly AttributeCollection m_attributes;

        internal FieldId(string name, Type type, params Attribute[] attributes)
        {
            m_name = name;
            m_type = type;
            m_attributes = new AttributeCollection(attributes);
            lock (s_fields)
            {
                if (s_fields.ContainsKey(name))
                {
                    throw new ArgumentException("A field named '" + name + "' already exists.", "name");
                }
                s_fields[name] = this;
            }
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The type values of this field have when read from a store.
        /// </summary>
        public Type Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Indexed by attribute type; an attribute the field does not carry gives null.
        /// </summary>
        public AttributeCollection Attributes
        {
            get { return m_attributes; }
        }

        /// <summary>
        /// The registered field of that name, or null.
        /// </summary>
        internal static FieldId FromName(string name)
        {
            lock (s_fields)
            {
                FieldId fieldId;
                return s_fields.TryGetValue(name, out fieldId) ? fieldId : null;
            }
        }

        public override string ToString()
        {
            return m_name;
        }
    }
}
