/*
 * Event data carrying one tab index, which a handler can read and also overwrite through Tab.
 */
using System;
namespace Garviria.Common.Controls
{
	/// <summary> Summary description for TabEventArgs.</summary>
	public class TabEventArgs : EventArgs
	{
		private int fTab;

		/// <summary> Constructor.</summary>
		public TabEventArgs(int tab)
		{
			fTab = tab;
		}

		/// <summary> Gets/sets the tab in the event.</summary>
		public int Tab
		{
			get {return fTab;}
			set {fTab = value;}
		}
	}
}
