/*
 * Holds a home page type's name, title and description, which are fixed at construction, and
 * orders instances by title, then description, then type name.
 */
using System;

namespace NordeRixSuiteAddIn.HelperClasses
{
	public class HomePageInformation : IComparable
	{
		public string TypeName
		{
			get { return m_typeName; }
		}
		public string Title
		{
			get { return m_title; }
		}
		public string Description
		{
			get { return m_description; }
		}

		private string m_typeName = "";
		private string m_title = "";
		private string m_description = "";

		public HomePageInformation(string typeName, string title, string description)
		{
			m_typeName = typeName;
			m_title = title;
			m_description = description;
		}

		public int CompareTo(object obj)
		{
			HomePageInformation that = obj as HomePageInformation;
			if (that == null)
			{
				// A null or foreign object sorts after this instance. The string comparisons are
				// culture-sensitive.
				return -1;
			}

			int ret = Title.CompareTo(that.Title);
			if (ret == 0)
			{
				ret = Description.CompareTo(that.Description);
			}
			if (ret == 0)
			{
				ret = TypeName.CompareTo(that.TypeName);
			}
			return ret;
		}
	}
}
