/*
 * Copies the application-control data tied to a policy's application-group channels out to XML
 * files in a working directory, and writes it back into the database with fresh keys on import. On
 * export, ExportedPolicy finds the group channel ids named in the policy's security rules. It then
 * writes one applicationinfo file and one executableinfo file per group, plus one ExecForApp.xml
 * holding the links among all exported rows. On import, ImportingPolicy or ImportingDefItem must
 * run first, because SetMaxValue_ fills the repository map and the highest group number that
 * ConvertApplicationGroupsDefs_ and GetNewGroupId_ read later. DoImport_ then renumbers the
 * imported group items, replaces matching programs, rebuilds links and ApplicationGroups rows
 * through old-to-new key maps, and commits the known-applications items it generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.DB;
using Caltavex.Utils.Resources;

namespace Caltavex
{
    /// <summary>
    /// Keeps import state (the repository map and the highest group number) between the Importing*
    /// and Imported* calls, so the same instance has to see both calls of one import.
    /// </summary>
    public class AppControlExportImportPlugin : IExportImportPlugin
    {
        #region fields
        /// <summary>
        /// A per-group export file name is this prefix, an underscore, the group channel key and
        /// .xml. For example, key 7 gives AppInfoChannel__7.xml, and GetNewGroupId_ parses exactly
        /// that layout.
        /// </summary>
        private const string AppInfoChannelFilePrefix = "AppInfoChannel_";
        /// <summary>
        /// Same name layout as the application prefix, used for the executableinfo rows of each
        /// group.
        /// </summary>
        private const string ExeInfoChannelFilePrefix = "ExeInfoChannel_";

        /// <summary>
        /// Names the single link file, ExecForApp.xml, which is shared by all exported groups.
        /// </summary>
        private const string ExecForAppPrefix = "ExecForApp";
        /// <summary>
        /// Link table between applications and executables; it is also the DataTable name stored in
        /// the link file.
        /// </summary>
        private const string ExecutableForApplication = "ExecutableForApplication";

        /// <summary>
        /// Join table that links a group number to a program key; the export queries read Type 1
        /// rows as applications and Type 0 rows as executables.
        /// </summary>
        private const string ApplicationGroupsTableName = "ApplicationGroups";

        private const string ApplicationInfoTableName = "applicationinfo";
        private const string ExecutableInfoTableName = "executableinfo";

        /// <summary>
        /// The qualified star returns only applicationinfo columns from the join with
        /// ApplicationGroups, so the file schema matches the table.
        /// </summary>
        private const string ApplicationInfoAllColumns = "applicationinfo.*";
        private const string ExecutableInfoAllColumns = "executableinfo.*";

        /// <summary>
        /// Enum member names are turned into column names through ToString, so renaming a member
        /// changes the generated SQL.
        /// </summary>
        private enum ApplicationGroupsColumns
        {
            GroupId,
            Type,
            Id
        }

        /// <summary>
        /// pk and Hits are read from export files but never inserted; the database issues the new
        /// key.
        /// </summary>
        private enum ApplicationInfoColumns
        {
            pk,
            InstallerName,
            Type,
            ProductName,
            ProductCode,
            ProductVersion,
            Manufacturer,
            ContactInfo,
            Website,
            Hits,
        }

        private enum ExecutableForApplicationColumns
        {
            applicationid,
            executableid
        }

        private enum ExecutableInfoColumns
        {
            pk,
            Name,
            Size,
            CompanyName,
            ProductVersion,
            FileDescription,
            InternalName,
            OriginalName,
            Hash,
            IssuedTo,
            IssuedBy,
            Hits
        }

        /// <summary>
        /// Sentinel returned by the pk lookups when no row matches; callers test with &lt;= so any
        /// negative result counts as absent.
        /// </summary>
        private const int EmptyRow = -1;

        /// <summary>
        /// Definition id used to build the old DefinitionEntry key that is looked up in the
        /// import's old-to-new map.
        /// </summary>
        private const ulong PackageGroupsDefinitionId = 1073741825;
        /// <summary>
        /// Definition searched for existing values before new known-application items are
        /// generated; its decimal text also marks repository items that are not renumbered.
        /// </summary>
        private const ulong KnownApplicationsDefinitionId = 1073741848;

        /// <summary>
        /// Set by Init; every export and import path reads it, so Init must run first.
        /// </summary>
        private DBPolicyDataSource dataSource_;
        private string dirPath_;
        /// <summary>
        /// Highest group number in the repository, excluding the known-applications value;
        /// ConvertApplicationGroupsDefs_ increments it to hand out new numbers.
        /// </summary>
        private int maxRepositoryValue_;

        /// <summary>
        /// Maps each ApplicationGroupsRepository item id to its group number. SetMaxValue_ clears
        /// and refills it, ConvertApplicationGroupsDefs_ adds to it, and GetNewGroupId_ reads it.
        /// </summary>
        private readonly IDictionary<ulong, ulong> applicationRepositoryItems_;

        #endregion

        #region constructors

        public AppControlExportImportPlugin(string identifier)
        {
            applicationRepositoryItems_ = new Dictionary<ulong, ulong>();
        }

        #endregion


        #region IExportImportPlugin implementation

        #region Common

        public void Init(DBPolicyDataSource dataSource, string dirPath, ILocalizer localizer)
        {
            dataSource_ = dataSource;
            dirPath_ = dirPath;
        }

        public void RunCollisionsCheck(CollisionsCheckList checkList, CollisionsCheckList checkResults)
        {
        }

        #endregion

        #region Export

        /// <summary>
        /// Writes files only when the policy has an inspector body with at least one
        /// application-group channel; otherwise it returns without touching the directory.
        /// </summary>
        public void ExportedPolicy(object policyId, DBManager dbManager)
        {
            DlpPolicy policy = dataSource_.GetPolicy(policyId, false, true);
            InspectorPolicyBody inspectorBody = policy.GetBody("$$$inspector") as InspectorPolicyBody;
            if (inspectorBody == null)
            {
                return;
            }

            // Keys become the file-name suffixes, and values are matched against
            // ApplicationGroups.GroupId.
            IDictionary<object, string> appGroupChannelIds = GetAllApplicationGroupChannelIdsInPolicy_(inspectorBody, dataSource_);
            if (appGroupChannelIds == null || appGroupChannelIds.Count == 0)
            {
                return;
            }

            // Keys from every group are pooled, so the one link file covers links whose
            // application and executable were exported in any groups, not only in the same group.
            ArrayList appIds = new ArrayList();
            ArrayList exeIds = new ArrayList();
            foreach (KeyValuePair<object, string> pair in appGroupChannelIds)
            {
                // Each call queries its own group and writes its own file; the returned keys are
                // already wrapped as query values.
                appIds.AddRange(WriteApplicationGroupData_(pair.Key, pair.Value, dbManager));
                exeIds.AddRange(WriteExecutableGroupData_(pair.Key, pair.Value, dbManager));
            }

            // Runs after the loop so that the IN lists hold every exported key.
            WriteExecutableForApplicationData_(appIds, exeIds, dbManager);
        }

        public void ExportedDefinition(object defId)
        {
        }

        public void ExportedDefItem(object itemId, object defId)
        {
        }


        #endregion

        #region Import

        /// <summary>
        /// Both Importing* hooks refresh the repository snapshot before the matching Imported* call
        /// reads it.
        /// </summary>
        public void ImportingPolicy(IDictionary<string, IDefItemNode> oldEntriesToNodes, ImportSettingsMap settings, DBManager dbManager)
        {
            SetMaxValue_(dbManager);
        }

        public void ImportingDefItem(IDictionary<string, IDefItemNode> oldEntriesToNodes, ImportSettingsMap settings, DBManager dbManager)
        {
            SetMaxValue_(dbManager);
        }

        public void ImportingDefinition(ImportSettingsMap settings, DBManager dbManager)
        {

        }

        /// <summary>
        /// A null map returns here before any database work is done.
        /// </summary>
        public void ImportedPolicy(IDictionary<string, string> oldEntriesToNew, DBManager dbManager)
        {
            if (oldEntriesToNew == null)
            {
                return;
            }

            DoImport_(oldEntriesToNew, dbManager);
        }

        public void ImportedDefItem(IDictionary<string, string> oldEntriesToNew, DBManager dbManager)
        {
            DoImport_(oldEntriesToNew, dbManager);
        }

        public void ImportedDefinition(string oldEntry, string newEntry, DBManager dbManager)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #endregion

        #region methods

        #region Export Methods

        /// <summary>
        /// Selects the applicationinfo rows in one group, writes them with their schema to that
        /// group's file, and returns their keys as query values for the later IN list.
        /// </summary>
        private IList WriteApplicationGroupData_(object groupId, string groupValue, DBManager dbManager)
        {
            IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            IFromClause[] fromClause = new IFromClause[2]
            {
                queryBuilder.FromClause(ApplicationInfoTableName),
                queryBuilder.FromClause(ApplicationGroupsTableName),
            };

            List<IPredicate> predList = new List<IPredicate>();
            // Qualified because applicationinfo has its own Type column; the value 1 selects
            // application entries.
            predList.Add(PredicateUtils.CreateEqualsPredicate(queryBuilder, "ApplicationGroups." + ApplicationGroupsColumns.Type, 1));
            predList.Add(PredicateUtils.CreateEqualsPredicate(queryBuilder, ApplicationGroupsColumns.GroupId.ToString(), groupValue));
            // Join condition: the group row's Id must equal the application's pk.
            predList.Add(queryBuilder.BinaryPred(BinOperators.Eq,
                                                 queryBuilder.ColumnName(ApplicationGroupsColumns.Id.ToString()),
                                                 queryBuilder.ColumnName(ApplicationInfoColumns.pk.ToString())));

            IPredicate wherePredicate = PredicateUtils.CombinePredicates(queryBuilder, predList, BinOperators.And);
            ISelect selectClause =
                queryBuilder.Select(new IExpression[] { queryBuilder.ColumnName(ApplicationInfoAllColumns) }, fromClause, wherePredicate,
                                    null, null);

            DataTable appInfo = dbManager.Select(selectClause);
            // The table name is written into the XML and restored when the file is read back.
            appInfo.TableName = ApplicationInfoTableName;
            string appChannelPath = Path.Combine(dirPath_, String.Format("{0}_{1}.xml", AppInfoChannelFilePrefix, groupId));
            // The schema is written so that import can read the file into a new DataTable that has
            // no columns yet. An empty result still writes a file, which import then processes
            // with no rows.
            appInfo.WriteXml(appChannelPath, XmlWriteMode.WriteSchema);

            IList returnIds = new ArrayList();

            foreach (DataRow row in appInfo.Rows)
            {
                // pk is passed as a string value; the list feeds queryBuilder.Set in
                // WriteExecutableForApplicationData_.
                returnIds.Add(queryBuilder.Value(row[ApplicationInfoColumns.pk.ToString()].ToString()));
            }


            return returnIds;
        }


        /// <summary>
        /// Mirrors WriteApplicationGroupData_ for executableinfo, selecting group rows of Type 0.
        /// </summary>
        private IList WriteExecutableGroupData_(object groupId, string groupValue, DBManager dbManager)
        {
            IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            IFromClause[] fromClause = new IFromClause[2]
            {
                queryBuilder.FromClause(ExecutableInfoTableName),
                queryBuilder.FromClause(ApplicationGroupsTableName),
            };

            List<IPredicate> predList = new List<IPredicate>();
            predList.Add(PredicateUtils.CreateEqualsPredicate(queryBuilder, "ApplicationGroups." + ApplicationGroupsColumns.Type, 0));
            predList.Add(PredicateUtils.CreateEqualsPredicate(queryBuilder, ApplicationGroupsColumns.GroupId.ToString(), groupValue));
            predList.Add(queryBuilder.BinaryPred(BinOperators.Eq,
                                                 queryBuilder.ColumnName(ApplicationGroupsColumns.Id.ToString()),
                                                 queryBuilder.ColumnName(ExecutableInfoColumns.pk.ToString())));

            IPredicate wherePredicate = PredicateUtils.CombinePredicates(queryBuilder, predList, BinOperators.And);
            ISelect selectClause =
                queryBuilder.Select(new IColumnName[] { queryBuilder.ColumnName(ExecutableInfoAllColumns) }, fromClause, wherePredicate,
                                    null, null);

            DataTable appInfo = dbManager.Select(selectClause);
            appInfo.TableName = ExecutableInfoTableName;
            string appChannelPath = Path.Combine(dirPath_, String.Format("{0}_{1}.xml", ExeInfoChannelFilePrefix, groupId));
            appInfo.WriteXml(appChannelPath, XmlWriteMode.WriteSchema);

            IList returnIds = new ArrayList();

            foreach (DataRow row in appInfo.Rows)
            {
                returnIds.Add(queryBuilder.Value(row[ExecutableInfoColumns.pk.ToString()].ToString()));
            }

            return returnIds;
        }


        /// <summary>
        /// Writes the link rows whose application and executable keys were both exported; nothing
        /// is written when no application was exported.
        /// </summary>
        private void WriteExecutableForApplicationData_(IList appIds, IList exeIds, DBManager dbManager)
        {
            if (appIds == null || appIds.Count == 0)
            {
                return;
            }

            IQueryBuilder queryBuilder = dbManager.QueryBuilder;


            IFromClause[] fromClause = new IFromClause[1]
            {
                queryBuilder.FromClause(ExecutableForApplication)
            };

            // Both IN lists must match, so a link to an application or executable outside the
            // exported groups is left out.
            IPredicate wherePredicate = PredicateUtils.CombinePredicates(queryBuilder,
                                                                         queryBuilder.BinaryPred(BinOperators.In, queryBuilder.ColumnName(ExecutableForApplicationColumns.applicationid.ToString()), queryBuilder.Set(appIds)),
                                                                         queryBuilder.BinaryPred(BinOperators.In, queryBuilder.ColumnName(ExecutableForApplicationColumns.executableid.ToString()), queryBuilder.Set(exeIds)),
                                                                         BinOperators.And);

            ISelect selectClause =
                queryBuilder.Select(queryBuilder.AllColumns, fromClause, wherePredicate, null, null);

            DataTable exeApp = dbManager.Select(selectClause);
            exeApp.TableName = ExecutableForApplication;
            // Fixed file name, so a second export to the same directory overwrites it.
            string exeAppPath = Path.Combine(dirPath_, String.Format("{0}.xml", ExecForAppPrefix));
            exeApp.WriteXml(exeAppPath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Maps each channel key to its group value for every rule whose related channel is an
        /// application group; repeated keys keep a single entry.
        /// </summary>
        private static IDictionary<object, string> GetAllApplicationGroupChannelIdsInPolicy_(InspectorPolicyBody policyBody, IPolicyDataSource dataSource)
        {
            IDictionary<object, string> channels = new Dictionary<object, string>();

            Channels relatedChannel;
            IEnumerable<DataSecurityRule> dataSecurityRules = GetAllPolicySecurityRules_(policyBody, dataSource);

            foreach (DataSecurityRule rule in dataSecurityRules)
            {
                // Rules tied to any other channel are skipped.
                relatedChannel = RulesUtils.GetRelatedChannel(rule);
                if (relatedChannel != Channels.ApplicationGroup)
                {
                    continue;
                }

                GetChannelIdFromDSR_(channels, rule);
            }

            return channels;
        }

        private static void GetChannelIdFromDSR_(IDictionary<object, string> channels, DataSecurityRule rule)
        {
            // Only the direct children of the rule's root predicate are searched.
            foreach (BasePredicate basePredicate in rule.Predicate.Children)
            {
                if (basePredicate.Type != PredicateTypes.Context)
                {
                    continue;
                }

                // The cast relies on the Type check above.
                ContextPredicate contextPredicate = (ContextPredicate)basePredicate;
                if (contextPredicate.ContextParameter == "Channel")
                {
                    // Only the first value of a Channel context predicate is taken. A second rule
                    // naming the same channel id reuses the existing entry.
                    channels[contextPredicate.Values[0].Id] = contextPredicate.Values[0].Value;
                }
            }

        }


        /// <summary>
        /// Builds rule objects from the items of the first definition whose name starts with the
        /// fixed security-rules prefix, fetching at most 65535 items in one call.
        /// </summary>
        private static IEnumerable<DataSecurityRule> GetAllPolicySecurityRules_(InspectorPolicyBody policyBody, IPolicyDataSource policyDataSource)
        {
            if (policyBody == null)
            {
                throw new ArgumentException("policy is not an Inspector Policy");
            }

            PolicyDefinition definition = null;
            // If several definition names share the prefix, the dictionary's key order decides
            // which one is used.
            foreach (string defName in policyBody.Definitions.Keys)
            {
                if (defName.StartsWith("$7-^$SecRules"))
                {
                    definition = policyBody.Definitions[defName];
                    break;
                }
            }

            bool wasLimitReached;
            uint missingItemsCount;
            IList<DefItem> defItems = policyDataSource.GetAllDefItems(definition.Id, 65535, 0, null, false, true, false, null, out wasLimitReached, out missingItemsCount);

            List<DataSecurityRule> dataSecurityRules = new List<DataSecurityRule>(defItems.Count);
            foreach (DefItem defItem in defItems)
            {
                // Each item is a reference, and the rule wraps the item that reference points to.
                DefItemRef defItemRef = new DefItemRef(defItem);
                dataSecurityRules.Add(new DataSecurityRule(defItemRef.TargetItem));
            }
            return dataSecurityRules;
        }
        #endregion

        #region Import Methods

        /// <summary>
        /// Reads an exported table with DTD processing prohibited and no resolver, so a file with a
        /// DTD raises an XmlException and no external resource is fetched.
        /// </summary>
        private static void ReadXmlSafely_(DataTable dataTable, string fileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                // The schema in the file supplies the columns and table name of the empty
                // DataTable.
                dataTable.ReadXml(reader);
            }
        }

        /// <summary>
        /// Inserts every row of every application file and returns a map from each exported pk to
        /// its new pk and the group numbers it joined.
        /// </summary>
        private IDictionary<int, KeyValuePair<int, IList<ulong>>> LoadAppInfoDataFromFile_(DirectoryInfo dirInfo, IDictionary<string, string> oldEntriesToNew, DBManager dbManager, PolicyDefinition groupPolicyDef)
        {
            IDictionary<int, KeyValuePair<int, IList<ulong>>> appIds = new Dictionary<int, KeyValuePair<int, IList<ulong>>>();

            FileInfo[] appInfoFiles = dirInfo.GetFiles(AppInfoChannelFilePrefix + "*");
            if (appInfoFiles.Length == 0)
            {
                return appIds;
            }

            foreach (FileInfo fileInfo in appInfoFiles)
            {
                // The group number comes from the file name, so all rows of one file join the same
                // group.
                ulong newId = GetNewGroupId_(oldEntriesToNew, AppInfoChannelFilePrefix, fileInfo.Name);

                DataTable dataTable = new DataTable();
                ReadXmlSafely_(dataTable, fileInfo.FullName);
                IQueryBuilder queryBuilder = dbManager.QueryBuilder;
                foreach (DataRow row in dataTable.Rows)
                {
                    InsertAppToDB_(dbManager, groupPolicyDef, appIds, newId, queryBuilder, row);
                }
            }

            return appIds;
        }

        /// <summary>
        /// Turns an export file name back into the group number assigned in this database.
        /// </summary>
        private ulong GetNewGroupId_(IDictionary<string, string> oldEntriesToNew, string prefix, string fileName)
        {
            // Skips the prefix plus the extra underscore and drops that underscore plus ".xml".
            // For example, AppInfoChannel__7.xml (21 chars, prefix 15) gives Substring(16, 21 - 15
            // - 5 = 1), which is "7". A suffix that is not an integer throws here.
            int oldId = int.Parse(fileName.Substring(prefix.Length + 1, (fileName.Length - prefix.Length) - 5));
            // The old key is wrapped as an entry of PackageGroupsDefinitionId so that its string
            // form matches the keys of the old-to-new map.
            DefinitionEntry oldPackageGroupIdEntry = new DefinitionEntry(PackageGroupsDefinitionId, oldId, 0);
            string newPackageGroupEntryStr;
            oldEntriesToNew.TryGetValue(oldPackageGroupIdEntry.ToString(), out newPackageGroupEntryStr);
            DefinitionEntry newPackageGroupEntry = new DefinitionEntry(newPackageGroupEntryStr);

            // The new entry's item id indexes the repository map; an id missing from the map
            // throws KeyNotFoundException and stops the import.
            return applicationRepositoryItems_[Convert.ToUInt64(newPackageGroupEntry.ItemId)];
        }

        /// <summary>
        /// Replaces any application with the same product name, inserts the exported row, records
        /// its key mapping, and makes sure a known-applications item exists for the product name.
        /// </summary>
        private void InsertAppToDB_(DBManager dbManager, PolicyDefinition groupPolicyDef, IDictionary<int, KeyValuePair<int, IList<ulong>>> appIds, ulong groupId, IQueryBuilder builder,
                                    DataRow row)
        {
            // Runs before the insert so that the product-name lookup afterwards finds only the new
            // row. It also removes the old row's links and Type 1 group rows, which the link and
            // group loaders rebuild from the files.
            TreatExistingApp_(dbManager, row);

            // pk and Hits are not copied, so the database assigns a new key.
            dbManager.Insert(builder.InsertFromValues(ApplicationInfoTableName,
                                  new IColumnName[]
                                      {
                                          builder.ColumnName(ApplicationInfoColumns.InstallerName.ToString()),
                                          builder.ColumnName(ApplicationInfoColumns.Type.ToString()),
                                          builder.ColumnName(ApplicationInfoColumns.ProductName.ToString()),
                                          builder.ColumnName(ApplicationInfoColumns.ProductCode.ToString()),
                                          builder.ColumnName(ApplicationInfoColumns.ProductVersion.ToString()),
                                          builder.ColumnName(ApplicationInfoColumns.Manufacturer.ToString()),
                                          builder.ColumnName(ApplicationInfoColumns.ContactInfo.ToString()),
                                          builder.ColumnName(ApplicationInfoColumns.Website.ToString())
                                      },
                                  new IExpression[]
                                      {
                                          builder.Value(row[ApplicationInfoColumns.InstallerName.ToString()]),
                                          builder.Value(row[ApplicationInfoColumns.Type.ToString()]),
                                          builder.Value(row[ApplicationInfoColumns.ProductName.ToString()]),
                                          builder.Value(row[ApplicationInfoColumns.ProductCode.ToString()]),
                                          builder.Value(row[ApplicationInfoColumns.ProductVersion.ToString()]),
                                          builder.Value(row[ApplicationInfoColumns.Manufacturer.ToString()]),
                                          builder.Value(row[ApplicationInfoColumns.ContactInfo.ToString()]),
                                          builder.Value(row[ApplicationInfoColumns.Website.ToString()])
                                      }));

            // Maps the exported primary key to the new database key and target groups. The new key
            // is found again by product name right after the insert, so it assumes product names
            // are unique in applicationinfo. If the same exported key appears in several group
            // files, the later key wins and the application keeps every one of those groups.
            MapExportedPk_(appIds, Convert.ToInt32(row[ApplicationInfoColumns.pk.ToString()]), GetPkFromAppTable_(row, dbManager), groupId);

            // The group number goes into the generated item as text.
            CreateKnownAppDefItemIfNeeded_(dbManager, groupPolicyDef, Convert.ToString(row[ApplicationInfoColumns.ProductName.ToString()]), groupId.ToString());
        }

        /// <summary>
        /// Maps an exported key to the new database key and adds the group to those it already
        /// has, so a program exported in several groups keeps them all under its latest key.
        /// </summary>
        private static void MapExportedPk_(IDictionary<int, KeyValuePair<int, IList<ulong>>> pkConversions, int exportedPk, int newPk, ulong groupId)
        {
            // The list is reused by reference, so the group is appended to it. For example,
            // exported pk 4 first mapped to (31, [6]) and then re-inserted as 32 in group 7
            // becomes (32, [6, 7]).
            IList<ulong> groupIds = pkConversions.ContainsKey(exportedPk) ? pkConversions[exportedPk].Value : new List<ulong>();
            groupIds.Add(groupId);
            pkConversions[exportedPk] = new KeyValuePair<int, IList<ulong>>(newPk, groupIds);
        }

        /// <summary>
        /// Same flow as LoadAppInfoDataFromFile_, but existing executables are matched by hash
        /// instead of product name.
        /// </summary>
        private IDictionary<int, KeyValuePair<int, IList<ulong>>> LoadExeInfoDataFromFile_(DirectoryInfo dirInfo, IDictionary<string, string> oldEntriesToNew, DBManager dbManager, PolicyDefinition groupPolicyDef)
        {
            IDictionary<int, KeyValuePair<int, IList<ulong>>> exeIds = new Dictionary<int, KeyValuePair<int, IList<ulong>>>();

            FileInfo[] exeInfoFiles = dirInfo.GetFiles(ExeInfoChannelFilePrefix + "*");
            if (exeInfoFiles.Length <= 0)
            {
                return exeIds;
            }

            foreach (FileInfo fileInfo in exeInfoFiles)
            {
                ulong newId = GetNewGroupId_(oldEntriesToNew, ExeInfoChannelFilePrefix, fileInfo.Name);

                DataTable dataTable = new DataTable();
                ReadXmlSafely_(dataTable, fileInfo.FullName);
                IQueryBuilder queryBuilder = dbManager.QueryBuilder;
                foreach (DataRow row in dataTable.Rows)
                {
                    InsertExeToDB_(dbManager, groupPolicyDef, exeIds, newId, queryBuilder, row);
                }
            }

            return exeIds;
        }

        /// <summary>
        /// Replaces an executable with the same hash, inserts the row, and maps its key. It then
        /// adds known-applications items for the hash and, when all three fields are present, for
        /// the description and signer.
        /// </summary>
        private void InsertExeToDB_(DBManager dbManager, PolicyDefinition groupPolicyDef, IDictionary<int, KeyValuePair<int, IList<ulong>>> exeIds, ulong groupId, IQueryBuilder builder,
                                    DataRow row)
        {
            // Runs before the insert so that the hash lookup afterwards returns the new row; the
            // old row's links and Type 0 group rows are removed and rebuilt later.
            TreatExistingExe_(dbManager, row);

            dbManager.Insert(builder.InsertFromValues(ExecutableInfoTableName,
                                  new IColumnName[]
                                      {
                                          builder.ColumnName(ExecutableInfoColumns.Name.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.Size.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.CompanyName.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.ProductVersion.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.FileDescription.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.InternalName.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.OriginalName.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.Hash.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.IssuedTo.ToString()),
                                          builder.ColumnName(ExecutableInfoColumns.IssuedBy.ToString()),
                                      },
                                  new IExpression[]
                                      {
                                          builder.Value(row[ExecutableInfoColumns.Name.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.Size.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.CompanyName.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.ProductVersion.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.FileDescription.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.InternalName.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.OriginalName.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.Hash.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.IssuedTo.ToString()]),
                                          builder.Value(row[ExecutableInfoColumns.IssuedBy.ToString()]),
                                      }));

            // The new key is re-read by hash after the insert, and the link and group loaders use
            // this map to translate exported keys. An executable exported in several groups keeps
            // every one of them.
            MapExportedPk_(exeIds, Convert.ToInt32(row[ExecutableInfoColumns.pk.ToString()]), GetPkFromExeTable_(row, dbManager), groupId);

            // For executables, the hash is the value checked and generated.
            CreateKnownAppDefItemIfNeeded_(dbManager, groupPolicyDef, Convert.ToString(row[ExecutableInfoColumns.Hash.ToString()]), groupId.ToString());

            // A DBNull field passes these checks and becomes an empty string below, where the
            // IsNullOrEmpty test catches it.
            if ((row[ExecutableInfoColumns.FileDescription.ToString()] != null) &&
                (row[ExecutableInfoColumns.IssuedBy.ToString()] != null) &&
                (row[ExecutableInfoColumns.IssuedTo.ToString()] != null))
            {
                string fileDescription = Convert.ToString(row[ExecutableInfoColumns.FileDescription.ToString()]);
                string issuedBy = Convert.ToString(row[ExecutableInfoColumns.IssuedBy.ToString()]);
                string issuedTo = Convert.ToString(row[ExecutableInfoColumns.IssuedTo.ToString()]);
                // Returning here skips only the descriptive item; the row is already inserted and
                // mapped.
                if (String.IsNullOrEmpty(fileDescription) || String.IsNullOrEmpty(issuedBy) || String.IsNullOrEmpty(issuedTo))
                {
                    return;
                }

                // For example, description Setup, issuer CA and subject Vendor give "FileDesc
                // Setup IssuedBy CA IssuedTo Vendor".
                string value = String.Format("FileDesc {0} IssuedBy {1} IssuedTo {2}", fileDescription, issuedBy, issuedTo);

                CreateKnownAppDefItemIfNeeded_(dbManager, groupPolicyDef, value, groupId.ToString());
            }
        }

        // this method will make sure all needed def items will be created in the known applications definition
        private void CreateKnownAppDefItemIfNeeded_(DBManager dbManager, PolicyDefinition groupDef, string value, string groupId)
        {
            uint wasLimitReached;
            // Looks the value up in the known-applications definition through the database;
            // groupDef is committed only once, at the end of DoImport_.
            IList<object> existItems = dataSource_.CheckValueExistsInDef(dbManager, KnownApplicationsDefinitionId, value, CompareModes.Equals, out wasLimitReached);

            if (existItems == null || existItems.Count == 0)
            {
                // Adds the item to groupDef with the group number as text and an empty third
                // value.
                groupDef.GenerateDefItem(value, groupId, String.Empty);
            }
        }


        /// <summary>
        /// Deletes the executable that already has this row's hash, together with its link rows and
        /// Type 0 group rows; with no match the database is left unchanged.
        /// </summary>
        private static void TreatExistingExe_(DBManager dbManager, DataRow row)
        {
            IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            int pk = GetPkFromExeTable_(row, dbManager);
            if (pk <= EmptyRow)
            {
                return;
            }

            // Any failure is caught: the deletes after the failing one don't run, and the import
            // carries on.
            try
            {
                IBinaryPred binPred = queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ExecutableInfoColumns.pk.ToString()), queryBuilder.Value(pk));
                dbManager.Delete(queryBuilder.DeleteWhere(ExecutableInfoTableName, binPred));

                binPred = queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ExecutableForApplicationColumns.executableid.ToString()), queryBuilder.Value(pk));
                dbManager.Delete(queryBuilder.DeleteWhere(ExecutableForApplication, binPred));

                IPredicate wherePredicate = PredicateUtils.CombinePredicates(queryBuilder,
                                                                queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ApplicationGroupsColumns.Type.ToString()), queryBuilder.Value(0)),
                                                                queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ApplicationGroupsColumns.Id.ToString()), queryBuilder.Value(pk)),
                                                                BinOperators.And);

                // The Type 0 condition keeps application group rows that share the same Id.
                dbManager.Delete(queryBuilder.DeleteWhere(ApplicationGroupsTableName, wherePredicate));
            }
            catch (Exception)
            {
                // ignored
            }

        }

        /// <summary>
        /// Deletes the application that already has this row's product name, together with its link
        /// rows and Type 1 group rows; with no match nothing is deleted.
        /// </summary>
        private static void TreatExistingApp_(DBManager dbManager, DataRow row)
        {
            IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            int pk = GetPkFromAppTable_(row, dbManager);
            if (pk <= EmptyRow)
            {
                return;
            }

            // Failures are caught: the deletes after the failing one are skipped, and the import
            // continues.
            try
            {
                IBinaryPred binPred = queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ApplicationInfoColumns.pk.ToString()), queryBuilder.Value(pk));
                dbManager.Delete(queryBuilder.DeleteWhere(ApplicationInfoTableName, binPred));

                binPred = queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ExecutableForApplicationColumns.applicationid.ToString()), queryBuilder.Value(pk));
                dbManager.Delete(queryBuilder.DeleteWhere(ExecutableForApplication, binPred));

                IPredicate wherePredicate = PredicateUtils.CombinePredicates(queryBuilder,
                                                                queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ApplicationGroupsColumns.Type.ToString()), queryBuilder.Value(1)),
                                                                queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ApplicationGroupsColumns.Id.ToString()), queryBuilder.Value(pk)),
                                                                BinOperators.And);

                // The Type 1 condition limits the delete to group rows that point at applications.
                dbManager.Delete(queryBuilder.DeleteWhere(ApplicationGroupsTableName, wherePredicate));
            }
            catch (Exception)
            {
                // ignored
            }

        }

        /// <summary>
        /// Finds an executableinfo key by hash. With several matches the first returned row is
        /// used, and with none it returns EmptyRow.
        /// </summary>
        private static int GetPkFromExeTable_(DataRow row, DBManager dbManager)
        {
            IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            ISelect row_Check =
                queryBuilder.Select(new IColumnName[] { queryBuilder.ColumnName(ExecutableInfoColumns.pk.ToString()) },
                    new IFromClause[] { queryBuilder.FromClause(ExecutableInfoTableName) },
                    queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ExecutableInfoColumns.Hash.ToString()), queryBuilder.Value(row[ExecutableInfoColumns.Hash.ToString()].ToString())), null, null);

            using (DataTable dataTable = dbManager.Select(row_Check))
            {
                return dataTable.Rows.Count <= 0 ? EmptyRow : Convert.ToInt32(dataTable.Rows[0][ExecutableInfoColumns.pk.ToString()]);
            }
        }

        /// <summary>
        /// Finds an applicationinfo key by product name, with the first returned row winning and
        /// EmptyRow meaning no match; it is used both before and right after each insert.
        /// </summary>
        private static int GetPkFromAppTable_(DataRow row, DBManager dbManager)
        {
            IQueryBuilder queryBuilder = dbManager.QueryBuilder;

            IBinaryPred equalsPredicate = queryBuilder.BinaryPred(BinOperators.Eq, queryBuilder.ColumnName(ApplicationInfoColumns.ProductName.ToString()),
                                                                    queryBuilder.Value(row[ApplicationInfoColumns.ProductName.ToString()].ToString()));

            ISelect selectStatement =
                queryBuilder.Select(new IColumnName[] { queryBuilder.ColumnName(ApplicationInfoColumns.pk.ToString()) },
                    new IFromClause[] { queryBuilder.FromClause(ApplicationInfoTableName) },
                    equalsPredicate, null, null);

            DataTable current = dbManager.Select(selectStatement);

            return current.Rows.Count > 0 ? Convert.ToInt32(current.Rows[0][ApplicationInfoColumns.pk.ToString()]) : EmptyRow;
        }


        /// <summary>
        /// Recreates link rows from ExecForApp.xml, translating both ends to their new keys.
        /// </summary>
        private static void LoadExecToAppDataFromFile_(DirectoryInfo dirInfo, DBManager dbManager, IDictionary<int, KeyValuePair<int, IList<ulong>>> appPkConversions, IDictionary<int, KeyValuePair<int, IList<ulong>>> exePkConversions)
        {
            FileInfo[] execToAppInfoFiles = dirInfo.GetFiles(ExecForAppPrefix + ".xml");
            // With no link file, the applications and executables stay unlinked.
            if (execToAppInfoFiles.Length == 0)
            {
                return;
            }

            DataTable dataTable = new DataTable();
            ReadXmlSafely_(dataTable, execToAppInfoFiles[0].FullName);

            IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            foreach (DataRow row in dataTable.Rows)
            {
                // A failure on one row is caught and skipped, so the remaining links are still
                // loaded.
                try
                {
                    // A link is skipped when either end was not imported, for example when its
                    // executable belonged to no exported group.
                    if (!appPkConversions.ContainsKey(Convert.ToInt32(row[ExecutableForApplicationColumns.applicationid.ToString()])) ||
                        !exePkConversions.ContainsKey(Convert.ToInt32(row[ExecutableForApplicationColumns.executableid.ToString()])))
                    {
                        continue;
                    }

                    // The Key of each mapping is the new database pk.
                    dbManager.Insert(queryBuilder.InsertFromValues(ExecutableForApplication,
                                 new IColumnName[]
                                      {
                                          queryBuilder.ColumnName(ExecutableForApplicationColumns.applicationid.ToString()),
                                          queryBuilder.ColumnName(ExecutableForApplicationColumns.executableid.ToString()),
                                      },
                                 new IExpression[]
                                      {
                                          queryBuilder.Value(appPkConversions[Convert.ToInt32(row[ExecutableForApplicationColumns.applicationid.ToString()])].Key),
                                          queryBuilder.Value(exePkConversions[Convert.ToInt32(row[ExecutableForApplicationColumns.executableid.ToString()])].Key),
                                      }));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Clears and rewrites the ApplicationGroups rows of every group number touched by this
        /// import.
        /// </summary>
        private static void LoadApplicationGroupsData_(DBManager dbManager, IDictionary<int, KeyValuePair<int, IList<ulong>>> appPkConversions, IDictionary<int, KeyValuePair<int, IList<ulong>>> exePkConversions)
        {
            // Deleting first means that rows of these groups not present in the import are
            // dropped, and imported rows are not doubled.
            RemoveExistingGroups_(dbManager, appPkConversions, exePkConversions);

            LoadToAppGroups_(dbManager, appPkConversions, ProgramType.Application);
            LoadToAppGroups_(dbManager, exePkConversions, ProgramType.Executable);
        }

        private static void RemoveExistingGroups_(DBManager dbManager, IDictionary<int, KeyValuePair<int, IList<ulong>>> appPkConversions, IDictionary<int, KeyValuePair<int, IList<ulong>>> exePkConversions)
        {
            IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            // Used as a set so that each group is deleted once; for example, group lists [6, 7]
            // and [7] give deletes for 6 and 7.
            IDictionary<ulong, bool> groupsLoaded = new Dictionary<ulong, bool>();

            foreach (var group in appPkConversions.Values)
            {
                foreach (ulong groupId in group.Value)
                {
                    groupsLoaded[groupId] = true;
                }
            }

            foreach (var group in exePkConversions.Values)
            {
                foreach (ulong groupId in group.Value)
                {
                    groupsLoaded[groupId] = true;
                }
            }

            foreach (var groupId in groupsLoaded.Keys)
            {
                try
                {
                    // A failed delete is ignored, and loading goes on with the next group.
                    dbManager.Delete(queryBuilder.DeleteWhere(ApplicationGroupsTableName, PredicateUtils.CreateEqualsPredicate(queryBuilder, ApplicationGroupsColumns.GroupId.ToString(), groupId)));
                }
                catch (Exception)
                {
                    // ignored
                }

            }
        }

        /// <summary>
        /// One ApplicationGroups row is written for each group of each mapped program, using the
        /// new key. The type column holds the ProgramType value; the export queries read type 1 as
        /// applications and 0 as executables.
        /// </summary>
        private static void LoadToAppGroups_(DBManager dbManager, IDictionary<int, KeyValuePair<int, IList<ulong>>> pkConversions, ProgramType programType)
        {
            IQueryBuilder queryBuilder = dbManager.QueryBuilder;
            // Only the latest key of each mapping is written, once for each group in its list.
            foreach (KeyValuePair<int, IList<ulong>> pair in pkConversions.Values)
            {
                foreach (ulong groupId in pair.Value)
                {
                    dbManager.Insert(queryBuilder.InsertFromValues(ApplicationGroupsTableName,
                                     new IColumnName[]
                                          {
                                              queryBuilder.ColumnName(ApplicationGroupsColumns.GroupId.ToString()),
                                              queryBuilder.ColumnName(ApplicationGroupsColumns.Type.ToString()),
                                              queryBuilder.ColumnName(ApplicationGroupsColumns.Id.ToString())
                                          },
                                     new IExpression[]
                                          {
                                              queryBuilder.Value(groupId),
                                              queryBuilder.Value((int)programType),
                                              queryBuilder.Value(pair.Key)
                                          }));
                }
            }
        }
        
        /// <summary>
        /// Loads all ApplicationGroupsRepository items in pages of 1000, then records each item's
        /// group number and the highest number in use.
        /// </summary>
        private void SetMaxValue_(DBManager dbManager)
        {
            List<DefItem> itemIdVal = new List<DefItem>();
            bool wasLimitReached = true;
            uint iteration = 0;
            // wasLimitReached starts true to enter the loop, and each call asks for the next page
            // until a page comes back not limited.
            while (wasLimitReached)
            {
                uint missingItemsCount;
                itemIdVal.AddRange(dataSource_.GetAllDefItems(dbManager, ReservedDefinitions.ApplicationGroupsRepository, 1000, iteration++, null, true, true, false, null, out wasLimitReached, out missingItemsCount));
            }
            // Starts at 1, so numbers handed out later are at least 2.
            maxRepositoryValue_ = 1;
            applicationRepositoryItems_.Clear();
            foreach (DefItem defItem in itemIdVal)
            {
                // Add throws on a repeated id, and every value must be numeric for both
                // conversions.
                applicationRepositoryItems_.Add(Convert.ToUInt64(defItem.Id), Convert.ToUInt64(defItem.Value));
                // For example, items valued 3 and 5 plus one matching KnownApplications give a
                // maximum of 5, even if that last value is larger; that item is still mapped.
                if ((Convert.ToInt32(defItem.Value) > maxRepositoryValue_) &&
                    (!DlpPolicyUtils.CompareIds(defItem.Value, ReservedDefinitions.KnownApplications)))
                {
                    maxRepositoryValue_ = Convert.ToInt32(defItem.Value);
                }
            }
        }
        
        /// <summary>
        /// The order of steps matters: group numbers must exist before the files are read, and the
        /// key maps must exist before links and groups are loaded.
        /// </summary>
        private void DoImport_(IDictionary<string, string> oldEntriesToNew, DBManager dbManager)
        {
            // Must precede file loading, because GetNewGroupId_ reads the repository entries this
            // step adds.
            ConvertApplicationGroupsDefs_(oldEntriesToNew, dbManager);

            DirectoryInfo dirInfo = new DirectoryInfo(dirPath_);
            // Collects the known-applications items generated while rows are loaded.
            PolicyDefinition groupPolicyDef = dataSource_.FetchPolicyDefinition_(dbManager, KnownApplicationsDefinitionId, null);
            IDictionary<int, KeyValuePair<int, IList<ulong>>> appPkConversions = LoadAppInfoDataFromFile_(dirInfo, oldEntriesToNew, dbManager, groupPolicyDef);
            IDictionary<int, KeyValuePair<int, IList<ulong>>> exePkConversions = LoadExeInfoDataFromFile_(dirInfo, oldEntriesToNew, dbManager, groupPolicyDef);
            // Needs both key maps, so it runs after both loaders.
            LoadExecToAppDataFromFile_(dirInfo, dbManager, appPkConversions, exePkConversions);
            LoadApplicationGroupsData_(dbManager, appPkConversions, exePkConversions);
            // Saves all known-applications items generated above in a single commit.
            dataSource_.CommitDef_(groupPolicyDef, true, true, dbManager, true);
        }

        /// <summary>
        /// Gives each imported repository item a group number: new ids get the next number past the
        /// maximum, ids already known get their recorded number back, and known-applications items
        /// are left alone.
        /// </summary>
        private void ConvertApplicationGroupsDefs_(IDictionary<string, string> oldEntriesToNew, DBManager dbManager)
        {
            IList<object> oldGroups = new List<object>();
            // Only the map's values, the new entries, are examined.
            foreach (string entryStr in oldEntriesToNew.Values)
            {
                DefinitionEntry defEntry = new DefinitionEntry(entryStr);
                if (DlpPolicyUtils.CompareIds(defEntry.DefId, ReservedDefinitions.ApplicationGroupsRepository))
                {
                    oldGroups.Add(defEntry.ItemId);
                }
            }

            if (oldGroups.Count == 0)
            {
                return;
            }

            // Fetches those items so that their values can be rewritten.
            IList<DefItem> defItems = dataSource_.GetDefItems(dbManager, ReservedDefinitions.ApplicationGroupsRepository,
                                                                oldGroups, null, true, false, false);
            if (defItems.Count == 0)
            {
                return;
            }

            ulong id;
            // The first item's definition is the one committed for all of them.
            PolicyDefinition definition = defItems[0].Definition;
            bool wasChanged = false;
            foreach (DefItem defItem in defItems)
            {
                id = Convert.ToUInt64(defItem.Id);
                // String comparison against the decimal form of KnownApplicationsDefinitionId.
                if (defItem.Value == KnownApplicationsDefinitionId.ToString())
                {
                    continue;
                }
                if (!applicationRepositoryItems_.ContainsKey(id))
                {
                    // For example, with a maximum of 5 a new item gets 6 and the next gets 7; each
                    // is added to the map so that GetNewGroupId_ finds it.
                    defItem.Value = (++maxRepositoryValue_).ToString();
                    applicationRepositoryItems_.Add(id, Convert.ToUInt64(defItem.Value));
                    wasChanged = true;
                }
                else
                {
                    // A known id keeps its recorded number even when the imported value differs;
                    // for example, recorded 5 and imported 9 becomes 5 again.
                    if (applicationRepositoryItems_.ContainsKey(id) && (applicationRepositoryItems_[id] != Convert.ToUInt64(defItem.Value)))
                    {
                        defItem.Value = applicationRepositoryItems_[id].ToString();
                        wasChanged = true;
                    }
                }
            }

            // The definition is committed only when at least one value changed.
            if (wasChanged)
            {
                dataSource_.CommitDef(dbManager, definition, true, true);
            }
        }
        #endregion
        #endregion
    }
}
