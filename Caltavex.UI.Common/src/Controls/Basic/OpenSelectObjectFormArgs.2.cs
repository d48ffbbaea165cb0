using System;
using Caltavex.Common.Domain;

namespace Caltavex.UI.Common.Controls.Basic
{
	/// <summary>
	/// OpenSelectObjectForm method arguments.
	/// </summary>
	public class OpenSelectObjectFormArgs 
	{
		/// <summary>
		/// Null fields mean the form uses its own defaults, given beside each field.
		/// </summary>
		public string Caption=null;							// Default: "Select Object"
		public string HelpUrl=null;							// Default: "" , help will be invisible
		/// <summary>
		/// No filter flags set leaves the filter choices hidden.
		/// </summary>
		public DirectoryObject.ObjectType AvailableFilters;	// Default: DirectoryObject.ObjectType.None, filters will be invisible
        public bool DisableRootOrganizationSelection;       // Default: false
	}

}
