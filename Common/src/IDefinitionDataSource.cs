using System;
using System.Collections.Generic;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.DB;

namespace Caltavex
{
    /// <summary>
    /// Definitions are versioned by revision numbers. Items are read, checked out, and committed
    /// with force and release flags, following the same pattern as policies.
    /// </summary>
    public interface IDefinitionDataSource : IDisposable
    {
        #region DefItem Services

        /// <summary>
        /// A null revision is allowed here. When checkout is true, the items are locked for
        /// editing, and force takes that lock from whoever holds it.
        /// </summary>
        IList<DefItem> GetDefItems(object transactionContext, object definitionId, IList<object> itemIds,
                                   uint? revision, bool checkout, bool force, bool storeChildren);

        /// <summary>
        /// Works the same as the overload above, but runs outside any policy transaction.
        /// </summary>
        IList<DefItem> GetDefItems(object definitionId, IList<object> itemIds,
                                   uint? revision, bool checkout, bool force, bool storeChildren);

        /// <summary>
        /// Gets defs items in chunks (OBSOLETE)
        /// </summary>
        IList<DefItem> GetAllDefItems(object definitionId, ulong chunkSize, uint chunkNumber,
                                      uint? requiredRevision, bool checkout, bool force, bool storeChildren,
                                      bool? builtIn, out bool moreItems, out uint usedRevision);

        /// <summary>
        /// Gets defs items in chunks (OBSOLETE)
        /// </summary>
        IList<DefItem> GetAllDefItems(object transactionContext, object definitionId, ulong chunkSize, uint chunkNumber, uint? requiredRevision, 
            bool checkout, bool force, bool storeChildren, bool? builtIn, out bool moreItems, out uint usedRevision);

        /// <summary>
        /// Gets defs items in chunks
        /// </summary>
        IList<DefItem> GetAllDefItems(object definitionId, ulong chunkSize, uint chunkNumber,
                                      uint? requiredRevision, bool checkout, bool force, bool storeChildren,
                                      bool? builtIn, out bool moreItems, out uint usedRevision, out IList<object> corruptedItems);

        /// <summary>
        /// A null revision is allowed here.
        /// </summary>
        int GetDefValuesCount(object definitionId, uint? revision);

        /// <summary>
        /// Returns the ids of items whose value matches, and passes back the revision that was
        /// searched.
        /// </summary>
        IList<object> CheckValueExistsInDef(object definitionId, string value,
                                            CompareModes compareMod, out uint revision);

        IList<object> CheckNameExistsInDef(object transactionContext, object definitionId, string name,
                                           CompareModes compareMod);

        /// <summary>
        /// When includeRemovedItems is true, names of removed items also count as used.
        /// </summary>
        bool IsItemNameUsed(object definitionId, string name, bool includeRemovedItems);

        /// <summary>
        /// Looks in the given revision instead of reporting back which revision was searched.
        /// </summary>
        IList<object> CheckValueExistsInDef(object definitionId, uint revision, string value,
                                            CompareModes compareMod);
        #endregion

        #region Definition Management

        /// <summary>
        /// A params overload, so any number of ids may be passed, including none.
        /// </summary>
        IList<PolicyDefinition> GetDefsMetadata(params object[] defIds);

        /// <summary>
        /// Runs on the caller's DBManager, so it takes part in whatever the caller is doing on that
        /// connection.
        /// </summary>
        PolicyDefinition GetDefMetadata(DBManager dbManager, object defId, uint? revision, bool checkOut, bool force);

        /// <summary>
        /// Looks definitions up by name instead of by id.
        /// </summary>
        IList<PolicyDefinition> GetDefsMetadata(params string[] defNames);

        PolicyDefinition GetDefMetadata(DBManager dbManager, string defName, uint? revision, bool checkOut, bool force);

        /// <summary>
        /// When checkOut is true, the new definition is returned locked, and it must later be
        /// committed or released.
        /// </summary>
        PolicyDefinition CreateDef(PolicyDefinition def, bool checkOut);

        PolicyDefinition CreateDef(object transactionContext, PolicyDefinition templateDef, bool checkOut);

        bool IsDefNameUsed(string defName);

        bool IsDefNameUsed(object transactionContext, string defName);

        /// <summary>
        /// Removes the definition.
        /// </summary>
        void DeleteDef(PolicyDefinition def);

        bool IsCheckedOut(PolicyDefinition def);

        /// <summary>
        /// Releases the checkout without committing.
        /// </summary>
        void ReleaseDef(PolicyDefinition def);

        /// <summary>
        /// When release is true, the commit also releases the checkout. When force is true, it
        /// ignores the checkout state.
        /// </summary>
        PolicyDefinition CommitDef(PolicyDefinition def, bool force, bool release);

        PolicyDefinition CommitDef(object transactionContext, PolicyDefinition def, bool force, bool release);

        /// <summary>
        /// Commits a single item tree, following the same force and release rules as CommitDef.
        /// </summary>
        DefItem CommitItemTree(DefItem tree, bool force, bool release);

        IList<DefItem> CommitItemTrees(IList<DefItem> trees, bool force, bool release);

        /// <summary>
        /// Commits the policy together with the definition item trees it uses, so both are stored
        /// in one call.
        /// </summary>
        DlpPolicy CommitPolicyWithDefinitions(DlpPolicy policy, IList<DefItem> trees, bool force, bool release);

