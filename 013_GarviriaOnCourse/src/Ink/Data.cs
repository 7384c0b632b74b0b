/*
 * Base of the notes control's clipboard and drag objects. A subclass announces the formats it can
 * serve with AddFormat and builds each one only when a consumer asks for it, in GetDelayedData.
 * Values set later with SetData are served as given; a format that fails to build is served as null
 * and is not listed.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink
{
	internal abstract class Data : System.Windows.Forms.IDataObject
	{
		private ArrayList fFormats = new ArrayList();
		private Hashtable fValues = new Hashtable();

		protected Data()
		{
		}

		protected void AddFormat(string format)
		{
			if (!fFormats.Contains(format))
			{
				fFormats.Add(format);
			}
		}

		/// <summary>Builds the data of one announced format; null when it cannot.</summary>
		public abstract object GetDelayedData(string format, bool autoConvert);

		public object GetData(string format, bool autoConvert)
		{
			if (fValues.ContainsKey(format))
			{
				return fValues[format];
			}
			if (fFormats.Contains(format))
			{
				return Delayed(format, autoConvert);
			}
			if (autoConvert && (format == DataFormats.Text || format == DataFormats.StringFormat) && fFormats.Contains(DataFormats.UnicodeText))
			{
				return Delayed(DataFormats.UnicodeText, autoConvert);
			}
			return null;
		}

		/// <summary>
		/// A format that cannot be built here (a picture of the selection, say) is served as null, so the others
		/// still go. RTF and HTML built as a stream are served as their text, as the clipboard hands them back
		/// (and as Mono's clipboard takes RTF).
		/// </summary>
		private object Delayed(string format, bool autoConvert)
		{
			try
			{
				object data = GetDelayedData(format, autoConvert);
				if (data is Stream && (format == DataFormats.Rtf || format == DataFormats.Html))
				{
					Stream stream = (Stream)data;
					stream.Position = 0;
					return new System.IO.StreamReader(stream, Encoding.UTF8).ReadToEnd();
				}
				return data;
			}
			catch (Exception exception)
			{
				System.Diagnostics.Trace.WriteLine(format + ": " + exception.Message);
				return null;
			}
		}

		public object GetData(string format)
		{
			return GetData(format, true);
		}

		public object GetData(Type format)
		{
			return GetData(format.FullName, true);
		}

		public bool GetDataPresent(string format, bool autoConvert)
		{
			return fValues.ContainsKey(format) || fFormats.Contains(format)
				|| (autoConvert && (format == DataFormats.Text || format == DataFormats.StringFormat) && fFormats.Contains(DataFormats.UnicodeText));
		}

		public bool GetDataPresent(string format)
		{
			return GetDataPresent(format, true);
		}

		public bool GetDataPresent(Type format)
		{
			return GetDataPresent(format.FullName, true);
		}

		/// <summary>
		/// The formats that have data: Mono's clipboard stores each listed format and empties itself at one
		/// without data, so a format that cannot be built here is not listed.
		/// </summary>
		public string[] GetFormats(bool autoConvert)
		{
			ArrayList formats = new ArrayList();
			foreach (string format in fFormats)
			{
				if (fValues.ContainsKey(format) || Delayed(format, autoConvert) != null)
				{
					formats.Add(format);
				}
			}
			foreach (string format in fValues.Keys)
			{
				if (!formats.Contains(format))
				{
					formats.Add(format);
				}
			}
			return (string[])formats.ToArray(typeof(string));
		}

		public string[] GetFormats()
		{
			return GetFormats(true);
		}

		public void SetData(string format, bool autoConvert, object data)
		{
			fValues[format] = data;
		}

		public void SetData(string format, object data)
		{
			fValues[format] = data;
		}

		public void SetData(Type format, object data)
		{
			fValues[format.FullName] = data;
		}

		public void SetData(object data)
		{
			fValues[data.GetType().FullName] = data;
		}
	}
}
