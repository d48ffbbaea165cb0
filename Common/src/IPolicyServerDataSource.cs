namespace Caltavex
{
    /// <summary>
    /// This interface defines the minimum set of services required for data access to be used by parts of the PM library. 
    /// </summary>
    public interface IPolicyServerDataSource : IAssociationsDataSource
    {
        /// <summary>
        /// Remove all associations for a given policy, an atomic operation
        /// </summary>
        /// <param name="policyId">policy id</param>
        /// <returns>true is succeeded</returns>
        bool RemoveAllPolicyAssociations(object policyId);

		/// <summary>
		/// entityIds, entityTypes and entityNames are parallel arrays. Entry i of each array
		/// describes the same entity, so all three must be the same length.
		/// </summary>
		bool AddPolicyAssociations(object policyId, uint[] entityIds, uint[] entityTypes, string[] entityNames);

        /// <summary>
        /// Associates a policy to the supplied entity
        /// </summary>
        /// <param name="entityId">entity id to associate the policy with</param>
        /// <param name="entityType">the entity type</param>
        /// <param name="entityName">the entity's name</param>
        /// <param name="policyId">the policy id</param>
        /// <returns>true is associated for entityType only possible in case of a user when the user can have several ids</returns>
        bool AssociatePolicyToEntity(uint entityId, uint entityType, string entityName, object policyId);

        /// <summary>
        /// Removes an association from the supplied entity and referring policy
        /// </summary>
        /// <param name="entityId">entity id to associate the policy with</param>
        /// <param name="entityType">the entity type</param>
        /// <param name="policyId">the policy id</param>
        /// <returns>true if removed</returns>
        bool RemoveEntityPolicyAssociation(uint entityId, uint entityType, object policyId);

        /// <summary>
        /// Removes the associations of the supplied entity
        /// </summary>
        /// <param name="entityId">The entity id to remove its associations</param>
        /// <param name="entityType">The entity type</param>
        /// <returns>True if the entity did have associations</returns>
        bool RemoveAllEntityAssociations(uint entityId, uint entityType);
    }
}
