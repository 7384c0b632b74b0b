/*
 * Keeps a fixed palette of sixteen pen colours, twelve preset and four empty, and raises
 * ColorChanged with the slot index whenever a slot's colour changes. Add fills slots in rotation:
 * fNextEmpty starts at the first empty slot and wraps back to it, so once all four are used, new
 * colours overwrite the oldest ones. Save writes every non-empty colour in slot order as HTML
 * colour text under a colors element, and Load reads that form back into the slots from slot 0.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace Garviria.OnCourse.Ink
{
	public class ColorChangedEventArgs : EventArgs
	{
		int fIndex;

		public ColorChangedEventArgs(int index)
		{
			fIndex = index;
		}

		public int Index
		{
			get { return fIndex; }
		}
	}

	public sealed class ColorCollection : ICollection
	{
		/// <summary>
		/// The rotation in the indexer and in Load wraps back to this slot.
		/// </summary>
		int fFirstEmpty = 12;
		Color[] fColors;
		int fNextEmpty;
		public ColorCollection() 
		{
			fColors = new Color[]
							 {
								 Color.Black, Color.Gray, Color.Navy, Color.Blue, Color.Green,
								 Color.Purple, Color.Red, Color.Orange, Color.Yellow, Color.Lime,
								 Color.Aqua, Color.Fuchsia, Color.Empty, Color.Empty, Color.Empty,
								 Color.Empty
							 };
				fNextEmpty = fFirstEmpty;
		}

		public int Count
		{
			get { return fColors.Length; }
		}

		public event ColorChangedEventHandler ColorChanged;

		public Color this[int index]
		{
			get { return fColors[index]; }
			set 
			{
				// Colours are compared by ARGB, so assigning an equal colour raises no event and
				// does not advance the rotation.
				if(fColors[index].ToArgb() != value.ToArgb())
				{
					fColors[index] = value;
					// Only a write to the slot fNextEmpty points at advances it; with sixteen
					// slots, writing slot 15 sends it back to 12.
					if(index == fNextEmpty)
					{
						if(++fNextEmpty >= fColors.Length) fNextEmpty = fFirstEmpty;
					}
					OnColorChanged(new ColorChangedEventArgs(index));
				}
			}
		}

		public void Add(Color color)
		{
			// A colour already present in any slot, preset or not, is not added again.
			foreach(Color c in fColors)
			{
				if(c.ToArgb() == color.ToArgb())
				{
					return;
				}
			}
			this[fNextEmpty] = color;
		}

		public void Load(string colors)
		{
			if(colors.Length == 0) return;

			int index = 0;
			// Each child node advances fNextEmpty by one from 0, so after three nodes it points at
			// slot 3.
			fNextEmpty = 0;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(new StringReader(colors));
				XmlNode colorsNode = doc.DocumentElement;
				foreach(XmlNode colorNode in colorsNode.ChildNodes)
				{
					if(colorNode.Name == "color")
					{
						// Children not named color still raise the event and use up a slot index,
						// but leave that slot's colour unchanged.
						fColors[index] = ColorTranslator.FromHtml(
							colorNode.Attributes["color"].Value);
					}
					OnColorChanged(new ColorChangedEventArgs(index));
					if(++index >= fColors.Length) index = 0;
					fNextEmpty++;
				}
			}
			catch(XmlException) {}
			// If the nodes covered the whole palette, the rotation restarts at the first empty
			// slot.
			if(fNextEmpty >= fColors.Length) fNextEmpty = fFirstEmpty;
		}

		public string Save()
		{
			StringBuilder sb = new StringBuilder();
			XmlTextWriter xmlWriter = new XmlTextWriter(
				new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture));
			xmlWriter.WriteStartElement("colors");
			foreach(Color color in fColors)
			{
				// Empty slots are left out, so the saved colours come back packed from slot 0 on
				// Load.
				if(color != Color.Empty)
				{
					xmlWriter.WriteStartElement("color");
					xmlWriter.WriteAttributeString("color", ColorTranslator.ToHtml(color));
					xmlWriter.WriteEndElement();
				}
			}
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			return sb.ToString();
		}	

		private void OnColorChanged(ColorChangedEventArgs e)
		{
			if(ColorChanged != null)
			{
				ColorChanged(this, e);
			}
		}

		private class ColorEnumerator : IEnumerator
		{
			ColorCollection fCollection;
			int fPosition;

			public ColorEnumerator(ColorCollection collection)
			{
				fCollection = collection;
				fPosition = -1;
			}

			public void Reset()
			{
				fPosition = -1;
			}

			public Object Current
			{
				get
				{
					// Before the first MoveNext and after the last slot, Current returns null.
					if(fPosition >= 0 && fPosition < fCollection.Count)
					{
						return fCollection[fPosition];
					}
					else return null;
				}
			}

			public bool MoveNext()
			{
				fPosition++;
				if(fPosition >= 0 && fPosition < fCollection.Count)
				{
					return true;
				}
				else return false;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new ColorEnumerator(this);
		}

		private void CopyTo(Color[] array, int index)
		{
			((ICollection) this).CopyTo(array, index);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			fColors.CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return null; }
		}
	}
}
