using System;
using System.Collections.Generic;
using System.Xml;

using Caltavex.Utils;
using Caltavex.Utils.DB;

namespace Caltavex.Common.Queries
{
	/// <summary>
	/// This class represents a basic query filter for timestamps.
	/// </summary>
	[Serializable]
	public class TimeFilter : BaseQueryFilter
	{
		#region Public classes \ structs \ enums \ constants \ delegates

		#region Enums
		/// <summary>
		/// Specifies the time modifier.
		/// </summary>
		public enum Modifiers
		{
			/// <summary>
			/// Specifies that the modifier is: BETWEEN <code>to</code> AND <code>from</code>.
			/// </summary>
			Range,

			/// <summary>
			/// Specifies that the modifier is: RECENT <code>recentValue</code> - <code>recentValueUnits</code>.
			/// </summary>
			Recent
		}

		/// <summary>
		/// Specifies the units which can be used with the recent modifier.
		/// </summary>
		public enum Units
		{
			/// <summary>
			/// Specifies that the units are hourly.
			/// </summary>
			Hour,

			/// <summary>
			/// Specifies that the units are daily.
			/// </summary>
			Day,

			/// <summary>
			/// Specifies that the units are weekly.
			/// </summary>
			Week,

			/// <summary>
			/// Specifies that the units are monthly.
			/// </summary>
			Month
		}
		#endregion // Enums
		#endregion // Public classes \ structs \ enums \ constants \ delegates

		#region Members

		/// <summary>
		/// The maximum valid value for recent queries.
		/// </summary>
		const int MAX_QUERY_RECENT_VALUE = 36500; // 100 years (100 * 365)

		#endregion // Members

		#region Constructors
		/// <summary>
		/// Creates a new instance of <code>TimeFilter</code> - For internal usage.
		/// </summary>
		private TimeFilter()
			: base()
		{
			;
		}

		/// <summary>
		/// Creates a new instance of <code>TimeFilter</code>.
		/// </summary>
		/// <param name="xmlConfig">Specifies the XML configuration from which the filter will get its full state.</param>
		/// <param name="columnName">Specifies the column that the filter will be applied to.</param>
		/// <param name="columnTypeName">Specifies the type name of the column that the filter will be applied to.</param>
		/// <param name="columnTypeAssembly">Specifies the assembly of the type of the column that the filter will be applied to.</param>
		/// <param name="filterTemplate">Specifies the filter use as a template for coping. When <code>null</code> - current instance is used as the template.</param>
		public TimeFilter(string columnName, string columnTypeName, string columnTypeAssembly,
						  XmlNode xmlConfig,
						  IQueryFilter filterTemplate)
			: base(columnName, columnTypeName, columnTypeAssembly, xmlConfig, filterTemplate)
		{
			#region validity checks
			if (xmlConfig == null)
			{
				throw new ArgumentNullException("xmlConfig");
			}
			#endregion // validity checks

			// This overrides the type parsed from the XML by the base constructor, so a TimeFilter
			// always reports Time whatever the attribute held.
			this.type_ = QueryFilters.Time;

			Initialize_(xmlConfig);
		}
		#endregion // Constructors

		#region Public properties
		/// <summary>
		/// Specifies the modifier.
		/// </summary>
		public Modifiers Modifier
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the value to be used when <code>modifier</code> equals <code>Modifiers.Recent</code>.
		/// </summary>
		public long RecentValue
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the units to be used when <code>modifier</code> equals <code>Modifiers.Recent</code>.
		/// </summary>
		public Units RecentValueUnits
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies whether the between section (i.e. [date1]-[date2]) should be used
		/// when calculating the filter.
		/// </summary>
		public bool UseBetweenSection
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies whether to use both the <code>rangeFromTime</code> and <code>rangeToTime</code>
		/// when <code>modifier</code> equals <code>Modifiers.Range</code>.
		/// </summary>
		public bool UseRangeToSection
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the from time for the between section.
		/// </summary>
		public DateTime BetweenFromTime
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the to time for the between section.
		/// </summary>
		public DateTime BetweenToTime
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the from time to be used when <code>modifier</code> equals to <code>Modifiers.Rage</code>.
		/// </summary>
		public DateTime RangeFromTime
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies the to time to be used when <code>modifier</code> equals to <code>Modifiers.Rage</code>
		/// and <code>useRangeTo</code> is <code>true</code>.
		/// </summary>
		public DateTime RangeToTime
		{
			get;
			set;
		}
		#endregion // Public properties

