/*
 * Defines the contract for query filters, the XML element and attribute names they use, and the
 * kinds of filter. A filter can be turned into a predicate through a query builder, written to or
 * read from XML, and copied.
 */
using System;
using System.Xml;
using Caltavex.Utils;
using Caltavex.Utils.DB;

namespace Caltavex.Common.Queries
{
	internal static class GeneralXml
	{
		public const string FILTER = "filter";
		public const string COLUMN = "column";
		public const string ENABLED = "enabled";
		public const string MANDATORY = "mandatory";
		public const string TYPE = "type";
	}

	#region interface IQueryFilter

	public interface IQueryFilter
	{
		bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// Mandatory can only be read, while Enabled can also be set.
		/// </summary>
		bool Mandatory
		{
			get;
		}

		string ColumnName
		{
			get;
		}

		Type ColumnType
		{
			get;
		}

		IPredicate ToPredicate(IQueryBuilder queryBuilder);

		void ToXml(XmlNode parent);

		XmlNode ToXml();

		string ToString();

		IQueryFilter Copy();

		void Initialize(XmlNode xmlConfig);

		void Initialize(string xmlConfigString);
	}

	#endregion

	#region enum QueryFilters

	public enum QueryFilters
	{
		Enumeration,
		Time,
		Text,
		StorageSize,
		Delegated
	}

	#endregion
}
