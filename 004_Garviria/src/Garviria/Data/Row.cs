/*
 * Rows of field values. A ColumnMap lists the fields of a row; an extensible map lets the row take
 * further fields when they are assigned. A Row keeps two values per column: the Original one loaded
 * from the store and the Current one assigned since, so a store writes back only the columns whose
 * current value was set. Reading a row gives the current value when one was set and the original
 * otherwise; a field the row does not hold reads as null. DBNull.Value assigned to a column asks
 * the store to delete that value. RowCollection is the result of a query.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garviria.Data
{
    public sealed class ColumnMap : IEnumerable<FieldId>
    {
        private readonly bool m_extensible;
        private readonly List<FieldId> m_fields;

        public ColumnMap(bool extensible, params FieldId[] fieldIds)
        {
            m_extensible = extensible;
            m_fields = new List<FieldId>();
            if (fieldIds != null)
            {
                foreach (FieldId fieldId in fieldIds)
                {
                    if (!m_fields.Contains(fieldId))
                    {
                        m_fields.Add(fieldId);
                    }
                }
            }
        }

        /// <summary>
        /// Whether a row built on the map takes fields the map does not list.
        /// </summary>
        public bool Extensible
        {
            get { return m_extensible; }
        }

        public int Count
        {
            get { return m_fields.Count; }
        }

        public FieldId this[int index]
        {
            get { return m_fields[index]; }
        }

        public int IndexOf(FieldId fieldId)
        {
            return m_fields.IndexOf(fieldId);
        }

        internal ColumnMap Clone()
        {
            return new ColumnMap(m_extensible, m_fields.ToArray());
        }

        internal void Add(FieldId fieldId)
        {
            m_fields.Add(fieldId);
        }

        public IEnumerator<FieldId> GetEnumerator()
        {
            return m_fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_fields.GetEnumerator();
        }
    }

    public sealed class Row
    {
        private sealed class Cell
        {
            public object Original;
            public object Current;
            public bool HasCurrent;
        }

        private readonly ColumnMap m_columnMap;
        private readonly List<Cell> m_cells;

        /// <summary>
        /// An empty row that takes any field assigned to it.
        /// </summary>
        public Row()
            : this(new ColumnMap(true))
        {
        }

        public Row(ColumnMap columnMap)
        {
            // The row grows its own copy, so rows built on one shared map stay apart.
            m_columnMap = columnMap.Clone();
            m_cells = new List<Cell>();
            for (int i = 0; i < m_columnMap.Count; i++)
            {
                m_cells.Add(new Cell());
            }
        }

        public ColumnMap ColumnMap
        {
            get { return m_columnMap; }
        }

        public object this[FieldId fieldId]
        {
            get
            {
                Cell cell = Find(fieldId);
                if (cell == null)
                {
                    return null;
                }
                return cell.HasCurrent ? cell.Current : cell.Original;
            }
            set
            {
                Cell cell = FindOrAdd(fieldId);
                cell.Current = value;
                cell.HasCurrent = true;
            }
        }

        public object this[FieldId fieldId, ValueInstance instance]
        {
            get
            {
                Cell cell = Find(fieldId);
                if (cell == null)
                {
                    return null;
                }
                return instance == ValueInstance.Original ? cell.Original : cell.Current;
            }
            set
            {
                Cell cell = FindOrAdd(fieldId);
                if (instance == ValueInstance.Original)
                {
                    cell.Original = value;
                }
                else
                {
                    cell.Current = value;
                    cell.HasCurrent = true;
                }
            }
        }

        /// <summary>
        /// The field's value, or defaultValue when the row holds none (null or DBNull).
        /// </summary>
        public object GetField(FieldId fieldId, object defaultValue)
        {
            object value = this[fieldId];
            return (value == null || value is DBNull) ? defaultValue : value;
        }

        /// <summary>
        /// The field's value as T (a value of another type converted, e.g. a number read as a
        /// string, or a stored number as an enum), or defaultValue when the row holds none.
        /// </summary>
        public T GetField<T>(FieldId fieldId, T defaultValue)
        {
            object value = this[fieldId];
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }
            if (typeof(T).IsEnum && !(value is T))
            {
                return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            return (value is T) ? (T)value : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether a current value was assigned to the column.
        /// </summary>
        public bool IsChanged(FieldId fieldId)
        {
            Cell cell = Find(fieldId);
            return cell != null && cell.HasCurrent;
        }

        private Cell Find(FieldId fieldId)
        {
            int index = m_columnMap.IndexOf(fieldId);
            return index < 0 ? null : m_cells[index];
        }

        private Cell FindOrAdd(FieldId fieldId)
        {
            Cell cell = Find(fieldId);
            if (cell == null)
            {
                if (!m_columnMap.Extensible)
                {
                    throw new ArgumentException("The row has no column " + fieldId + ".", "fieldId");
                }
                m_columnMap.Add(fieldId);
                cell = new Cell();
                m_cells.Add(cell);
            }
            return cell;
        }
    }

    public sealed class RowCollection : IEnumerable
    {
        private readonly List<Row> m_rows;

        public RowCollection()
        {
            m_rows = new List<Row>();
        }

        public int Count
        {
            get { return m_rows.Count; }
        }

        public Row this[int index]
        {
            get { return m_rows[index]; }
        }

        public void Add(Row row)
        {
            m_rows.Add(row);
        }

        public IEnumerator GetEnumerator()
        {
            return m_rows.GetEnumerator();
        }
    }
}
