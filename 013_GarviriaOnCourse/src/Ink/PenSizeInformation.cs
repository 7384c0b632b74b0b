/*
 * Holds fixed details for one pen or highlighter size, set once by the width tables: height,
 * display name, list index and menu size.
 */
using System;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Summary description for PenSizeInformation.
	/// </summary>
	public class PenSizeInformation
	{
		internal PenSizeInformation( int height, string name, int index, int menusize )
		{
			fHeight = height;
			fName = name;
			fIndex = index;
			fMenuSize = menusize;
		}

		public int Height { get { return fHeight; } }

		public string Name { get { return fName; } }

		public int Index { get { return fIndex; } }

		public int MenuSize { get { return fMenuSize; } }

		private string fName;
		private int fIndex;
		private int fHeight;
		private int fMenuSize;
	}
}
