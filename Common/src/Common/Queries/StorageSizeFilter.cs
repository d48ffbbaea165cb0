using System;
using System.Collections.Generic;

using System.Xml;
using System.Reflection;

using Caltavex.Utils;
using QueryBuilderNS = Caltavex.Utils.DB;

namespace Caltavex.Common.Queries
{
	/// <summary>
	/// A StorageSize column filter class, to filter on Byte based columns
	/// </summary>
	[Serializable]
	public class StorageSizeFilter : BaseQueryFilter
	{
		private static class Xml
		{
			public const string MIN_VALUE = "minValue";
			public const string MAX_VALUE = "maxValue";
			public const string UNITS = "units";
			public const string SHOW_UNITS = "showUnits";
			public const string FIELD_UNITS = "fieldUnits";
		}

		private const char VALUES_SEPARATOR = ',';

		/// <summary>
		/// Equals long.MaxValue and means no upper bound; no max predicate is built for it.
		/// </summary>
		public const long UnlimitedValue = 0x7FFFFFFFFFFFFFFF;

		private StorageSizeFilter() : base()
		{
		}
		
		/// <summary>
		/// Construct a StorageSize column filter
		/// </summary>
		/// <param name="columnName">The column name</param>
		/// <param name="columnTypeName">The Type of the column (must be a IComparable type) Full name with namespace</param>
		/// <param name="columnTypeAssembly">The assembly that the type of the column is defined in</param>
		/// <param name="xmlConfig">An XML element to initialize class members from</param>
		/// <param name="filterTemplate">If this is not null, some data is duplicated from it</param>
		public StorageSizeFilter(string columnName, string columnTypeName, string columnTypeAssembly, XmlNode xmlConfig, IQueryFilter filterTemplate)
			: base(columnName, columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate)
		{
			if(xmlConfig == null)
			{
				// Checked again after the base constructor, which has already received the same
				// node.
				throw new ArgumentNullException("xmlConfig");
			}
			type_ = QueryFilters.StorageSize;
			Initialize_(xmlConfig);
		}

		public long MinValue
		{
			get;
			set;
		}

		public long MaxValue
		{
			get;
			set;
		}

		public StorageSizeUnits Units
		{
			get;
			set;
		}
		/// <summary>
		/// Enable showing the "units" drop-down to let the user choose the units to enter the values with
		/// If the property is null or empty list, the "units" drop-down will not be shown
		/// </summary>
		public List<StorageSizeUnits> ShowUnits
		{
			get;
			private set;
		}

		/// <summary>
		/// The Units for the actual values in the DB (and results of the filter)
		/// </summary>
		public StorageSizeUnits FieldUnits
		{
			get;
			set;
		}

		/// <summary>
		/// Builds a DB query predicate that will build an expression with a query filter description
		/// </summary>
		/// <param name="queryBuilder">A DB query builder instance</param>
		/// <returns>A where condition predicate</returns>
		public override QueryBuilderNS.IPredicate ToPredicate(QueryBuilderNS.IQueryBuilder queryBuilder)
		{
			if(queryBuilder == null)
			{
				throw new ArgumentNullException("queryBuilder");
			}

			QueryBuilderNS.IPredicate minPred;
			QueryBuilderNS.IPredicate maxPred = null;

			minPred = queryBuilder.BinaryPred(QueryBuilderNS.BinOperators.GREATER_THAN_EQ_NAME,
				queryBuilder.ColumnName(ColumnName),
				queryBuilder.Value((MinValue * (long)Units) / (long)FieldUnits));

			// With unlimited max only the lower bound applies; CombinePredicates receives null for
			// the max side.
			if (MaxValue != StorageSizeFilter.UnlimitedValue)
			{
				maxPred = queryBuilder.BinaryPred(QueryBuilderNS.BinOperators.LESS_THAN_EQ_NAME,
					queryBuilder.ColumnName(ColumnName),
					queryBuilder.Value((MaxValue * (long)Units) / (long)FieldUnits));
			}
			
			return QueryBuilderNS.PredicateUtils.CombinePredicates(queryBuilder, minPred, maxPred, QueryBuilderNS.BinOperators.AND_NAME);
		}

		#region QueryFilter Initialization/Serialization

		/// <summary>
		/// Adds the definitions of the filter instance to an XML filter Node
		/// </summary>
		/// <param name="filterNode">The filter Node to add to</param>
		protected override void ToXml_(XmlNode filterNode)
		{
			// FieldUnits and ShowUnits are not written; on reload they come from the template or
			// default.
			XmlAttribute xmlAttr;
			
			xmlAttr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(Xml.MIN_VALUE));
			xmlAttr.Value = MinValue.ToString();

			xmlAttr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(Xml.MAX_VALUE));
			xmlAttr.Value = MaxValue.ToString();

