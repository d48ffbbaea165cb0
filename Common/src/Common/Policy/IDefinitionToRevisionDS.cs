using System.Collections.Generic;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Holds a list of definition ids and their revisions
	/// </summary>
	public interface IDefinitionToRevisionDS
	{
		/// <summary>
		/// Key is the definition id, value its revision.
		/// </summary>
		IDictionary<ulong, uint> MapDefinitionsToRevisions();
	}
}
