using Caltavex.Utils.Xml;

namespace Caltavex.Common.Policy {
	/// <summary>
	/// this import plugin is used when the product's current version isn't able to handle the current policy format (so it can ignore unknown definitions that were copied to the new policy)
	/// </summary>
	public class DummyImportPlugin: IImportPlugInFrontend {

		/// <summary>
		/// Initializes the component with the uniuqe identifier attribute value
		/// </summary>
		public DummyImportPlugin(string identifier) { }

		#region IImportPlugInFrontend Members

		/// <summary>
		/// Prepares the collisions checks for an instance of the import plugin
		/// </summary>
		/// <param name="checkList">The checks to perform</param>
		/// <param name="importPath">the path of the imported definition</param>
		public void PrepareCollisionsCheck(CollisionsCheckList checkList, string importPath) {
			// Nothing to check
		}

		/// <summary>
		/// Requests the the import plugin will provide the import settings to import, after checking the collisions
		/// </summary>
		/// <param name="checkList">The checks that were performed</param>
		/// <param name="settingsMap">A dictionary to fill in with the settings</param>
		/// <returns>If the operation succeeded</returns>
		public bool PrepareImportSettings(CollisionsCheckList checkList, ImportSettingsMap settingsMap) {
			// Nothing to prepare
			return true;
		}
		#endregion
	}
}
