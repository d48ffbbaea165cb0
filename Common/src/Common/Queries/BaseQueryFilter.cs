using System;
using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Queries
{
	/// <summary>
	/// Base implementation of the <see cref="IQueryFilter"/> interface.
	/// </summary>
	[Serializable]
	public abstract class BaseQueryFilter : IQueryFilter
	{
		#region Members

		/// <summary>
		/// Specifies whether the filter is enabled for querying.
		/// </summary>
		protected bool enabled_;

		/// <summary>
		/// Specifies the type of the column that the filter will be applied to.
		/// </summary>
		protected string columnTypeName_;

		/// <summary>
		/// Specifies the assembly of the type of the column that the filter will be applied to.
		/// </summary>
		protected string columnTypeAssembly_;

		/// <summary>
		/// Specifies the type of the filter's UI component.
		/// </summary>
		protected QueryFilters type_;

		/// <summary>
		/// Specifies the filter that is used as a temlate for the copy semantics.
		/// </summary>
		protected IQueryFilter filterTemplate_;

		#endregion // Members

		#region Constructors

		/// <summary>
		/// Creates a new instance of <code>BaseQueryFilter</code> - For internal usage
		/// </summary>
		protected BaseQueryFilter()
			: base()
		{
			;
		}


		/// <summary>
		/// Creates a new instance of <code>BaseQueryFilter</code>.
		/// </summary>
		/// <param name="columnName">Specifies the column that the filter will be applied to.</param>
		/// <param name="columnTypeName">Specifies the type name of the column that the filter will be applied to.</param>
		/// <param name="columnTypeAssembly">Specifies the assembly of the type of the column that the filter will be applied to.</param>
		/// <param name="xmlConfig">Specifies the XML configuration from which the filter will get its full state.</param>
		/// <param name="filterTemplate">Specifies the filter used as a template for coping. When <code>null</code> - current instance is used as the template.</param>
		protected BaseQueryFilter(string columnName, string columnTypeName, string columnTypeAssembly,
							  XmlNode xmlConfig,
							  IQueryFilter filterTemplate)
			: base()
		{
			#region validity checks
			if (string.IsNullOrEmpty(columnName))
			{
				throw new ArgumentException("columnName");
			}
			if (string.IsNullOrEmpty(columnTypeName))
			{
				throw new ArgumentException("columnTypeName");
			}
			if (string.IsNullOrEmpty(columnTypeAssembly))
			{
				throw new ArgumentException("columnTypeAssembly");
			}
			#endregion // validity checks

			// ready to assign members
			this.ColumnName = columnName;
			columnTypeName_ = columnTypeName;
			columnTypeAssembly_ = columnTypeAssembly;
			// The type is resolved once at construction. Copy reuses the resolved Type and never
			// looks it up again.
			this.ColumnType = ReflectionUtils.GetType(columnTypeName, columnTypeAssembly);
			enabled_ = false;
			this.Mandatory = false;
			type_ = QueryFilters.Text;

			this.filterTemplate_ = filterTemplate;

			// Only the base members are read here. Derived classes load their own fields
			// afterwards, as TimeFilter does in its constructor, because the base constructor does
			// not call Initialize_.
			InitializeMembers_(xmlConfig);
		}

		#endregion // Constructors

		#region IQueryFilter

		/// <summary>
		/// Specifies whether the query that predicate is created for is enabled or not.
		/// </summary>
		public bool Enabled
		{
			// A mandatory filter always reports itself enabled. Setting Enabled to false changes
			// only the stored flag, and that flag is what ToXml and Copy keep.
			get { return (this.Mandatory || enabled_); }
			set { enabled_ = value; }
		}

		/// <summary>
		/// Specifies whether the query that predicate is created for is mandatory or not.
		/// </summary>
		public bool Mandatory
		{
			get;
			protected set;
		}

		/// <summary>
		/// Specifies the column of the query that the predicate is created for.
		/// </summary>
		public string ColumnName
		{
			get;
			protected set;
		}

		/// <summary>
		/// Specifies the column type of the column of the query that the predicate is created for.
		/// </summary>
		public Type ColumnType
		{
			get;
			protected set;
		}

		/// <summary>
		/// Copies the current filter.
		/// </summary>
		/// <returns>
		/// A copy of the filter, containing the configuration that is specified in <code>xmlConfig</code>.
		/// </returns>
		public IQueryFilter Copy()
		{
			BaseQueryFilter copy = (BaseQueryFilter)Copy_();
			copy.ColumnName = this.ColumnName;
			copy.ColumnType = this.ColumnType;
			copy.columnTypeAssembly_ = this.columnTypeAssembly_;
			copy.columnTypeName_ = this.columnTypeName_;
			copy.enabled_ = this.enabled_;
			copy.Mandatory = this.Mandatory;
			copy.type_ = this.type_;
			// The first copy points back to its source, and later copies inherit that same
			// template, so every copy in a chain shares the first filter as its template.
			copy.filterTemplate_ = filterTemplate_ ?? this;
			return copy;
		}

		/// <summary>
		/// Serializes the current predicate to an XML element <code>filter</code> under
		/// 1 or more XML elements <code>filters</code> under the specified XML node <code>parent</code>
		/// for serializing the query filters to XML.
		/// </summary>
		/// <param name="parent">Specifies the parent node under which the query filters XML should be appended.</param>
		public void ToXml(XmlNode parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			// OwnerDocument is null when parent is itself an XmlDocument, so parent must be an
			// element or another node inside a document.
			XmlNode filter = parent.OwnerDocument.CreateElement("filter");
			parent.AppendChild(filter);

			XmlAttribute attr = filter.Attributes.Append(parent.OwnerDocument.CreateAttribute("column"));
			attr.Value = this.ColumnName;

			attr = filter.Attributes.Append(parent.OwnerDocument.CreateAttribute("type"));
			attr.Value = type_.ToString();

			attr = filter.Attributes.Append(parent.OwnerDocument.CreateAttribute("enabled"));
			attr.Value = enabled_.ToString();

			attr = filter.Attributes.Append(parent.OwnerDocument.CreateAttribute("mandatory"));
			attr.Value = this.Mandatory.ToString();

			ToXml_(filter);
		}

		/// <summary>
		/// Serializes the current predicate to an XML element tree lead by the returned XML element.
		/// </summary>
		/// <returns>
		/// XML element for serializing the query filter.
		/// </returns>
		public XmlNode ToXml()
		{
			XmlDocument dom = new XmlDocument();
			// The dummy root exists only to give ToXml(XmlNode) an owner document. The caller
			// receives the filter element, which is still attached to that root.
			dom.LoadXml("<a/>");

			ToXml(dom.DocumentElement);
			return dom.DocumentElement.FirstChild;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			return ToXml().OuterXml;
		}

		/// <summary>
		/// Initializes the predicate's inner state from the specified <paramref name="xmlConfig"/> node.
		/// </summary>
		/// <param name="xmlConfig">Specifies the node from which the filter will be created.</param>
		public void Initialize(XmlNode xmlConfig)
		{
			// Base attributes are read before the derived fields. Both steps require the node to
			// be non-null.
			InitializeMembers_(xmlConfig);
			Initialize_(xmlConfig);
		}

		/// <summary>
		/// Initializes the predicate's inner state from the specified <paramref name="xmlConfigString"/> XML.
		/// </summary>
		/// <param name="xmlConfigString">Specifies the XML node from which the filter will be created.</param>
		public void Initialize(string xmlConfigString)
		{
			#region Validity checks
			if (string.IsNullOrEmpty(xmlConfigString))
				throw new ArgumentNullException("xmlConfigString");
			#endregion // Validity checks

			Initialize(XmlUtils.LoadXml(xmlConfigString, false).DocumentElement);
		}

		/// <summary>
		/// Serializes the current predicate to an XML element <code>filter</code> under
		/// 1 or more XML elements <code>filters</code> under the specified XML node <code>parent</code>
		/// for serializing the query filters to XML.
		/// </summary>
		/// <param name="filterNode">Specifies the parent node under which the query filters XML should be appended.</param>
		protected abstract void ToXml_(XmlNode filterNode);

		/// <summary>
		/// Creates a IQueryFilter derived class instance.
		/// </summary>
		/// <returns>A <code>IQueryFilter</code> derived class instance.</returns>
		protected abstract IQueryFilter Copy_();

		/// <summary>
		/// Creates a IQueryFilter derived class instance.
		/// </summary>
		/// <returns>Initializes the filter's inner state form the specified node.</returns>
		/// <param name="xmlConfig">Specifies the node from which the filter will be initialized.</param>
		protected abstract void Initialize_(XmlNode xmlConfig);

		/// <summary>
		/// Returns an IPredicate object representing the current filter.
		/// </summary>
		/// <param name="queryBuilder">The query builder to be used to create the predicate.</param>
		/// <returns>IPredicate object.</returns>
		public abstract IPredicate ToPredicate(IQueryBuilder queryBuilder);

		/// <summary>Initializes the members of the current instance</summary>
		/// <param name="xmlConfig">Specifies an XML node that holds the extended configuration of the filter.</param>
		private void InitializeMembers_(XmlNode xmlConfig)
		{
			#region validity checks
			if (xmlConfig == null)
			{
				throw new ArgumentNullException("xmlConfig");
			}
			#endregion // validity checks

			if (xmlConfig.Attributes["enabled"] != null)
			{
				enabled_ = Convert.ToBoolean(xmlConfig.Attributes["enabled"].Value);
			}

			if (xmlConfig.Attributes["mandatory"] != null)
			{
				this.Mandatory = Convert.ToBoolean(xmlConfig.Attributes["mandatory"].Value);
			}

			// Unlike enabled and mandatory, the type attribute is required. If it is missing,
			// Attributes["type"] is null and this throws, so every saved filter must carry type.
			type_ = (QueryFilters)Enum.Parse(typeof(QueryFilters), xmlConfig.Attributes["type"].Value);
		}

		#endregion // IQueryFilter
	}
}
