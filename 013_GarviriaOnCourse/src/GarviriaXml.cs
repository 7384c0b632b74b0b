/*
 * Reads typed values from XML element attributes and child elements, returning the caller's
 * default when a value is missing or cannot be parsed. GetAttributeString does the lookup for all
 * the typed readers, which pass an empty string as the default and treat empty as absent. Each
 * typed reader asserts in debug builds that it received an element.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Globalization;

namespace Garviria.OnCourse
{
	public static class GarviriaXml
	{
		/// <summary>
		/// Returns defaultValue when the attribute is absent or its value is null.
		/// </summary>
		public static string GetAttributeString(XmlNode element, string name, string defaultValue)
		{
			Debug.Assert(element.NodeType == XmlNodeType.Element);
			XmlAttribute a = element.Attributes[name];
			string value = (a != null) ? a.Value : defaultValue;

			return value ?? defaultValue;
		}

		public static int GetAttributeInt32(XmlNode element, string name, int defaultValue)
		{	
			Debug.Assert(element.NodeType == XmlNodeType.Element);

			int result = defaultValue;
			string str = GetAttributeString(element, name, String.Empty);

			try
			{
				// The prefix is case-sensitive: "0x1F" gives 31, "0X1F" fails decimal parsing and
				// returns the default, and "0x" alone is too short to be treated as hex, fails
				// decimal parsing and returns the default.
				if (str.Length > 2 && str.StartsWith("0x"))
				{
					str = str.Substring(2);

					result = System.Int32.Parse(str, NumberStyles.HexNumber, CultureInfo.InvariantCulture);	// internal use
				}
				else if (str.Length > 0)
				{
					result = System.Int32.Parse(str, CultureInfo.InvariantCulture);	// internal use
				}
			}
			catch (OverflowException)
			{
				result = defaultValue;
			}
			catch (FormatException)
			{
				result = defaultValue;
			}

			return result;
		}

		public static double GetAttributeDouble(XmlNode element, string name, double defaultValue)
		{	
			Debug.Assert(element.NodeType == XmlNodeType.Element);

			string str = GetAttributeString(element, name, String.Empty);
      double result;

			// A value that does not parse, such as "abc", returns the default.
			if (str.Length > 0 && Double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}

			return defaultValue;
		}

		public static DateTime GetAttributeDateTime(XmlNode element, string name, DateTime defaultValue)
		{
			Debug.Assert(element.NodeType == XmlNodeType.Element);

			DateTime result = defaultValue;
			string str = GetAttributeString(element, name, String.Empty);

			// The literal text "null" is treated as a missing value.
			if (str.Length > 0 && str != "null")
			{
				try
				{
					result = System.DateTime.Parse(str, CultureInfo.InvariantCulture);	 // API format
				}
				catch (FormatException)
				{
					result = defaultValue;
				}
			}

			return result;
		}

		public static bool GetAttributeBool(XmlNode element, string name, bool defaultValue)
		{
			Debug.Assert(element.NodeType == XmlNodeType.Element);

			bool result;
			string str = GetAttributeString(element, name, String.Empty);

			if (str.Length > 0)
			{
				// Only "true" in any case, or "1", gives true; any other non-empty text, such as
				// "yes", gives false rather than the default.
				result = (string.Compare(str, "true", true, CultureInfo.InvariantCulture) == 0 ||
					  string.Compare(str, "1", true, CultureInfo.InvariantCulture) == 0);
			}
			else
			{
				result = defaultValue;
			}

			return result;
		}

		public static string GetNodeText(XmlElement parentNode, string childNodeName)
		{
			// Looks up the first child element with that name; returns null, not an empty string,
			// when there is none.
			XmlNode childNode = parentNode[childNodeName];
			if (childNode != null)
			{
				return childNode.InnerText;
			}
			return null;
		}
	}
}
