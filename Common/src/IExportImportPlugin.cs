using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;


using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.DB;

using Caltavex.Utils.Resources;

namespace Caltavex
{
    /// <summary>
    /// ExportImport Plugin Interface, each beccomes responsibe on a new Export/Imprt operaton on some entity
    /// </summary>
    public interface IExportImportPlugin
    {
        /// <summary>
        /// The export Import plugins baseOnePluginstance was used to import/export one entity,
        /// note that the Init seq number is unique an indentifies the export/import session
        /// </summary>
        /// <param name="dataSource">Source Where source is saved</param>
        /// <param name="dirPath">Directory path to store the plugin</param>
        /// <param name="localizer">Localizer used to find inspectorVersions</param>
        void Init(DBPolicyDataSource dataSource, string dirPath, ILocalizer localizer);

        /// <summary>
        /// Called (sequentially) for each exported policy (This is called after ExportedDefs)
        /// </summary>
        /// <param name="policyId">exported policy</param>
        /// <param name="dbManager">DBManager to execute additional DB queries if needed</param>
        void ExportedPolicy(object policyId, DBManager dbManager);

        /// <summary>
        /// Called (sequentially) for each exported definition (This is called before ExportedPolicies)
        /// </summary>
        /// <param name="defId">exported definition</param>
        void ExportedDefinition(object defId);

        /// <summary>
        /// Called (sequentially) for each exported defItem  
        /// </summary>
        /// <param name="itemId">exported item</param>
        /// <param name="defId">defItem's defId</param>
        void ExportedDefItem(object itemId, object defId);

        /// <summary>
        /// Will be called to find collision
        /// </summary>
        /// <param name="checkList">contians the information for the collisions check</param>
        /// <param name="checkResults">fill this in to create the sync result in server</param>
        void RunCollisionsCheck(CollisionsCheckList checkList, CollisionsCheckList checkResults);

        /// <summary>
        /// Called before a policy is imported
        /// </summary>
        /// <param name="oldEntriesToNodes">exported entities to nodes</param>
        /// <param name="settings">settings for import process</param>
        /// <param name="dbManager">DBManager to execute additional DB queries if needed</param>
        void ImportingPolicy(IDictionary<string, IDefItemNode> oldEntriesToNodes, ImportSettingsMap settings, DBManager dbManager);

        /// <summary>
        /// Called before a defItem is imported
        /// </summary>
        /// <param name="oldEntriesToNodes">exported entities to nodes</param>
        /// <param name="settings">settings for import process</param>
        /// <param name="dbManager">DBManager to execute additional DB queries if needed</param>
        void ImportingDefItem(IDictionary<string, IDefItemNode> oldEntriesToNodes, ImportSettingsMap settings, DBManager dbManager);

        /// <summary>
        /// Called before a definition is imported
        /// </summary>
        /// <param name="settings">settings for import process</param>
        /// <param name="dbManager">DBManager to execute additional DB queries if needed</param>
        void ImportingDefinition(ImportSettingsMap settings, DBManager dbManager);

        /// <summary>
        /// Called after a policy is imported
        /// </summary>
        /// <param name="oldEntriesToNew">old nodes to new node association</param>
        /// <param name="dbManager">DBManager to execute additional DB queries if needed</param>
        void ImportedPolicy(IDictionary<string, string> oldEntriesToNew, DBManager dbManager);

        /// <summary>
        /// Called after a defItem is imported
        /// </summary>
        /// <param name="oldEntriesToNew">old nodes to new node association</param>
        /// <param name="dbManager">DBManager to execute additional DB queries if needed</param>
        void ImportedDefItem(IDictionary<string, string> oldEntriesToNew, DBManager dbManager);

        /// <summary>
        /// Called after a definition is imported
        /// </summary>
        /// <param name="oldEntry">old node</param>
        /// <param name="newEntry">new node</param>
        /// <param name="dbManager">DBManager to execute additional DB queries if needed</param>
        void ImportedDefinition(string oldEntry, string newEntry, DBManager dbManager);
    }
}
