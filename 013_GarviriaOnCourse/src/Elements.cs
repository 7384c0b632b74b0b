/*
 * Holds a list of elements that all share one root object, which serves both as the lock for every
 * list access and as the ownership check when adding. Add, Insert and AddRange reject an element
 * whose SyncRoot differs from the root or whose type does not fit the collection's Type, so a
 * collection built with a null Type accepts nothing. The IList and ICollection members cast to
 * Element and forward to the typed methods, so they take the same lock and the same checks.
 */
using System;
using System.Collections;
using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse
{
	/// <summary>
	/// Summary description for Elements.
	/// </summary>
	public sealed class Elements : IList
	{
		/// <summary>
		/// root must be non-null before any member that locks is used, because every list operation
		/// below locks on it.
		/// </summary>
		public Elements( object root, Type type )
		{
			fRoot = root;
			fType = type;
			fList = new ArrayList();
		}
	
		#region Properties
	
		/// <summary>
		/// Reports true because every list access takes lock on SyncRoot; a caller needing several
		/// operations to act as one can lock the same SyncRoot, since the monitor is re-entrant.
		/// </summary>
		public bool IsSynchronized { get { return true; } }
	
		public object SyncRoot { get { return fRoot; } }
	
		/// <summary>
		/// Replaces both the lock object and the root that Add, Insert and AddRange compare
		/// against; elements already in the list are not touched.
		/// </summary>
		internal void SetSyncRoot( object root )
		{
			fRoot = root;
		}
	
		public Type Type { get { return fType; } }
	
		public int Count
		{
			get
			{
				lock ( fRoot )
				{
					return fList.Count;
				}
			}
		}
	
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } } 
	
		public Element this[int index]
		{
			get
			{
				lock( fRoot )
				{
					return fList[index] as Element;
				}
			}
		
			set
			{
				lock( fRoot )
				{
					fList[index] = value;
				}
			}
		}
		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (Element)value; }
		}
		#endregion Properties

		#region Methods
		public IEnumerator GetEnumerator()
		{
			lock( fRoot )
			{
				// Enumerates a copied array taken under the lock, so a later Add or Remove does
				// not disturb a foreach already in progress.
				return ((Element[])fList.ToArray( typeof( Element ) )).GetEnumerator();
			}
		}
		void ICollection.CopyTo( Array array, int index ) { lock( fRoot ) { fList.CopyTo( array, index ); } }
		public void CopyTo( Element[] array, int index ) { ((ICollection)this).CopyTo( array, index ); }
	
		public bool Contains( Element element )
		{
			lock( fRoot )
			{
				return fList.Contains( element );
			}
		}
		bool IList.Contains( object item ) { return Contains( (Element)item ); }
		public int IndexOf( Element element ) 
		{ 
			lock( fRoot )
			{
				return fList.IndexOf( element ); 
			}
		}
		int IList.IndexOf( object item ) { return IndexOf( (Element)item ); }
	
		public int Add( Element element )
		{
			if ( fRoot != element.SyncRoot )
			{
				throw new ArgumentException( "The element argument's root object is not the same the Elements collection's root object.", "element" );
			}
			// IsInstanceOfType accepts the exact type or any subtype, so a collection typed as
			// Element takes any Element, while one typed as a subclass rejects plain Elements.
			if ( fType == null || !fType.IsInstanceOfType( element ) )
			{
				throw new ArgumentException( "The element argument is not of a type supported by this Elements collection." );
			}
		
			lock( fRoot )
			{
				return fList.Add( element );
			}
		}
		int IList.Add( object item ) { return Add( (Element)item ); }
	
		public void AddRange( Elements elements )
		{
			if ( fRoot != elements.SyncRoot )
			{
				throw new ArgumentException( "The elements argument's root object is not the same the elements collection's root object.", "elements" );
			}
			// Checks the other collection's declared Type, not each element: it must equal this
			// Type or derive from it, so a subtype collection can be appended to a base-type one
			// but not the reverse.
			if ( fType == null || (!fType.Equals( elements.fType ) && !elements.fType.IsSubclassOf( fType ) ) )
			{
				throw new ArgumentException( "The elements argument constains elements that are not of a type supported by this Elements collection." );
			}
		
			lock( fRoot )
			{
				fList.AddRange( elements.fList );
			}
		}
	
		public void Insert( int index, Element element )
		{
			if ( fRoot != element.SyncRoot )
			{
				throw new ArgumentException( "The element argument's root object is not the same the elements collection's root object.", "element" );
			}
			if ( fType == null || !fType.IsInstanceOfType( element ) )
			{
				throw new ArgumentException( "The element argument is not of a type supported by this Elements collection." );
			}
		
			lock( fRoot )
			{
				fList.Insert( index, element );
			}
		}
		void IList.Insert( int index, object item ) { Insert( index, (Element)item ); }
		public void Remove( Element element ) 
		{ 
			lock( fRoot )
			{
				// Lookup and removal share one lock so no other thread can shift indexes between
				// them; the nested lock in RemoveAt is re-entrant, and an element not in the list
				// is ignored.
				int index = fList.IndexOf( element );

				if ( index >= 0 )
				{
					RemoveAt( index );
				}
			}
		}
		void IList.Remove( object item ) { Remove( (Element)item ); }
	
		public void RemoveAt( int index ) 
		{ 
			lock( fRoot )
			{
				fList.RemoveAt( index ); 
			}
		}
	
		public Element[] ToArray()
		{
			lock( fRoot )
			{
				return (Element[])fList.ToArray( typeof( Element ) );
			}
		}
	
		public void Clear() 
		{ 
			lock( fRoot )
			{
				fList.Clear(); 
			}
		}
		#endregion Methods
	
		#region Members
	
		private object fRoot;
		private Type fType;
		private ArrayList fList;
		#endregion Members
	}
}
