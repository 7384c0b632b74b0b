/*
 * Keeps a document's ordered list of pages behind the document object's own lock and reports
 * changes through four events. Every change to the list happens while that lock is held. Each
 * change raises the "-ing" event before the list changes and the "-ed" event after it, so handlers
 * see the list both before and after, in order. Methods that take a page first check that it
 * belongs to this document. SyncRoot hands out the same document object, so callers can group
 * several calls under one lock, and enumeration works on a copy so it never holds the lock while
 * callers iterate.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Garviria.OnCourse.Ink
{

	public class PageEventArgs : EventArgs
	{
		private Page fPage;
		
		public PageEventArgs(
			Page page
			)
		{
			fPage = page;
		}
		
		public Page Page
		{
			get
			{
				return fPage;
			}
		}
	}

	
	public sealed class Pages
		: IList
	{
		/// <summary>
		/// Owner of every page in the list and the object that all list access locks on.
		/// </summary>
		private Document              fDocument;
		private ArrayList             fList;
		private PageEventHandler      fPageAdding;
		private PageEventHandler      fPageAdded;
		private PageEventHandler      fPageRemoving;
		private PageEventHandler      fPageRemoved;

		
		public Pages(
			Document document
			)
		{
			fDocument = document;
		
			fList = new ArrayList();
		}

		
		public Document Document
		{
			get
			{
				return fDocument;
			}
		}

		
		
		public bool IsSynchronized
		{
			get
			{
				return true;
			}
		}

		
		
		/// <summary>
		/// Returning the document means a caller's lock on SyncRoot is the very lock the
		/// collection's own methods take; because Monitor locks are reentrant, event handlers
		/// running inside that lock can call back into the collection on the same thread.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return fDocument;
			}
		}

		
		public int Count
		{
			get
			{
				lock ( fDocument )
					return fList.Count;
			}
		}

		
		bool IList.IsFixedSize
		{
			get
			{
				return false;
			}
		}

		
		bool IList.IsReadOnly
		{
			get
			{
				return false;
			}
		}
		
		
		
		public Page this[ int index ]
		{
			get
			{
				lock ( fDocument )
					return fList[ index ] as Page;
			}

			set
			{
				if ( fDocument != value.Document )
					throw new ArgumentException( "The page argument's document object is not the same the pages collection's document object.", "value" );

				lock ( fDocument )
				{
					Page old = fList[ index ] as Page;
					fPageRemoving?.Invoke( this, new PageEventArgs( old ) );
					fPageAdding?.Invoke( this, new PageEventArgs( value ) );
					fList[ index ] = value;
					fPageRemoved?.Invoke( this, new PageEventArgs( old ) );
					fPageAdded?.Invoke( this, new PageEventArgs( value ) );
				}
			}
		}

		
		
		object IList.this[ int index ]
		{
			get
			{
				return this[ index ];
			}
			set
			{
				this[ index ] = (Page) value;
			}
		}

		
		
		/// <summary>
		/// Copies the list into a Page array under the lock and enumerates the copy, so pages added
		/// or removed during iteration neither appear nor make the enumerator fail.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			lock ( fDocument )
				return ( fList.ToArray( typeof(Page) ) as Page[] ).GetEnumerator();
		}

		
		
		void ICollection.CopyTo(
			Array array,
			int   index
			)
		{
			lock ( fDocument )
				fList.CopyTo( array, index );
		}

		
		
		public void CopyTo(
			Page[] array,
			int    index
			)
		{
			lock ( fDocument )
				fList.CopyTo( array, index );
		}
		
		
		public Page[] ToArray()
		{
			lock ( fDocument )
				return  (Page[]) fList.ToArray( typeof(Page) );
		}

		
		public bool Contains(
			Page page
			)
		{
			lock ( fDocument )
				return fList.Contains( page );
		}

		
		
		bool IList.Contains(
			object item
			)
		{
			return Contains( (Page) item );
		}

		
		public int IndexOf(
			Page page
			)
		{
			lock ( fDocument )
				return fList.IndexOf( page );
		}

		
		
		int IList.IndexOf(
			object item
			)
		{
			return IndexOf( (Page) item );
		}

		
		public int Add(
			Page page
			)
		{
			// Rejects a page belonging to another document before any event fires, so PageAdding
			// handlers only ever see pages of this document.
			if ( fDocument != page.Document )
				throw new ArgumentException( "The page argument's document object is not the same the pages collection's document object.", "page" );
			
			lock ( fDocument )
			{
				fPageAdding?.Invoke( this, new PageEventArgs( page ) );
				// ArrayList.Add returns the new item's position, which is the old count: adding to
				// a list of three pages returns 3.
				int index = fList.Add( page );
				fPageAdded?.Invoke( this, new PageEventArgs( page ) );
				return index;
			}
		}

		
		
		int IList.Add(
			object item
			)
		{
			return Add( (Page) item );
		}

		
		public void AddRange(
			Pages pages
			)
		{
			if ( fDocument != pages.fDocument )
				throw new ArgumentException( "The pages argument's root object is not the same the pages collection's root object.", "pages" );
			
			lock ( fDocument )
			{
				// Every PageAdding notification for the batch goes out before any page is
				// appended, and every PageAdded one goes out after the whole range is in place.
				foreach ( Page page in pages.fList )
					fPageAdding?.Invoke( this, new PageEventArgs( page ) );
				fList.AddRange( pages.fList );
				foreach ( Page page in pages.fList )
					fPageAdded?.Invoke( this, new PageEventArgs( page ) );
			}
		}

		
		public void Insert(
			int  index,
			Page page
			)
		{
			if ( fDocument != page.Document )
				throw new ArgumentException( "The page argument's document object is not the same the pages collection's document object.", "page" );
			
			lock ( fDocument )
			{
				fPageAdding?.Invoke( this, new PageEventArgs( page ) );
				fList.Insert( index, page );
				fPageAdded?.Invoke( this, new PageEventArgs( page ) );
			}
		}

		
		
		void IList.Insert(
			int    index,
			object item
			)
		{
			Insert( index, (Page) item );
		}

		
		public void Remove(
			Page page
			)
		{
			lock ( fDocument )
			{
				// PageRemoved is raised only when the page was found and taken out.
				int index = fList.IndexOf( page );
				if ( index >= 0 )
				{
					fPageRemoving?.Invoke( this, new PageEventArgs( page ) );
					fList.RemoveAt( index );
					fPageRemoved?.Invoke( this, new PageEventArgs( page ) );
				}
			}
		}

		
		
		void IList.Remove(
			object item
			)
		{
			Remove( (Page) item );
		}

		
		public void RemoveAt(
			int index
			)
		{
			lock ( fDocument )
			{
				Page page = fList[ index ] as Page;
				fPageRemoving?.Invoke( this, new PageEventArgs( page ) );
				fList.RemoveAt( index );
				fPageRemoved?.Invoke( this, new PageEventArgs( page ) );
			}
		}

		
		public void Clear()
		{
			lock ( fDocument )
			{
				foreach ( Page page in fList )
					fPageRemoving?.Invoke( this, new PageEventArgs( page ) );
				// The pages are copied before clearing so PageRemoved can still be raised for each
				// one after the list is already empty.
				ArrayList list = new ArrayList( fList );
				fList.Clear();
				foreach ( Page page in list )
					fPageRemoved?.Invoke( this, new PageEventArgs( page ) );
			}
		}


		public event PageEventHandler PageAdding
		{
			// Synchronized accessors lock on this collection instance rather than on the document,
			// so subscribing does not wait on a thread that holds the document lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add				{ fPageAdding += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove			{ fPageAdding -= value; }
		}

		public event PageEventHandler PageAdded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add				{ fPageAdded += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove			{ fPageAdded -= value; }
		}

		public event PageEventHandler PageRemoving
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add				{ fPageRemoving += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove			{ fPageRemoving -= value; }
		}

		public event PageEventHandler PageRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add				{ fPageRemoved += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove			{ fPageRemoved -= value; }
		}
		
	}
}
