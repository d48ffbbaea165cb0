/*
 * Builds a query filter for one column from its XML configuration by reading the type attribute
 * and passing every argument to the matching filter class.
 */
using System;
using System.Xml;
using Caltavex.Common.Queries;

namespace Caltavex.Common.Queries
{
	public static class QueryFilterFactory
	{
		private static class Xml
		{
			public const string TYPE = "type";
		}

		public static IQueryFilter FromXml(string columnName, string columnTypeName, string columnTypeAssembly, XmlNode xmlConfig)
		{
			// Same as the overload below, with no filter template.
			return FromXml(columnName, columnTypeName, columnTypeAssembly, xmlConfig, null);
		}

		public static IQueryFilter FromXml(string columnName, string columnTypeName, string columnTypeAssembly, XmlNode xmlConfig, IQueryFilter filterTemplate)
		{
			// A null or empty column name is rejected before the configuration is read.
			if(string.IsNullOrEmpty(columnName))
			{
				throw new System.ArgumentException("columnName");
			}

			if(xmlConfig == null)
			{
				throw new System.ArgumentNullException("xmlConfig");
			}

			//
			// read test filter configuration
			//

			QueryFilters type = (QueryFilters)Enum.Parse(typeof(QueryFilters), xmlConfig.Attributes[Xml.TYPE].Value);
			// The type attribute must be present and name a QueryFilters member with matching
			// case; for example, type="Time" builds a TimeFilter. A numeric string outside the
			// handled members reaches the default branch and throws.
			switch (type)
			{
			    case QueryFilters.Enumeration:
					return new EnumerationFilter(columnName,  columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate);

				case QueryFilters.Text:
					return new TextFilter(columnName, columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate);

				case QueryFilters.Time:
					return new TimeFilter(columnName, columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate);

				case QueryFilters.StorageSize:
					return new StorageSizeFilter(columnName, columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate);

				case QueryFilters.Delegated:
					return new DelegatedFilter(columnName, columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate);

				default:
					throw new ArgumentException(string.Format("Unknown filter type {0}",type.ToString()));
			}
		}
	}
}
