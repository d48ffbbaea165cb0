using System.Collections.Generic;
using System.Diagnostics;

namespace Caltavex
{
	/// <summary>
	/// Reads the definitions of the performance counter categories that the service installs.
	/// </summary>
	public interface IPeformanceCountersParser
	{
		ICollection<PerformanceCategoryData> ParseCategories(string categoriesXml);
	}

	/// <summary>
	/// One performance counter category with its counters.
	/// </summary>
	public class PerformanceCategoryData
	{
		public string Name { get; set; }
		public string Help { get; set; }
		public PerformanceCounterCategoryType CategoryType { get; set; }
		public IList<PerformanceCounterData> Counters { get; set; }
	}

	/// <summary>
	/// One counter of a category with the names of its instances.
	/// </summary>
	public class PerformanceCounterData
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public PerformanceCounterType CounterType { get; set; }
		public IList<string> Instances { get; set; }
	}
}