			xmlAttr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(Xml.UNITS));
			xmlAttr.Value = Units.ToString();
		}

		/// <summary>
		/// Used for the copy constructor.
		/// Copy operation. This method is responsible to define
		/// the members of a filter copy with the values of this
		/// properties.
		/// </summary>
		/// <returns>A copy of this filter</returns>
		protected override IQueryFilter Copy_()
		{
			StorageSizeFilter clone = new StorageSizeFilter();
			clone.MinValue = MinValue;
			clone.MaxValue = MaxValue;
			clone.Units = Units;
			clone.FieldUnits = FieldUnits;
			if (ShowUnits != null)
			{
				// Copied into a new list so editing the clone's list does not change this
				// filter's.
				clone.ShowUnits = new List<StorageSizeUnits>(ShowUnits.Count);
				foreach (StorageSizeUnits u in ShowUnits)
				{
					clone.ShowUnits.Add(u);
				}
			}

			return clone;
		}
		
		/// <summary>
		/// This initialization method initializes the members of a
		/// filter based on an XML node. A filter template may also 
		/// be given, in order to duplicate basic information from 
		/// it
		/// </summary>
		/// <param name="xmlConfig">An XML element to initialize
		/// class members from</param>
		protected override void Initialize_(XmlNode xmlConfig)
		{
			if(xmlConfig == null)
			{
				throw new ArgumentNullException("xmlConfig");
			}

			// Defaults applied first so attributes absent from the XML keep these values.
			MinValue = 0;
			MaxValue = StorageSizeFilter.UnlimitedValue;
			Units = StorageSizeUnits.Units;
			FieldUnits = StorageSizeUnits.Units;

			StorageSizeFilter template = filterTemplate_ as StorageSizeFilter;
			ShowUnits = null;
			// A template's unit list takes precedence and the XML showUnits attribute is then
			// ignored.
			if (template != null && template.ShowUnits != null)
			{
				ShowUnits = new List<StorageSizeUnits>(template.ShowUnits.Count);
				foreach (StorageSizeUnits u in template.ShowUnits)
				{
					ShowUnits.Add(u);
				}
			}
			else
			{
				if (xmlConfig.Attributes[Xml.SHOW_UNITS] != null)
				{
					ShowUnits = new List<StorageSizeUnits>();

					// Entries may be numeric values or enum names, separated by commas; blank
					// entries are skipped.
					String[] valsArr = xmlConfig.Attributes[Xml.SHOW_UNITS].Value.Split(VALUES_SEPARATOR);

					foreach (String val in valsArr)
					{
						String value = val.Trim();
						if (value.Length != 0)
						{
							long l;
							bool bRet = Int64.TryParse(value, out l);
							if (bRet)
							{
								// Numeric entries must match a defined member, since casting would
								// otherwise accept any number.
								if (Enum.IsDefined(typeof(StorageSizeUnits), l) == false)
								{
									throw new ArgumentException(String.Format("Invalid enum value {0} for type {1}", value, ColumnType.FullName));
								}

								ShowUnits.Add((StorageSizeUnits)Enum.ToObject(typeof(StorageSizeUnits), l));
							}
							else
							{
								try
								{
									ShowUnits.Add((StorageSizeUnits)Enum.Parse(typeof(StorageSizeUnits), value));
								}
								catch (Exception ex)
								{
									throw new ArgumentException(String.Format("Invalid enum value {0} for type {1}", value, ColumnType.FullName), ex);
								}
							}
						}
					}

					// A list with no usable entries becomes null, which hides the units drop-down
					// just as an absent attribute does.
					if (ShowUnits.Count == 0)
					{
						ShowUnits = null;
					}
				}
			}

			if(xmlConfig.Attributes[Xml.MIN_VALUE] != null)
			{
				MinValue = long.Parse(xmlConfig.Attributes[Xml.MIN_VALUE].Value);
			}
			if(xmlConfig.Attributes[Xml.MAX_VALUE] != null)
			{
				MaxValue = long.Parse(xmlConfig.Attributes[Xml.MAX_VALUE].Value);
			}
			if (xmlConfig.Attributes[Xml.UNITS] != null)
			{
				// Enum.Parse without ignoreCase, so the unit name must match case exactly.
				Units = (StorageSizeUnits)Enum.Parse(typeof(StorageSizeUnits), xmlConfig.Attributes[Xml.UNITS].Value);
			}
			// FieldUnits follows the template when present, since it describes the stored column
			// rather than user input.
			if (template != null)
			{
				FieldUnits = template.FieldUnits;
			}
			else
			{
				if (xmlConfig.Attributes[Xml.FIELD_UNITS] != null)
				{
					FieldUnits = (StorageSizeUnits)Enum.Parse(typeof(StorageSizeUnits), xmlConfig.Attributes[Xml.FIELD_UNITS].Value);
				}
			}
		}

		#endregion QueryFilter Initialization/Serialization
	}
}
