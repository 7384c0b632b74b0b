/*
 * Holds the pieces of web content attached to a page. WebPart is a fixed record of a part's data
 * as a string, plus its content type, transfer encoding and location. WebParts is a read-only
 * collection over an array of parts together with a Size and a Swizzled flag. WebPartsBuilder is
 * the mutable list where parts, size and flag are gathered before ToWebParts produces the fixed
 * collection. Neither collection locks anything: IsSynchronized is false and SyncRoot is null.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Only the constructor sets the four values, so a part never changes after creation.
	/// </summary>
	public class WebPart
	{
		private string fData;
		private string fContentType;
		private string fContentTransferEncoding;
		private string fLocation;
		
		public WebPart(
			string data,
			string contentType,
			string contentTransferEncoding,
			string location
			)
		{
			fData                     = data;
			fContentType              = contentType;
			fContentTransferEncoding  = contentTransferEncoding;
			fLocation                 = location;
		}
		
		public string Data
		{
			get
			{
				return fData;
			}
		}
		
		public string ContentType
		{
			get
			{
				return fContentType;
			}
		}
		
		public string ContentTransferEncoding
		{
			get
			{
				return fContentTransferEncoding;
			}
		}

		public string Location
		{
			get
			{
				return fLocation;
			}
		}
	}

	public sealed class WebParts
		: ICollection
	{
		WebPart[] fList;
		Size      fSize;
		bool      fSwizzled;
		
		public WebParts()
		{
			// An empty array rather than null keeps Count at 0 and lets enumeration run with no
			// items.
			fList = new WebPart[0];
			fSize = Size.Empty;
			fSwizzled = false;
		}

		public WebParts(
			WebPart[] parts,
			Size      size
			)
		{
			// The array reference is kept, not copied, so later writes by the caller into that
			// array show through this collection.
			fList = parts;
			fSize = size;
			fSwizzled = false;
		}

		public WebParts(
			WebPart[] parts,
			Size      size,
			bool      swizzled
			)
		{
			fList = parts;
			fSize = size;
			fSwizzled = swizzled;
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return null;
			}
		}

		public int Count
		{
			get
			{
				return fList.Length;
			}
		}

		public WebPart this[ int index ]
		{
			get
			{
				return fList[ index ];
			}
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates the stored array directly; this type offers no way to add or remove
			// items, so no copy is taken.
			return fList.GetEnumerator();
		}

		void ICollection.CopyTo(
			Array array,
			int   index
			)
		{
			fList.CopyTo( array, index );
		}

		public void CopyTo(
			WebPart[] array,
			int       index
			)
		{
			fList.CopyTo( array, index );
		}

		public Size Size
		{
			get
			{
				return fSize;
			}
		}

		public int Width
		{
			get
			{
				return fSize.Width;
			}
		}

		public int Height
		{
			get
			{
				return fSize.Height;
			}
		}

		public bool Swizzled
		{
			get
			{
				return fSwizzled;
			}
		}
	}

	public sealed class WebPartsBuilder
		: IList
	{
		ArrayList fList;
		/// <summary>
		/// Size is a struct held in a field, which is why Width and Height below can assign its
		/// members in place.
		/// </summary>
		Size      fSize = Size.Empty;
		bool      fSwizzled = false;
	
		public WebPartsBuilder()
		{
			fList = new ArrayList();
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

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public object SyncRoot
		{
			get
			{
				return null;
			}
		}

		public int Count
		{
			get
			{
				return fList.Count;
			}
		}

		public WebPart this[ int index ]
		{
			get
			{
				return fList[ index ] as WebPart;
			}
			set
			{
				fList[ index ] = value;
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
				this[ index ] = (WebPart)value;
			}
		}

		public IEnumerator GetEnumerator()
		{
			// Enumerates a copy of the list, so the builder can be changed during a foreach
			// without the enumerator failing.
			return fList.ToArray().GetEnumerator();
		}

		void ICollection.CopyTo(
			Array array,
			int   index
			)
		{
			fList.CopyTo( array, index );
		}

		public void CopyTo(
			WebPart[] array,
			int       index
			)
		{
			fList.CopyTo( array, index );
		}

		public WebParts ToWebParts()
		{
			// ArrayList.ToArray copies into a new typed array, so the resulting collection does
			// not change when the builder is modified afterwards.
			return new WebParts( (WebPart[]) fList.ToArray( typeof(WebPart) ), fSize, fSwizzled );
		}

		public bool Contains(
			WebPart webPart
			)
		{
			return fList.Contains( webPart );
		}

		bool IList.Contains(
			object item
			)
		{
			return Contains( (WebPart) item );
		}

		public int IndexOf(
			WebPart webPart
			)
		{
			return fList.IndexOf( webPart );
		}

		int IList.IndexOf(
			object item
			)
		{
			return IndexOf( (WebPart) item );
		}

		public int Add(
			WebPart webPart
			)
		{
			return fList.Add( webPart );
		}

		int IList.Add(
			object item
			)
		{
			return Add( (WebPart) item );
		}

		public void AddRange(
			WebPartsBuilder webParts
			)
		{
			// Appends the other builder's parts by reference; this builder's size and Swizzled
			// flag stay as they are.
			fList.AddRange( webParts.fList );
		}

		public void Insert(
			int     index,
			WebPart webPart
			)
		{
			fList.Insert( index, webPart );
		}

		void IList.Insert(
			int    index,
			object item
			)
		{
			Insert( index, (WebPart) item );
		}

		public void Remove(
			WebPart webPart
			)
		{
			fList.Remove( webPart );
		}

		void IList.Remove(
			object item
			)
		{
			Remove( (WebPart) item );
		}

		public void RemoveAt(
			int index
			)
		{
			fList.RemoveAt( index );
		}

		public void Clear()
		{
			fList.Clear();
		}
		
		public Size Size
		{
			get
			{
				return fSize;
			}
			set
			{
				fSize = value;
			}
		}
		
		public int Width
		{
			get
			{
				return fSize.Width;
			}
			set
			{
				// Assigning through the field changes fSize itself; the same assignment on a copy
				// of the Size would be lost.
				fSize.Width = value;
			}
		}
		
		public int Height
		{
			get
			{
				return fSize.Height;
			}
			set
			{
				fSize.Height = value;
			}
		}
		
		public bool Swizzled
		{
			get
			{
				return fSwizzled;
			}
			set
			{
				fSwizzled = value;
			}
		}
	}
}
