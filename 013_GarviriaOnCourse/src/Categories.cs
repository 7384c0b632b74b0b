/*
 * Keeps one shared list of categories for the whole application, each with a Guid id, a name and a
 * colour. The list gives every category it adds or stores a back-reference to itself. Through that
 * reference, a change to a category's name or colour, as well as any insert, replace or remove on
 * the list, goes through OnChanged to the private Changed event. Categories compare by id alone,
 * so lookups by instance and by Guid agree.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Drawing;

namespace Garviria.OnCourse
{
    public class Categories : IList<Category>
    {
        private static Categories sCategories;

        /// <summary>
        /// The list is created on first access and kept for the life of the process. The
        /// constructor is private, so this is the only instance.
        /// </summary>
        public static Categories List
        {
            get
            {
                if (sCategories == null)
                {
                    sCategories = new Categories();
                }
                return sCategories;
            }
        }

        private event EventHandler Changed;
        private List<Category> fList;

        private Categories()
        {
            fList = new List<Category>();
        }

        internal void OnChanged(Object sender)
        {
            if (Changed != null)
            {
                Changed(sender, EventArgs.Empty);
            }
        }

        #region IList<Category> Members

        public int IndexOf(Category item)
        {
            return fList.IndexOf(item);
        }

        /// <summary>
        /// Parent is set before insertion so that later edits to the category report to this list.
        /// </summary>
        public void Insert(int index, Category item)
        {
            item.Parent = this;
            fList.Insert(index, item);
            OnChanged(item);
        }

        public void RemoveAt(int index)
        {
            // The item is read before removal so it can still be passed as the sender.
            Category item = fList[index];
            fList.RemoveAt(index);
            OnChanged(item);
        }

        public Category this[int index]
        {
            get
            {
                return fList[index];
            }
            set
            {
                value.Parent = this;
                fList[index] = value;
                OnChanged(value);
            }
        }

        public Category this[Guid id]
        {
            get
            {
                // An id that is not in the list gives index -1, which the List indexer rejects
                // with ArgumentOutOfRangeException; Contains(Guid) can check first.
                return fList[GetIndexById(id)];
            }
            set
            {
                value.Parent = this;
                fList[GetIndexById(id)] = value;
                OnChanged(value);
            }

        }

        /// <summary>
        /// A linear scan that returns the first match, or -1.
        /// </summary>
        private int GetIndexById(Guid id)
        {
            for (int i = 0; i < fList.Count; i++)
            {
                if (fList[i].Id == id) return i;
            }
            return -1;
        }

        #endregion

        #region ICollection<Category> Members

        public void Add(Category item)
        {
            item.Parent = this;
            fList.Add(item);
            OnChanged(item);
        }

        public void Clear()
        {
            // No single item is affected, so the sender is null.
            fList.Clear();
            OnChanged(null);
        }

        public bool Contains(Category item)
        {
            return fList.Contains(item);
        }

        public bool Contains(Guid id)
        {
            return (GetIndexById(id) >= 0);
        }

        public void CopyTo(Category[] array, int arrayIndex)
        {
            fList.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return fList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Because Equals compares ids, this removes the first entry with the same id, even when it
        /// is a different instance.
        /// </summary>
        public bool Remove(Category item)
        {
            bool success = fList.Remove(item);
            OnChanged(item);
            return success;
        }

        #endregion

        #region IEnumerable<Category> Members

        public IEnumerator<Category> GetEnumerator()
        {
            return fList.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return fList.GetEnumerator();
        }

        #endregion

        public Category[] ToArray()
        {
            return fList.ToArray();
        }
    }

    public class Category
    {
        /// <summary>
        /// A shared placeholder with an empty Guid, an empty name and Color.Empty. It has no
        /// parent, so edits to it notify no list.
        /// </summary>
        private static Category sNone = new Category(Guid.Empty, String.Empty, Color.Empty);

        private Guid fId;
        private String fName;
        private Color fColor;
        private Categories fParent;

        public Category(Guid id, String name, Color color)
        {
            fId = id;
            fName = name;
            fColor = color;
            fParent = null;
        }

        public static Category None
        {
            get { return sNone; }
        }

        public Guid Id
        {
            get { return fId; }
        }

        public String Name
        {
            get { return fName; }
            set
            {
                // Notifies only on a real change; string != compares content.
                if (fName != value)
                {
                    fName = value;
                    OnChange();
                }
            }
        }

        public Color Color
        {
            get { return fColor; }
            set
            {
                // Color equality also compares names, so Color.Red and Color.FromArgb(255, 0, 0)
                // differ, and switching between them still notifies.
                if (fColor != value)
                {
                    fColor = value;
                    OnChange();
                }
            }
        }

        internal Categories Parent
        {
            get { return fParent; }
            set { fParent = value; }
        }

        private void OnChange()
        {
            if (Parent != null)
            {
                Parent.OnChanged(this);
            }
        }

        /// <summary>
        /// Two categories with the same Guid are equal whatever their names or colours. GetHashCode
        /// matches this by hashing only the id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Category)
            {
                return fId.Equals((obj as Category).fId);
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return fId.GetHashCode();
        }

        public override string ToString()
        {
            return fName;
        }
    }
}
