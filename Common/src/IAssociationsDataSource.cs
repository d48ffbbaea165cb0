/*
 * Defines read-only lookups of which policies are associated with entities, where each entity is
 * identified by an id together with a numeric type.
 */
using System.Collections;
using System.Data;

namespace Caltavex
{
    /// <summary>
    /// Data source of policy associations.
    /// </summary>
    public interface IAssociationsDataSource
    {
    	DataTable GetAllAssociations();

    	IList GetAssociationsOfPolicy(object policyId);

    	object[] GetAssociationsOfEntity(uint entityId, uint entityType);

    	bool IsEntityAssociatedToPolicy(uint entityId, uint entityType, object policyId);

    	/// <summary>
    	/// Takes group and path ids as well as the entity, plus a feature name to narrow the
    	/// search.
    	/// </summary>
    	IDictionary FindEntityAssociations(uint entityId, uint entityType, uint[] groupIds, uint[] pathIds, uint[] pathTypes, string feature);
    }
}
