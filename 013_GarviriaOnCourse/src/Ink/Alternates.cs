/*
 * Keeps an ordered list of Alternate objects behind the IList interface and guards each list read
 * and write with a lock on a root object supplied at construction. That root is also SyncRoot and
 * decides what may join: Add, Insert and AddRange accept only items or collections whose SyncRoot
 * is that same object, so all of them share one lock. Enumeration copies the contents into an
 * array under the lock and walks that copy.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Garviria.OnCourse.Ink
{
	/// <summary>Represents a collection of <see cref="Alternate"/> objects.</summary>
	/// <remarks><para><b>Alternates</b> is a specialized collection class which implements the standard .NET
	/// collection interface <b>IList</b>. It supports standard collection operations such as enumeration,
	/// adding elements, etc.</para>
	/// <para>Enumeration walks over a snapshot of the collection. You cannot add an alternate whose root is
	/// other than the <b>SyncRoot</b> of this collection to this collection. Trying to do so would result in
	/// an exception.</para></remarks>
	public sealed class Alternates : IList, ICollection, IEnumerable
	{
		/// <summary>Stores the element object which differentiates this collection from others.</summary>
		/// <remarks>This object is the object on which the collection acquires a lock when moving from one
		/// element to another.</remarks>
		private object fRoot;

		/// <summary>The collection containing the elements themselves.</summary>
		private ArrayList fList;

		/// <summary>Creates a new <see cref="Alternates"/> instance.</summary>
		/// <param name="root">Root object to be used for thread safe access.</param>
		public Alternates(object root)
		{
			// The root is stored as given and never replaced. It is both the lock target and the
			// identity Add and Insert check, so every Alternate meant for this list must report
			// this same object.
			fRoot = root;

			fList = new ArrayList();
		}

		#region ElementCollectionBase

		/// <summary>Gets a value indicating whether access to the collection is synchronized.</summary>
		public bool IsSynchronized
		{
			// Always true, because each list access below locks fRoot. Callers that need several
			// calls to act as one step can lock SyncRoot themselves, since it is the same object.
			get {	return true;	}
		}

		/// <summary>Gets the object used to synchronize access to the collection.</summary>
		public object SyncRoot
		{
			get {	return fRoot;	}
		}

		/// <summary>Gets the number of elements in the collection.</summary>
		public int Count
		{
			get
			{
				lock (fRoot)
				{
					return fList.Count;
				}
			}
		}

		bool IList.IsFixedSize
		{
			get {	return false;	}
		}

		bool IList.IsReadOnly
		{
			get {	return false;	}
		}

		/// <summary>Gets or sets the element at the given index.</summary>
		/// <param name="index">The 0-based index into the collection.</param>
		public Alternate this[int index]
		{
			get
			{
				lock (fRoot)
				{
					// The as cast yields null instead of throwing if the stored item is not an
					// Alternate, and an index outside 0..Count-1 throws
					// ArgumentOutOfRangeException from the ArrayList.
					return fList[index] as Alternate;
				}
			}
			set
			{
				lock (fRoot)
				{
					fList[index] = value;
				}
			}
		}

		object IList.this[int index]
		{
			get {	return this[index];			}
			// A value that is not an Alternate fails this cast with InvalidCastException before it
			// reaches the typed setter.
			set {	this[index] = (Alternate) value;	}
		}

		/// <summary>Returns an enumerator which allows iteration of this collection.</summary>
		/// <returns>A element enumerator.</returns>
		public IEnumerator GetEnumerator()
		{
			lock (fRoot)
			{
				// ToArray copies the list into a new Alternate[] while the lock is held, so the
				// enumerator walks that snapshot. An iteration over 3 items still sees 3 even if a
				// fourth is added meanwhile.
				return (fList.ToArray(typeof(Alternate)) as Alternate[]).GetEnumerator();
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			lock (fRoot)
			{
				fList.CopyTo(array, index);
			}
		}

		/// <summary>Copies all the elements in this collection into the given array.</summary>
		/// <param name="array">Element array into which the elements in this collection are copied.</param>
		/// <param name="index">Index into the given array where the first element is copied.</param>
		public void CopyTo(Alternate[] array, int index)
		{
			((ICollection) this).CopyTo(array, index);
		}

		/// <summary>Determines if this collection contains a specific element.</summary>
		/// <returns><b>true</b> if the element is in this collection and <b>false</b> otherwise.</returns>
		/// <param name="element">The element in question.</param>
		public bool Contains(Element element)
		{
			lock (fRoot)
			{
				return fList.Contains(element);
			}
		}

		bool IList.Contains(object item)
		{
			// A non-Element argument throws InvalidCastException here. Otherwise the search runs
			// through ArrayList.Contains, which compares items with Equals.
			return Contains((Element) item);
		}

		/// <summary>Returns the zero based index of a given element.</summary>
		/// <returns>The element's index or <b>-1</b> if the element is not in this collection.</returns>
		/// <param name="element">The element in question.</param>
		public int IndexOf(Element element)
		{
			lock (fRoot)
			{
				// Returns -1 when the element is absent and the first match's index when it
				// appears more than once.
				return fList.IndexOf(element);
			}
		}

		int IList.IndexOf(object item)
		{
			return IndexOf((Element) item);
		}

		#endregion

		#region IList

		/// <summary>Appends the given element to the end of this collection.</summary>
		/// <param name="alternate">The element to be added to this collection.</param>
		/// <returns>The index of the added element.</returns>
		/// <remarks>The root element's root objects are compared; if they differ then an exception
		/// is thrown.</remarks>
		public int Add(Alternate alternate)
		{
			// The roots are compared by reference, before the lock is taken. A mismatch throws
			// ArgumentException and leaves the list unchanged.
			if (this.fRoot != alternate.SyncRoot)
				throw new ArgumentException("The alternate argument's root object is not the same the alternates collection's root object.", "alternate");

			lock (fRoot)
			{
				// ArrayList.Add returns the new slot, for example 2 when the list held 2 items.
				// The same alternate may be added more than once.
				return fList.Add(alternate);
			}
		}

		int IList.Add(object item)
		{
			return Add((Alternate) item);
		}

		/// <summary>Appends the given elements to the end of this collection.</summary>
		/// <param name="alternates">The elements to be added to this collection.</param>
		public void AddRange(Alternates alternates)
		{
			if (this.fRoot != alternates.SyncRoot)
				throw new ArgumentException("The alternates argument's root object is not the same the alternates collection's root object.", "alternates");
			
			lock (fRoot)
			{
				// The roots were just checked to be the same object, so this one lock on fRoot
				// also covers the source collection, whose private list is read directly.
				fList.AddRange(alternates.fList);
			}
		}

		/// <summary>Inserts a new element in this collection at the given location.</summary>
		/// <param name="index">The index at which the element is inserted.</param>
		/// <param name="alternate">The element to be inserted.</param>
		public void Insert(int index, Alternate alternate)
		{
			if (this.fRoot != alternate.SyncRoot)
				throw new ArgumentException("The alternate argument's root object is not the same the alternates collection's root object.", "alternate");

			lock (fRoot)
			{
				fList.Insert(index, alternate);
			}
		}

		void IList.Insert(int index, object item)
		{
			Insert(index, (Alternate) item);
		}

		/// <summary>Removes the given element from this collection.</summary>
		/// <param name="alternate">The element to be removed.</param>
		public void Remove(Alternate alternate)
		{
			lock (fRoot)
			{
				// Removes only the first matching occurrence, and a missing item is ignored
				// without error.
				fList.Remove(alternate);
			}
		}

		void IList.Remove(object item)
		{
			Remove((Alternate) item);
		}

		/// <summary>Removes the element at the given location from this collection.</summary>
		/// <param name="index">The index from which the element is removed.</param>
		public void RemoveAt(int index)
		{
			lock (fRoot)
			{
				fList.RemoveAt(index);
			}
		}

		/// <summary>Removes all the elements from this collection.</summary>
		public void Clear()
		{
			lock (fRoot)
			{
				fList.Clear();
			}
		}

		#endregion
	}
}