		#region Public methods
		/// <summary>
		/// Returns an IPredicate object representing the current filter.
		/// </summary>
		/// <param name="queryBuilder">The query builder to be used to create the predicate.</param>
		/// <returns>IPredicate object.</returns>
		public override IPredicate ToPredicate(IQueryBuilder queryBuilder)
		{
			#region validity checks
			if (queryBuilder == null)
			{
				throw new ArgumentNullException("queryBuilder");
			}
			#endregion // validity checks

			List<IPredicate> exchangePredicates = new List<IPredicate>();
			IPredicate modifierPredicate;

			switch (Modifier)
			{
				case Modifiers.Range:
					modifierPredicate = queryBuilder.BinaryPred(BinOperators.GreaterThenOrEq,
													queryBuilder.ColumnName(this.ColumnName),
													queryBuilder.Value(RangeFromTime));
					if (UseRangeToSection)
					{
						modifierPredicate = queryBuilder.BinaryPred(BinOperators.And,
																	modifierPredicate,
																	queryBuilder.BinaryPred(BinOperators.LessThenOrEq,
																							queryBuilder.ColumnName(this.ColumnName),
																							queryBuilder.Value(RangeToTime)));
					}
					exchangePredicates.Add(modifierPredicate);
					break;
				case Modifiers.Recent:
					DateTimeUnits modifierUnits = 0;
					// This stays at MinValue if RecentValueUnits holds a value outside the enum.
					// MinValue is negative, so the check below passes and the predicate is built
					// with modifierUnits 0.
					TimeSpan modifierTimeSpan = TimeSpan.MinValue;
					long recentValue = RecentValue;
					bool validData = true;
					try
					{
						switch (RecentValueUnits)
						{
							case Units.Hour:
								modifierUnits = DateTimeUnits.Hour;
								modifierTimeSpan = TimeSpan.FromHours(recentValue);
								break;
							case Units.Day:
								modifierUnits = DateTimeUnits.Day;
								modifierTimeSpan = TimeSpan.FromDays(recentValue);
								break;
							case Units.Week:
								modifierUnits = DateTimeUnits.Day;
								// A week is passed to FuncSubDate as days, so 2 weeks becomes 14
								// days and the cast to uint below uses 14, not 2.
								recentValue = RecentValue * 7; // 7 days per week
								modifierTimeSpan = TimeSpan.FromDays(recentValue);
								break;
							case Units.Month:
								modifierUnits = DateTimeUnits.Month;
								// FuncSubDate still gets real calendar months. The 30-day figure
								// only feeds the size check, so 3 months counts as 90 days for
								// that check.
								modifierTimeSpan = TimeSpan.FromDays(recentValue * 30d); // 1 month = 30 days 
								break;
						}
					}
					catch (OverflowException)
					{
						// recent value is too large - TimeSpan can't handle it
						validData = false;
					}

					// TotalDays must stay under 36500 and the overflow catch must not have fired;
					// otherwise no recent predicate is added and the filter falls back to the
					// time-of-day window alone, or to no condition at all. For example, 2000
					// months gives 60000 days and is dropped, while 1000 months gives 30000 days
					// and is kept.
					if (validData && (modifierTimeSpan.TotalDays < MAX_QUERY_RECENT_VALUE))
					{
						// only discard valid = very large values - do not discard bad format values.
						modifierPredicate = queryBuilder.BinaryPred(BinOperators.GreaterThenOrEq,
																	queryBuilder.ColumnName(this.ColumnName),
																	queryBuilder.FuncSubDate
																	(
																		queryBuilder.FuncNowGMT(),
																		(uint)recentValue,
																		modifierUnits
																	));
						exchangePredicates.Add(modifierPredicate);
					}
					break;
			}

			if (UseBetweenSection)
			{
				#region special case of interval crossing midnight:
				// special case - both times on same date and their values are not in chronological order:
				// [------   between2    ++++++++            +++++++++++++]
				// [+++++++++++      between1     +++++++++++++++++++++++]
				// the query should only return the points between [12:30AM, 2:15PM] 
				// but not any points before 12:30AM or after 2:15PM
				// ==> need to work this out using complicated query as described below:
				// WHERE (T >= BetweenFromTime) # bottom of segment 1
				//			OR
				//       (T <= BetweenToTime)  # top of segment 2
				if (Modifier == Modifiers.Range || RecentValueUnits != Units.Hour)
				{
					DateTime cycleFrom = BetweenFromTime, cycleTo = BetweenToTime;
					// Equal times of day fall into the else branch, so a window such as 09:00 to
					// 09:00 keeps the whole day instead of a single instant.
					if (cycleFrom.TimeOfDay < cycleTo.TimeOfDay)
					{
						modifierPredicate = queryBuilder.BinaryPred(BinOperators.And,
													queryBuilder.BinaryPred(BinOperators.GreaterThenOrEq,
															queryBuilder.FuncTime(queryBuilder.ColumnName(this.ColumnName)),
															queryBuilder.FuncTime(queryBuilder.Value(BetweenFromTime))),
													queryBuilder.BinaryPred(BinOperators.LessThenOrEq,
															queryBuilder.FuncTime(queryBuilder.ColumnName(this.ColumnName)),
															queryBuilder.FuncTime(queryBuilder.Value(BetweenToTime))));

					}
					else
					{
						// The window crosses midnight, so it is split in two: from the From time
						// to 23:59:59, or from 00:00:00 to the To time. A window of 22:00 to 02:00
						// then keeps 23:30 and 01:00 but drops 12:00.
						modifierPredicate = queryBuilder.BinaryPred(BinOperators.Or,
								queryBuilder.BinaryPred(BinOperators.And,
										queryBuilder.BinaryPred(BinOperators.GreaterThenOrEq,
												queryBuilder.FuncTime(queryBuilder.ColumnName(this.ColumnName)),
												queryBuilder.FuncTime(queryBuilder.Value(BetweenFromTime))),
										queryBuilder.BinaryPred(BinOperators.LessThenOrEq,
												queryBuilder.FuncTime(queryBuilder.ColumnName(this.ColumnName)),
												queryBuilder.Value("23:59:59"))
								),
								queryBuilder.BinaryPred(BinOperators.And,
										queryBuilder.BinaryPred(BinOperators.GreaterThenOrEq,
												queryBuilder.FuncTime(queryBuilder.ColumnName(this.ColumnName)),
												queryBuilder.Value("00:00:00")),
										queryBuilder.BinaryPred(BinOperators.LessThenOrEq,
												queryBuilder.FuncTime(queryBuilder.ColumnName(this.ColumnName)),
												queryBuilder.FuncTime(queryBuilder.Value(BetweenToTime)))
								)
							);
					}
					exchangePredicates.Add(modifierPredicate);
				}
				#endregion
			}

			// The pieces are joined with AND, so the recent or range condition and the daily
			// window must both hold for a row to match.
			modifierPredicate = PredicateUtils.CombinePredicates(queryBuilder, exchangePredicates, BinOperators.And);

			return modifierPredicate;
		}
		#endregion // Public methods

