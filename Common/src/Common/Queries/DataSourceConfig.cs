/*
 * Holds a set of data sources keyed by their type, registered under the service name in its
 * Service attribute. It is built from a ready dictionary, from an XML string, or from an XML node.
 * In the node case, each dataSource element under the dataSourceConfig root becomes a DataSource.
 * Lookups by type return null when no source of that type exists. The internal Xml class gathers
 * the element and attribute names that both this class and DataSource read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Services;

namespace Caltavex.Common.Queries
{
	[Serializable]
	[Service("LicensedDataSourceConfig")]
	public class DataSourceConfig : IEnumerable<DataSource>
	{
		private IDictionary<DataSource.Types, DataSource> dataSources_;

		/// <summary>
		/// The dictionary is kept by reference, not copied.
		/// </summary>
		public DataSourceConfig(IDictionary<DataSource.Types, DataSource> dataSources)
		{
			dataSources_ = dataSources;
		}

		/// <summary>
		/// Parses the string and hands its document element to the XmlNode constructor.
		/// </summary>
		public DataSourceConfig(string xmlConfigString)
			: this(XmlUtils.LoadXml(xmlConfigString, false).DocumentElement)
		{
		}

		public DataSourceConfig(XmlNode xmlConfig)
		{
			if (xmlConfig == null)
			{
				throw new ArgumentNullException("xmlConfig");
			}

			dataSources_ = new Dictionary<DataSource.Types, DataSource>();
			// The path starts with '/', so it is evaluated from the document root rather than from
			// xmlConfig. The root must be named dataSourceConfig for any source to be found.
			XmlNodeList nodes = xmlConfig.SelectNodes(string.Format("/{0}/{1}", Xml.DataSourceConfig, Xml.DataSource));
			foreach (XmlNode node in nodes)
			{
				DataSource ds;
				ds = new DataSource(node);
				// Two sources with the same type make Dictionary.Add throw ArgumentException.
				dataSources_.Add(ds.Type, ds);
			}
		}

		public DataSource this[DataSource.Types type]
		{
			get
			{
				return GetDataSource(type);
			}
		}

		#region IEnumerable<DataSource> Members

		public IEnumerator<DataSource> GetEnumerator()
		{
			return dataSources_.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// This is not supposed to be called
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		public DataSource GetDataSource(DataSource.Types type)
		{
			// A type with no entry returns null, as does a composite value that was never
			// configured as its own source.
			if (!dataSources_.ContainsKey(type))
			{
				return null;
			}
			return dataSources_[type];
		}
	}

	/// <summary>
	/// These names are shared by both configuration classes, so renaming one changes the XML that
	/// both of them expect.
	/// </summary>
	internal abstract class Xml
	{
		public static readonly string DataSourceConfig = "dataSourceConfig";
		public static readonly string DataSource = "dataSource";
		public static readonly string Column = "column";
		public static readonly string Filter = "filter";

		public static readonly string writeTable = "writeTable";
		public static readonly string readTable = "readTable";

		public static readonly string name = "name";
		public static readonly string type = "type";
		public static readonly string assembly = "assembly";

		public static readonly string metadata = "metadata";
		public static readonly string label = "label";
		public static readonly string primaryKey = "primaryKey";
		public static readonly string visible = "visible";
		public static readonly string mandatory = "mandatory";

		public static readonly string feature = "feature";
		public static readonly string index = "index";
	}
}
