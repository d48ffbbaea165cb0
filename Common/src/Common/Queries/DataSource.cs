/*
 * Describes one query data source: its type flag, read and write table names, ordering index,
 * visibility, required application feature and a name-keyed set of columns. It is built either
 * from an XML element, whose attributes and column child elements are parsed here, or directly
 * from supplied values. The static helpers treat Types as a bit set, counting and enumerating the
 * single flags inside a value. A value with more than one bit set is a composite source and
 * carries no table names of its own. Columns are reached by name, filtered by label, or enumerated
 * through the generic enumerator.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Queries
{
	[Serializable]
	public class DataSource : IEnumerable<DataSourceColumn>
	{
		/// <summary>
		/// Each single source uses its own bit. AllClientEvents combines four of them (2|4|8|16 =
		/// 30), which makes it a composite type under IsCompositeType.
		/// </summary>
		[Flags]
		public enum Types : ulong
		{
			Unknown = 0,
			ServerEvents = 1,
			DeviceEvents = 2,
			DataEvents = 4,
			AdminEvents = 8,
			HDEEvents = 16,
			UserClassificationEvents = 32,
			AllClientEvents = DeviceEvents | DataEvents | AdminEvents | HDEEvents,
		}

		private IDictionary<string, DataSourceColumn> columns_;
		private Types type_ = Types.Unknown;
		private string writeTable_ = null;
		private string readTable_ = null;
		private int index_;
		private ApplicationFeatures requiredFeature_ = ApplicationFeatures.BuiltIn;
		private bool visible_ = true;

		public DataSource(XmlNode xmlConfig)
		{
			if (xmlConfig == null)
			{
				throw new ArgumentNullException("xmlConfig");
			}

			// The type and index attributes are required. If either is missing, the Attributes
			// indexer returns null and the .Value access throws. Because Types is a flags enum,
			// Enum.Parse also accepts comma-separated member names.
			type_ = (Types)Enum.Parse(typeof(Types), xmlConfig.Attributes[Xml.type].Value);
			index_ = Convert.ToInt32(xmlConfig.Attributes[Xml.index].Value);

			// The optional visible and feature attributes keep their field defaults (true and
			// BuiltIn) when absent.
			if (XmlUtils.AttributeExists((XmlElement)xmlConfig, Xml.visible))
			{
				visible_ = bool.Parse(xmlConfig.Attributes[Xml.visible].Value);
			}

			if (XmlUtils.AttributeExists((XmlElement)xmlConfig, Xml.feature))
			{
				requiredFeature_ = (ApplicationFeatures)Enum.Parse(typeof(ApplicationFeatures), xmlConfig.Attributes[Xml.feature].Value);
			}

			// Only single-flag types read table names. Composite types leave both as null, so
			// ToString shows empty R and W parts.
			if (!IsCompositeType(type_))
			{
				readTable_ = xmlConfig.Attributes[Xml.readTable].Value;
				writeTable_ = xmlConfig.Attributes[Xml.writeTable].Value;
			}

			columns_ = new Dictionary<string, DataSourceColumn>();

			XmlNodeList nodes = xmlConfig.SelectNodes(string.Format("./{0}", Xml.Column));
			foreach (XmlNode node in nodes)
			{
				DataSourceColumn dsc ;
				dsc = new DataSourceColumn(node);
				// Dictionary.Add throws ArgumentException if a second column has the same name.
				columns_.Add(dsc.Name, dsc);
			}
		}

		public DataSource(Types type, string readTable, string writeTable, ApplicationFeatures requiredFeature, int index, IDictionary<string, DataSourceColumn> columns)
			: this(type, readTable, writeTable, requiredFeature, index, columns, true)
		{
		}

		public DataSource(Types type, string readTable, string writeTable, ApplicationFeatures requiredFeature, int index, IDictionary<string, DataSourceColumn> columns, bool visible)
		{
			type_ = type;
			readTable_ = readTable;
			writeTable_ = writeTable;
			requiredFeature_ = requiredFeature;
			index_ = index;
			// The supplied dictionary is stored by reference, so later changes made by the caller
			// show through this source.
			columns_ = columns;
			visible_ = visible;
		}

		public DataSourceColumn this[string columnName]
		{
			get
			{
				// An unknown column name returns null rather than throwing.
				if (!columns_.ContainsKey(columnName))
				{
					return null;
				}
				return columns_[columnName];
			}
		}

		public Types Type
		{
			get
			{
				return type_;
			}
		}

		public string ReadTable
		{
			get
			{
				return readTable_;
			}
		}

		public string WriteTable
		{
			get
			{
				return writeTable_;
			}
		}

		public ApplicationFeatures RequiredFeature
		{
			get
			{
				return requiredFeature_;
			}
		}

		public int Index
		{
			get
			{
				return index_;
			}
		}

		public bool Visible
		{
			get
			{
				return visible_;
			}
		}

		public override string ToString()
		{
			return string.Format("R:{0} W:{1}", readTable_, writeTable_);
		}

		public IList<DataSourceColumn> GetColumnsByLabel(string label)
		{
			IList<DataSourceColumn> columns = new List<DataSourceColumn>();

			foreach (DataSourceColumn column in columns_.Values)
			{
				// A null or empty label matches every column, so the result then holds all
				// columns.
				if (String.IsNullOrEmpty(label) ||
				    column.IsAnnotatedWithLabel(label))
				{
					columns.Add(column);
				}
			}
			return columns;
		}

		public bool HasColumn(string columnName)
		{
			return columns_.ContainsKey(columnName);
		}

		public static bool IsCompositeType(Types type)
		{
			// For example, AllClientEvents (30) has four bits set, so it is composite.
			// DeviceEvents (2) has one bit and Unknown (0) has none, so neither is composite.
			return GetContainedTypesCount(type) > 1;
		}

		public static int GetContainedTypesCount(Types type)
		{
			ulong typeLongValue = (ulong)type;
			ulong mask = 0;
			int containedTypesCount = 0;

			// Tests each of the 64 bits of the ulong in turn. For example, 30 has bits 1 through 4
			// set, which gives a count of 4.
			for (int i = 0; i < 8 * sizeof(ulong); i++)
			{
				mask = (1UL << i);

				if ((typeLongValue & mask) != 0UL)
				{
					containedTypesCount++;
				}
			}
			return containedTypesCount;
		}

		public static IEnumerable<Types> GetContainedTypes(Types type)
		{
			ulong ulType = (ulong)type;
			ulong mask = 0;
			for (int i = 0; i < 8 * sizeof(ulong); i++)
			{
				mask = (1UL << i);

				if ((ulType & mask) != 0UL)
				{
					// Yields each set bit as its own Types value, from lowest to highest. For
					// example, 30 gives DeviceEvents, DataEvents, AdminEvents and HDEEvents.
					// Enum.ToObject also accepts a bit that has no named member.
					yield return (Types)Enum.ToObject(typeof(Types), mask);
				}
			}
		}

		#region IEnumerable<DataSourceColumn> Members

		public IEnumerator<DataSourceColumn> GetEnumerator()
		{
			return columns_.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// This is not supposed to be called
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
