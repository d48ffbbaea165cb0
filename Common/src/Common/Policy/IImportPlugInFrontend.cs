using System.Collections.Generic;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Usage order: PrepareCollisionsCheck first, then PrepareImportSettings with the same
	/// checklist.
	/// </summary>
	public interface IImportPlugInFrontend
	{
		/// <summary>
		/// The given checklist will be populated with collisions if exist. Other fields of that checklist should not be changed and are meaningless
		/// </summary>
		/// <param name="checkList">the checklist container, will be populated with collision, other fields should not be changed</param>
		/// <param name="importPath">the path of the import</param>
		void PrepareCollisionsCheck(CollisionsCheckList checkList, string importPath);		

		/// <summary>
		/// Gets the collision and selects for each collision the appropriate action by the user
		/// </summary>
		/// <param name="checkList">should contain the collisions from the previous function, its settings (overwrite etc...) will be ready to apply so no changes are needed</param>
		/// <param name="settingsMap">the map that the options selected will be populated to</param>
		/// <returns>true if ok and false otherwise</returns>
		bool PrepareImportSettings(CollisionsCheckList checkList, ImportSettingsMap settingsMap);
	}


	/// <summary>
	/// The class should inherit it and create an instance fo it for each type of import
	/// </summary>
	public interface IImportPlugInFrontendFactory
	{
		/// <summary>
		/// Returns one plug-in for each type of import.
		/// </summary>
		ICollection<IImportPlugInFrontend> GetAllImportPlugIns();
	}
}
