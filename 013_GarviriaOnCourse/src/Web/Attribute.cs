/*
 * Holds HTML attributes as name, value and delimiter triples, plus a list of them that doubles as
 * a tag. The list inherits Name from Attribute, so a tag name sits in that inherited field while
 * the attributes live in the internal ArrayList. Lookup by name is a linear, case-insensitive
 * scan, and cloning a list clones each attribute.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Garviria.OnCourse.Web
{
	/// <summary>
	/// This class represents a single HTML attribute.
	/// </summary>
	internal class Attribute :ICloneable
	{
		private string fName;
		private string fValue;
		/// <summary>
		/// Quote character written around the value; '\0' means unquoted.
		/// </summary>
		private char   fDelim;

		/// <summary>
		/// Initialize the object with specific values.
		/// </summary>
		/// <param name="name">Attribute name</param>
		/// <param name="value">Attribute value</param>
		/// <param name="delim">Attribute value delimiter</param>
		public Attribute(string name, string value, char delim) 
		{
			this.fName = name;
			this.fValue = value;
			this.fDelim = delim;
		}
    
		/// <summary>
		/// Initialize the object as empty.
		/// </summary>
		public Attribute()   : this("", "", '\0') {}

		/// <summary>
		/// Initialize the object with name and value (no delimiter)
		/// </summary>
		/// <param name="name">Attribute name</param>
		/// <param name="value">Attribute value</param>
		public Attribute(string name, string value) : this(name, value, '\0') {}

		/// <summary>
		/// Attribute value delimiter (if any)
		/// </summary>
		public char Delim { get { return fDelim; } set { fDelim = value; } }

		/// <summary>
		/// Attribute name
		/// </summary>
		public string Name { get { return fName; } set { fName = value; } }

		/// <summary>
		/// Attribute value
		/// </summary>
		public string Value { get { return fValue; } set { fValue = value; } }

		/// <summary>
		/// Create a copy of the current instance.
		/// </summary>
		/// <returns>An object of the dynamic type of the current instance.</returns>
		public virtual object Clone() 
		{
			return new Attribute(fName, fValue, fDelim);
		}
	}

	/// <summary>
	/// This class represents a collection of Attribute objects
	/// </summary>
	internal class AttributeList : Attribute
	{
		/// <summary>
		/// Internal array list of attributes
		/// </summary>
		protected ArrayList fList;

		/// <summary>
		/// Create a copy of the instance
		/// </summary>
		/// <returns>A copy of the instance</returns>
		public override object Clone() 
		{
			AttributeList attrs = new AttributeList();
			// Copies each attribute but not the list's own inherited Name, Value or Delim, so a
			// clone's Name is empty.
			for (int i=0; i < fList.Count; i++) attrs.Add( (Attribute)this[i].Clone() );
			return attrs;
		}

		/// <summary>
		/// Initialize the object
		/// </summary>
		public AttributeList() : base("", "") 
		{
			// The list starts empty, and the base constructor leaves Name and Value as empty
			// strings.
			fList = new ArrayList();
		}

		/// <summary>
		/// Add an attribute to the list
		/// </summary>
		/// <param name="a">New attribute</param>
		public void Add(Attribute a) 
		{
			fList.Add(a);
		}

		/// <summary>
		/// Clear all attributes from the list
		/// </summary>
		public void Clear() 
		{
			fList.Clear();
		}

		/// <summary>
		/// Checks whether the list is empty
		/// </summary>
		/// <returns>True if there are no items in the list</returns>
		public bool IsEmpty() 
		{ 
			return fList.Count <= 0; 
		}

		/// <summary>
		/// Set the name/value pair of an attribute
		/// </summary>
		/// <param name="name">Attribute name</param>
		/// <param name="value">Attribute value</param>
		public void Set(string name, string value) 
		{
			// A null name is ignored and a null value is stored as an empty string. An attribute
			// already present under the same name, matched case-insensitively, is updated in
			// place. Set therefore never adds a duplicate, although Add does.
			if (name == null) return;
			if (value == null) value = "";
			Attribute a = this[name];
			if (a == null) { a = new Attribute(name, value); Add(a); }
			else a.Value = value;
		}

		/// <summary>
		/// Number of attributes in the list
		/// </summary>
		public int Count { get { return fList.Count; } }

		/// <summary>
		/// Internal list of attributes
		/// </summary>
		public ArrayList List { get { return fList; } }

		/// <summary>
		/// Access an attribute stored at a particular index
		/// </summary>
		public Attribute this[int index] 
		{
			get 
			{
				// An index at or past the end yields null instead of throwing. The name lookup and
				// BuildTag both stop their loops on this null.
				if (index < fList.Count) return (Attribute)fList[index]; 
				else return null;
			}
		}

		/// <summary>
		/// Lookup an attribute by name
		/// </summary>
		/// <remarks>This lookup is case-insensitive.</remarks>
		public Attribute this[string index] 
		{
			get 
			{
				// Scans from index 0 until this[i] returns null, comparing lower-cased names, so
				// the first of any duplicates wins. For example, looking up "HREF" finds an
				// attribute named "href".
				int i = 0; 
				while (this[i] != null) 
				{ 
					if (this[i].Name.ToLower(CultureInfo.InvariantCulture).Equals(index.ToLower(CultureInfo.InvariantCulture)))
						return this[i];
					i++; 
				}
				return null;
			}
		}
	}
}
