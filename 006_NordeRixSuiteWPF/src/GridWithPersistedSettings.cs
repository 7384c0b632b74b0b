/*
 * Extends Grid so that row heights and column widths a user drags with a splitter carry over
 * between sessions. On Unloaded the current definitions are copied into the small serialization
 * classes below, written as XML and stored as a per-user string value in the registry. On Loaded
 * that string is read back, deserialized and applied position by position. Both events build the
 * same key from the element's name and its ancestors, so a grid with no name or no parent is never
 * saved or restored.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Xml;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using System.Xml.Serialization;
using System.IO;

namespace NordeRixSuiteWPF
{
	class GridWithPersistedSettings : Grid
	{
		public GridWithPersistedSettings()
		{
			this.Loaded += new RoutedEventHandler(GridWithPersistedSettings_Loaded);
			this.Unloaded += new RoutedEventHandler(GridWithPersistedSettings_Unloaded);
		}

		/// <summary>
		/// Builds the key by prepending each ancestor up the logical Parent chain, using the
		/// ancestor's Name or, when it is unnamed, its ToString(), and then appending
		/// ":GridLayout". For row1Column2Grid the key ends with
		/// "m_HomePage4.row1Grid.row1Column2Grid:GridLayout", preceded by whatever hosts the page.
		/// The walk stops at the first parent that is not a FrameworkElement. Two grids with
		/// identical paths share one stored value, and an unnamed or detached grid gets an empty
		/// key.
		/// </summary>
		string GetRegistrySetting()
		{
			string registrySetting = "";
			if (this.Name != null && this.Name.Length > 0 && this.Parent != null)
			{
				registrySetting = this.Name;
				FrameworkElement parent = this.Parent as FrameworkElement;
				while (parent != null)
				{
					if (parent.Name != null && parent.Name.Length > 0)
					{
						registrySetting = registrySetting.Insert(0, parent.Name + ".");
					}
					else
					{
						registrySetting = registrySetting.Insert(0, parent.ToString() + ".");
					}
					parent = parent.Parent as FrameworkElement;
				}
				registrySetting = registrySetting + ":GridLayout";
			}
			return registrySetting;
		}

		void GridWithPersistedSettings_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			string registrySetting = GetRegistrySetting();
			if (registrySetting != null && registrySetting.Length > 0)
			{
				// An empty default means nothing has been stored yet, so the XAML sizes stay in
				// place.
				string serializedRowAndColumnCollectionsForSerialization = RegistryHelper.GetVersionSpecificStringUserValue(registrySetting, "");
				if (serializedRowAndColumnCollectionsForSerialization != null &&
					serializedRowAndColumnCollectionsForSerialization.Length > 0)
				{
					// Any failure while parsing or applying the stored layout is swallowed, so a
					// damaged value falls back to the XAML sizes.
					try
					{
						using (StringReader reader = new StringReader(serializedRowAndColumnCollectionsForSerialization))
						{
							XmlSerializer serializer = new XmlSerializer(typeof(RowAndColumnCollectionsForSerialization));
							RowAndColumnCollectionsForSerialization rowAndColumnCollectionsForSerialization =
								(RowAndColumnCollectionsForSerialization)serializer.Deserialize(reader);

							ImportRowAndColumnDefinitionInformation(rowAndColumnCollectionsForSerialization);
						}
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Sizes are captured every time the grid leaves the tree and overwrite any earlier value
		/// under the same key; errors are reported rather than thrown, so unloading still goes on.
		/// </summary>
		void GridWithPersistedSettings_Unloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			string registrySetting = GetRegistrySetting();
			if (registrySetting != null && registrySetting.Length > 0)
			{
				try
				{
					RowAndColumnCollectionsForSerialization rowAndColumnCollectionsForSerialization =
						new RowAndColumnCollectionsForSerialization(RowDefinitions, ColumnDefinitions);

					XmlSerializer serializer = new XmlSerializer(typeof(RowAndColumnCollectionsForSerialization));
					using (StringWriter writer = new StringWriter())
					{
						serializer.Serialize(writer, rowAndColumnCollectionsForSerialization);
						RegistryHelper.SetVersionSpecificStringUserValue(registrySetting, writer.ToString());
					}
				}
				catch (Exception ex)
				{
					ErrorReporting.ReportErrorToGarviria(ex, "An error occured while saving the grid settings");
				}
			}
		}

		/// <summary>
		/// Copies sizes by position and stops at the shorter of the live and stored lists, so a
		/// stored layout with more or fewer entries than the XAML defines is applied only to the
		/// positions both have. The unit type is restored along with the value, so a star column
		/// stays proportional and a 250-pixel column stays fixed.
		/// </summary>
		private void ImportRowAndColumnDefinitionInformation(RowAndColumnCollectionsForSerialization rowAndColumnCollectionsForSerialization)
		{
			RowDefinitionForSerialization[] rowDefinitionsForSerialization = rowAndColumnCollectionsForSerialization.RowDefinitions;
			ColumnDefinitionForSerialization[] columnDefinitions = rowAndColumnCollectionsForSerialization.ColumnDefinitions;

			for (int i = 0; i < this.RowDefinitions.Count && i < rowDefinitionsForSerialization.Length; ++i)
			{
				RowDefinition rowDefinition = this.RowDefinitions[i];
				RowDefinitionForSerialization rowDefinitionForSerialization = rowDefinitionsForSerialization[i];

				rowDefinition.Height = new GridLength(rowDefinitionForSerialization.Height.Value, rowDefinitionForSerialization.Height.GridUnitType);
			}

			for (int i = 0; i < this.ColumnDefinitions.Count && i < columnDefinitions.Length; ++i)
			{
				ColumnDefinition columnDefinition = this.ColumnDefinitions[i];
				ColumnDefinitionForSerialization columnDefinitionForSerialization = columnDefinitions[i];

				columnDefinition.Width = new GridLength(columnDefinitionForSerialization.Width.Value, columnDefinitionForSerialization.Width.GridUnitType);
			}
		}
	}

	/// <summary>
	/// Root of the stored XML, with one-letter element and attribute names that keep the registry
	/// string short. XmlSerializer uses the parameterless constructor when reading, while the other
	/// constructor takes a snapshot of a live grid.
	/// </summary>
	[XmlRoot("RC")]
	public class RowAndColumnCollectionsForSerialization
	{
		RowDefinitionForSerialization[] m_rowDefinitions;
		ColumnDefinitionForSerialization[] m_columnDefinitions;

		[XmlElement("R")]
		public RowDefinitionForSerialization[] RowDefinitions
		{
			get { return m_rowDefinitions; }
			set { m_rowDefinitions = value; }
		}

		[XmlElement("C")]
		public ColumnDefinitionForSerialization[] ColumnDefinitions
		{
			get { return m_columnDefinitions; }
			set { m_columnDefinitions = value; }
		}

		public RowAndColumnCollectionsForSerialization()
		{
		}

		/// <summary>
		/// Copies each definition's GridLength in collection order, which is the order
		/// ImportRowAndColumnDefinitionInformation depends on when it restores the sizes.
		/// </summary>
		public RowAndColumnCollectionsForSerialization(RowDefinitionCollection rowDefinitionCollection,
			ColumnDefinitionCollection columnDefinitionCollection)
		{
			m_rowDefinitions = new RowDefinitionForSerialization[rowDefinitionCollection.Count];
			for (int i = 0; i < rowDefinitionCollection.Count; ++i)
			{
				m_rowDefinitions[i] = new RowDefinitionForSerialization(rowDefinitionCollection[i]);
			}

			m_columnDefinitions = new ColumnDefinitionForSerialization[columnDefinitionCollection.Count];
			for (int i = 0; i < columnDefinitionCollection.Count; ++i)
			{
				m_columnDefinitions[i] = new ColumnDefinitionForSerialization(columnDefinitionCollection[i]);
			}
		}
	}

	public class RowDefinitionForSerialization
	{
		GridLengthForSerialization m_height;

		[XmlElement("H")]
		public GridLengthForSerialization Height
		{
			get { return m_height; }
			set { m_height = value; }
		}

		public RowDefinitionForSerialization()
		{
		}

		public RowDefinitionForSerialization(RowDefinition rowDefinition)
		{
			m_height = new GridLengthForSerialization(rowDefinition.Height);
		}
	}

	public class ColumnDefinitionForSerialization
	{
		GridLengthForSerialization m_width;

		[XmlElement("W")]
		public GridLengthForSerialization Width
		{
			get { return m_width; }
			set { m_width = value; }
		}

		public ColumnDefinitionForSerialization()
		{
		}

		public ColumnDefinitionForSerialization(ColumnDefinition columnDefinition)
		{
			m_width = new GridLengthForSerialization(columnDefinition.Width);
		}
	}

	/// <summary>
	/// Stores a GridLength as its unit type and value; for example, a * column is written as
	/// T="Star" V="1", and an Auto column as T="Auto" V="1".
	/// </summary>
	public class GridLengthForSerialization
	{
		GridUnitType m_gridUnitType;
		double m_value;

		[XmlAttribute("T")]
		public GridUnitType GridUnitType
		{
			get { return m_gridUnitType; }
			set { m_gridUnitType = value; }
		}

		[XmlAttribute("V")]
		public double Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public GridLengthForSerialization()
		{
		}

		public GridLengthForSerialization(GridLength gridLength)
		{
			m_gridUnitType = gridLength.GridUnitType;
			m_value = gridLength.Value;
		}
	}
}