        /// <summary>
        /// Returns the changes between the two revisions. A null toRevision means the changes
        /// continue to the latest revision.
        /// </summary>
        PolicyDefinition GetDefModifications(object defId, uint fromRevision, uint? toRevision, bool storeChildren);

        /// <summary>
        /// Looks definitions up by security feature name.
        /// </summary>
        IList<PolicyDefinition> GetDefsByFeature(string securityFeature);

        /// <summary>
        /// A size measure of the changes since startRevision. It is a long because it can grow
        /// large.
        /// </summary>
        long GetConsecutiveDefModificationsWeight(object defId, uint startRevision);

        /// <summary>
        /// Returns the run of changes made since startRevision.
        /// </summary>
        PolicyDefinition GetConsecutiveDefModifications(object defId, uint startRevision);
        #endregion

        #region Import Export Services

        /// <summary>
        /// Exports defItem and its content (if exists) to a directory
        /// </summary>
        /// <param name="itemId">defItem to export</param>
        /// <param name="definitionId">defItem's defId</param>
        /// <param name="dirPath">Directory where to save the defItem and its content</param>
        void ExportDefItem(object itemId, object definitionId, string dirPath);

        /// <summary>
        /// Exports definition with its items  to a directory
        /// </summary>
        /// <param name="definitionId">Definition Id</param>
        /// <param name="dirPath">Directory where to save the exported definition</param>
        void ExportDefinition(object definitionId, string dirPath);

        /// <summary>
        /// Exports Policy With it Definitions and Items to a directory
        /// </summary>
        /// <param name="policyId">Target policy id</param>
        /// <param name="dirpath">Directory where to save the exported policy</param>
        void ExportPolicy(object policyId, string dirpath);

        /// <summary>
        /// Import a definition item from directory, replcase /import Content dirctory with /content
        /// </summary>
        /// <param name="dirPath">directory to import item from</param>
        /// <param name="importSettingsMap">translation map, can hold what to do with colliding items</param> 
        void ImportDefItem(string dirPath, ImportSettingsMap importSettingsMap);

        /// <summary>
        /// Import a definition item from directory, replcase /import Content diectory with /content
        /// </summary>
        /// <param name="dirPath">directory to import item from</param>
        /// <param name="importSettingsMap">translation map, can hold what to do with colliding items</param> 
        /// <param name="localizer">localizer used to localizer inspector versions</param>
        void ImportDefItem(string dirPath, ImportSettingsMap importSettingsMap, Caltavex.Utils.Resources.ILocalizer localizer);

        /// <summary>
        /// Import a definition from directory
        /// </summary>
        /// <param name="dirPath">directory to import Definition from</param>
        /// <param name="importSettingsMap">translation map, can hold what to do with colliding items</param> 
        void ImportDefinition(string dirPath, ImportSettingsMap importSettingsMap);

        /// <summary>
        /// Import a definition from directory
        /// </summary>
        /// <param name="dirPath">directory to import Definition from</param>
        /// <param name="importSettingsMap">translation map, can hold what to do with colliding items</param> 
        /// <param name="localizer">localizer used to localizer inspector versions</param>
        void ImportDefinition(string dirPath, ImportSettingsMap importSettingsMap, Caltavex.Utils.Resources.ILocalizer localizer);

        /// <summary>
        /// Import Policy from directory, with new policyId
        /// </summary>
        /// <param name="dirPath">Directory where pocicy's files are stored</param>
        /// <param name="importSettingsMap">translation map, can hold what to do with colliding items</param> 
        void ImportPolicy(string dirPath, ImportSettingsMap importSettingsMap);

        /// <summary>
        /// Import Policy from directory, with mannuale innJected policyId
        /// </summary>
        /// <param name="dirPath">Directory where pocicy's files are stored</param>
        /// <param name="importSettingsMap">translation map, can hold what to do with colliding items</param> 
        /// <param name="idToUse">The id to set to the forthcoming policy</param>
        void ImportPolicy(string dirPath, ImportSettingsMap importSettingsMap, object idToUse);

        /// <summary>
        /// Import Policy from directory, with mannuale innJected policyId
        /// </summary>
        /// <param name="dirPath">Directory where pocicy's files are stored</param>
        /// <param name="importSettingsMap">translation map, can hold what to do with colliding items</param> 
        /// <param name="idToUse">The id to set to the forthcoming policy</param>
        /// <param name="localizer">localizer used to localizer inspector versions</param>
        void ImportPolicy(string dirPath, ImportSettingsMap importSettingsMap, object idToUse, Caltavex.Utils.Resources.ILocalizer localizer);

        /// <summary>
        /// Import a legacy policy (.dto)
        /// </summary>
        /// <param name="filePath">The policy file</param>
        /// <param name="importSettingsMap">translation map, can hold what to do with colliding items</param>
        void ImportLegacyPolicy(string filePath, ImportSettingsMap importSettingsMap);


        /// <summary>
        /// Preform a Dry collision check for the items in CollisionsCheckList
        /// </summary>
        /// <param name="check">contians the information for the collisions check</param>
        /// <returns>Ccontians the information returned from the collion check</returns>
        CollisionsCheckList CheckCollisions(CollisionsCheckList check);
        #endregion
    }
}