		#region Members
		/// <summary>
		/// Serializes the current predicate to an XML element <code>filter</code> under
		/// 1 or more XML elements <code>filters</code> under the specified XML node <code>parent</code>
		/// for serializing the query filters to XML.
		/// </summary>
		/// <param name="filterNode">Specifies the parent node under which the query filters XML should be appended.</param>
		protected override void ToXml_(XmlNode filterNode)
		{
			XmlAttribute attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.MODIFIER));
			attr.Value = Modifier.ToString();

			attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.RECENT_VALUE));
			attr.Value = RecentValue.ToString();

			attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.RECENT_VALUE_UNITS));
			attr.Value = RecentValueUnits.ToString();

			attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.USE_BETWEEN_SECTION));
			attr.Value = UseBetweenSection.ToString();

			attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.USE_RANGE_TO_SECTION));
			attr.Value = UseRangeToSection.ToString();

			attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.BETWEEN_FROM_TIME));
			attr.Value = BetweenFromTime.ToString(ReflectionUtils.DateTimeFormatInfo);

			attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.BETWEEN_TO_TIME));
			attr.Value = BetweenToTime.ToString(ReflectionUtils.DateTimeFormatInfo);

			attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.RANGE_FROM_TIME));
			attr.Value = RangeFromTime.ToString(ReflectionUtils.DateTimeFormatInfo);

			attr = filterNode.Attributes.Append(filterNode.OwnerDocument.CreateAttribute(TimeFilter.Xml.RANGE_TO_TIME));
			attr.Value = RangeToTime.ToString(ReflectionUtils.DateTimeFormatInfo);
		}

		/// <summary>
		/// Creates a IQueryFilter derived class instance.
		/// </summary>
		/// <returns>A <code>IQueryFilter</code> derived class instance.</returns>
		protected override IQueryFilter Copy_()
		{
			// Only the TimeFilter fields are copied here. The base fields are filled in afterwards
			// by BaseQueryFilter.Copy.
			return new TimeFilter()
						{
							Modifier = this.Modifier,
							RecentValue = this.RecentValue,
							RecentValueUnits = this.RecentValueUnits,
							UseBetweenSection = this.UseBetweenSection,
							UseRangeToSection = this.UseRangeToSection,
							BetweenFromTime = this.BetweenFromTime,
							BetweenToTime = this.BetweenToTime,
							RangeFromTime = this.RangeFromTime,
							RangeToTime = this.RangeToTime
						};
		}

		/// <summary>
		/// Creates a IQueryFilter derived class instance.
		/// </summary>
		/// <returns>Initializes the filter's inner state form the specified node.</returns>
		/// <param name="xmlConfig">Specifies the node from which the filter will be initialized.</param>
		protected override void Initialize_(XmlNode xmlConfig)
		{
			#region validity checks
			if (xmlConfig == null)
			{
				throw new ArgumentNullException("xmlConfig");
			}
			#endregion // validity checks

			// use defaults
			Modifier = Modifiers.Recent;
			RecentValue = 1;
			RecentValueUnits = Units.Day;
			UseBetweenSection = false;
			UseRangeToSection = false;
			// The defaults cover one day back from now, and the daily window runs from 00:00 to
			// 23:59:59. These defaults apply only to attributes missing from the XML.
			BetweenFromTime = (DateTime.Now.Date - new TimeSpan(1, 0, 0, 0));
			BetweenToTime = (DateTime.Now.Date + new TimeSpan(23, 59, 59));
			RangeFromTime = (DateTime.Now - new TimeSpan(1, 0, 0, 0));
			RangeToTime = DateTime.Now;

			// initialize by configuration
			if (xmlConfig.Attributes[TimeFilter.Xml.MODIFIER] != null)
			{
				Modifier = (Modifiers)Enum.Parse(typeof(Modifiers), xmlConfig.Attributes[TimeFilter.Xml.MODIFIER].Value);
			}

			if (xmlConfig.Attributes[TimeFilter.Xml.RECENT_VALUE] != null)
			{
				// A value that is not a number throws here, while an oversized number is only
				// dropped later, when the predicate is built.
				RecentValue = Convert.ToInt64(xmlConfig.Attributes[TimeFilter.Xml.RECENT_VALUE].Value);
			}

			if (xmlConfig.Attributes[TimeFilter.Xml.RECENT_VALUE_UNITS] != null)
			{
				RecentValueUnits = (Units)Enum.Parse(typeof(Units), xmlConfig.Attributes[TimeFilter.Xml.RECENT_VALUE_UNITS].Value);
			}

			if (xmlConfig.Attributes[TimeFilter.Xml.USE_BETWEEN_SECTION] != null)
			{
				UseBetweenSection = Convert.ToBoolean(xmlConfig.Attributes[TimeFilter.Xml.USE_BETWEEN_SECTION].Value);
			}

			if (xmlConfig.Attributes[TimeFilter.Xml.USE_RANGE_TO_SECTION] != null)
			{
				UseRangeToSection = Convert.ToBoolean(xmlConfig.Attributes[TimeFilter.Xml.USE_RANGE_TO_SECTION].Value);
			}

			if (xmlConfig.Attributes[TimeFilter.Xml.BETWEEN_FROM_TIME] != null)
			{
				// Values are parsed with the same format info used in ToXml_, so saving and then
				// loading round-trips the text. Text in any other format can throw
				// FormatException.
				BetweenFromTime = DateTime.Parse(xmlConfig.Attributes[TimeFilter.Xml.BETWEEN_FROM_TIME].Value,
												 ReflectionUtils.DateTimeFormatInfo);
			}

			if (xmlConfig.Attributes[TimeFilter.Xml.BETWEEN_TO_TIME] != null)
			{
				BetweenToTime = DateTime.Parse(xmlConfig.Attributes[TimeFilter.Xml.BETWEEN_TO_TIME].Value,
												ReflectionUtils.DateTimeFormatInfo);
			}

			if (xmlConfig.Attributes[TimeFilter.Xml.RANGE_FROM_TIME] != null)
			{
				RangeFromTime = DateTime.Parse(xmlConfig.Attributes[TimeFilter.Xml.RANGE_FROM_TIME].Value,
												ReflectionUtils.DateTimeFormatInfo);
			}

			if (xmlConfig.Attributes[TimeFilter.Xml.RANGE_TO_TIME] != null)
			{
				RangeToTime = DateTime.Parse(xmlConfig.Attributes[TimeFilter.Xml.RANGE_TO_TIME].Value,
												ReflectionUtils.DateTimeFormatInfo);
			}
		}
		#endregion // Members

		#region Local class XML
		/// <summary>
		/// Utility class. Contains XML tags relevant to the filter.
		/// </summary>
		private static class Xml
		{
			/// <summary>
			/// Specifies the XML tag of the modifier.
			/// </summary>
			public const string MODIFIER = "modifier";

			/// <summary>
			/// Specifies the XML tag of the recentValue.
			/// </summary>
			public const string RECENT_VALUE = "recentValue";

			/// <summary>
			/// Specifies the XML tag of the recentValueUnits.
			/// </summary>
			public const string RECENT_VALUE_UNITS = "recentValueUnits";

			/// <summary>
			/// Specifies the XML tag of the useBetweenSection.
			/// </summary>
			public const string USE_BETWEEN_SECTION = "useBetweenSection";

			/// <summary>
			/// Specifies the XML tag of the useRangeToSection.
			/// </summary>
			public const string USE_RANGE_TO_SECTION = "useRangeToSection";

			/// <summary>
			/// Specifies the XML tag of the between from time.
			/// </summary>
			public const string BETWEEN_FROM_TIME = "betweenFromTime";

			/// <summary>
			/// Specifies the XML tag of the between to time.
			/// </summary>
			public const string BETWEEN_TO_TIME = "betweenToTime";

			/// <summary>
			/// Specifies the XML tag of the range from time.
			/// </summary>
			public const string RANGE_FROM_TIME = "rangeFromTime";

			/// <summary>
			/// Specifies the XML tag of the range to time.
			/// </summary>
			public const string RANGE_TO_TIME = "rangeToTime";
		}
		#endregion // Local class XML
	}
}
