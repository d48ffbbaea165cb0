/*
 * Turns an XML description of performance counter categories into PerformanceCategoryData objects.
 * Each child of the root is a category with name, help and type attributes, and each category
 * child is a counter with name, displayName and type. Each counter child names one instance. The
 * type attributes must be member names of the System.Diagnostics category and counter type enums.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex
{
	public class PerformanceCounterParser : IPeformanceCountersParser
	{
		#region Constants

		private static class Xml
		{
			public static string name = "name";
			public static string displayName = "displayName";
			public static string instanceName = "instanceName";
			public static string help = "help";
			public static string type = "type";
		}
		#endregion

		/// <summary>
		/// LoadXml throws XmlException for malformed input; by default it drops insignificant
		/// whitespace, so indentation does not appear among the child nodes walked below.
		/// </summary>
		public ICollection<PerformanceCategoryData> ParseCategories(string categoriesXml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(categoriesXml);
			return ParseCategories_(doc);
		}

		private ICollection<PerformanceCategoryData> ParseCategories_(XmlDocument doc)
		{
			IList<PerformanceCategoryData> categoriesList = new List<PerformanceCategoryData>();
			// The foreach casts every child node to XmlElement, so a comment or other non-element
			// child throws InvalidCastException.
			foreach (XmlElement categoryElement in doc.DocumentElement.ChildNodes)
			{
				PerformanceCategoryData category = new PerformanceCategoryData();
				category.Name = XmlUtils.GetAttributeValue(categoryElement, Xml.name, false);
				category.Help = XmlUtils.GetAttributeValue(categoryElement, Xml.help, false);
				// Enum.Parse is case-sensitive here, and an unknown name throws ArgumentException.
				category.CategoryType = (PerformanceCounterCategoryType)Enum.Parse(typeof(PerformanceCounterCategoryType), XmlUtils.GetAttributeValue(categoryElement, Xml.type, false));
				category.Counters = new List<PerformanceCounterData>();
				foreach (XmlElement counterElement in categoryElement.ChildNodes)
				{
					category.Counters.Add(ParseCounter_(counterElement));
				}

				categoriesList.Add(category);
			}
			return categoriesList;
		}

		private PerformanceCounterData ParseCounter_(XmlElement counterElement)
		{
			PerformanceCounterData counter = new PerformanceCounterData();
			counter.Name = XmlUtils.GetAttributeValue(counterElement, Xml.name, false);
			counter.DisplayName = XmlUtils.GetAttributeValue(counterElement, Xml.displayName, false);
			counter.CounterType = (PerformanceCounterType)Enum.Parse(typeof(PerformanceCounterType), XmlUtils.GetAttributeValue(counterElement, Xml.type, false));

			// A counter with no children gets an empty instance list, not null.
			counter.Instances = new List<string>();
			foreach (XmlElement instanceElement in counterElement.ChildNodes)
			{
				counter.Instances.Add(XmlUtils.GetAttributeValue(instanceElement, Xml.name, false));
			}

			return counter;
		}
	}
}
