/*
 * Stand-in for the MAPI subsystem: a table (IMAPITable) over the rows of a folder's contents or
 * hierarchy, a message's attachments, or the session's stores, status and profiles. The rows are
 * read afresh at each query, so a table sees the store as it is then; a restriction is a predicate
 * over a row, sorting is by column values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MapiStore
{
    public struct SortOrder
    {
        public SortOrder(uint propTag, bool descending)
        {
            PropTag = propTag;
            Descending = descending;
        }

        public uint PropTag;
        public bool Descending;
    }

    public sealed class Table : IDisposable
    {
        readonly object m_sync;
        readonly Func<List<IPropertySource>> m_source;
        uint[] m_columns = new uint[0];
        Predicate<IPropertySource> m_restriction;
        SortOrder[] m_sort = new SortOrder[0];
        int m_position;

        internal Table(Store store, Func<List<IPropertySource>> source)
            : this(store.m_sync, source)
        {
        }

        /// <summary>A table over fixed rows (used for the session's tables).</summary>
        public Table(IEnumerable<IPropertySource> rows)
            : this(new object(), delegate { return new List<IPropertySource>(rows); })
        {
        }

        Table(object sync, Func<List<IPropertySource>> source)
        {
            m_sync = sync;
            m_source = source;
        }

        public uint[] Columns
        {
            get { return (uint[])m_columns.Clone(); }
        }

        public void SetColumns(params uint[] propTags)
        {
            m_columns = (uint[])propTags.Clone();
        }

        /// <summary>Keeps only the rows the predicate accepts; null lifts the restriction.</summary>
        public void Restrict(Predicate<IPropertySource> restriction)
        {
            m_restriction = restriction;
            m_position = 0;
        }

        /// <summary>Orders the rows by these columns; none keeps the store's order.</summary>
        public void SortTable(params SortOrder[] sortOrders)
        {
            m_sort = (SortOrder[])sortOrders.Clone();
            m_position = 0;
        }

        public int GetRowCount()
        {
            return Rows().Count;
        }

        /// <summary>Moves the cursor to a row counted from the first.</summary>
        public void SeekRow(int row)
        {
            m_position = Math.Max(0, row);
        }

        /// <summary>Up to count rows from the cursor, one value per column (null if absent).</summary>
        public object[][] QueryRows(int count)
        {
            IPropertySource[] sources = QueryRowSources(count);
            object[][] rows = new object[sources.Length][];
            for (int i = 0; i < sources.Length; i++)
            {
                rows[i] = new object[m_columns.Length];
                for (int j = 0; j < m_columns.Length; j++)
                {
                    rows[i][j] = sources[i].GetProp(m_columns[j]);
                }
            }
            return rows;
        }

        /// <summary>Up to count rows from the cursor, as the rows themselves.</summary>
        public IPropertySource[] QueryRowSources(int count)
        {
            List<IPropertySource> rows = Rows();
            int start = Math.Min(m_position, rows.Count);
            int taken = Math.Min(Math.Max(count, 0), rows.Count - start);
            m_position = start + taken;
            return rows.GetRange(start, taken).ToArray();
        }

        List<IPropertySource> Rows()
        {
            lock (m_sync)
            {
                List<IPropertySource> rows = new List<IPropertySource>();
                foreach (IPropertySource row in m_source())
                {
                    if (m_restriction == null || m_restriction(row))
                    {
                        rows.Add(row);
                    }
                }
                if (m_sort.Length > 0)
                {
                    // A stable sort keeps the store's order among equal keys.
                    List<KeyValuePair<int, IPropertySource>> indexed = new List<KeyValuePair<int, IPropertySource>>();
                    for (int i = 0; i < rows.Count; i++)
                    {
                        indexed.Add(new KeyValuePair<int, IPropertySource>(i, rows[i]));
                    }
                    indexed.Sort(delegate(KeyValuePair<int, IPropertySource> a, KeyValuePair<int, IPropertySource> b)
                    {
                        foreach (SortOrder order in m_sort)
                        {
                            int result = CompareValues(a.Value.GetProp(order.PropTag), b.Value.GetProp(order.PropTag));
                            if (result != 0)
                            {
                                return order.Descending ? -result : result;
                            }
                        }
                        return a.Key.CompareTo(b.Key);
                    });
                    rows.Clear();
                    foreach (KeyValuePair<int, IPropertySource> pair in indexed)
                    {
                        rows.Add(pair.Value);
                    }
                }
                return rows;
            }
        }

        /// <summary>Orders two property values; an absent value sorts first.</summary>
        public static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            if (a is string && b is string)
            {
                return string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
            }
            if (a is byte[] && b is byte[])
            {
                byte[] x = (byte[])a, y = (byte[])b;
                for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
                {
                    if (x[i] != y[i])
                    {
                        return x[i].CompareTo(y[i]);
                    }
                }
                return x.Length.CompareTo(y.Length);
            }
            if (a is IConvertible && b is IConvertible && !(a is DateTime) && !(b is DateTime) && !(a is string) && !(b is string))
            {
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            }
            if (a is IComparable && a.GetType() == b.GetType())
            {
                return ((IComparable)a).CompareTo(b);
            }
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A fixed row of a session table.</summary>
    public sealed class PropertyRow : IPropertySource
    {
        readonly Dictionary<ushort, object> m_values = new Dictionary<ushort, object>();

        public PropertyRow Set(uint propTag, object value)
        {
            m_values[PropTag.Id(propTag)] = value;
            return this;
        }

        public object GetProp(uint propTag)
        {
            object value;
            return m_values.TryGetValue(PropTag.Id(propTag), out value) ? value : null;
        }
    }
}
