/*
 * Converts stored DLP policies and their definition items to the current format, working against a
 * policy data source and an open database manager. UpgradePolicy first checks the metadata root,
 * the policy version and each feature body's version attribute to see whether anything is stale.
 * If so, UpgradePolicy_ turns a legacy protectorPolicy document into a protector policy plus
 * separate settings and encryptor policies, runs per-feature step upgrades in ascending version
 * order, and commits the result. Most steps end with SetBody stamping their target version.
 * Helpers read definition items in pages of 1000, prefer pending edits from a body's
 * ModificationsDescriptor over stored copies, and rebuild that descriptor.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;
using System.DirectoryServices;
using Caltavex.Common.Messaging;
using Caltavex.Common.Agent.Interfaces;
using LinkType = Caltavex.Common.Device.Wifi.LinkType;
using Caltavex.Utils.Config;
using System.Reflection;
using DlpPolicy = Caltavex.Common.Policy.DlpPolicy;
using BasePolicyBody = Caltavex.Common.Policy.BasePolicyBody;
using LegacyUIPolicyFormatter = Caltavex.Common.Policy.LegacyUIPolicyFormatter;


namespace Caltavex
{
    /// <summary>
    /// Stateless apart from the tracer and the date format built once in the static constructor, so
    /// every method's result depends only on its arguments and on what the data source returns.
    /// </summary>
    public static class PolicyUpgradeUtils
    {
        #region Constants

        /// <summary>
        /// Name pattern for feature policies split out of a legacy policy when no id is supplied: a
        /// policy named "Sales" whose feature prefix cleans to F becomes "Sales - F" in
        /// CreateDlpPolicyFromXml_.
        /// </summary>
        private const string POLICY_NAME_FORMAT = "{0} - {1}";
        /// <summary>
        /// Used by GetUnusedPolicyName_ to de-duplicate names: if "Sales" is taken the candidates
        /// tried are "Sales (1)", then "Sales (2)", and so on, each built from the original name
        /// rather than the previous candidate.
        /// </summary>
        private const string POLICY_NAME_FORMAT_COUNTER = "{0} ({1})";
        /// <summary>
        /// Legacy built-in file group name whose read and write settings are moved onto
        /// RawBuiltinFileTypeGroups.CAD by UpgradeBuiltInFileTypeGroup_, after which the legacy
        /// group is removed.
        /// </summary>
        private const string LEGACY_CAD_FILETYPE = "AutoCAD";
        /// <summary>
        /// Captures the digits of a version attribute inside a predicate item's Value; for a value
        /// containing version="3", group 1 is "3". A value without the attribute reads as version 0
        /// in GetPredicateVersion_.
        /// </summary>
        private const string VERSION_PATTERN = @"version=""(\d+)""";
        /// <summary>
        /// Writes the version attribute back in the same shape the pattern reads, so a value
        /// rewritten by SetPredicateVersion_ is matched again on the next check.
        /// </summary>
        private const string VERSION_FORMAT = "version=\"{0}\"";
        /// <summary>
        /// Replacement text for a legacy numeric context parameter; the number is swapped for the
        /// name that ContextParameters_344 gives it.
        /// </summary>
        private const string LEGACY_CONTEXT_PARAM_FORMAT = "param=\"{0}\"";
        /// <summary>
        /// Matches a numeric param attribute such as param="12"; group 1 is "12". Non-numeric
        /// parameters do not match, which is how already-converted predicates are recognised as
        /// having no legacy parameter.
        /// </summary>
        private const string LEGACY_CONTEXT_PARAM_PATTERN = @"param=""(\d+)""";
        /// <summary>
        /// Manifest resource name of the embedded default global settings policy;
        /// GetNewGlobalSettingsPolicy_ loads it to supply default values copied into upgraded
        /// settings bodies.
        /// </summary>
        private const string GLOBAL_SETTINGS_POLICY =
            "Caltavex.Common.Policy.(Built-in) Global Policy Settings.xml";

        #endregion

        #region Fields

        /// <summary>
        /// Every public upgrade entry point logs through this tracer, including each step
        /// UpgradePolicy_ runs, so the trace shows which version steps were applied to a given
        /// policy id.
        /// </summary>
        private static readonly Caltavex.Utils.Trace.Tracer TRACER = Caltavex.Utils.Trace.TracerFactory.GetTracer(typeof(PolicyUpgradeUtils));
        /// <summary>
        /// Format provider used only when UpgradeVer1PolicyXml_ turns the legacy lastSaved tick
        /// count into text; it is assigned once in the static constructor and never changed
        /// afterwards.
        /// </summary>
        private static readonly System.Globalization.DateTimeFormatInfo DATE_TIME_FORMAT;
        #endregion

        #region Constructor

        /// <summary>
        /// Runs once before first use of the class, so the shared format object is fully configured
        /// before any upgrade thread reads it.
        /// </summary>
        static PolicyUpgradeUtils()
        {
            // A DateTimeFormatInfo created with the parameterless constructor is
            // culture-independent, so the text written for lastSaved does not vary with the
            // server's regional settings.
            DATE_TIME_FORMAT = new System.Globalization.DateTimeFormatInfo();
            // The slash in this pattern is the date separator placeholder; with the
            // culture-independent format that separator is "/", giving year/month/day text.
            DATE_TIME_FORMAT.ShortDatePattern = @"yyyy/MM/dd";
            DATE_TIME_FORMAT.ShortTimePattern = "HH:mm:ss";
        }

        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Upgrades the specified policy.
        /// </summary>
        /// <param name="id">
        /// An identifier of the policy. It can be any type of serializable object.
        /// </param>
        /// <param name="metadata">
        /// The metadata of the policy to upgrade.
        /// </param>
        /// <param name="body">The body of the policy to upgrade</param>
        /// <param name="builtIn">Whether the policy is built-in or not.</param>
        /// <param name="policyAssociations">
        /// The associations of the policy.
        /// </param>
        /// <param name="dbManager">
        /// Instance of open Data Base Manager.
        /// </param>
        /// <param name="policyDataSource">
        /// The data source used to manipulate the policy. It could be either a DB or a file.
        /// </param>
        /// <returns>
        /// The upgraded policy.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// id == null<br/>
        /// -or-<br/>
        /// policyAssociations == null<br/>
        /// -or-<br/>
        /// dbManager == null<br/>
        /// -or-<br/>
        /// policyDataSource == null
        /// </exception>
        /// <exception cref="ArgumentException">
        /// metadata == null or empty<br/>
        /// -or-<br/>
        /// body == null or empty
        /// </exception>
        public static Caltavex.Common.Policy.DlpPolicy UpgradePolicy(object id, string metadata, string body, bool builtIn, ICollection<Caltavex.Common.Policy.EntityDescriptor> policyAssociations, Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            // Guards run before any XML is parsed or the database is touched, so a null id, data
            // source, manager or association collection fails with ArgumentNullException, and null
            // or empty metadata or body fails with ArgumentException.
            Utils.ArgumentGuard.NotNull(id);
            Utils.ArgumentGuard.NotNullOrEmpty(metadata);
            Utils.ArgumentGuard.NotNullOrEmpty(body);
            Utils.ArgumentGuard.NotNull(dbManager);
            Utils.ArgumentGuard.NotNull(policyDataSource);
            Utils.ArgumentGuard.NotNull(policyAssociations);

            // IsUpgradeRequired_ parses the metadata and returns true for any legacy document, for
            // a policy version different from DlpPolicy.Version, or for any feature body whose
            // version attribute is missing or below that feature's current version.
            if (IsUpgradeRequired_(metadata, body))
            {
                TRACER.Info(@"Upgrade is required on policy ID {0}", id);
                // The upgrade path commits the upgraded policy (and any policies split from a
                // legacy one) through policyDataSource itself, so the returned object is the
                // committed copy.
                return UpgradePolicy_(id, metadata, body, builtIn, policyAssociations,
                    dbManager, policyDataSource);
            }

            // Up-to-date path: the policy is only built in memory from the stored metadata and
            // bodies; nothing is written to the data source here.
            Common.Policy.DlpPolicy policy =
                Common.Policy.DlpPolicy.CreatePolicy(metadata, id, builtIn);
            policy.BodiesString = body;
            // Associations are attached to the in-memory policy in both paths, but on this path
            // persisting them is left to the caller.
            AddAssociationsToPolicy_(policy, policyAssociations);
            return policy;
        }

        /// <summary>
        /// Upgrades the legacy (SP1) Global policy settings policy to version SP2.
        /// </summary>
        /// <param name="metadata">
        /// The metadata of the legacy Global policy settings policy to upgrade.
        /// </param>
        /// <param name="body">
        /// The body of the legacy Global policy settings policy to upgrade
        /// </param>
        /// <param name="policyDataSource">
        /// The data source used to save the upgraded global settings policy.
        /// </param>
        /// <param name="globalPolicyName">
        /// The newly created global settings policy name.
        /// </param>
        /// <exception cref="ArgumentException">
        /// <paramref name="metadata"/> is null or empty string - or - is not of legacy policy of
        /// version 4<br/>
        /// <paramref name="body"/> is null or empty string
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="policyDataSource"/> == null
        /// </exception>
        public static void UpgradeLegacyGlobalSettingsPolicyToSP1(string metadata, string body,
            IPolicyDataSource policyDataSource, string globalPolicyName)
        {
            // Validation happens before any parsing, so a null or empty metadata or body string
            // fails fast with ArgumentException and a null data source with ArgumentNullException;
            // globalPolicyName is not checked.
            Utils.ArgumentGuard.NotNullOrEmpty(metadata);
            Utils.ArgumentGuard.NotNullOrEmpty(body);
            Utils.ArgumentGuard.NotNull(policyDataSource);

            int version;
            // IsLegacyPolicyMetadata_ returns false for metadata that is not well-formed XML or
            // whose root is not protectorPolicy; both cases get the same ArgumentException as a
            // wrong version.
            if (!IsLegacyPolicyMetadata_(metadata, out version))
            {
                throw new ArgumentException(
                    "the policy metadata is not of a legacy policy Version 4",
                    @"metadata");
            }
            // Only version 4 legacy documents are accepted; a protectorPolicy root with
            // version="3", or with no version attribute (read as 1), is rejected.
            if (version != 4)
            {
                throw new ArgumentException(
                    "the policy metadata is not of a legacy policy Version 4",
                    @"metadata");
            }

            // Clearing XmlResolver stops LoadXml from fetching external DTDs or entities
            // referenced by the stored metadata; the same pattern is repeated wherever this class
            // parses stored XML.
            XmlDocument policyXmlDocument = new XmlDocument();
            policyXmlDocument.XmlResolver = null;
            policyXmlDocument.LoadXml(metadata);

            // The legacy body is converted into a configuration-based settings body; the metadata
            // is used only to carry the policy's attributes into the new policy.
            Common.Policy.Inspector.SettingsPolicyBody settingsBody =
                LegacyGlobalPolicyBodyToConfig_(body);

            // Because a non-null reserved id is passed, CreateDlpPolicy_ builds the policy with
            // that id and keeps the metadata's name instead of appending the feature suffix; the
            // body starts at version 1.
            Common.Policy.DlpPolicy upgradedSettingsPolicy = CreateDlpPolicy_(
                policyXmlDocument.DocumentElement, @"$$$settings", 1, settingsBody.ToString(),
                true,
                Common.Policy.ReservedPolicyIds.ReservedIds.GlobalSettingsPolicy);

            // The caller-supplied name replaces whatever name came from the legacy metadata.
            upgradedSettingsPolicy.Name = globalPolicyName;
            upgradedSettingsPolicy.PolicyVisibility = false;
            upgradedSettingsPolicy.UseGlobalPolicyVisibility = false;
            upgradedSettingsPolicy.Options = Common.Policy.PolicyOptions.ApplyToMachine;
            // The policy is created under the reserved global settings id, so later upgrades
            // recognise it through CompareIds against GlobalSettingsPolicy.
            policyDataSource.CreatePolicy(upgradedSettingsPolicy, false,
                Common.Policy.ReservedPolicyIds.ReservedIds.GlobalSettingsPolicy);
        }

        /// <summary>
        /// Rewrites the unknown plug-and-play device action in every policy's protector body, then
        /// stores all policies in one commit. Each policy must carry a $$$protector body of type
        /// ProtectorPolicyBody; another body type makes the cast throw InvalidCastException. An
        /// exception part-way through the loop leaves already-modified policies uncommitted by this
        /// method.
        /// </summary>
        public static void SetUnclassifiedDevicesSecurityAction(
            DBPolicyDataSource policyDataSource, Common.Policy.DlpPolicy[] policies,
            Common.Policy.SecurityActions securityAction)
        {
            Utils.ArgumentGuard.NotNull(policyDataSource);
            Utils.ArgumentGuard.NotNull(policies);

            foreach (Common.Policy.DlpPolicy policy in policies)
            {
                Common.Policy.Inspector.ProtectorPolicyBody oldProtectorPolicyBody =
                    (Common.Policy.Inspector.ProtectorPolicyBody) policy.GetBody(
                                                                      @"$$$protector");
                // The formatter parses the legacy-format text of the body; only the unknown PnP
                // device action is changed before it is serialised back.
                Common.Policy.SecurityPolicyFormatter policyFormatter =
                    new Common.Policy.SecurityPolicyFormatter(
                        oldProtectorPolicyBody.GetLegacyBody());
                policyFormatter.SetSecurityOfUnknownPnpDevices(securityAction);

                // Definitions and inline definitions are carried over from the old body so the
                // rebuilt body keeps every definition reference.
                Common.Policy.Inspector.ProtectorPolicyBody newProtectorPolicyBody =
                    new Common.Policy.Inspector.ProtectorPolicyBody(policyFormatter.ToString(),
                        oldProtectorPolicyBody.Definitions,
                        oldProtectorPolicyBody.InlineDefinitions);
                // The body is stamped with ProtectorPolicyBody.Version, the current protector
                // version, so an up-to-date protector body is not flagged by IsUpgradeRequired_
                // afterwards.
                policy.SetBody(@"$$$protector", newProtectorPolicyBody,
                    Common.Policy.Inspector.ProtectorPolicyBody.Version);
            }

            // One commit after the loop, so the data source receives all modified policies
            // together rather than one write per policy.
            policyDataSource.CommitPolicies(policies, false, true);
        }

        /// <summary>
        /// Adjusts a context predicate according to the current version if required.
        /// </summary>
        /// <param name="predItem">
        /// The definitions item containing the predicate.
        /// </param>
        /// <returns>
        /// True if item was modified, False otherwise.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Invalid predicate info.
        /// </exception>
        public static bool UpgradeContextPredicate(Common.Policy.Inspector.DefItem predItem)
        {
            // With ContextPredicates passed as the definition id, IsUpgradeRequired_ reduces to
            // "the predicate's version differs from ContextPredicate.Version"; equal versions
            // return false without parsing anything else.
            if (!IsUpgradeRequired_(predItem,
                Common.Policy.Inspector.ReservedDefinitions.ContextPredicates))
            {
                return false;
            }

            // Stays false when the version differs but is non-zero: only unversioned (version 0)
            // predicates are rewritten here.
            bool isModified = false;
            // Version 0 means the Value has no version attribute (or version="0"); such predicates
            // still carry a numeric context parameter.
            if (0 == GetPredicateVersion_(predItem))
            {
                Regex reg = new Regex(LEGACY_CONTEXT_PARAM_PATTERN);
                Match match = reg.Match(predItem.Value);
                // A version-0 predicate without a numeric param attribute cannot be converted, so
                // it is rejected with ArgumentException instead of being stamped with a version.
                if (!match.Success)
                {
                    throw new ArgumentException(
                        "invalid context predicate - no context parameter");
                }
                // Regex.Replace with a MatchEvaluator rewrites every numeric param attribute in
                // the value, each through ReplaceLegacyContextParameter_.
                string replacmentString =
                    reg.Replace(predItem.Value, ReplaceLegacyContextParameter_);
                predItem.Value = replacmentString;
                // Stamping the version makes the next IsUpgradeRequired_ check on this item
                // compare equal, so the conversion does not run twice.
                SetPredicateVersion_(predItem, Common.Policy.Inspector.ContextPredicate.Version);
                isModified = true;
            }

            return isModified;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Upgrades a definition item (recursively if needed).
        /// </summary>
        /// <param name="obj">
        /// The item to upgrade.
        /// </param>
        /// <returns>
        /// True if the item or any descendant required upgrade, False otherwise.
        /// </returns>
        internal static bool UpgradeDefItem(Common.Policy.Inspector.DefItem obj,
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            // Items whose definition has no id cannot be mapped to a reserved definition and are
            // reported as unchanged.
            if (obj.Definition.Id == null)
            {
                return false;
            }
            // Convert.ToUInt64 throws FormatException for a non-numeric id and OverflowException
            // for a negative one, so only unsigned numeric definition ids reach the switch.
            UInt64 defId = Convert.ToUInt64(obj.Definition.Id);
            // Only context predicates and end-user message layouts have upgrade logic; items of
            // any other definition fall through to false.
            switch (defId)
            {
                case (UInt64) Common.Policy.Inspector.ReservedDefinitions.ContextPredicates:
                    return UpgradeContextPredicate(obj);
                case (UInt64) Common.Policy.Inspector.ReservedDefinitions.EndUserMessagesLayouts:
                    // End-user message layouts are handed to MessageUpgradeUtils, which gets the
                    // database manager and data source because it may read other items.
                    return MessageUpgradeUtils.
                        UpgradeEndUserMessage(obj, dbManager, policyDataSource);
            }
            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Upgrades the policy if required.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradePolicy_(object id, string metadata,
            string body, bool builtIn,
            ICollection<Common.Policy.EntityDescriptor> policyAssociations,
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            // Decided once from the original metadata; later protector and settings steps use this
            // flag to force their early steps even when the body version would already skip them.
            bool isLegacy = Common.Policy.DlpPolicyUtils.IsLegacyPolicyMetadata(metadata);

            Common.Policy.DlpPolicy upgradedPolicy;
            if (isLegacy)
            {
                TRACER.Info(@"Policy is legacy version");
                Common.Policy.DlpPolicy settingsPolicy;
                Common.Policy.DlpPolicy encryptorPolicy;
                // Splits the legacy document into three policies: the returned protector policy
                // keeps the original id, while the settings and encryptor policies are offline
                // copies that may be null when their body converts to nothing.
                upgradedPolicy = UpgradeLegacyToDlpVer4_(id, metadata, body, builtIn,
                    out settingsPolicy, out encryptorPolicy);
                // Create the policies in DB

                CreatePolicyWithAssociations_(policyAssociations, dbManager, policyDataSource,
                    settingsPolicy);
                // Both split-off policies are created, associated and committed immediately,
                // before the main policy is committed at the end; null policies are skipped inside
                // the helper.
                CreatePolicyWithAssociations_(policyAssociations, dbManager, policyDataSource,
                    encryptorPolicy);
            }
            else
            {
                TRACER.Info(@"Policy is not legacy version");
                // Non-legacy metadata is already in the current policy format, so the stored
                // bodies are attached as-is and only the per-body steps below run.
                upgradedPolicy = Common.Policy.DlpPolicy.CreatePolicy(metadata, id, builtIn);
                upgradedPolicy.BodiesString = body;
            }

            #region Protector policy body upgrade

            // Protector steps run in ascending order and each receives the policy produced by the
            // previous one. bodyVersion is read once here, so a body at version 7 runs the steps
            // for 8, 9, 10 and 11. A legacy body is created at version 1, so every step runs for
            // it.
            if (upgradedPolicy.HasBody(@"$$$protector"))
            {
                int bodyVersion;
                // Only the out version is used; the body object is fetched again inside each step
                // because several steps replace the policy or its body.
                upgradedPolicy.GetBody(@"$$$protector", out bodyVersion);

                // Reassignment matters here: this step builds a new policy object through
                // CreatePolicy, so the old reference would no longer hold the upgraded body.
                if (isLegacy || bodyVersion < 2)
                {
                    TRACER.Info(@"Upgrading Protector body to SP2");
                    upgradedPolicy = UpgradeLegacyProtectorPolicyBody_(upgradedPolicy, dbManager, policyDataSource);
                }
                if (isLegacy || bodyVersion < 4)
                {
                    TRACER.Info(@"Upgrading Protector body to SP4");
                    // Adds a new security-rules definition with Wi-Fi access-point, peer-to-peer
                    // and custom link group rules derived from the legacy port settings.
                    upgradedPolicy = UpgradeToProtectorVer4_(upgradedPolicy, dbManager, policyDataSource);
                }
                if (isLegacy || bodyVersion < 5)
                {
                    TRACER.Info(@"Upgrading Protector body to SP4L");
                    // Only restamps the protector body as version 5; no content changes are needed
                    // for that step.
                    upgradedPolicy = UpgradeToProtectorVer5_(upgradedPolicy);
                }
                // Unlike the first three steps, these use only bodyVersion; legacy bodies reach
                // them anyway because they start at version 1.
                if (bodyVersion < 6)
                {
                    // Upgrade enumeration fieldss 
                    TRACER.Info(@"Upgrading Protector body to 3.4.5RC");
                    // UpgradePolicyEnums_ mutates the policy in place and stamps version 6, so it
                    // is not reassigned; the Wi-Fi restructuring after it must run second because
                    // it reads the same descriptor.
                    UpgradePolicyEnums_(upgradedPolicy, dbManager, policyDataSource, @"$$$protector", 6);
                    upgradedPolicy = FixWifiPredicateStructure_(dbManager, policyDataSource, upgradedPolicy);
                }
                if (bodyVersion < 7)
                {
                    TRACER.Info(@"Upgrading Protector body to 3.4.5GA");
                    upgradedPolicy = UpgradeProtectorToVer7_(upgradedPolicy);
                }
                if (bodyVersion < 8)
                {
                    TRACER.Info(@"Upgrading Protector body to 3.4.6RC");
                    // Three version-8 steps run in this order; each stamps version 8, so whichever
                    // runs last leaves the body consistent.
                    upgradedPolicy = UpgradeProtectorToVer8_(upgradedPolicy, dbManager, policyDataSource);
                    upgradedPolicy = UpdateWifiWhitelistPredicateTags_(upgradedPolicy, dbManager, policyDataSource);
                    upgradedPolicy = FixAVAskUser_(upgradedPolicy, dbManager, policyDataSource);
                }
                if (bodyVersion < 9)
                {
                    TRACER.Info(@"Upgrading Protector body to 3.4.8");
                    upgradedPolicy = UpgradeProtectorToVer9_(upgradedPolicy);
                }

                if (bodyVersion < 10)
                {
                    TRACER.Info(@"Upgrading Protector body to 3.4.9");
                    upgradedPolicy = UpgradeProtectorToVer10_(upgradedPolicy);
                }

                if (bodyVersion < 11)
                {
                    TRACER.Info(@"Upgrading Protector body to 3.4.9SP2HF5");
                    // Note the parameter order here is data source first, then database manager,
                    // unlike most other steps.
                    upgradedPolicy = UpgradeProtectorToVer11_(upgradedPolicy, policyDataSource, dbManager);
                }
            }
            #endregion

            #region Encryptor policy body upgrade

            // Runs whenever an encryptor body exists, regardless of its current version, and
            // always stamps version 4, so an existing encryptor body is re-converted on every
            // upgrade of the policy.
            if (upgradedPolicy.HasBody(@"$$$encryptor"))
            {
                TRACER.Info(@"Upgrading Encryptor body to 3.4.5GA");
                Common.Policy.BasePolicyBody encryptorBody = upgradedPolicy.GetBody(@"$$$encryptor");
                string newBody = GetUpgradedEncryptorBodyVer4_(encryptorBody.GetLegacyBody());
                upgradedPolicy.SetBody(
                    new Common.Policy.Inspector.EncryptorPolicyBody(newBody),
                    4);
            }

            #endregion

            #region Settings policy body upgrade

            // Settings bodies follow two step chains: one for the reserved global settings policy
            // and one for every other (specific) settings policy.
            if (upgradedPolicy.HasBody(@"$$$settings"))
            {
                int bodyVersion;
                Common.Policy.Inspector.SettingsPolicyBody settingsPolicyBody =
                    (Common.Policy.Inspector.SettingsPolicyBody)
                    upgradedPolicy.GetBody(@"$$$settings", out bodyVersion);

                // The policy id decides the chain, not the body content, so a specific policy
                // never receives the global defaults, password defaults or admin end-user
                // messages.
                if (Common.Policy.DlpPolicyUtils.CompareIds(id,
                    Common.Policy.ReservedPolicyIds.ReservedIds.GlobalSettingsPolicy))
                {
                    #region Global settings policy body upgrade

                    // Legacy policies run the version-2 and version-3 steps unconditionally,
                    // mirroring the forced protector steps.
                    if (isLegacy || bodyVersion < 2)
                    {
                        TRACER.Info(@"Upgrading global Settings policy body to SP2");
                        // Fills missing media-encryption defaults and rewrites the global
                        // Protector message layouts' texts in the database from the settings
                        // body's tray icon texts.
                        UpgradeGlobalSettingsPolicyBodyToVer2_(upgradedPolicy, dbManager,
                            policyDataSource);
                    }

                    if (isLegacy || bodyVersion < 3)
                    {
                        TRACER.Info(@"Upgrading global Settings policy body to SP3");
                        UpgradeGlobalSettingsPolicyBodyToVer3_(upgradedPolicy);
                    }

                    // For the global policy this also adds the built-in Administration message
                    // layouts to a new messages definition.
                    if (bodyVersion < 4)
                    {
                        TRACER.Info(@"Upgrading global Settings policy body to 3.4.5GA");
                        UpgradeSettingsPolicyBodyToVer4_(upgradedPolicy, dbManager, policyDataSource, true);
                    }

                    if (bodyVersion < 5)
                    {
                        TRACER.Info(@"Upgrading global Settings policy body to 3.4.6RC");
                        UpgradeSettingsPolicyBodyToVer5_(upgradedPolicy, dbManager, policyDataSource, true);
                    }

                    // The global chain copies a fixed set of values from the embedded default
                    // settings policy into the body; the specific chain below only restamps
                    // version 6.
                    if (bodyVersion < 6)
                    {
                        TRACER.Info(@"Upgrading global Settings policy body to 3.4.7");
                        Common.Policy.BasePolicyBody globalSettingsBody =
                            upgradedPolicy.GetBody(@"$$$settings");
                        // The copy works on the body object returned by GetBody, and the same
                        // object is then stored back with version 6.
                        UpgradeGlobalSettingsPolicyToVer6_(
                            (Common.Policy.Inspector.SettingsPolicyBody) globalSettingsBody);
                        upgradedPolicy.SetBody(globalSettingsBody, 6);
                    }

                    if (bodyVersion < 7)
                    {
                        TRACER.Info(@"Upgrading global Settings policy body to 3.4.8");
                        UpgradeSettingsPolicyBodyToVer7_(upgradedPolicy, dbManager, policyDataSource, true);
                    }

                    #endregion
                }
                else
                {
                    #region Specific settings policy body upgrade

                    // Specific settings bodies start directly at step 3; there are no version-2
                    // changes for them.
                    if (bodyVersion < 3)
                    {
                        TRACER.Info(@"Upgrading specific Settings policy body to SP3");
                        // Only restamps the version; the content is kept as read before the chain
                        // started.
                        upgradedPolicy.SetBody(settingsPolicyBody, 3);
                    }

                    if (bodyVersion < 4)
                    {
                        TRACER.Info(@"Upgrading specific Settings policy body to 3.4.5GA");
                        // With isGlobal false, only the messages definition and the value
                        // conversions are added, not the built-in admin messages.
                        UpgradeSettingsPolicyBodyToVer4_(upgradedPolicy, dbManager, policyDataSource, false);
                    }

                    if (bodyVersion < 5)
                    {
                        TRACER.Info(@"Upgrading specific Settings policy body to 3.4.6RC");
                        UpgradeSettingsPolicyBodyToVer5_(upgradedPolicy, dbManager, policyDataSource, false);
                    }

                    if (bodyVersion < 6)
                    {
                        TRACER.Info(@"Upgrading specific Settings policy body to 3.4.7");
                        Common.Policy.BasePolicyBody specificSettingsBody =
                            upgradedPolicy.GetBody(@"$$$settings");
                        upgradedPolicy.SetBody(specificSettingsBody, 6);
                    }

                    if (bodyVersion < 7)
                    {
                        TRACER.Info(@"Upgrading specific Settings policy body to 3.4.8");
                        UpgradeSettingsPolicyBodyToVer7_(upgradedPolicy, dbManager, policyDataSource, false);
                    }

                    #endregion
                }
            }

            #endregion

            #region Inspector policy body upgrade

            // Inspector steps run in ascending order against the version read once here; there is
            // no isLegacy forcing because legacy policies do not produce an inspector body.
            if (upgradedPolicy.HasBody(@"$$$inspector"))
            {
                int bodyVersion;
                upgradedPolicy.GetBody(@"$$$inspector", out bodyVersion);

                // Network-share rules lose their actions, and the first complex predicate of each
                // rule is tagged as a whitelist condition.
                if (bodyVersion < 2)
                {
                    TRACER.Info(@"Upgrading Inspector body to version SP4L");
                    AdaptNetworkSharesChannel_(upgradedPolicy, @"$$$inspector", 2, dbManager, policyDataSource);
                    AddTagsToComplexPredicates_(upgradedPolicy, dbManager, policyDataSource);
                }

                if (bodyVersion < 3)
                {
                    TRACER.Info(@"Upgrading Inspector body to version 3.4.5");
                    UpgradePolicyEnums_(upgradedPolicy, dbManager, policyDataSource, @"$$$inspector", 3);
                }

                // Whitelists inside rules become separate rules, then ask-user messages are folded
                // into their rules.
                if (bodyVersion < 4)
                {
                    TRACER.Info(@"Upgrading Inspector body to version 3.4.6");
                    UpgradePolicyWhitelists_(upgradedPolicy, dbManager, policyDataSource);
                    UpgradeAskUserEUM_(upgradedPolicy, dbManager, policyDataSource);
                }

                // The step threshold jumps to 9: a body at version 5 runs both this step and the
                // version-10 restamp below.
                if (bodyVersion < 9)
                {
                    TRACER.Info(@"Upgrading Inspector body to version 3.4.7");
                    UpgradeDataLabeling_(upgradedPolicy, dbManager, policyDataSource);
                }

                // Only restamps the version, since no content change is needed for version 10.
                if (bodyVersion < 10)
                {
                    TRACER.Info(@"Upgrading Inspector body to version 3.4.8");
                    Common.Policy.BasePolicyBody inspectorBody = upgradedPolicy.GetBody(@"$$$inspector");
                    upgradedPolicy.SetBody(inspectorBody, 10);
                }
            }

            #endregion

            #region Discovery body upgrade

            // Discovery bodies only need the context-parameter conversion at step 3; steps 4 and 5
            // only restamp the version.
            if (upgradedPolicy.HasBody(@"$$$discovery"))
            {
                int version;
                upgradedPolicy.GetBody(@"$$$discovery", out version);
                if (version < 3)
                {
                    TRACER.Info(@"Upgrading Discovery body to version 3.4.5");
                    UpgradePolicyEnums_(upgradedPolicy, dbManager, policyDataSource, @"$$$discovery", 3);
                }
                if (version < 4)
                {
                    TRACER.Info(@"Upgrading Discovery body to version 3.4.7");
                    Common.Policy.BasePolicyBody discoveryBody =
                        upgradedPolicy.GetBody(@"$$$discovery");
                    upgradedPolicy.SetBody(discoveryBody, 4);
                }

                if (version < 5)
                {
                    TRACER.Info(@"Upgrading Discovery body to version 3.4.8");
                    Common.Policy.BasePolicyBody discoveryBody =
                        upgradedPolicy.GetBody(@"$$$discovery");
                    upgradedPolicy.SetBody(discoveryBody, 5);
                }
            }

            #endregion

            // Associations are also skipped for the reserved default protector agent policy, so
            // neither reserved policy gains associations during an upgrade.
            if (!Common.Policy.DlpPolicyUtils.CompareIds(id, Common.Policy.ReservedPolicyIds.
                ReservedIds.GlobalSettingsPolicy) && !Common.Policy.DlpPolicyUtils.CompareIds(id,
                Common.Policy.ReservedPolicyIds.ReservedIds.DefaultProtectorAgentPolicy))
            {
                // Global settings policy never get associated
                AddAssociationsToPolicy_(upgradedPolicy, policyAssociations);
            }

            TRACER.Info(@"Committing upgraded policy ID {0}", id);
            // Cleared before commit so the upgraded policy's own visibility setting applies rather
            // than the global one.
            upgradedPolicy.UseGlobalPolicyVisibility = false;
            // CommitPolicy returns the stored policy; that copy, not the in-memory one, is logged
            // and returned to the caller.
            upgradedPolicy = policyDataSource.CommitPolicy(dbManager, upgradedPolicy,
                    false, true);
            TRACER.Info(@"Upgrade completed successfully on policy ID {0}, Name: {1}",
                id, upgradedPolicy.Name);
            return upgradedPolicy;
        }

        /// <summary>
        /// Overwrites a fixed list of keys in the existing global settings body with the values
        /// from the embedded default policy: sensitivity levels, three scheduled-task schedules,
        /// the gateway encoding, four cache sizes, two mobile controller settings and three
        /// client-event entries. Existing values for these keys are replaced, not merged.
        /// </summary>
        private static void UpgradeGlobalSettingsPolicyToVer6_(
            Common.Policy.Inspector.SettingsPolicyBody existingBody)
        {
            // The embedded default policy is loaded and localised on every call; its settings body
            // is read only, never stored.
            Common.Policy.DlpPolicy newSettingsPolicy = GetNewGlobalSettingsPolicy_();

            Common.Policy.Inspector.SettingsPolicyBody body =
                (Common.Policy.Inspector.SettingsPolicyBody)
                newSettingsPolicy.GetBody(@"$$$settings");

            // Content Inspection
            existingBody[
                Common.Policy.SettingsPolicyProperties.ContentInspection
                    .SensitivityLevelsConfig.ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.ContentInspection
                        .SensitivityLevelsConfig.ToString()];

            // Scheduled tasks
            existingBody[
                Common.Policy.SettingsPolicyProperties.ScheduledTasks
                    .ApplicationManagerCacheCleanUpTaskSchedule.ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.ScheduledTasks
                        .ApplicationManagerCacheCleanUpTaskSchedule.ToString()];

            existingBody[
                Common.Policy.SettingsPolicyProperties.ScheduledTasks.FoldersCleanUpTaskSchedule.
                ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.ScheduledTasks.FoldersCleanUpTaskSchedule.
                        ToString()];

            existingBody[
                Common.Policy.SettingsPolicyProperties.ScheduledTasks
                    .MobileDeviceHandshakeTaskSchedule.ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.ScheduledTasks
                        .MobileDeviceHandshakeTaskSchedule.ToString()];
            
            // File shadowing
            existingBody[
                Common.Policy.SettingsPolicyProperties.FileShadowing
                    .FileShadowingGatewayEncoding.ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.FileShadowing
                        .FileShadowingGatewayEncoding.ToString()];

            // Cache sizes
            existingBody[
                Common.Policy.SettingsPolicyProperties.CacheSizes.UserNameTranslatorMaxCacheSize.ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.CacheSizes.UserNameTranslatorMaxCacheSize.ToString()];

            existingBody[
                Common.Policy.SettingsPolicyProperties.CacheSizes.UserNameTranslatorOptimalCacheSize.ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.CacheSizes.UserNameTranslatorOptimalCacheSize.ToString()];

            existingBody[
                Common.Policy.SettingsPolicyProperties.CacheSizes.AuthenticationMaxCacheSize
                    .ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.CacheSizes.AuthenticationMaxCacheSize.
                        ToString()];

            existingBody[
                Common.Policy.SettingsPolicyProperties.CacheSizes.AuthenticationOptimalCacheSize.
                    ToString()
            ] = 
                body[
                    Common.Policy.SettingsPolicyProperties.CacheSizes.AuthenticationOptimalCacheSize
                        .ToString()];
            
            // Exchange controller
            existingBody[Common.Policy.SettingsPolicyProperties.ExchangeController.
                UnmanagedDeviceBehavior.ToString()] = body[
                Common.Policy.SettingsPolicyProperties.ExchangeController.
                    UnmanagedDeviceBehavior.ToString()];
            existingBody[
                Common.Policy.SettingsPolicyProperties.ExchangeController.
                    MobileSubControllerConfig.ToString()] =
                body[
                    Common.Policy.SettingsPolicyProperties.ExchangeController.
                        MobileSubControllerConfig.ToString()];
            // Client-event entries are keyed by formatting ClientEventsValueFormat with the event
            // id's enum name, the same key shape LegacyGlobalPolicyBodyToConfig_ uses when it
            // writes client events.
            string key = 
                string.Format(
                    Common.Policy.Inspector.SettingsPolicyBody.ClientEventsValueFormat,
                    Common.Events.Event.Ids.MobileDevicePending.ToString());
            existingBody[key] = body[key];
            key =
                string.Format(
                    Common.Policy.Inspector.SettingsPolicyBody.ClientEventsValueFormat,
                    Common.Events.Event.Ids.MobileDeviceAuthenticated.ToString());
            existingBody[key] = body[key];
            key =
                string.Format(
                    Common.Policy.Inspector.SettingsPolicyBody.ClientEventsValueFormat,
                    Common.Events.Event.Ids.MobileDeviceAuthenticationFailed.ToString());
            existingBody[key] = body[key];
        }

        /// <summary>
        /// Folds each ask-user rule's proceed message into the rule. All rules of the
        /// "$7-^$SecRules" definition are read (stored, pending-edited and pending-added),
        /// adjusted, and written back through AddToDefinition_, which clears the descriptor first.
        /// The body is then stamped version 4.
        /// </summary>
        private static void UpgradeAskUserEUM_(Common.Policy.DlpPolicy upgradedPolicy,  
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            Common.Policy.BasePolicyBody body = upgradedPolicy.GetBody(@"$$$inspector");
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$SecRules", false);
            // Component templates keyed by label are needed to copy justification controls into
            // message layouts.
            Dictionary<string, XmlElement> controlsTable = GetLayoutComponents_(dbManager, policyDataSource);
            // The list includes every stored item (replaced by its pending edit when one exists)
            // plus all pending additions, each tagged with how it reached the list.
            IEnumerable<StatedDefItem> defItemRefs =
                GetAllDefItemsForDefinition_(inspectorDefinition,
                    dbManager, policyDataSource);
            // Every item goes into fixedItems, including untouched ones, because AddToDefinition_
            // rebuilds the descriptor from this list alone.
            ICollection<StatedDefItem> fixedItems = new List<StatedDefItem>();
            foreach (StatedDefItem defItemRef in defItemRefs)
            {
                fixedItems.Add(AdjustAskUserProceed_(defItemRef, controlsTable));
            }

            AddToDefinition_(inspectorDefinition, fixedItems);

            upgradedPolicy.SetBody(body, 4);
        }

        /// <summary>
        /// Returns the adjusted rule wrapped with the input's state. A rule's proceed message is
        /// taken out and kept aside; if the main message's SecurityAction is AskUser, the proceed
        /// monitoring and event levels become the rule's main levels and, for non-global messages,
        /// justification controls from the proceed layout are copied into the main layout.
        /// </summary>
        private static StatedDefItem AdjustAskUserProceed_(StatedDefItem item,
                                          Dictionary<string, XmlElement> controlsTable)
        {
            MessageCenterLayout proceedLayout = null;
            // The stored item is a reference; its TargetItem holds the rule itself, which is
            // rebuilt and written back through this wrapper.
            Common.Policy.Inspector.DefItemRef defItem = new Common.Policy.Inspector.DefItemRef(item.Item);
            LegacyDataSecurityRule rule = new LegacyDataSecurityRule(defItem.TargetItem);

            // The proceed message is removed from the rule and the rule re-serialised right away,
            // so the reference already holds the stripped rule if the method returns at the next
            // check.
            if (rule.MessageOnUserProceed != null)
            {
                proceedLayout = new MessageCenterLayout(rule.MessageOnUserProceed);
                rule.MessageOnUserProceed = null;
                defItem.TargetItem = rule.ToDefItem();
            }

            // Rules without a main message have nothing to merge; they are returned with the
            // proceed message removed.
            if (rule.Message == null)
            {
                return new StatedDefItem(defItem.ToDefItem(), item.State);
            }
            MessageCenterLayout layout = new MessageCenterLayout(rule.Message);
            // Enum.Parse throws ArgumentException when the layout's SecurityAction entry is
            // missing or not a SecurityActions name, which aborts the whole policy upgrade.
            Common.Policy.SecurityActions securityAction =
                (Common.Policy.SecurityActions)Enum.Parse(typeof
                    (Common.Policy.SecurityActions), layout[MessageContextItems.SecurityAction]);
            if (securityAction != Common.Policy.SecurityActions.AskUser)
            {
                // Non-AskUser messages leave the item as it came in.
                return item;
            }

            // For ask-user rules the proceed branch's levels become the rule's main levels.
            rule.MonitoringLevel = rule.MonitoringLevelOnUserProceed;
            rule.EventAction = rule.EventActionOnUserProceed;

            // Justification controls are copied only into non-global layouts and only when a
            // proceed layout existed and showed a message; global layouts are shared and are left
            // untouched.
            if (!layout.Global && (proceedLayout != null && proceedLayout.ShowMessage))
            {
                SetJustification_(controlsTable, rule, layout, proceedLayout);
            }

            defItem.TargetItem = rule.ToDefItem();
            return new StatedDefItem(defItem.ToDefItem(), item.State);
        }

        /// <summary>
        /// Adds multi-selection and free-text justification controls to the main layout when the
        /// proceed layout had them, then writes the layout text back into the rule's message. A
        /// missing component key in controlsTable throws KeyNotFoundException.
        /// </summary>
        private static void SetJustification_(Dictionary<string, XmlElement> controlsTable,
                                              LegacyDataSecurityRule rule, 
                                              MessageCenterLayout layout, 
                                              MessageCenterLayout proceedLayout)
        {
            WindowTemplate layoutTemplate =
                new WindowTemplate(layout.Layout);
            WindowTemplate proceedTemplate =
                new WindowTemplate(proceedLayout.Layout);
            if (proceedTemplate.JustificationMultiSelectionPresent)
            { 
                layoutTemplate.SetJustificationMultiSelection(
                    controlsTable[MessageContextItems.JustificationMultiSelectionControlId],
                    controlsTable[
                        MessageContextItems.JustificationMultiSelectionExplanationLabelControlId]);
            }
            if (proceedTemplate.JustificationFreeTextPresent)
            {
                layoutTemplate.SetJustificationFreeText(
                    controlsTable[MessageContextItems.JustificationFreeTextControlId],
                    controlsTable[MessageContextItems.JustificationFreeTextExplanationLabelControlId]);
            }
            // The template is serialised back into the layout, and the new text is copied into the
            // message item's PublicInfo, which is where layouts are read from elsewhere in this
            // class.
            layout.Layout = layoutTemplate.ToString();
            rule.Message.PublicInfo = layout.Layout;
            rule.Message.ToDefItem();
        }

        /// <summary>
        /// Rebuilds a definition's pending modifications from the list: items marked Added go back
        /// through AddItem, while Edited and Unchanged items both go through EditItem, so every
        /// stored rule ends up registered as edited.
        /// </summary>
        private static void AddToDefinition_(Common.Policy.Inspector.PolicyDefinition definition,
                                             IEnumerable<StatedDefItem> changedItems)
        {
            // Clearing first means the list passed in must contain everything that should stay
            // pending; anything left out loses its pending change.
            definition.ModificationsDescriptor.Clear();

            foreach (StatedDefItem item in changedItems)
            {
                if (item.State == DefItemState.Added)
                {
                    definition.ModificationsDescriptor.AddItem(item.Item);
                }
                else
                {
                    definition.ModificationsDescriptor.EditItem(item.Item);
                }
            }
        }

        /// <summary>
        /// Collects every item of a definition with its pending state: all stored pages are read,
        /// each stored item is replaced by its pending edit when one has the same id, and pending
        /// additions are appended at the end.
        /// </summary>
        private static IEnumerable<StatedDefItem> GetAllDefItemsForDefinition_(
            Common.Policy.Inspector.PolicyDefinition definition, Utils.DB.DBManager dbManager,
            IPolicyDataSource policyDataSource)
        {
            List<StatedDefItem> statedDefItems = new List<StatedDefItem>();

            bool more = true;
            uint pageNumer = 0;
            // Page size for the loop; with 2500 stored items, pages 0, 1 and 2 are requested and
            // the third reports no more items.
            const int defaultPageSize = 1000;
            List<Common.Policy.Inspector.DefItem> items = new List<Common.Policy.Inspector.DefItem>();
            while (more)
            {
                uint fromIndex;
                // pageNumer is post-incremented so each call asks for the next page; fromIndex is
                // returned by the data source but not used.
                items.AddRange(
                    policyDataSource.GetAllDefItems(dbManager, definition.Id, defaultPageSize,
                        pageNumer++, null, false, true, false, null, out more, out fromIndex));
            }

            foreach (Common.Policy.Inspector.DefItem item in items)
            {
                Common.Policy.Inspector.DefItem editedItem;
                // IsAltered_ matches by id through CompareIds; a match yields the pending edited
                // copy, otherwise the stored item itself.
                if (IsAltered_(definition.ModificationsDescriptor.EditedItems, item, out editedItem))
                {
                    statedDefItems.Add(new StatedDefItem(editedItem,
                                                         DefItemState.Edited));
                }
                else
                {
                    statedDefItems.Add(new StatedDefItem(item, DefItemState.Unchanged));
                }
            }

            foreach (Common.Policy.Inspector.DefItem addedItem in
                definition.ModificationsDescriptor.AddedItems)
            {
                statedDefItems.Add(new StatedDefItem(addedItem, DefItemState.Added));
            }

            return statedDefItems;
        }

        /// <summary>
        /// Maps each end-user message component's label (the item Value) to the root element of its
        /// XML template (the item PublicInfo). Reads one page, index 0, of up to 1000 components. A
        /// duplicate label makes Dictionary.Add throw ArgumentException, and invalid PublicInfo XML
        /// makes LoadXml throw XmlException.
        /// </summary>
        private static Dictionary<string, XmlElement> GetLayoutComponents_(
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            Dictionary<string, XmlElement> map = new Dictionary<string, XmlElement>();

            uint pageIndex;
            bool hasMoreItems;
            IEnumerable<Common.Policy.Inspector.DefItem> items =
                policyDataSource.GetAllDefItems(
                    dbManager, Common.Policy.Inspector.ReservedDefinitions.EndUserMessagesComponents,
                    1000, 0, null, false, true, false, null, out hasMoreItems,
                    out pageIndex);

            foreach (Common.Policy.Inspector.DefItem item in items)
            {
                string componentLabel = item.Value;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(item.PublicInfo);
                map.Add(componentLabel, doc.DocumentElement);
            }

            return map;
        }

        /// <summary>
        /// Tags the first complex child predicate of every stored rule in the "$7-^$SecRules"
        /// definition as a whitelist condition. Pending edits are used in place of stored items.
        /// Newly tagged rules are registered as edits, the previously pending edits are replayed
        /// after them, and the body is stamped version 2.
        /// </summary>
        private static void AddTagsToComplexPredicates_(Common.Policy.DlpPolicy upgradedPolicy,
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            Common.Policy.BasePolicyBody body = upgradedPolicy.GetBody(@"$$$inspector");
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$SecRules", false);

            uint pageIndex;
            bool hasMoreItems;
            IEnumerable<Common.Policy.Inspector.DefItem> ruleItems =
                policyDataSource.GetAllDefItems(
                    dbManager, inspectorDefinition.Id, 1000,
                    0, null, false, true, false, null, out hasMoreItems, out pageIndex);
            List<Common.Policy.Inspector.DefItem> itemsToEdit = new List<Common.Policy.Inspector.DefItem>();
            foreach (Common.Policy.Inspector.DefItem ruleItem in ruleItems)
            {
                Common.Policy.Inspector.DefItem editedRuleItem;
                // The result is ignored on purpose: editedRuleItem is either the pending edit or
                // the stored item, and either is what should be tagged.
                IsAltered_(inspectorDefinition.ModificationsDescriptor.EditedItems, ruleItem,
                    out editedRuleItem);
                Common.Policy.Inspector.DefItemRef defItemRef =
                    new Common.Policy.Inspector.DefItemRef(editedRuleItem);
                Common.Policy.Inspector.DataSecurityRule rule =
                    new Common.Policy.Inspector.DataSecurityRule(defItemRef.TargetItem);
                // Rules without a complex child are left out of itemsToEdit entirely.
                if (AddTagToRule_(rule))
                {
                    defItemRef.TargetItem = rule.ToDefItem();
                    itemsToEdit.Add(defItemRef.ToDefItem());
                }
            }
            // The pending edits are taken before Clear and replayed after the newly tagged items.
            IList<Common.Policy.Inspector.DefItem> allEditedItems =
                inspectorDefinition.ModificationsDescriptor.EditedItems;
            inspectorDefinition.ModificationsDescriptor.Clear();
            foreach (Common.Policy.Inspector.DefItem itemToEdit in itemsToEdit)
            {
                inspectorDefinition.ModificationsDescriptor.EditItem(itemToEdit);
            }

            foreach (Common.Policy.Inspector.DefItem item in allEditedItems)
            {
                inspectorDefinition.ModificationsDescriptor.EditItem(item);
            }
            upgradedPolicy.SetBody(body, 2);
        }

        /// <summary>
        /// Marks global Protector message layouts triggered by the anti-virus source and carrying a
        /// SecurityAction entry as AntiVirusScanAskUser admin messages. Reads stored items of the
        /// protector body's "$7-^$EndUserMsgs" definition, prefers pending added or edited copies,
        /// writes the changed layouts back through AddToDefinition_ and stamps the body version 8.
        /// </summary>
        private static DlpPolicy FixAVAskUser_(DlpPolicy upgradedPolicy, Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            BasePolicyBody body = upgradedPolicy.GetBody(@"$$$protector");
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$EndUserMsgs", false);

            uint pageIndex;
            bool hasMoreItems;
            IEnumerable<Common.Policy.Inspector.DefItem> ruleItems =
                policyDataSource.GetAllDefItems(
                    dbManager, inspectorDefinition.Id, 1000,
                    0, null, false, true, false, null, out hasMoreItems, out pageIndex);
            // A single flag for the whole batch: once any item was found among pending additions,
            // all changed items are re-added rather than edited.
            bool isAdded = false;
            List<Common.Policy.Inspector.DefItem> itemsToEdit = new List<Common.Policy.Inspector.DefItem>();
            foreach (Common.Policy.Inspector.DefItem ruleItem in ruleItems)
            {
                Common.Policy.Inspector.DefItem editedRuleItem;
                // Pending additions are checked first; only items not found there are looked up
                // among pending edits.
                if (IsAltered_(inspectorDefinition.ModificationsDescriptor.AddedItems, ruleItem,
                     out editedRuleItem))
                {
                    isAdded = true;
                }
                else
                {
                    IsAltered_(inspectorDefinition.ModificationsDescriptor.EditedItems, ruleItem,
                               out editedRuleItem);
                }
                Common.Policy.Inspector.DefItemRef defItemRef =
                    new Common.Policy.Inspector.DefItemRef(editedRuleItem);
                Common.Policy.Inspector.DefItem ruleItemValue = defItemRef.TargetItem;
                MessageCenterLayout layout = new MessageCenterLayout(ruleItemValue);
                if (layout.Global)
                {
                    if (layout.LayoutType == MessageCenterLayoutTypes.Protector)
                    {
                        // Enum.Parse throws when a global Protector layout has no valid
                        // TrayIconSource entry.
                        Common.Policy.TrayIconSources source =
                            (Common.Policy.TrayIconSources)Enum.Parse(typeof(Common.Policy.TrayIconSources), layout[MessageContextItems.TrayIconSource]);

                        // Metadata is the layout's metadata text, so Contains checks whether the
                        // SecurityAction key appears in it at all.
                        if (source == Common.Policy.TrayIconSources.AntiVirus && layout.Metadata.Contains(MessageContextItems.SecurityAction))
                        {
                            layout[MessageContextItems.AdminMessageType] =
                                Common.Policy.AdminMessageTypes.AntiVirusScanAskUser.ToString();
                            // The changed metadata is written into the item's Value before the
                            // reference is rebuilt, so the edit carries the new admin message
                            // type.
                            ruleItemValue.Value = layout.Metadata;
                            defItemRef.TargetItem = ruleItemValue.ToDefItem();
                            itemsToEdit.Add(defItemRef.ToDefItem());
                        }
                    }
                }
            }
            AddToDefinition_(inspectorDefinition, itemsToEdit, isAdded);
            upgradedPolicy.SetBody(body, 8);
            return upgradedPolicy;
        }

        /// <summary>
        /// Adds edited items and preserves already existing edited or added items in the definition modification descriptor.
        /// </summary>
        /// <param name="secRulesDef">The modifications descriptor of this definition is changed.</param>
        /// <param name="itemsToEdit">Filtered edited items.</param>
        /// <param name="isAdded">True for adding false for editing the items.</param>
        private static void AddToDefinition_(Common.Policy.Inspector.PolicyDefinition secRulesDef,
            IEnumerable<Common.Policy.Inspector.DefItem> itemsToEdit, bool isAdded)
        {
            // Both pending lists are taken before Clear; after the new items are applied, every
            // previously pending edit is replayed through EditItem and every previous addition
            // through AddItem.
            IList<Common.Policy.Inspector.DefItem> editedItems =
                secRulesDef.ModificationsDescriptor.EditedItems;
            IList<Common.Policy.Inspector.DefItem> addedItems =
                secRulesDef.ModificationsDescriptor.AddedItems;
            secRulesDef.ModificationsDescriptor.Clear();
            foreach (Common.Policy.Inspector.DefItem itemToEdit in itemsToEdit)
            {
                if (isAdded)
                {
                    secRulesDef.ModificationsDescriptor.AddItem(itemToEdit);
                }
                else
                {
                    secRulesDef.ModificationsDescriptor.EditItem(itemToEdit);
                }
            }
            foreach (Common.Policy.Inspector.DefItem item in editedItems)
            {
                secRulesDef.ModificationsDescriptor.EditItem(item);
            }
            foreach (Common.Policy.Inspector.DefItem item in addedItems)
            {
                secRulesDef.ModificationsDescriptor.AddItem(item);
            }
        }

        /// <summary>
        /// Sets the WhitelistCondition tag on the first complex child of the rule's top predicate
        /// and re-serialises that child; the rule itself is not re-serialised here. Returns false
        /// when the rule has no complex child.
        /// </summary>
        private static bool AddTagToRule_(Common.Policy.Inspector.DataSecurityRule rule)
        {
            bool isModified = false;
            foreach (Common.Policy.Inspector.BasePredicate child in rule.Predicate.Children)
            {
                if (child.Type == Common.Policy.Inspector.PredicateTypes.Complex)
                {
                    child.Tag = Common.Policy.Inspector.PredicateTagValues.WhitelistCondition.ToString();
                    child.ToDefItem();
                    isModified = true;
                    // Only the first complex child is tagged; later complex children keep their
                    // tags.
                    break;
                }
            }
            return isModified;
        }

        /// <summary>
        /// Sets the data label of every rule in the "$7-^$SecRules" definition to NotDefined:
        /// stored rules (using the pending edit when one exists) and all pending additions. Stored
        /// rules without a pending edit are registered as edits, and the body is stamped version 9.
        /// </summary>
        private static void UpgradeDataLabeling_(Common.Policy.DlpPolicy upgradedPolicy,
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            Common.Policy.BasePolicyBody body = upgradedPolicy.GetBody(@"$$$inspector");
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$SecRules", false);

            uint pageIndex;
            bool hasMoreItems;
            IEnumerable<Common.Policy.Inspector.DefItem> ruleItems =
                policyDataSource.GetAllDefItems(
                    dbManager, inspectorDefinition.Id, 1000,
                    0, null, false, true, false, null, out hasMoreItems, out pageIndex);
            Common.Policy.Inspector.DataSecurityRule dataSecurityRule;
            Common.Policy.Inspector.DefItem editedDefItemRef;
            Common.Policy.Inspector.DefItemRef defItemRef;
            bool hasEdit;
            foreach (Common.Policy.Inspector.DefItem ruleItem in ruleItems)
            {
                // hasEdit tells whether the rule is already pending; if so, changing the pending
                // copy in place is enough.
                hasEdit = IsAltered_(inspectorDefinition.ModificationsDescriptor.EditedItems, ruleItem, out editedDefItemRef);
                defItemRef =
                    new Common.Policy.Inspector.DefItemRef(editedDefItemRef);
                dataSecurityRule =
                    new Common.Policy.Inspector.DataSecurityRule(defItemRef.TargetItem);
                dataSecurityRule.DataLabel = Common.Policy.DataLabeling.NotDefined;
                // The rule is re-serialised into the reference's target, then the reference itself
                // is re-serialised so the stored reference item reflects the change.
                defItemRef.TargetItem = dataSecurityRule.ToDefItem();
                defItemRef.ToDefItem();
                if (!hasEdit)
                {
                    // Stored rules that were not pending are registered as edits so the label
                    // change is saved.
                    inspectorDefinition.ModificationsDescriptor.EditItem(editedDefItemRef);
                }
            }
            foreach (Common.Policy.Inspector.DefItem ruleItem in inspectorDefinition.ModificationsDescriptor.AddedItems)
            {
                defItemRef =
                    new Common.Policy.Inspector.DefItemRef(ruleItem);
                dataSecurityRule =
                    new Common.Policy.Inspector.DataSecurityRule(defItemRef.TargetItem);
                dataSecurityRule.DataLabel = Common.Policy.DataLabeling.NotDefined;
                defItemRef.TargetItem = dataSecurityRule.ToDefItem();
                defItemRef.ToDefItem();
                inspectorDefinition.ModificationsDescriptor.AddItem(ruleItem);
            }
            upgradedPolicy.SetBody(body, 9);
        }

        private static void UpgradePolicyWhitelists_(Common.Policy.DlpPolicy upgradedPolicy,
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            Common.Policy.BasePolicyBody body = upgradedPolicy.GetBody(@"$$$inspector");
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$SecRules", false);
            // for each security rule item:
            // split each whitelist to its own security rule
            // remove it from its standard security rule
            // handle: port, wifi link, network share and device approval
            uint pageIndex;
            bool hasMoreItems;
            // Only the first page of up to 1000 stored rules is read; pending additions are not
            // visited by this step.
            IEnumerable<Common.Policy.Inspector.DefItem> ruleItems =
                policyDataSource.GetAllDefItems(
                    dbManager, inspectorDefinition.Id, 1000,
                    0, null, false, true, false, null, out hasMoreItems, out pageIndex);
            foreach (Common.Policy.Inspector.DefItem ruleItem in ruleItems)
            {
                Common.Policy.Inspector.DefItem item;
                // isEdited records whether the rule is already pending, so the edit registration
                // below is not repeated for it.
                bool isEdited = IsAltered_(inspectorDefinition.ModificationsDescriptor.EditedItems,
                    ruleItem, out item);
                LegacyDataSecurityRule ruleRefItem =
                    new LegacyDataSecurityRule(new Common.Policy.Inspector.DefItemRef(item).TargetItem);
                // Returns the whitelist context predicates of the rule's header predicate, looking
                // into a MultiCondition child when one exists.
                ICollection<Common.Policy.Inspector.ContextPredicate> whitelistPreds =
                    GetWhitelistContextPredicates_(ruleRefItem.Predicate, false);
                if (whitelistPreds.Count != 0)
                {
                    // Used as the weight of each new whitelist rule, starting at 1: three
                    // whitelists in one rule give weights 1, 2 and 3.
                    int key = 0;
                    // Computed once per rule, before the base rule is changed, so every split-off
                    // rule gets the same blacklist decision.
                    bool isBlacklist = IsBlacklist_(ruleRefItem.Predicate);
                    foreach (Common.Policy.Inspector.ContextPredicate whitelistPred in whitelistPreds)
                    {
                        LegacyDataSecurityRule rule =
                            CreateWhitelistRule_(dbManager, policyDataSource, ruleRefItem,
                                                 isBlacklist, whitelistPred, ++key);
                        // A new reference in the inspector definition points at the new whitelist
                        // rule; assigning TargetItem is what adds the rule to the definition.
                        Common.Policy.Inspector.DefItemRef defItemRef =
                            new Common.Policy.Inspector.DefItemRef(inspectorDefinition);
                        defItemRef.TargetItem = rule.ToDefItem();
                    }
                    // After the whitelists are split off, the base rule loses its whitelist
                    // conditions and, for blacklists, its actions.
                    ChangeBaseRuleToNewForm_(ruleRefItem, isBlacklist);
                    if (!isEdited)// do not repeat
                    {
                        inspectorDefinition.ModificationsDescriptor.EditItem(ruleItem);
                    }
                }
            }
            upgradedPolicy.SetBody(body, 4);
        }

        /// <summary>
        /// Removes whitelist conditions from a rule's header predicate: the top-level
        /// WhitelistCondition child and the WhitelistCondition child inside any MultiCondition
        /// child. For blacklists the rule's actions, levels and messages are cleared, because the
        /// split-off whitelist rules carry them.
        /// </summary>
        private static void ChangeBaseRuleToNewForm_(LegacyDataSecurityRule rule, bool isBlacklist)
        {
            Common.Policy.Inspector.BasePredicate pred = null;
            Common.Policy.Inspector.ComplexPredicate child;
            Common.Policy.Inspector.BasePredicate multChild;

            foreach (Common.Policy.Inspector.BasePredicate childPred in rule.Predicate.Children)
            {
                if (childPred.Type == Common.Policy.Inspector.PredicateTypes.Complex)
                {
                    child = ((Common.Policy.Inspector.ComplexPredicate) childPred);
                    if (child.Tag ==
                        Common.Policy.Inspector.PredicateTagValues.WhitelistCondition.ToString())
                    {
                        // If several top-level children carry the tag, the last one seen is the
                        // one removed.
                        pred = childPred;
                    }
                    else if (child.Tag ==
                        Common.Policy.Inspector.PredicateTagValues.MultiCondition.ToString())
                    {
                        multChild = null;
                        foreach (Common.Policy.Inspector.BasePredicate innerChild in child.Children)
                        {
                            if (innerChild.Tag ==
                                Common.Policy.Inspector.PredicateTagValues.WhitelistCondition.
                                ToString())
                            {
                                multChild = innerChild;
                            }
                        }
                        // Removal happens after the inner loop because removing from a collection
                        // while enumerating it with foreach throws InvalidOperationException.
                        if (multChild != null)
                        {
                            child.Children.Remove(multChild);
                        }
                        // The MultiCondition child is re-serialised even when nothing was removed
                        // from it.
                        child.ToDefItem();
                    }
                }
            }
            // Same reason as the inner removal: the top-level child is removed only after the
            // enumeration has finished.
            if (pred != null)
            {
                rule.Predicate.Children.Remove(pred);
            }
            rule.Predicate.ToDefItem();
            // Blacklist rules hand their actions to the whitelist rules created by
            // CreateWhitelistRule_, so the base rule is left with NotDefined actions and no
            // messages.
            if (isBlacklist)
            {
                rule.Action = Common.Policy.SecurityActions.NotDefined;
                rule.MonitoringLevel = Common.Policy.MonitoringLevels.NotDefined;
                rule.EventAction = Common.Policy.EventActions.NotDefined;
                rule.Message = null;
                rule.EventActionOnUserProceed = Common.Policy.EventActions.NotDefined;
                rule.MonitoringLevelOnUserProceed = Common.Policy.MonitoringLevels.NotDefined;
                rule.MessageOnUserProceed = null;
                rule.EventActionOnUserAbort = Common.Policy.EventActions.NotDefined;
                rule.MonitoringLevelOnUserAbort = Common.Policy.MonitoringLevels.NotDefined;
            }
            rule.ToDefItem();
        }

        /// <summary>
        /// Builds a new rule matching one whitelist predicate. Its header is an AND of the original
        /// rule's non-complex children, followed by either a MultiCondition AND holding the
        /// original multi-condition children plus the whitelist wrapper, or the wrapper alone when
        /// there were none. Complex children not tagged MultiCondition are not copied. Blacklist
        /// rules pass their actions to the new rule.
        /// </summary>
        private static LegacyDataSecurityRule CreateWhitelistRule_(
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource,
            LegacyDataSecurityRule rule, bool isBlacklist,
            Common.Policy.Inspector.ContextPredicate whitelist, int ruleWeight)
        {
            // Both definitions are fetched from the data source on every call, once per whitelist
            // predicate.
            Common.Policy.Inspector.PolicyDefinition securityRuleDef =
                policyDataSource.GetDefMetadata(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.DataSecurityRules, null, false, true);
            Common.Policy.Inspector.PolicyDefinition complexPredDef =
                policyDataSource.GetDefMetadata(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.ComplexPredicates, null, false, true);

            // The whitelist predicate is wrapped in its own AND complex predicate tagged
            // WhitelistCondition, the same tag the base-rule cleanup looks for.
            Common.Policy.Inspector.ComplexPredicate whitelistComplexPred =
                new Caltavex.Common.Policy.Inspector.ComplexPredicate(complexPredDef)
                {
                    Tag =
                        Common.Policy.Inspector.PredicateTagValues.WhitelistCondition.ToString(),
                    Operator = Common.Policy.Inspector.PredicateOps.AND
                };
            whitelistComplexPred.Children.Add(whitelist);

            Common.Policy.Inspector.ComplexPredicate mergedHeaderPred =
                new Caltavex.Common.Policy.Inspector.ComplexPredicate(complexPredDef);
            mergedHeaderPred.Operator = Common.Policy.Inspector.PredicateOps.AND;
            ICollection<Common.Policy.Inspector.BasePredicate> additionalPred =
                new List<Common.Policy.Inspector.BasePredicate>();

            Common.Policy.Inspector.ComplexPredicate complexRuleClause;
            foreach (Common.Policy.Inspector.BasePredicate childPred in rule.Predicate.Children)
            {
                if (childPred.Type != Common.Policy.Inspector.PredicateTypes.Complex)
                {
                    mergedHeaderPred.Children.Add(childPred);
                }
                else
                {
                    complexRuleClause =
                        ((Common.Policy.Inspector.ComplexPredicate) childPred);
                    if (complexRuleClause.Tag ==
                        Common.Policy.Inspector.PredicateTagValues.MultiCondition.ToString())
                    {
                        foreach (Common.Policy.Inspector.BasePredicate innerChild in
                            complexRuleClause.Children)
                        {
                            // Existing whitelist conditions inside the MultiCondition are skipped,
                            // so the new rule holds only the whitelist it was created for.
                            if (innerChild.Tag !=
                                Common.Policy.Inspector.PredicateTagValues.WhitelistCondition.
                                ToString())
                            {
                                additionalPred.Add(innerChild);
                            }
                        }
                    }
                }
            }
            // The new whitelist goes inside a MultiCondition only when other conditions existed
            // there; otherwise it sits directly under the header.
            if (additionalPred.Count > 0)
            {
                Common.Policy.Inspector.ComplexPredicate multCondition =
                    new Caltavex.Common.Policy.Inspector.ComplexPredicate(complexPredDef)
                    {
                        Operator = Common.Policy.Inspector.PredicateOps.AND,
                        Tag =
                            Common.Policy.Inspector.PredicateTagValues.MultiCondition.
                            ToString()
                    };
                foreach (Common.Policy.Inspector.BasePredicate child in additionalPred)
                {
                    multCondition.Children.Add(child);
                }
                multCondition.Children.Add(whitelistComplexPred);
                mergedHeaderPred.Children.Add(multCondition);
            }
            else
            {
                mergedHeaderPred.Children.Add(whitelistComplexPred);
            }
            // The rule is named after the whitelist's parameter values definition and keeps the
            // original rule's policy name.
            LegacyDataSecurityRule whitelistSecRule =
                new LegacyDataSecurityRule(securityRuleDef)
                {
                    Predicate = mergedHeaderPred,
                    PolicyName = rule.PolicyName,
                    Name = whitelist.ParameterValuesDefinition.Name,
                    Weight = ruleWeight
                };
            // For whitelist-only rules the new rule keeps the defaults of a freshly created rule.
            if (isBlacklist)
            {
                whitelistSecRule.Action = rule.Action;
                whitelistSecRule.MonitoringLevel = rule.MonitoringLevel;
                whitelistSecRule.EventAction = rule.EventAction;
                whitelistSecRule.Message = rule.Message;
                whitelistSecRule.EventActionOnUserProceed = rule.EventActionOnUserProceed;
                whitelistSecRule.MonitoringLevelOnUserProceed = rule.MonitoringLevelOnUserProceed;
                whitelistSecRule.MessageOnUserProceed = rule.MessageOnUserProceed;
                whitelistSecRule.EventActionOnUserAbort = rule.EventActionOnUserAbort;
                whitelistSecRule.MonitoringLevelOnUserAbort = rule.MonitoringLevelOnUserAbort;
            }
            return whitelistSecRule;
        }

        /// <summary>
        /// Returns true unless the first tagged child found says otherwise: a MultiCondition child
        /// is searched recursively, and a WhitelistCondition child makes the rule a blacklist
        /// unless its operator is NOT. A header with no tagged complex child counts as a blacklist;
        /// a whitelist wrapper with operator NOT gives false.
        /// </summary>
        private static bool IsBlacklist_(Common.Policy.Inspector.ComplexPredicate headerPred)
        {
            bool isBlackList = true;
            Common.Policy.Inspector.ComplexPredicate pred;
            foreach (Common.Policy.Inspector.BasePredicate child in headerPred.Children)
            {
                if (child.Type == Common.Policy.Inspector.PredicateTypes.Complex)
                {
                    pred = ((Common.Policy.Inspector.ComplexPredicate) child);
                    if (pred.Tag ==
                        Common.Policy.Inspector.PredicateTagValues.MultiCondition.ToString())
                    {
                        isBlackList = IsBlacklist_(pred);
                        break;
                    }
                    else if (pred.Tag ==
                        Common.Policy.Inspector.PredicateTagValues.WhitelistCondition.ToString())
                    {
                        isBlackList =
                            !(pred.Operator == Common.Policy.Inspector.PredicateOps.NOT);
                        break;
                    }
                }
            }
            return isBlackList;
        }

        /// <summary>
        /// Tags the first complex child of every Wi-Fi rule in the protector body's "$7-^$SecRules"
        /// definition as a whitelist condition. Stored rules are read from the first page; when
        /// none are stored, pending additions are used. Pending added or edited copies are changed
        /// in place, and the body is stamped version 8.
        /// </summary>
        private static DlpPolicy UpdateWifiWhitelistPredicateTags_(DlpPolicy upgradedPolicy,
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            BasePolicyBody body = upgradedPolicy.GetBody(@"$$$protector");
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$SecRules", false);

            uint pageIndex;
            bool hasMoreItems;
            IList<Common.Policy.Inspector.DefItem> ruleItems =
                policyDataSource.GetAllDefItems(
                    dbManager, inspectorDefinition.Id, 1000,
                    0, null, false, true, false, false, out hasMoreItems, out pageIndex);

            // A new policy may have its rules only as pending additions, so those are used when
            // nothing is stored yet.
            if (ruleItems.Count == 0)
            {
                ruleItems = inspectorDefinition.ModificationsDescriptor.AddedItems;
            }

            Common.Policy.Inspector.DefItem item;
            Common.Policy.Inspector.DataSecurityRule security;
            foreach (Common.Policy.Inspector.DefItem ruleItem in ruleItems)
            {
                // Rules whose channel cannot be determined read as Unrecognized and are skipped
                // along with every non-Wi-Fi rule.
                if (GetChannel_(ruleItem) != Common.Policy.Inspector.Channels.Wifi)
                {
                    continue;
                }
                ruleItem.Definition = inspectorDefinition;
                // The pending added copy is preferred, then the pending edited copy, and finally
                // the stored item itself.
                if (IsAltered_(inspectorDefinition.ModificationsDescriptor.AddedItems, ruleItem, out item))
                {
                    security = new Common.Policy.Inspector.DataSecurityRule(new Common.Policy.Inspector.DefItemRef(item).TargetItem);
                    // Rules with an empty name are not tagged.
                    if (security.Name != string.Empty)
                    {
                        AddTagToRule_(security);
                    }
                }
                else
                {
                    IsAltered_(inspectorDefinition.ModificationsDescriptor.EditedItems, ruleItem, out item);
                    security = new Common.Policy.Inspector.DataSecurityRule(new Common.Policy.Inspector.DefItemRef(item).TargetItem);
                    if (security.Name != string.Empty)
                    {
                        AddTagToRule_(security);
                    }
                }
                item.Name = item.Name;
                item.ToDefItem();
            }
            // Stamps version 8 even when no Wi-Fi rules were found.
            upgradedPolicy.SetBody(body, 8);
            return upgradedPolicy;
        }

        /// <summary>
        /// Reads the first page of global end-user message layouts and, for global Protector
        /// layouts triggered by the anti-virus source that have no SecurityAction entry and whose
        /// admin message type is not AntiVirusScanAskUser, adds a reference to the layout in the
        /// protector body's "$7-^$EndUserMsgs" definition. The body is then stamped version 8.
        /// </summary>
        private static DlpPolicy UpgradeProtectorToVer8_(DlpPolicy upgradedPolicy,
            Caltavex.Utils.DB.DBManager dbManager, IDefinitionDataSource policyDataSource)
        {
            #region Convert (Built-in) Ask User... message layout
            
            BasePolicyBody body = upgradedPolicy.GetBody(@"$$$protector");
            Common.Policy.Inspector.PolicyDefinition messagesDef =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$EndUserMsgs", false);
            uint pageInfo;
            bool moreInfo;
            IList<Common.Policy.Inspector.DefItem> definitions =
                policyDataSource.GetAllDefItems(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.EndUserMessagesLayouts, 1000, 0,
                    null, false, true, false, true, out moreInfo, out pageInfo);
            MessageCenterLayout layout;
            Common.Policy.TrayIconSources trigger;
            Common.Policy.AdminMessageTypes messageType;
            Common.Policy.Inspector.DefItemRef item;
            foreach (Common.Policy.Inspector.DefItem defItem in definitions)
            {
                layout = new MessageCenterLayout(defItem);
                if (!layout.Global)
                {
                    continue;
                }
                if (layout.LayoutType == MessageCenterLayoutTypes.Protector)
                {
                    // Enum.Parse throws when a global Protector layout has no valid TrayIconSource
                    // entry; the same applies to the AdminMessageType entry below.
                    trigger =
                        (Common.Policy.TrayIconSources) Enum.Parse(
                                                            typeof (Common.Policy.TrayIconSources),
                                                            layout[MessageContextItems.TrayIconSource]);
                    if (trigger == Common.Policy.TrayIconSources.AntiVirus 
                        && !layout.Metadata.Contains(MessageContextItems.SecurityAction))
                    {
                        messageType = (Common.Policy.AdminMessageTypes)Enum.Parse(
                            typeof(Common.Policy.AdminMessageTypes),
                            layout[MessageContextItems.AdminMessageType]);
                        if (messageType != Common.Policy.AdminMessageTypes.AntiVirusScanAskUser)
                        {
                            // Creating a reference on the messages definition and assigning its
                            // TargetItem is what links the layout into this policy's messages.
                            item = new Common.Policy.Inspector.DefItemRef(messagesDef);
                            item.TargetItem = defItem;
                        }
                    }
                }
            }

            upgradedPolicy.SetBody(body, 8);

            #endregion

            return upgradedPolicy;
        }

        /// <summary>
        /// Non-global settings bodies are only restamped version 7. For the global body, the first
        /// global Administration layout whose admin message type is MissingEncryptionApplication is
        /// referenced from the body's messages definition, and two content-inspection values are
        /// copied from the embedded default policy, overwriting existing values.
        /// </summary>
        private static void UpgradeSettingsPolicyBodyToVer7_(DlpPolicy upgradedPolicy,
             Caltavex.Utils.DB.DBManager dbManager,IPolicyDataSource policyDataSource, bool global)
        {
            Common.Policy.Inspector.SettingsPolicyBody body =
                (Common.Policy.Inspector.SettingsPolicyBody)upgradedPolicy.GetBody(@"$$$settings");

            if (!global)
            {
                upgradedPolicy.SetBody(body, 7);
                return;
            }

            IEnumerable<Common.Policy.Inspector.DefItem> layoutItemsToSave =
                GetAdminEndUserMessages_(new []{MessageCenterLayoutTypes.Administration}, policyDataSource, dbManager);
            Common.Policy.Inspector.DefItem item = null;
            MessageCenterLayout layout;
            Common.Policy.AdminMessageTypes messageType;
            foreach (Common.Policy.Inspector.DefItem defItem in layoutItemsToSave)
            {
                layout = new MessageCenterLayout(defItem);
                // Enum.Parse throws when an Administration layout has no valid AdminMessageType
                // entry.
                messageType = (Common.Policy.AdminMessageTypes)Enum.Parse(typeof (Common.Policy.AdminMessageTypes), layout[MessageContextItems.AdminMessageType]);
                if (messageType == Common.Policy.AdminMessageTypes.MissingEncryptionApplication)
                {
                    item = defItem;
                    // The first matching layout wins; the search stops there.
                    break;
                }
            }
            Common.Policy.Inspector.PolicyDefinition messagesDef =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$EndUserMsgs", false);
            new Common.Policy.Inspector.DefItemRef(messagesDef).TargetItem = item;

            Common.Policy.DlpPolicy newSettingsPolicy = GetNewGlobalSettingsPolicy_();
            Common.Policy.Inspector.SettingsPolicyBody newBody =
                (Common.Policy.Inspector.SettingsPolicyBody)newSettingsPolicy.GetBody(@"$$$settings");
            // Ignored URL fields and the cloud storage whitelist expression are taken from the
            // default policy, replacing any values already in the body.
            body[Common.Policy.SettingsPolicyProperties.ContentInspection.IgnoredURLFields.ToString()] =
                newBody[Common.Policy.SettingsPolicyProperties.ContentInspection.IgnoredURLFields.ToString()];
            body[Common.Policy.SettingsPolicyProperties.ContentInspection.CloudStorageWhitelistRegex.ToString()] =
                newBody[Common.Policy.SettingsPolicyProperties.ContentInspection.CloudStorageWhitelistRegex.ToString()];
            upgradedPolicy.SetBody(body, 7);
        }

        /// <summary>
        /// Global settings bodies get their admin end-user message references reset; specific
        /// bodies are only restamped version 5.
        /// </summary>
        private static void UpgradeSettingsPolicyBodyToVer5_(DlpPolicy upgradedPolicy,
             Caltavex.Utils.DB.DBManager dbManager,IPolicyDataSource policyDataSource,  bool isGlobal)
        {
            BasePolicyBody body = upgradedPolicy.GetBody(@"$$$settings");
            if (isGlobal)
            {
                ResetGlobalAdminEndUserMessages_(body, dbManager, policyDataSource);
            }
            upgradedPolicy.SetBody(body, 5);
        }

        /// <summary>
        /// Replaces the messages referenced by a global settings body with the current global
        /// Administration, hard-disk encryption and media encryption layouts. Every stored item of
        /// the body's messages definition (first page) is removed first, then a reference is added
        /// for each collected layout. The order matters: removing after adding would drop the new
        /// references as well.
        /// </summary>
        private static void ResetGlobalAdminEndUserMessages_(BasePolicyBody body, 
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource)
        {
            IEnumerable<Common.Policy.Inspector.DefItem> layoutItemsToSave =
                GetAdminEndUserMessages_(new[]
                    {
                        MessageCenterLayoutTypes.Administration,
                        MessageCenterLayoutTypes.HardDiskEncryption, 
                        MessageCenterLayoutTypes.MediaEncryption
                    },
                    policyDataSource, 
                    dbManager);
            
            Common.Policy.Inspector.PolicyDefinition messagesDef =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$EndUserMsgs", false);

            uint pageInfo;
            bool moreInfo;
            IList<Common.Policy.Inspector.DefItem> definitions =
                policyDataSource.GetAllDefItems(dbManager,
                                                messagesDef.Id,
                                                1000,
                                                0,
                                                null,
                                                false,
                                                true,
                                                false,
                                                true,
                                                out moreInfo,
                                                out pageInfo);
            foreach (Common.Policy.Inspector.DefItem item in definitions)
            {
                item.RemoveFromDefinition();
            }

            foreach (Common.Policy.Inspector.DefItem item in layoutItemsToSave)
            {
                new Common.Policy.Inspector.DefItemRef(messagesDef).TargetItem = item;
            }
        }

        /// <summary>
        /// Returns the global layouts, from the first page of the reserved layouts definition,
        /// whose layout type is in desiredTypes, in stored order. An empty desiredTypes yields an
        /// empty list.
        /// </summary>
        private static IEnumerable<Common.Policy.Inspector.DefItem> GetAdminEndUserMessages_(
            ICollection<MessageCenterLayoutTypes> desiredTypes,
            IDefinitionDataSource policyDataSource, Caltavex.Utils.DB.DBManager dbManager)
        {
            IList<Common.Policy.Inspector.DefItem> layoutItemsToSave = new List<Common.Policy.Inspector.DefItem>();
            bool moreInfo;
            uint pageNumber;
            IList<Common.Policy.Inspector.DefItem> items =
                policyDataSource.GetAllDefItems(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.EndUserMessagesLayouts,
                    1000, 0, null,
                    false, true, false, true, out moreInfo, out pageNumber);
            MessageCenterLayout layout;
            foreach (Common.Policy.Inspector.DefItem item in items)
            {
                layout = new MessageCenterLayout(item);
                if (layout.Global && (desiredTypes.Contains(layout.LayoutType)))
                {
                    layoutItemsToSave.Add(item);
                }
            }
            return layoutItemsToSave;
        }

        /// <summary>
        /// Rewrites the protector body by passing its legacy-format text through
        /// SecurityPolicyFormatter, keeps its definitions and inline definitions, and stamps
        /// version 10; the version-7 and version-9 steps follow the same pattern.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradeProtectorToVer10_(
            Common.Policy.DlpPolicy policy)
        {
            Common.Policy.Inspector.ProtectorPolicyBody oldProtectorPolicyBody =
                (Common.Policy.Inspector.ProtectorPolicyBody) policy.GetBody(@"$$$protector");
            Common.Policy.SecurityPolicyFormatter policyFormatter =
                new Common.Policy.SecurityPolicyFormatter(oldProtectorPolicyBody.GetLegacyBody());
            Common.Policy.Inspector.ProtectorPolicyBody newProtectorPolicyBody =
                new Common.Policy.Inspector.ProtectorPolicyBody(policyFormatter.ToString(),
                    oldProtectorPolicyBody.Definitions,
                    oldProtectorPolicyBody.InlineDefinitions);
            policy.SetBody(@"$$$protector", newProtectorPolicyBody, 10);
            return policy;
        }

        /// <summary>
        /// Same reformatting as the neighbouring steps, plus a reference to the global Protector
        /// layout for the UATP source with a Block action in the rebuilt body's "$7-^$EndUserMsgs"
        /// definition; the body is stamped version 11.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradeProtectorToVer11_(
            Common.Policy.DlpPolicy policy, IPolicyDataSource policyDataSource,
            Caltavex.Utils.DB.DBManager dbManager)
        {
            Common.Policy.Inspector.ProtectorPolicyBody oldProtectorPolicyBody =
                (Common.Policy.Inspector.ProtectorPolicyBody) policy.GetBody(@"$$$protector");
            Common.Policy.SecurityPolicyFormatter policyFormatter =
                new Common.Policy.SecurityPolicyFormatter(oldProtectorPolicyBody.GetLegacyBody());
            Common.Policy.Inspector.ProtectorPolicyBody newProtectorPolicyBody =
                new Common.Policy.Inspector.ProtectorPolicyBody(policyFormatter.ToString(),
                    oldProtectorPolicyBody.Definitions,
                    oldProtectorPolicyBody.InlineDefinitions);
            Common.Policy.Inspector.PolicyDefinition messagesDef =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(newProtectorPolicyBody,
                    @"$7-^$EndUserMsgs", false);

            // GetMessageForSource_ returns null when no global layout matches both the source and
            // the action.
            Common.Policy.Inspector.DefItem item = GetMessageForSource_(policyDataSource,
                dbManager, MessageCenterLayoutTypes.Protector, Common.Policy.TrayIconSources.UATP,
                Common.Policy.SecurityActions.Block);

            new Common.Policy.Inspector.DefItemRef(messagesDef).TargetItem = item;

            policy.SetBody(@"$$$protector", newProtectorPolicyBody, 11);
            return policy;
        }

        private static Common.Policy.DlpPolicy UpgradeProtectorToVer9_(
            Common.Policy.DlpPolicy policy)
        {
            Common.Policy.Inspector.ProtectorPolicyBody oldProtectorPolicyBody =
                (Common.Policy.Inspector.ProtectorPolicyBody) policy.GetBody(@"$$$protector");
            Common.Policy.SecurityPolicyFormatter policyFormatter =
                new Common.Policy.SecurityPolicyFormatter(oldProtectorPolicyBody.GetLegacyBody());
            Common.Policy.Inspector.ProtectorPolicyBody newProtectorPolicyBody =
                new Common.Policy.Inspector.ProtectorPolicyBody(policyFormatter.ToString(),
                    oldProtectorPolicyBody.Definitions,
                    oldProtectorPolicyBody.InlineDefinitions);
            policy.SetBody(@"$$$protector", newProtectorPolicyBody, 9);
            return policy;
        }

        private static Common.Policy.DlpPolicy UpgradeProtectorToVer7_(
            Common.Policy.DlpPolicy policy)
        {
            Common.Policy.Inspector.ProtectorPolicyBody oldProtectorPolicyBody =
                (Common.Policy.Inspector.ProtectorPolicyBody) policy.GetBody("$$$protector");
            Common.Policy.SecurityPolicyFormatter policyFormatter =
                new Common.Policy.SecurityPolicyFormatter(oldProtectorPolicyBody.GetLegacyBody());
            Common.Policy.Inspector.ProtectorPolicyBody newProtectorPolicyBody =
                new Common.Policy.Inspector.ProtectorPolicyBody(policyFormatter.ToString(),
                    oldProtectorPolicyBody.Definitions,
                    oldProtectorPolicyBody.InlineDefinitions);
            policy.SetBody("$$$protector", newProtectorPolicyBody, 7);
            return policy;
        }

        /// <summary>
        /// Adds a new messages definition to the settings body (global and specific alike),
        /// references the built-in Administration layouts only for the global body, converts two
        /// legacy values, and stamps version 4.
        /// </summary>
        private static void UpgradeSettingsPolicyBodyToVer4_(
            Common.Policy.DlpPolicy upgradedPolicy,  
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource,
             bool isGlobal)
        {
            Common.Policy.BasePolicyBody body = upgradedPolicy.GetBody(@"$$$settings");
            Common.Policy.Inspector.PolicyDefinition messagesDef =
                AddBuiltinAdminEndUserMessagesDef_(dbManager,
                                                       policyDataSource, body);
            if (isGlobal)
            {
                AddBuiltinAdminEndUserMessages_(dbManager, policyDataSource, messagesDef);
            }
            UpdateSettingsPolicyValuesToVer4_((Common.Policy.Inspector.SettingsPolicyBody)body);
            upgradedPolicy.SetBody(body, 4);
        }

        /// <summary>
        /// Creates a new, empty messages definition in the database under an unused
        /// "$7-^$EndUserMsgs" name and registers it in the body's definitions, replacing any entry
        /// that already has that name.
        /// </summary>
        private static Common.Policy.Inspector.PolicyDefinition
            AddBuiltinAdminEndUserMessagesDef_(
                Caltavex.Utils.DB.DBManager dbManager,
                IPolicyDataSource policyDataSource, Common.Policy.BasePolicyBody body)
        {
            // GetUnusedDefName_ reuses the body's existing definition name with this prefix when
            // the database does not already use it, otherwise generates the prefix plus a new
            // GUID.
            string availableDefName = GetUnusedDefName_(body, @"$7-^$EndUserMsgs", policyDataSource,
                                                        dbManager);

            Common.Policy.Inspector.PolicyDefinition messagesDef =
                Common.Policy.Inspector.PolicyDefinition.CreateOfflineDefinition(false);
            messagesDef.Name = availableDefName;

            // CreateDef returns the stored definition; that returned object is kept, not the
            // offline one created above.
            messagesDef = policyDataSource.CreateDef(dbManager, messagesDef,
                                                         false);

            body.Definitions[availableDefName] = messagesDef;
            return messagesDef;
        }

        /// <summary>
        /// Two value conversions for version 4 bodies. AllowNonEncryptedReadOnly changes meaning
        /// and type: a stored true becomes 0 and false becomes 1. The legacy
        /// FileShadowingMaxCacheSizeInMB value, when present, is copied into the content-inspection
        /// MaxFileCacheSizeInMB key, and the legacy key stays in the body.
        /// </summary>
        private static void UpdateSettingsPolicyValuesToVer4_(
            Common.Policy.Inspector.SettingsPolicyBody body)
        {
            if (body.HasItem(
                    Common.Policy.SettingsPolicyProperties.MediaEncryption.AllowNonEncryptedReadOnly.
                        ToString()))
            {
                // Convert.ToBoolean accepts a stored bool or the strings "True"/"False"; other
                // text throws FormatException.
                bool allowNonEncrypted =
                    Convert.ToBoolean(
                        body[Common.Policy.SettingsPolicyProperties.MediaEncryption.AllowNonEncryptedReadOnly.ToString
                            ()]);

                body[Common.Policy.SettingsPolicyProperties.MediaEncryption.AllowNonEncryptedReadOnly.ToString
                    ()] =
                    Convert.ToInt32(!allowNonEncrypted);
            }

            if (body.HasItem("FileShadowingMaxCacheSizeInMB"))
            {
                body[Common.Policy.SettingsPolicyProperties.ContentInspection.MaxFileCacheSizeInMB.ToString
                    ()] =
                    body["FileShadowingMaxCacheSizeInMB"];
            }
        }

        /// <summary>
        /// References every global Administration layout, from the first page of the reserved
        /// layouts definition, in the given messages definition.
        /// </summary>
        private static void AddBuiltinAdminEndUserMessages_(Caltavex.Utils.DB.DBManager dbManager,
            IPolicyDataSource policyDataSource,
            Common.Policy.Inspector.PolicyDefinition endUserMessagesDef)
        {
            bool hasMoreItems;
            uint fromIndex;
            IList<Common.Policy.Inspector.DefItem> items =
                policyDataSource.GetAllDefItems(
                    dbManager, Common.Policy.Inspector.ReservedDefinitions.EndUserMessagesLayouts,
                    1000, 0, null, false, true, false, true, out hasMoreItems, out fromIndex);

            foreach (Common.Policy.Inspector.DefItem item in items)
            {
                MessageCenterLayout layout = new MessageCenterLayout(item);
                if (layout.Global && layout.LayoutType == MessageCenterLayoutTypes.Administration)
                {
                    new Common.Policy.Inspector.DefItemRef(endUserMessagesDef).
                        TargetItem = item;
                }
            }
        }

        /// <summary>
        /// Converts numeric context parameters in every definition of the given feature body.
        /// Pending additions and stored items (pending edits preferred) are upgraded in place; the
        /// descriptor is then cleared, the upgraded pending additions are added again and the
        /// stored items are registered as edits. The body is stamped with the given version.
        /// </summary>
        private static void UpgradePolicyEnums_(Common.Policy.DlpPolicy policy,  Caltavex.Utils.DB.DBManager dbManager,
            IPolicyDataSource policyDataSource, string feature, int version)
        {
            Common.Policy.BasePolicyBody body = policy.GetBody(feature);

            foreach (Common.Policy.Inspector.PolicyDefinition definition in body.Definitions.Values)
            {
                // Upgrade added items
                List<Common.Policy.Inspector.DefItem> editedItems =
                    new List<Common.Policy.Inspector.DefItem>();
                foreach (Common.Policy.Inspector.DefItem item in definition.ModificationsDescriptor.AddedItems)
                {
                    // The result is not needed: UpgradeDefItem_ changes the item in place, and
                    // every item is re-registered below whether or not it changed.
                    UpgradeDefItem_(item);
                    editedItems.Add(item);
                }

                List<Common.Policy.Inspector.DefItem> addedItems =
                    new List<Common.Policy.Inspector.DefItem>();
                bool hasMoreItems;
                uint fromIndex;
                IList<Common.Policy.Inspector.DefItem> items =
                    policyDataSource.GetAllDefItems(dbManager, definition.Id, 1000, 0,
                                                        null, false, true, false, false,
                                                        out hasMoreItems, out fromIndex);
                Common.Policy.Inspector.DefItem updatedItem;
                foreach (Common.Policy.Inspector.DefItem item in items)
                {
                    // The return value is ignored; updatedItem is the pending edit when one
                    // exists, otherwise the stored item.
                    IsAltered_(definition.ModificationsDescriptor.EditedItems, item, out updatedItem);
                    UpgradeDefItem_(updatedItem);
                    addedItems.Add(updatedItem);
                }
                
                // Clearing before replaying means the two lists built above must cover everything
                // that should stay pending.
                definition.ModificationsDescriptor.Clear();
                foreach (Common.Policy.Inspector.DefItem item in editedItems)
                {
                    definition.ModificationsDescriptor.AddItem(item);
                }
                foreach (Common.Policy.Inspector.DefItem item in addedItems)
                {
                    definition.ModificationsDescriptor.EditItem(item);
                }
            }

            policy.SetBody(body, version);
        }

        /// <summary>
        /// Looks for an item with the same id in items, compared through CompareIds. On a match,
        /// returns true with the found copy; otherwise returns false and hands back the input item,
        /// so itemToEdit is never null for a non-null input.
        /// </summary>
        private static bool IsAltered_(IEnumerable<Common.Policy.Inspector.DefItem> items,
                               Common.Policy.Inspector.DefItem item, out Common.Policy.Inspector.DefItem itemToEdit)
        {
            foreach (Common.Policy.Inspector.DefItem addedItem in items)
            {
                if (Common.Policy.DlpPolicyUtils.CompareIds(addedItem.Id, item.Id))
                {
                    itemToEdit = addedItem;
                    return true;
                }
            }
            itemToEdit = item;
            return false;
        }

        /// <summary>
        /// For an item of the reserved context-predicates definition, replaces a numeric
        /// ContextParameter with the ContextParameters_344 name for that number; "7" becomes that
        /// enum's name for 7, or stays "7" if no member has that value. Other items are searched
        /// recursively through their DefItem children. Returns whether any conversion happened.
        /// </summary>
        private static bool UpgradeDefItem_(Common.Policy.Inspector.DefItem item)
        {
            bool isModified = false;
            if (item.Definition.Id == null)
            {
                return false;
            }
            // Convert.ToInt32 throws for non-numeric ids, which stops the whole enum upgrade.
            Int32 defId = Convert.ToInt32(item.Definition.Id);
            Common.Policy.Inspector.ContextPredicate ctxItem;
            int paramEnum;
            if (defId == (Int32)Common.Policy.Inspector.
                                ReservedDefinitions.ContextPredicates)
            {
                ctxItem = new Common.Policy.Inspector.ContextPredicate(item);
                // Already-converted parameters are names, so TryParse fails on them and they are
                // left alone.
                if (int.TryParse(ctxItem.ContextParameter, out paramEnum))
                {
                    ctxItem.ContextParameter = ((ContextParameters_344)paramEnum).ToString();
                    isModified = true;
                }
            }
            else if (item.Children != null)
            {
                foreach (Common.Policy.Inspector.IDefItemNode child in item.Children.Values)
                {
                    if (child.ObjType == Common.Policy.Inspector.DefObjType.DefItem)
                    {
                        // Results are OR-ed so one converted child marks the whole item as
                        // modified.
                        isModified |= UpgradeDefItem_((Common.Policy.Inspector.DefItem)child);
                    }
                }
            }
            return isModified;
        }

        /// <summary>
        /// Clears the action, event action and monitoring level of every rule whose channel is
        /// NetworkShare, then stamps the feature body with currentVersion through
        /// ModifySecurityRules_.
        /// </summary>
        private static void AdaptNetworkSharesChannel_(Common.Policy.DlpPolicy policy,
            string feature, int currentVersion,  Caltavex.Utils.DB.DBManager dbManager,
            IPolicyDataSource policyDataSource)
        {
            ModifySecurityRules_(policy, feature, currentVersion, dbManager, policyDataSource,
                delegate(Common.Policy.Inspector.DataSecurityRule rule)
                {
                    object unused;
                    Common.Policy.Inspector.Channels? channel = LegacyDlpPolicyUtils.GetSecurityRuleChannel(rule, out unused);
                    if (channel == null || channel != Common.Policy.Inspector.Channels.NetworkShare)
                    {
                        return false;
                    }
                    rule.Action = Common.Policy.SecurityActions.NotDefined;
                    rule.EventAction = Common.Policy.EventActions.NotDefined;
                    rule.MonitoringLevel = Common.Policy.MonitoringLevels.NotDefined;
                    return true;
                });
        }

        /// <summary>
        /// Return true from the callback when the object was changed and must be saved.
        /// </summary>
        private delegate bool CallBack <T>(T obj);

        /// <summary>
        /// Applies callback to every stored rule of the feature's "$7-^$SecRules" definition (first
        /// page) and registers each rule it reports as changed as a pending edit. Pending edits
        /// already in the descriptor are not consulted, so the callback sees the stored version.
        /// The body is then stamped with currentVersion.
        /// </summary>
        private static void ModifySecurityRules_(Common.Policy.DlpPolicy policy,
            string feature, int currentVersion, Caltavex.Utils.DB.DBManager dbManager,
            IPolicyDataSource policyDataSource, CallBack<Common.Policy.Inspector.DataSecurityRule> callback)
        {
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(policy, feature, @"$7-^$SecRules");

            bool dummy;
            uint dummy2;
            IList<Common.Policy.Inspector.DefItem> definitionItems =
                policyDataSource.GetAllDefItems(dbManager, inspectorDefinition.Id, 1000,
                    0, null, false, true, false, false, out dummy, out dummy2);
            // Copy list of items to list of references along with other info - parent we are working on and so on
            IList<Common.Policy.Inspector.DefItemRef> definitionItemRefs =
                new List<Common.Policy.Inspector.DefItemRef>(definitionItems.Count);
            foreach (Common.Policy.Inspector.DefItem item in definitionItems)
            {
                // Each stored item is wrapped as a reference so the rule can be read from and
                // written back to the reference's target.
                definitionItemRefs.Add(new Common.Policy.Inspector.DefItemRef(item));
            }

            Common.Policy.Inspector.DataSecurityRule rule;
            // For each item - update if required
            foreach (Common.Policy.Inspector.DefItemRef itemRef in definitionItemRefs)
            {
                rule = new Common.Policy.Inspector.DataSecurityRule(itemRef.TargetItem);
                if (callback(rule))
                {
                    itemRef.TargetItem = rule.ToDefItem();
                    // EditItem adds to the existing descriptor; nothing is cleared here.
                    inspectorDefinition.ModificationsDescriptor.EditItem(itemRef.ToDefItem());
                }
            }

            Common.Policy.BasePolicyBody inspectorBody = policy.GetBody(feature);
            policy.SetBody(inspectorBody, currentVersion);
        }

        /// <summary>
        /// Only restamps the protector body as version 5.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradeToProtectorVer5_(Common.Policy.DlpPolicy policy)
        {
            Common.Policy.Inspector.ProtectorPolicyBody oldProtectorPolicyBody =
                (Common.Policy.Inspector.ProtectorPolicyBody) policy.GetBody(@"$$$protector");
            policy.SetBody(oldProtectorPolicyBody, 5);
            return policy;
        }

        // makes CALTAVEX_CONNECTION_ACCESSPOINT_CHANNEL_PRED into a complex predicate which also has
        // CALTAVEX_CONNECTION_ACCESSPOINT_TYPE_PRED as one of its children context predicates
        private static void FixWifiWhitelistStructure_(Caltavex.Utils.DB.DBManager dbManager,
            IPolicyDataSource policyDataSource,
            Common.Policy.Inspector.DataSecurityRule rule)
        {
            // Rebuilds a Wi-Fi rule's header: the LinkType context child and the complex child
            // (the last of each found) are taken out and merged into a new AND complex predicate,
            // placed after the other children. For children [Channel, LinkType, W] the result is
            // [Channel, AND(W, LinkType)]. If neither is found, an empty AND predicate is still
            // appended.
            Common.Policy.Inspector.ContextPredicate linkPred = null;
            Common.Policy.Inspector.ComplexPredicate complexConditions = null;
            ICollection<Common.Policy.Inspector.BasePredicate> remainder =
                new List<Common.Policy.Inspector.BasePredicate>();

            foreach (Common.Policy.Inspector.BasePredicate childPred in rule.Predicate.Children)
            {
                if (childPred.Type == Common.Policy.Inspector.PredicateTypes.Context &&
                    ((Common.Policy.Inspector.ContextPredicate)childPred).ContextParameter == @"LinkType")
                {
                    linkPred = (Common.Policy.Inspector.ContextPredicate) childPred;
                }
                else if (childPred.Type == Common.Policy.Inspector.PredicateTypes.Complex)
                {
                    complexConditions =
                        (Common.Policy.Inspector.ComplexPredicate) childPred;
                }
                else
                {
                    remainder.Add(childPred);
                }
            }

            // Children are cleared and re-added so the merged predicate ends up last, after the
            // untouched children in their original order.
            rule.Predicate.Children.Clear();
            foreach (Common.Policy.Inspector.BasePredicate child in remainder)
            {
                rule.Predicate.Children.Add(child);
            }
            rule.Predicate.Children.Add(
                FixWifiWhitelistStructure_(dbManager, policyDataSource, complexConditions, linkPred));
            // Re-serialising the rule makes the reference's target reflect the new structure.
            rule.ToDefItem();
        }

        // makes CALTAVEX_CONNECTION_ACCESSPOINT_CHANNEL_PRED into a complex predicate which also has
        // CALTAVEX_CONNECTION_ACCESSPOINT_TYPE_PRED as one of its children context predicates
        private static Common.Policy.Inspector.ComplexPredicate FixWifiWhitelistStructure_(
                Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource, Common.Policy.Inspector.ComplexPredicate whitelistPred,
                Common.Policy.Inspector.ContextPredicate linkPred)
        {
            // Fetched from the data source on every call, once per Wi-Fi rule.
            Common.Policy.Inspector.PolicyDefinition complexPredDef =
                policyDataSource.GetDefMetadata(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.ComplexPredicates, null, false, true);

            Common.Policy.Inspector.ComplexPredicate mergedPred =
                new Caltavex.Common.Policy.Inspector.ComplexPredicate(complexPredDef);
            mergedPred.Operator = Common.Policy.Inspector.PredicateOps.AND;

            // Null parts are skipped; the whitelist comes first, then the link predicate.
            if (whitelistPred != null)
            {
                mergedPred.Children.Add(whitelistPred);
            }
            if (linkPred != null)
            {
                mergedPred.Children.Add(linkPred);
            }

            return mergedPred;
        }

        // all wifi security rules are now based on a given wifi link
        // each security rule either checks if the active link is access point or peer to peer
        // or if it matches the details of some whitelist defining a new Wi-Fi link
        // this method adapts existing rules to the new structure
        private static Common.Policy.DlpPolicy FixWifiPredicateStructure_(
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource, Common.Policy.DlpPolicy policy)
        {
            BasePolicyBody body = policy.GetBody(@"$$$protector");
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.DlpPolicyUtils.GetPolicyDefinition(body, @"$7-^$SecRules", false);

            uint pageIndex;
            bool hasMoreItems;
            IList<Common.Policy.Inspector.DefItem> ruleItems =
                policyDataSource.GetAllDefItems(
                    dbManager, inspectorDefinition.Id, 1000,
                    0, null, false, true, false, false, out hasMoreItems, out pageIndex);
            // As in UpdateWifiWhitelistPredicateTags_, a policy whose rules exist only as pending
            // additions uses those.
            if (ruleItems.Count == 0)
            {
                ruleItems = inspectorDefinition.ModificationsDescriptor.AddedItems;
            }

            Common.Policy.Inspector.DefItem item;
            Common.Policy.Inspector.DataSecurityRule rule, editedRule;
            // for each security rule
            foreach (Common.Policy.Inspector.DefItem ruleItem in ruleItems)
            {
                // if it handles Wi-Fi channel then
                if (GetChannel_(ruleItem) != Common.Policy.Inspector.Channels.Wifi)
                {
                    continue;
                }
                ruleItem.Definition = inspectorDefinition;
                // Pending added copies are restructured first, then pending edits; otherwise the
                // stored item is changed.
                if (IsAltered_(inspectorDefinition.ModificationsDescriptor.AddedItems, ruleItem, out item))
                {
                    rule = new Common.Policy.Inspector.DataSecurityRule(new Common.Policy.Inspector.DefItemRef(item).TargetItem);
                    FixWifiWhitelistStructure_(dbManager, policyDataSource, rule);
                }
                else
                {
                    IsAltered_(inspectorDefinition.ModificationsDescriptor.EditedItems, ruleItem, out item);
                    editedRule = new Common.Policy.Inspector.DataSecurityRule(new Common.Policy.Inspector.DefItemRef(item).TargetItem);
                    FixWifiWhitelistStructure_(dbManager, policyDataSource, editedRule);
                }
                item.Name = item.Name;
                item.ToDefItem();
            }

            // Stamps version 6 even when no Wi-Fi rule was found.
            policy.SetBody(body, 6);
            return policy;
        }

        // get the channel predicate item form the given item, if there is no channel in that item it returns channel.Unrecognized
        private static Common.Policy.Inspector.Channels GetChannel_(Common.Policy.Inspector.DefItem defItemRef)
        {
            // The item is read as a reference whose target is the rule; a rule without a channel
            // predicate yields null, which becomes Unrecognized.
            object unused;
            Common.Policy.Inspector.DataSecurityRule security =
                new Common.Policy.Inspector.DataSecurityRule(
                new Common.Policy.Inspector.DefItemRef(defItemRef).TargetItem);
            return Common.Policy.DlpPolicyUtils.GetSecurityRuleChannel(security, out unused).GetValueOrDefault(
                Common.Policy.Inspector.Channels.Unrecognized);
        }

        private static Common.Policy.DlpPolicy UpgradeToProtectorVer4_(Common.Policy.DlpPolicy policy,
            Caltavex.Utils.DB.DBManager dbManager,IPolicyDataSource policyDataSource)
        {
            // Moves Wi-Fi security out of the legacy port settings into rules: a new
            // security-rules definition is created in the database and registered in the body,
            // access-point and peer-to-peer rules and one rule per custom Wi-Fi link group are
            // generated, each is referenced from the new definition, and the body is stamped
            // version 4.
            Common.Policy.Inspector.ProtectorPolicyBody oldProtectorPolicyBody =
                (Common.Policy.Inspector.ProtectorPolicyBody) policy.GetBody(@"$$$protector");

            // Get new def ref and add it to inline def map
            string availableDefName = GetUnusedDefName_(oldProtectorPolicyBody, @"$7-^$SecRules", policyDataSource,
                                                        dbManager);
            Common.Policy.Inspector.PolicyDefinition inspectorDefinition =
                Common.Policy.Inspector.PolicyDefinition.CreateOfflineDefinition(false);
            inspectorDefinition.Name = availableDefName;
            inspectorDefinition = policyDataSource.CreateDef(dbManager, inspectorDefinition,
                                                             false);
            oldProtectorPolicyBody.Definitions[availableDefName] = inspectorDefinition;

            Common.Policy.Inspector.PolicyDefinition securityRulesDef =
                policyDataSource.GetDefMetadata(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.DataSecurityRules, null, false, true);

            Common.Policy.Inspector.PolicyDefinition complexPredDef =
                policyDataSource.GetDefMetadata(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.ComplexPredicates, null, false, true);

            Common.Policy.Inspector.PolicyDefinition contextPredDef =
                policyDataSource.GetDefMetadata(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.ContextPredicates, null, false, true);

            Common.Policy.Inspector.DataSecurityRule apSecRule =
                GenerateWifiDataSecurityRule_(dbManager, policyDataSource, policy, securityRulesDef, complexPredDef,
                                              contextPredDef, LinkType.AccessPoint);
            Common.Policy.Inspector.DataSecurityRule p2pSecRule =
                GenerateWifiDataSecurityRule_(dbManager, policyDataSource, policy, securityRulesDef, complexPredDef,
                                              contextPredDef, LinkType.Peer2Peer);

            // The formatter reads the current protector body's legacy-format text, which holds the
            // port, link and custom group settings the rules are built from.
            Common.Policy.SecurityPolicyFormatter policyFormatter =
                new Common.Policy.SecurityPolicyFormatter(
                    policy.GetBody(@"$$$protector").GetLegacyBody());
            // Sets actions, logging and messages on the two built-in link rules before they are
            // added.
            AdjustWifiSecurityRules_(policyDataSource, dbManager ,policyFormatter, apSecRule, p2pSecRule);

            List<Common.Policy.Inspector.DataSecurityRule> whitelistRules =
                UpgradeWifiWhitelist_(dbManager, policyDataSource, securityRulesDef, complexPredDef, contextPredDef, policy,
                                      policyFormatter);

            // The two built-in link rules are added after the custom group rules.
            whitelistRules.Add(apSecRule);
            whitelistRules.Add(p2pSecRule);
            foreach (Common.Policy.Inspector.DataSecurityRule rule in whitelistRules)
            {
                // Creating a reference on the new definition and assigning its target adds the
                // rule to that definition; the reference is then re-serialised.
                Common.Policy.Inspector.DefItemRef ruleRef =
                    new Common.Policy.Inspector.DefItemRef(inspectorDefinition);
                ruleRef.TargetItem = rule.ToDefItem();
                ruleRef.ToDefItem();
            }

            policy.SetBody(oldProtectorPolicyBody, 4);
            return policy;
        }

        /// <summary>
        /// Builds a rule whose predicate is AND(Channel equals the Wi-Fi channel item, LinkType
        /// equals linkType's name), with IncidentOnly monitoring and the policy's name. Actions are
        /// left to the caller.
        /// </summary>
        private static Common.Policy.Inspector.DataSecurityRule
            GenerateWifiDataSecurityRule_(
                Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource,
                Common.Policy.DlpPolicy policy, Common.Policy.Inspector.PolicyDefinition securityRuleDef,
                Common.Policy.Inspector.PolicyDefinition complexPredDef,
                Common.Policy.Inspector.PolicyDefinition contextPredDef, LinkType linkType)
        {
            Common.Policy.Inspector.ContextPredicate predicateChannel =
                new Caltavex.Common.Policy.Inspector.ContextPredicate(contextPredDef);
            predicateChannel.ContextParameter = "Channel";
            predicateChannel.CompareMode = Common.Policy.Inspector.CompareModes.Equals;
            // All is used for the channel predicate, while link and whitelist predicates built by
            // GenerateContextPred_ use AnyOf.
            predicateChannel.ConditionalOperator = Common.Policy.Inspector.ConditionalOperators.All;
            predicateChannel.ParameterValuesDefinition =
                policyDataSource.GetDefMetadata(dbManager,
                    Common.Policy.Inspector.ReservedDefinitions.Channels, null, false, true);
            // GetChannelItemAndDef_ throws unless exactly one Wi-Fi channel item exists.
            predicateChannel.Values.Add(GetChannelItemAndDef_(dbManager, policyDataSource, Common.Policy.Inspector.Channels.Wifi));

            Common.Policy.Inspector.ContextPredicate predicateLinkType =
                GenerateContextPred_(contextPredDef, "LinkType", linkType.ToString());

            Common.Policy.Inspector.ComplexPredicate complexPredicate =
                new Caltavex.Common.Policy.Inspector.ComplexPredicate(complexPredDef);
            complexPredicate.Children.Add(predicateChannel);
            complexPredicate.Children.Add(predicateLinkType);
            complexPredicate.Operator = Common.Policy.Inspector.PredicateOps.AND;

            Common.Policy.Inspector.DataSecurityRule securityRule =
                new Caltavex.Common.Policy.Inspector.DataSecurityRule(securityRuleDef);
            securityRule.Predicate = complexPredicate;
            securityRule.MonitoringLevel = Common.Policy.MonitoringLevels.IncidentOnly;
            securityRule.PolicyName = policy.Name;
            return securityRule;
        }

        /// <summary>
        /// When the Wi-Fi port is set to Restrict, each built-in link takes its own action and
        /// logging, and an access-point Restrict becomes Block; otherwise both links take the
        /// port's action and logging. Each rule then gets the global Protector Wi-Fi layout
        /// matching its action, or null when none exists.
        /// </summary>
        private static void AdjustWifiSecurityRules_(
            IPolicyDataSource policyDataSource, 
            Caltavex.Utils.DB.DBManager dbManager, Common.Policy.SecurityPolicyFormatter policyFormatter,
            Common.Policy.Inspector.DataSecurityRule apSecRule, Common.Policy.Inspector.DataSecurityRule p2pSecRule)
        {
            // For example, a port set to Allow gives both rules Allow with the port's logging; a
            // Restrict port with access point Restrict and peer-to-peer Block gives Block and
            // Block.
            Common.Policy.SecurityActions overallSec = policyFormatter.GetSecurityOfPort(Common.Policy.Ports.WiFi);
            if (overallSec == Common.Policy.SecurityActions.Restrict)
            {
                apSecRule.EventAction =  
                    policyFormatter.GetLoggingOfWifiLinkActivity(
                        Common.Policy.BuiltinWifiLinks.AccessPoint);
                apSecRule.Action =  
                    policyFormatter.GetSecurityOfBuiltinWifiLink(
                        Common.Policy.BuiltinWifiLinks.AccessPoint);
                if (apSecRule.Action == Common.Policy.SecurityActions.Restrict)
                {
                    // Only the access-point rule maps Restrict to Block; the peer-to-peer action
                    // is kept as read.
                    apSecRule.Action = Common.Policy.SecurityActions.Block;
                }
                p2pSecRule.EventAction = policyFormatter.GetLoggingOfWifiLinkActivity(
                        Common.Policy.BuiltinWifiLinks.PeerToPeer);
                p2pSecRule.Action =  
                    policyFormatter.GetSecurityOfBuiltinWifiLink(
                        Common.Policy.BuiltinWifiLinks.PeerToPeer);
            }
            else
            {
                apSecRule.EventAction = policyFormatter.GetLoggingOfPortActivity(
                        Common.Policy.Ports.WiFi);
                p2pSecRule.EventAction = apSecRule.EventAction;
                // Chained assignment: both rules receive the overall port action.
                p2pSecRule.Action = apSecRule.Action = overallSec;
            }
            apSecRule.Message = GetMessageForSource_(policyDataSource, dbManager, 
                MessageCenterLayoutTypes.Protector, Common.Policy.TrayIconSources.Wifi, apSecRule.Action);
            p2pSecRule.Message = GetMessageForSource_(policyDataSource, dbManager,
                MessageCenterLayoutTypes.Protector, Common.Policy.TrayIconSources.Wifi, p2pSecRule.Action);
        }

        /// <summary>
        /// Creates one access-point-based rule per custom Wi-Fi link group, named after the group,
        /// with the group's action and logging, and adds a whitelist predicate listing the group's
        /// members. An empty group list gives an empty result.
        /// </summary>
        private static List<Common.Policy.Inspector.DataSecurityRule> UpgradeWifiWhitelist_(
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource,
            Common.Policy.Inspector.PolicyDefinition securityRulesDef,
            Common.Policy.Inspector.PolicyDefinition complexPredDef,
            Common.Policy.Inspector.PolicyDefinition contextPredDef, Common.Policy.DlpPolicy policy,
            Common.Policy.SecurityPolicyFormatter policyFormatter)
        {
            Common.Policy.CustomGroup[] linksGroups = policyFormatter.GetAllCustomWifiLinkGroups();
            List<Common.Policy.Inspector.DataSecurityRule> result =
                new List<Common.Policy.Inspector.DataSecurityRule>(linksGroups.Length);
            Common.Policy.Inspector.DataSecurityRule securityRule;
            foreach (Common.Policy.CustomGroup group in linksGroups)
            {
                securityRule = GenerateWifiDataSecurityRule_(dbManager, policyDataSource, policy, securityRulesDef, complexPredDef,
                                                             contextPredDef, LinkType.AccessPoint);
                // The rule is added before it is configured; the list holds the reference, so the
                // changes below are visible through it.
                result.Add(securityRule);
                securityRule.Name = group.Name;
                securityRule.Action = policyFormatter.GetSecurityOfCustomWifiLinkGroup(group.Name);
                securityRule.EventAction = policyFormatter.GetLoggingOfWifiLinkActivity(group.Name);
                securityRule.MonitoringLevel = Common.Policy.MonitoringLevels.IncidentOnly;
                securityRule.PolicyName = policy.Name;

                GenerateWifiWhitelistForRule_(complexPredDef, contextPredDef, securityRule, group);
            }
            return result;
        }

        /// <summary>
        /// Appends an OR predicate to the rule's header with one AND child per group member; each
        /// AND holds equality predicates for whichever of SSID, MAC address, encryption and
        /// authentication the member has with a non-empty value. A member with only ssid and mac
        /// set yields AND(SSID, MACAddress); a member with none yields an empty AND.
        /// </summary>
        private static void GenerateWifiWhitelistForRule_(
            Common.Policy.Inspector.PolicyDefinition complexPredDef,
            Common.Policy.Inspector.PolicyDefinition contextPredDef,
            Common.Policy.Inspector.DataSecurityRule rule, Common.Policy.CustomGroup group)
        {
            Common.Policy.Inspector.ComplexPredicate headerPred =
                new Caltavex.Common.Policy.Inspector.ComplexPredicate(complexPredDef);
            headerPred.Operator = Common.Policy.Inspector.PredicateOps.OR;
            rule.Predicate.Children.Add(headerPred);

            for (int i = 0; i < group.Size; ++i)
            {
                Common.Policy.CustomGroup.Member member = group.GetMember(i);
                Common.Policy.Inspector.ComplexPredicate pred =
                    new Caltavex.Common.Policy.Inspector.ComplexPredicate(complexPredDef);
                pred.Operator = Common.Policy.Inspector.PredicateOps.AND;

                SetWifiWhitelistComplexPred_(contextPredDef, pred, member, @"ssid", @"SSID");
                SetWifiWhitelistComplexPred_(contextPredDef, pred, member, @"mac", @"MACAddress");
                SetWifiWhitelistComplexPred_(contextPredDef, pred, member, @"encrypt", @"Encryption");
                SetWifiWhitelistComplexPred_(contextPredDef, pred, member, @"auth",
                                             @"Authentication");

                headerPred.Children.Add(pred);
            }
        }

        /// <summary>
        /// Adds one context predicate for the attribute only when the member has it and its value
        /// is not null or empty.
        /// </summary>
        private static void SetWifiWhitelistComplexPred_(
            Common.Policy.Inspector.PolicyDefinition contextPredDef,
            Common.Policy.Inspector.ComplexPredicate complexPred,
            Common.Policy.CustomGroup.Member member, string attribute,
            string contextParameter)
        {
            if (member.ContainsAttribute(attribute))
            {
                string attributeVal = member.GetAttribute(attribute);
                if (!string.IsNullOrEmpty(attributeVal))
                {
                    complexPred.Children.Add(GenerateContextPred_(contextPredDef, contextParameter,
                                                                  attributeVal));
                }
            }
        }

        /// <summary>
        /// Builds an equality predicate on contextParameter whose single value lives in a new
        /// offline definition; the value item is generated inside that definition, which the
        /// predicate references as its parameter values.
        /// </summary>
        private static Common.Policy.Inspector.ContextPredicate GenerateContextPred_(
            Common.Policy.Inspector.PolicyDefinition contextPredDef, string contextParameter,
            string value)
        {
            Common.Policy.Inspector.PolicyDefinition articleOfItemDef =
                Common.Policy.Inspector.PolicyDefinition.CreateOfflineDefinition(false);

            Common.Policy.Inspector.ContextPredicate contextPredicate =
                new Caltavex.Common.Policy.Inspector.ContextPredicate(contextPredDef)
                {
                    ContextParameter = contextParameter,
                    CompareMode = Common.Policy.Inspector.CompareModes.Equals,
                    ConditionalOperator = Common.Policy.Inspector.ConditionalOperators.AnyOf,
                    ParameterValuesDefinition = articleOfItemDef
                };
            // The generated item is not added to the predicate directly; it belongs to the offline
            // definition the predicate refers to.
            Common.Policy.Inspector.DefItem item = articleOfItemDef.GenerateDefItem(value, string.Empty,
                                                                   string.Empty);
            item.ComparisonMode = Common.Policy.Inspector.CompareModes.Equals;
            return contextPredicate;
        }

        /// <summary>
        /// Looks up the channel item whose id is the given enum value in the reserved channels
        /// definition. Anything other than exactly one result throws, so a missing channel stops
        /// the Wi-Fi upgrade.
        /// </summary>
        private static Common.Policy.Inspector.DefItem GetChannelItemAndDef_(
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource, Common.Policy.Inspector.Channels channel)
        {
            List<object> wifiChannelId =
                new List<object>(1) {channel};
            IList<Common.Policy.Inspector.DefItem> channels =
                policyDataSource.GetDefItems(dbManager, Common.Policy.Inspector.ReservedDefinitions.Channels,
                    wifiChannelId, null, false, true, false);
            if (channels == null || channels.Count != 1)
            {
                throw new Exception("No channel definition was found");
            }

            return channels[0];
        }

        /// <summary>
        /// returns message, which has the supplied source and security action in the message-center layout 
        /// and which is global
        /// </summary>
        private static Common.Policy.Inspector.DefItem GetMessageForSource_(
            IPolicyDataSource policyDataSource, Caltavex.Utils.DB.DBManager dbManager,
            MessageCenterLayoutTypes layoutType,
            Common.Policy.TrayIconSources source,
            Common.Policy.SecurityActions action)
        {
            bool dummy;
            uint dummy1;
            // Only the first page of up to 1000 layouts is searched.
            IList<Common.Policy.Inspector.DefItem> messages =
                policyDataSource.GetAllDefItems(dbManager, Common.Policy.Inspector.ReservedDefinitions.EndUserMessagesLayouts, 1000,
                    0, null, false, true, false, true, out dummy, out dummy1);

            MessageCenterLayout layout;
            Common.Policy.TrayIconSources curSource;
            Common.Policy.SecurityActions curSec;
            foreach (Common.Policy.Inspector.DefItem msg in messages)
            {
                layout = new MessageCenterLayout(msg);
                if (!layout.Global)
                {
                    continue;
                }
                if (layout.LayoutType != layoutType)
                {
                    continue;
                }
                curSource =
                    (Common.Policy.TrayIconSources) Enum.Parse(typeof (Common.Policy.TrayIconSources),
                                                       layout[MessageContextItems.TrayIconSource]);
                if (source != curSource)
                {
                    continue;
                }
                curSec =
                    (Common.Policy.SecurityActions) Enum.Parse(typeof (Common.Policy.SecurityActions),
                                                       layout[MessageContextItems.SecurityAction]);
                if (action != curSec)
                {
                    continue;
                }
                // The first layout matching type, source and action wins.
                return msg;
            }

            // Callers store this null as the rule's message or reference target when no layout
            // matches.
            return null;
        }

        /// <summary>
        /// Converts a legacy protector body: the legacy text is upgraded, wrapped as a version-2
        /// protector body, a messages definition is created from the global Protector layouts, and
        /// the policy is rebuilt holding only that definition. The returned policy is a new object.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradeLegacyProtectorPolicyBody_(
            Common.Policy.DlpPolicy policy, 
            Caltavex.Utils.DB.DBManager dbManager,IPolicyDataSource policyDataSource)
        {
            string body = policy.GetBody(@"$$$protector").GetLegacyBody();
            LegacyUIPolicyFormatter legacyFormatter = new LegacyUIPolicyFormatter(body);
            string policyStr = GetUpgradedProtectorBodyVer4_(legacyFormatter);
            Common.Policy.Inspector.ProtectorPolicyBody policyBody =
                new Common.Policy.Inspector.ProtectorPolicyBody(policyStr);
            policy.SetBody(policyBody, 2);

            Common.Policy.Inspector.PolicyDefinition messageRefsDef =
                CreateProtectorMessageDef_(dbManager, policyDataSource, policyBody, legacyFormatter);
            return UpgradeProtectorPolicyBody_(policy, messageRefsDef);
        }

        /// <summary>
        /// Prepares a legacy document for splitting: the body is put inside the metadata's body
        /// element, the metadata is brought up to version 3 rules, and settings, encryptor and
        /// protector policies are each created from that same element.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradeLegacyToDlpVer4_(object id, string metadata,
            string body, bool builtIn, out Common.Policy.DlpPolicy settingsPolicy,
            out Common.Policy.DlpPolicy encryptorPolicy)
        {
            Utils.ArgumentGuard.NotNull(id);
            Utils.ArgumentGuard.NotNullOrEmpty(metadata);
            Utils.ArgumentGuard.NotNullOrEmpty(body);

            if (!Common.Policy.DlpPolicyUtils.IsLegacyPolicyMetadata(metadata))
            {
                // A non-legacy document here is an invalid argument, reported as
                // SOperationAbortedException rather than ArgumentException.
                throw new Utils.Exceptions.SOperationAbortedException(Utils.Exceptions.Errors.INVALID_ARGUMENT,
                    "Policy metadata is not a valid format of legacy policy");
            }
            XmlDocument policyDocument = new XmlDocument();
            policyDocument.XmlResolver = null;
            policyDocument.LoadXml(metadata);
            XmlElement policyElement = policyDocument.DocumentElement;

            // The stored body text is placed inside the metadata document so the later helpers can
            // read both from one element.
            XmlElement bodyElement = (XmlElement) Utils.Xml.XmlUtils.GetNode(policyElement, @"body", true);
            bodyElement.InnerXml = body;

            // Passing readOnly false writes version="1" onto an element that lacks a version
            // attribute before the upgrade cascade reads it.
            UpgradeLegacyToVer3Xml_(policyElement, GetPolicyVersion_(policyElement, false));

            // Settings and encryptor policies are converted from the same body text and get no id,
            // so they are created offline with suffixed names; either can be null.
            settingsPolicy = UpgradeSettingsToDlpVer4_(policyElement, builtIn);
            encryptorPolicy = UpgradeEncryptorToDlpVer4_(policyElement, builtIn);
            // The protector policy keeps the original id and the unconverted legacy body, at
            // version 1, so the protector steps in UpgradePolicy_ all run on it.
            return CreateDlpPolicy_(policyElement, @"$$$protector", 1, GetBodyText_(policyElement), builtIn,
                id);
        }

        /// <summary>
        /// Upgrades the policy element using a recursive algorithm.
        /// </summary>
        private static void UpgradeLegacyToVer3Xml_(XmlElement policyElement, int originalVersion)
        {
            // Cascade: version 1 or lower runs the version 1, 2 and 3 conversions; version 2 runs
            // the 2 and 3 conversions; version 3 runs only the third; version 4 or above runs
            // none.
            int version = originalVersion;
            if (version <= 1)
            {
                UpgradeVer1PolicyXml_(policyElement);
                version = 2;
            }

            if (version == 2)
            {
                UpgradeVer2PolicyXml_(policyElement);
                version = 3;
            }

            if (version == 3)
            {
                UpgradeVer3PolicyXml_(policyElement);
            }

            // Runs for every version, so documents that skipped the version 3 step still get an
            // unclassifiedDevicesSecurity attribute.
            VerifyUnclassifiedDevicesAttrExistence_(policyElement);
        }

        /// <summary>
        /// Adds the default unclassifiedDevicesSecurity attribute to the metadata element only when
        /// it is missing; an existing value, even an empty one, is kept.
        /// </summary>
        private static void VerifyUnclassifiedDevicesAttrExistence_(
            XmlElement policyElement)
        {
            XmlElement metadataElement = (XmlElement) Utils.Xml.XmlUtils.GetNode(policyElement, @"metadata", true);
            string unclassifiedDevicesSecurity =
                Utils.Xml.XmlUtils.GetAttributeValue(metadataElement, @"unclassifiedDevicesSecurity", false);
            if (unclassifiedDevicesSecurity == null)
            {
                Utils.Xml.XmlUtils.SetAttributeValue(
                    metadataElement, @"unclassifiedDevicesSecurity", 
                    Common.Policy.DlpPolicy.DefaultUnclassifiedDeviceSecurity, false);
            }
        }

        /// <summary>
        /// Upgrades a version 1 xml node describing a policy.
        /// </summary>
        /// <param name="policyElement">
        /// The node of the policy.
        /// </param>
        private static void UpgradeVer1PolicyXml_(XmlElement policyElement)
        {
            // Version 1 metadata changes: an empty customAttributes element is added, isTemplate
            // and isValid are removed, isPublished is set to "False", lastSaved changes from a
            // tick count to formatted text, and revision is set to 1.
            XmlElement metadataElement = (XmlElement) Utils.Xml.XmlUtils.GetNode(policyElement, @"metadata", true);

            metadataElement.AppendChild(policyElement.OwnerDocument.CreateElement(@"customAttributes"));
            metadataElement.Attributes.RemoveNamedItem(@"isTemplate");
            metadataElement.Attributes.RemoveNamedItem(@"isValid");
            Utils.Xml.XmlUtils.SetAttributeValue(metadataElement, @"isPublished", false.ToString(), false);
            // lastSaved must hold a tick count; long.Parse throws FormatException for any other
            // text, aborting the upgrade.
            DateTime lastSaved =
                new DateTime(long.Parse(Utils.Xml.XmlUtils.GetAttributeValue(metadataElement, @"lastSaved", true)));
            Utils.Xml.XmlUtils.SetAttributeValue(metadataElement, @"lastSaved", lastSaved.ToString(DATE_TIME_FORMAT), true);
            Utils.Xml.XmlUtils.SetAttributeValue(metadataElement, @"revision", @"1", false);
        }

        /// <summary>
        /// Upgrades a version 2 xml node describing a policy.
        /// </summary>
        /// <param name="policyElement">
        /// The node of the policy.
        /// </param>
        private static void UpgradeVer2PolicyXml_(XmlElement policyElement)
        {
            XmlElement metadataElement = (XmlElement)Utils.Xml.XmlUtils.GetNode(policyElement, @"metadata", true);
            // Version 2 metadata gains a source attribute set to Unknown.
            Utils.Xml.XmlUtils.SetAttributeValue(metadataElement, @"source", @"Unknown", false);
        }

        private static void UpgradeVer3PolicyXml_(XmlElement policyElement)
        {
            // Version 3 metadata gains default policy options, unclassified device security and
            // visibility attributes, overwriting any existing values.
            XmlElement metadataElement = (XmlElement) Utils.Xml.XmlUtils.GetNode(policyElement, @"metadata", true);
            Utils.Xml.XmlUtils.SetAttributeValue(metadataElement, @"policyOptions", Common.Policy.DlpPolicy.DefaultPolicyOptions, false);
            Utils.Xml.XmlUtils.SetAttributeValue(metadataElement, @"unclassifiedDevicesSecurity",
                Common.Policy.DlpPolicy.DefaultUnclassifiedDeviceSecurity, false);
            Utils.Xml.XmlUtils.SetAttributeValue(metadataElement, @"policyVisibility", @"true", false);
            Utils.Xml.XmlUtils.SetAttributeValue(metadataElement, @"useGlobalPolicyVisibility", @"false", false);
        }

        private static string GetUpgradedProtectorBodyVer4_(LegacyUIPolicyFormatter legacyFormatter)
        {
            // Handle settings that are overriden by legacy policy setting
            SetPropertyFromHardCodedValue_(legacyFormatter,
                LegacyUIPolicyFormatter.SecurityProperties.UseGlobalAllowEncryptionPassword,
                LegacyUIPolicyFormatter.SecurityProperties.AllowEncryptionPassword,
                new Common.Policy.BooleanPropertyValue(false));

            // The same UseGlobalAllowEncryptionPassword flag controls three properties, so one
            // flag set to true resets all three.
            SetPropertyFromHardCodedValue_(legacyFormatter,
                LegacyUIPolicyFormatter.SecurityProperties.UseGlobalAllowEncryptionPassword,
                LegacyUIPolicyFormatter.SecurityProperties.StorageReadonlyAccessOutsideOrganization,
                new Common.Policy.BooleanPropertyValue(false));

            SetPropertyFromHardCodedValue_(legacyFormatter,
                LegacyUIPolicyFormatter.SecurityProperties.UseGlobalAllowEncryptionPassword,
                LegacyUIPolicyFormatter.SecurityProperties.RequireAccessPasswordForMedia,
                new Common.Policy.BooleanPropertyValue(false));

            SetPropertyFromHardCodedValue_(legacyFormatter,
                LegacyUIPolicyFormatter.SecurityProperties.UseGlobalAllowNonEncryptedReadOnly,
                LegacyUIPolicyFormatter.SecurityProperties.AllowNonEncryptedReadOnly,
                new Common.Policy.BooleanPropertyValue(true));

            SetPropertyFromHardCodedValue_(legacyFormatter,
                LegacyUIPolicyFormatter.SecurityProperties.UseGlobalAllowDeviceEncryption,
                LegacyUIPolicyFormatter.SecurityProperties.AllowDeviceEncryption,
                new Common.Policy.BooleanPropertyValue(true));

            // Handle unknown PNP devices
            legacyFormatter.SetSecurityOfUnknownPnpDevices(Common.Policy.ProtectorSecurityActions.Block);

            // Handle file types 
            UpgradeBuiltInFileTypeGroups_(legacyFormatter);

            // Simple granularity settings are expanded to detailed per-group settings before
            // storage actions are adjusted, so the Inspect-to-Allow change also applies to the
            // expanded groups.
            UpgradeSecurityGranularity_(legacyFormatter);

            UpgradeStorageSecurityActions_(legacyFormatter);

            legacyFormatter.SetSecurityPropertyValue(
                LegacyUIPolicyFormatter.SecurityProperties.DOKEncryptionType,
                new Common.Policy.EnumPropertyValue(
                    LegacyUIPolicyFormatter.EncryptionTypes.VirtualVolumeEncryption));

            // The final text is passed through SecurityPolicyFormatter so the result is in that
            // formatter's output form.
            return new Common.Policy.SecurityPolicyFormatter(legacyFormatter.ToString()).ToString();
        }

        /// <summary>
        /// When the use-global flag is a boolean set to true, propertyName is overwritten with the
        /// given value. A missing or non-boolean flag, or a false flag, leaves the property as it
        /// was; a null value throws only once a boolean flag has been found.
        /// </summary>
        private static void SetPropertyFromHardCodedValue_(
            LegacyUIPolicyFormatter legacyPolicyFormatter,
            LegacyUIPolicyFormatter.SecurityProperties useGlobalPropertyName,
            LegacyUIPolicyFormatter.SecurityProperties propertyName,
            Common.Policy.PropertyValue propertyValue)
        {
            Common.Policy.BooleanPropertyValue globalValue =
                legacyPolicyFormatter.GetSecurityPropertyValue(useGlobalPropertyName) as
                Common.Policy.BooleanPropertyValue;
            if (globalValue == null)
            {
                return;
            }

            if (propertyValue == null)
            {
                throw new ArgumentNullException(@"propertyValue");
            }
            if (globalValue.Value)
            {
                legacyPolicyFormatter.SetSecurityPropertyValue(propertyName, propertyValue);
            }
        }

        /// <summary>
        /// Every built-in file group enum value is processed twice, once for read (false) and once
        /// for write (true).
        /// </summary>
        private static void UpgradeBuiltInFileTypeGroups_(LegacyUIPolicyFormatter legacyPolicyFormatter)
        {
            foreach (Common.Policy.RawBuiltinFileTypeGroups fileType in
                Enum.GetValues(typeof(Common.Policy.RawBuiltinFileTypeGroups)))
            {
                UpgradeBuiltInFileTypeGroup_(legacyPolicyFormatter, fileType, false);
                UpgradeBuiltInFileTypeGroup_(legacyPolicyFormatter, fileType, true);
            }
        }

        /// <summary>
        /// Adds a built-in file group only if it is not already configured. Unspecified is skipped.
        /// For CAD, an existing legacy AutoCAD group's security and logging are moved onto CAD and
        /// the legacy group is removed instead of adding a fresh CAD group.
        /// </summary>
        private static void UpgradeBuiltInFileTypeGroup_(LegacyUIPolicyFormatter legacyPolicyFormatter,
                                                         Common.Policy.RawBuiltinFileTypeGroups fileType,
                                                         bool isWrite)
        {
            if (legacyPolicyFormatter.IsBuiltInFileGroupConfigured(fileType, isWrite))
            {
                return;
            }

            if (fileType == Common.Policy.RawBuiltinFileTypeGroups.Unspecified)
            {
                return;
            }

            if (fileType == Common.Policy.RawBuiltinFileTypeGroups.CAD &&
                legacyPolicyFormatter.IsBuiltInFileGroupConfigured(LEGACY_CAD_FILETYPE, isWrite))
            {
                legacyPolicyFormatter.SetSecurityOfBuiltInFileTypeGroup(fileType, isWrite,
                    legacyPolicyFormatter.GetSecurityOfBuiltInFileTypeGroup(LEGACY_CAD_FILETYPE,
                        isWrite));
                legacyPolicyFormatter.SetLoggingOfBuiltInFileTypeGroup(fileType, isWrite,
                    legacyPolicyFormatter.GetLoggingOfBuiltInFileTypeGroup(LEGACY_CAD_FILETYPE,
                        isWrite));
                legacyPolicyFormatter.RemoveBuiltInFileTypeGroup(LEGACY_CAD_FILETYPE, isWrite);
                return;
            }

            legacyPolicyFormatter.AddBuiltInFileTypeGroup(fileType, isWrite);
        }

        /// <summary>
        /// Expands simple device approval and storage approval settings into per-group settings and
        /// switches each to detailed granularity. An overall Block becomes Restrict for the groups;
        /// key loggers are set to Block whenever the resulting action is Restrict. Unknown PnP
        /// devices and internal storage groups are skipped.
        /// </summary>
        private static void UpgradeSecurityGranularity_(LegacyUIPolicyFormatter legacyPolicyFormatter)
        {
            if (LegacyUIPolicyFormatter.SecurityGranularity.Simple ==
                legacyPolicyFormatter.GetDeviceApprovalSecurityGranularity())
            {
                Common.Policy.ProtectorSecurityActions pnpDevicesSec =
                    legacyPolicyFormatter.GetOverallSecurityOfPnpDevices();
                Common.Policy.EventActions pnpDevicesLog =
                    legacyPolicyFormatter.GetOverallLoggingOfPnpDevicesActivity();

                // With overall Block, every PnP group gets Restrict and key loggers get Block.
                if (pnpDevicesSec == Common.Policy.ProtectorSecurityActions.Block)
                {
                    // Allow key loggers to remain blocked
                    pnpDevicesSec = Common.Policy.ProtectorSecurityActions.Restrict;
                }

                foreach (Common.Policy.BuiltinPnpDeviceGroups deviceGroup in
                    Enum.GetValues(typeof(Common.Policy.BuiltinPnpDeviceGroups)))
                {
                    if (deviceGroup != Common.Policy.BuiltinPnpDeviceGroups.Unknown)
                    {
                        if (pnpDevicesSec == Common.Policy.ProtectorSecurityActions.Restrict &&
                            deviceGroup == Common.Policy.BuiltinPnpDeviceGroups.KeyLoggers)
                        {
                            legacyPolicyFormatter.SetSecurityOfBuiltinPnpDeviceGroup(deviceGroup,
                                                                                     Common.Policy.ProtectorSecurityActions.
                                                                                         Block);
                        }
                        else
                        {
                            legacyPolicyFormatter.SetSecurityOfBuiltinPnpDeviceGroup(deviceGroup,
                                                                                     pnpDevicesSec);
                        }
                        legacyPolicyFormatter.SetLoggingOfPnpDevicesActivity(deviceGroup, pnpDevicesLog);
                    }
                }

                legacyPolicyFormatter.SetDeviceApprovalSecurityGranularity(
                    LegacyUIPolicyFormatter.SecurityGranularity.Detailed);
            }

            if (LegacyUIPolicyFormatter.SecurityGranularity.Simple ==
                legacyPolicyFormatter.GetStorageApprovalSecurityGranularity())
            {
                Common.Policy.ProtectorSecurityActions storageDevicesSec =
                    legacyPolicyFormatter.GetOverallSecurityOfStorageDevices();
                Common.Policy.EventActions storageDevicesLog =
                    legacyPolicyFormatter.GetOverallLoggingOfStorageDevicesActivity();

                // Storage groups have no key-logger exception, so Block simply becomes Restrict
                // for every group except internal storage.
                if (storageDevicesSec == Common.Policy.ProtectorSecurityActions.Block)
                {
                    storageDevicesSec = Common.Policy.ProtectorSecurityActions.Restrict;
                }

                foreach (Common.Policy.BuiltinStorageDeviceGroups deviceGroup in
                    Enum.GetValues(typeof(Common.Policy.BuiltinStorageDeviceGroups)))
                {
                    if (deviceGroup != Common.Policy.BuiltinStorageDeviceGroups.Internal)
                    {
                        legacyPolicyFormatter.SetSecurityOfBuiltinStorageDeviceGroup(deviceGroup,
                                                                                     storageDevicesSec);
                        legacyPolicyFormatter.SetLoggingOfStorageDevicesActivity(deviceGroup,
                                                                                 storageDevicesLog);
                    }
                }

                legacyPolicyFormatter.SetStorageApprovalSecurityGranularity(
                    LegacyUIPolicyFormatter.SecurityGranularity.Detailed);
            }
        }

        /// <summary>
        /// Builds a configuration-based global settings body from a legacy body: every setting
        /// category is copied through SettingsPolicyFormatter into an in-memory configuration,
        /// fixed values are added, the configuration is serialised into a settings body, and
        /// logging restrictions, tray icon texts and custom content-inspection settings are set on
        /// that body.
        /// </summary>
        private static Common.Policy.Inspector.SettingsPolicyBody LegacyGlobalPolicyBodyToConfig_(string body)
        {
            LegacyUIPolicyFormatter policyFormatter = new LegacyUIPolicyFormatter(body);
            Common.Policy.SettingsPolicyFormatter settingsFormatter =
                new Common.Policy.SettingsPolicyFormatter(policyFormatter);

            ReadWriteMemoryConfiguration newConfig = new ReadWriteMemoryConfiguration(200);
            // Writes are made while the modification lock is held; it is released before the
            // configuration is serialised.
            newConfig.AcquireModificationLock();

            foreach (Common.Policy.SettingsPolicyProperties.Password configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.Password)))
            {
                // SetPropertyValue_ skips null values, so settings the legacy body lacks are left
                // out of the configuration.
                SetPropertyValue_(settingsFormatter.GetPasswordPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.Policy configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.Policy)))
            {
                SetPropertyValue_(settingsFormatter.GetPolicyPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.StorageEncryption configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.StorageEncryption)))
            {
                SetPropertyValue_(settingsFormatter.GetStorageEncryptionPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.Logging configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.Logging)))
            {
                SetPropertyValue_(settingsFormatter.GetLoggingPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.DataTunnel configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.DataTunnel)))
            {
                SetPropertyValue_(settingsFormatter.GetDataTunnelPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.TrayIcon configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.TrayIcon)))
            {
                SetPropertyValue_(settingsFormatter.GetTrayIconPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (string configItemName in settingsFormatter.GetContentInspectionPropertiesNames())
            {
                SetPropertyValue_(settingsFormatter.GetContentInspectionPropertyValue(configItemName),
                    configItemName, newConfig);
            }
            // Written after the content-inspection copy, so this value overrides whatever the
            // legacy body held for the same key.
            SetPropertyValue_(new Common.Policy.BooleanPropertyValue(false),
                Common.Policy.SettingsPolicyProperties.ContentInspection.SendAlertForSensitiveFiles.ToString(),
                newConfig);
            foreach (Common.Policy.SettingsPolicyProperties.MediaEncryption configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.MediaEncryption)))
            {
                SetPropertyValue_(settingsFormatter.GetMediaEncryptionPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.FileShadowing configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.FileShadowing)))
            {
                SetPropertyValue_(
                    settingsFormatter.GetFileShadowingPropertyValue(configItem.ToString()),
                    configItem.ToString(), newConfig);
            }
            // The legacy file-shadowing cache size is kept under its legacy name;
            // UpdateSettingsPolicyValuesToVer4_ later copies it to the content-inspection key.
            SetPropertyValue_(
                settingsFormatter.GetFileShadowingPropertyValue(
                    LegacyUIPolicyFormatter.FileShadowingProperties.FileShadowingMaxCacheSizeInMB.
                        ToString()),
                LegacyUIPolicyFormatter.FileShadowingProperties.FileShadowingMaxCacheSizeInMB.
                    ToString(), newConfig);
            foreach (Common.Policy.SettingsPolicyProperties.PortsAndDevices configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.PortsAndDevices)))
            {
                SetPropertyValue_(settingsFormatter.GetPortsAndDevicesPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.DirectoryProvider configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.DirectoryProvider)))
            {
                SetPropertyValue_(settingsFormatter.GetDirectoryProviderPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.Authentication configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.Authentication)))
            {
                SetPropertyValue_(settingsFormatter.GetAuthenticationPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.SecretExchange configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.SecretExchange)))
            {
                SetPropertyValue_(settingsFormatter.GetSecretExchangePropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            foreach (Common.Policy.SettingsPolicyProperties.HDEncryption configItem in
                Enum.GetValues(typeof(Common.Policy.SettingsPolicyProperties.HDEncryption)))
            {
                SetPropertyValue_(settingsFormatter.GetHardDiskEncrypitonPropertyValue(configItem),
                    configItem.ToString(), newConfig);
            }
            string acClasses = settingsFormatter.GetApplicationControlConfiguration();
            // Application control configuration is stored only when the legacy body has one.
            if (acClasses != null)
            {
                newConfig[Common.Policy.Inspector.SettingsPolicyBody.ApplicationControlConfiguration] = acClasses;
            }
            foreach (Common.Policy.ClientEvents eventBubble in Enum.GetValues(typeof (Common.Policy.ClientEvents)))
            {
                // Only client events the legacy body configures are written, keyed by the event's
                // enum name.
                if (settingsFormatter.IsClientEventActionConfigured(eventBubble))
                {
                    newConfig[
                        string.Format(
                            Common.Policy.Inspector.SettingsPolicyBody.ClientEventsValueFormat,
                            eventBubble.ToString())] = settingsFormatter.GetClientEventAction(eventBubble);
                }
            }
            // The literal's type decides the stored type: the u suffix stores uint, plain numbers
            // int, and the L suffix below long.
            newConfig["BITSMinimumRetryDelayInSec"] = 600u;
            newConfig["HTTPMaxRetriesDelayInSec"] = 7200u;
            newConfig["HTTPMinRetriesDelayInSec"] = 10u;
            newConfig["HTTPRetriesDelayStepMultiplier"] = 2u;
            newConfig["SessionCleanupIntervalInMinutes"] = 1440;
            newConfig["SessionCleanupTimeoutInMinutes"] = 129600;
            newConfig[Common.Policy.SettingsPolicyProperties.Logging.RetransmissionIntervalMinutes.
                ToString()] = 54000000000L;
            newConfig[Common.Policy.SettingsPolicyProperties.Logging.TransmittedDictionarySize.
                ToString()] = 10485760L;
            newConfig.ReleaseModificationLock();
            // ReleaseModificationLock must have run before this serialisation.
            string configStr = ConfigurationUtils.WriteToString(newConfig);
            Common.Policy.Inspector.SettingsPolicyBody newBody =
                new Common.Policy.Inspector.SettingsPolicyBody(configStr);
            Common.Policy.LoggingRestrictions restrictions = settingsFormatter.LoggingRestrictions;
            // Logging restrictions are set on the body after serialisation, as text.
            newBody[Common.Policy.Inspector.SettingsPolicyBody.LoggingRestrictions] = restrictions.ToString();
            // tray icon tiptexts
            SetTrayIconNotifications_(settingsFormatter, newBody);

            // add CI custom settings
            System.Collections.IList csnames = settingsFormatter.GetContentInspectionPropertiesNames();
            foreach (string csname in csnames)
            {
                // Names that belong to the ContentInspection enum were already copied above; only
                // the remaining custom names are stored here with their XPath. Their values must
                // be StringPropertyValue or the cast throws InvalidCastException.
                if (!Enum.IsDefined(typeof(Common.Policy.SettingsPolicyProperties.ContentInspection), csname))
                {
                    string xpath = settingsFormatter.GetContentInspectionPropertyXPath(csname);
                    Common.Policy.StringPropertyValue csvalue = (Common.Policy.StringPropertyValue)settingsFormatter.GetContentInspectionPropertyValue(csname);
                    Common.Policy.DlpPolicyUtils.SetCustomContentInspectionProperty(newBody, csname, csvalue.Value, xpath);
                }
            }
            
            return newBody;
        }

        /// <summary>
        /// Lenient version used for configurations: null values are skipped and unknown value types
        /// are ignored. Time spans are stored as ticks, so a five-minute value becomes
        /// 3,000,000,000.
        /// </summary>
        private static void SetPropertyValue_(Common.Policy.PropertyValue propertyVal, string itemName,
                                      IConfiguration config)
        {
            if (propertyVal == null)
            {
                return;
            }
            switch (propertyVal.PropertyValueType)
            {
                case Common.Policy.PropertyValueTypes.EnumPropertyValue:
                    config[itemName] = ((Common.Policy.EnumPropertyValue) propertyVal).Value;
                    break;
                case Common.Policy.PropertyValueTypes.StringPropertyValue:
                    config[itemName] = ((Common.Policy.StringPropertyValue) propertyVal).Value;
                    break;
                case Common.Policy.PropertyValueTypes.TimeSpanPropertyValue:
                    config[itemName] =
                        ((Common.Policy.TimeSpanPropertyValue) propertyVal).GetTimeSpan().Ticks;
                    break;
                case Common.Policy.PropertyValueTypes.BooleanPropertyValue:
                    config[itemName] = ((Common.Policy.BooleanPropertyValue) propertyVal).Value;
                    break;
            }
        }

        private static void UpgradeStorageSecurityActions_(
            LegacyUIPolicyFormatter formatter)
        {
            // Disk group inspect changed to allow
            foreach(Common.Policy.BuiltinStorageDeviceGroups group in
                Enum.GetValues(typeof(Common.Policy.BuiltinStorageDeviceGroups)))
            {
                // Only configured built-in groups are checked; custom groups are checked
                // unconditionally below.
                if (formatter.IsSecurityOfBuiltinStorageDeviceGroupConfigured(group) &&
                    formatter.GetSecurityOfBuiltinStorageDeviceGroup(group) ==
                    Common.Policy.ProtectorSecurityActions.Inspect)
                {
                    formatter.SetSecurityOfBuiltinStorageDeviceGroup(group,
                        Common.Policy.ProtectorSecurityActions.Allow);
                }
            }

            // custom device groups where inspect changed to allow
            foreach (
                string group in formatter.GetCustomStorageDeviceGroupNames())
            {
                if (formatter.GetSecurityOfCustomStorageDeviceGroup(group) ==
                    Common.Policy.ProtectorSecurityActions.Inspect)
                {
                    formatter.SetSecurityOfCustomStorageDeviceGroup(group,
                        Common.Policy.ProtectorSecurityActions.Allow);
                }
            }
        }

        /// <summary>
        /// Returns null when the legacy body overrides no global settings, because CreateDlpPolicy_
        /// returns null for a null body; the legacy policy then gets no separate settings policy.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradeSettingsToDlpVer4_(XmlElement policyElement,
            bool builtIn)
        {
            string body = GetBodyText_(policyElement);
            string newBody = GetUpgradedSettingsBodyVer4_(body);
            return CreateDlpPolicy_(policyElement, @"$$$settings", 1, newBody, builtIn);
        }

        private static string GetUpgradedSettingsBodyVer4_(string policyText)
        {
            LegacyUIPolicyFormatter legacyFormatter = new LegacyUIPolicyFormatter(policyText);
            Common.Policy.Inspector.SettingsPolicyBody body = ConvertToSettingsPolicy_(legacyFormatter);
            // A null body means no settings were overridden; null text is passed on so no settings
            // policy is created.
            return body == null ? null : body.ToString();
        }

        private static Common.Policy.Inspector.SettingsPolicyBody ConvertToSettingsPolicy_(
            LegacyUIPolicyFormatter legacyPolicy)
        {
            Common.Policy.Inspector.SettingsPolicyBody body;
            // The body is discarded when no use-global flag was turned off.
            return UpgradeSettingsPolicy_(legacyPolicy, out body) ? body : null;
        }

        /// <summary>
        /// For each use-global flag that is turned off, copies the corresponding legacy values into
        /// a new settings body and marks the upgrade as required. A flag that is not a boolean
        /// throws FormatException, and a null value throws through the strict SetPropertyValue_
        /// overload.
        /// </summary>
        private static bool UpgradeSettingsPolicy_(LegacyUIPolicyFormatter legacyFormatter,
                                                   out Common.Policy.Inspector.SettingsPolicyBody result)
        {
            bool requiredUpgrade = false;
            result = new Common.Policy.Inspector.SettingsPolicyBody();

            Common.Policy.PropertyValue valueToSave;

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.LoggingProperties.UseGlobalLogInterval))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.LogInterval);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.LogInterval.
                                      ToString(), result);

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.SendLogsImmediately);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.SendLogsImmediately.
                                      ToString(), result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.LoggingProperties.UseGlobalLogContent))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.LogDisconnectEvents);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.LogDisconnectEvents.
                                      ToString(), result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.LoggingProperties.UseGlobalLogSubmission))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.SubmitEventsToWebService);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.SubmitEventsToWebService.
                                      ToString(), result);

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.SubmitEventsToSharedFolder);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.
                                      SubmitEventsToSharedFolder.ToString(), result);

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.SharedFolderPath);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.
                                      SharedFolderPath.ToString(), result);

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.SharedFolderUserPw);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.
                                      SharedFolderUserPw.ToString(), result);

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.SharedFolderUserDomain);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.
                                      SharedFolderUserDomain.ToString(), result);

                valueToSave =
                    legacyFormatter.GetLoggingPropertyValue(
                        LegacyUIPolicyFormatter.LoggingProperties.SharedFolderUserName);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Logging.
                                      SharedFolderUserName.ToString(), result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.LoggingProperties.UseGlobalLogRestriction))
            {
                requiredUpgrade = true;

                Common.Policy.LoggingRestrictions logRestrictions =
                    legacyFormatter.GetLoggingRestrictions();
                result[Common.Policy.Inspector.SettingsPolicyBody.LoggingRestrictions] =
                    logRestrictions.ToString();
            }

            if (
                !IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.ContentInspectionBuiltInProperties.
                                 MaxFileCacheSizeInMB))
            {
                requiredUpgrade = true;

                // Both this block and the file-shadowing cache block write the same
                // content-inspection key; when both flags are off, the file-shadowing value is
                // written later and wins.
                string itemName =
                    Common.Policy.SettingsPolicyProperties.ContentInspection.MaxFileCacheSizeInMB.
                        ToString();
                string propertyName =
                    LegacyUIPolicyFormatter.ContentInspectionBuiltInProperties.MaxFileCacheSizeInMB
                        .ToString();
                valueToSave = legacyFormatter.GetContentInspectionPropertyValue(propertyName);
                SetPropertyValue_(valueToSave, itemName, result);
            }

            if (
                !IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.ContentInspectionBuiltInProperties.
                                 FileCacheFallbackAction))
            {
                requiredUpgrade = true;

                string itemName =
                    Common.Policy.SettingsPolicyProperties.ContentInspection.
                        FileCacheFallbackAction.ToString();
                string propertyName =
                    LegacyUIPolicyFormatter.ContentInspectionBuiltInProperties.
                        FileCacheFallbackAction.ToString();
                valueToSave = legacyFormatter.GetContentInspectionPropertyValue(propertyName);
                SetPropertyValue_(valueToSave, itemName, result);
            }

            if (
                !IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.ContentInspectionBuiltInProperties.
                                 MaxSizeForContentInspectionInKB))
            {
                requiredUpgrade = true;

                string itemName =
                    Common.Policy.SettingsPolicyProperties.ContentInspection.
                        MaxSizeForContentInspectionInKB.ToString();
                string propertyName =
                    LegacyUIPolicyFormatter.ContentInspectionBuiltInProperties.
                        MaxSizeForContentInspectionInKB.ToString();
                valueToSave = legacyFormatter.GetContentInspectionPropertyValue(propertyName);
                SetPropertyValue_(valueToSave, itemName, result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.SecurityProperties.UseGlobalPasswords))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.UseOnlyAdminPassword);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Password.UseOnlyAdminPassword.
                                      ToString(), result);
                // The admin-password flag must be a boolean value or the cast throws
                // InvalidCastException.
                bool useOnlyAdminPassword = ((Common.Policy.BooleanPropertyValue) valueToSave).Value;

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.AdminPassword);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Password.AdminPassword.
                                      ToString(), result);

                // When only the admin password is used, valueToSave still holds the admin
                // password, so the uninstall password is set to the same value.
                if (!useOnlyAdminPassword)
                {
                    valueToSave =
                        legacyFormatter.GetSecurityPropertyValue(
                            LegacyUIPolicyFormatter.SecurityProperties.UninstallPassword);
                }
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Password.UninstallPassword.
                                      ToString(), result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.TrayIconProperties.
                                 UseGlobalTrayIconVisibility))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetTrayIconPropertyValue(
                        LegacyUIPolicyFormatter.TrayIconProperties.TrayIconVisibility);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.TrayIcon.
                                      TrayIconVisibility.ToString(), result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.TrayIconProperties.
                                 UseGlobalTrayIconNotifications))
            {
                requiredUpgrade = true;

                // Bubble texts are copied for every source and trigger pair except storage
                // encryption.
                SetTrayIconNotifications_(legacyFormatter, result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.SecurityProperties.
                                 UseGlobalPolicyRefreshInterval))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.PolicyRefreshInterval);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.Policy.PolicyRefreshInterval.
                                      ToString(), result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.SecurityProperties.UseGlobalTrackHomeUsage))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.TrackHomeUsage);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.MediaEncryption.TrackHomeUsage.
                                      ToString(), result);
            }

            if (
                !IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.SecurityProperties.UseGlobalAllowSurpriseRemoval))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.AllowSurpriseRemoval);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.PortsAndDevices.
                                      AllowSurpriseRemoval.ToString(), result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.SecurityProperties.UseGlobalTechnicianGroup))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.TechnicianGroup);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.HDEncryption.
                                      TechnicianGroup.ToString(), result);
            }

            if (!IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.SecurityProperties.UseGlobalAdvancedSettings))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.EncryptWindowsPasswordStore);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.HDEncryption.
                                      EncryptWindowsPasswordStore.ToString(), result);

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.EncryptWindowsPageFile);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.HDEncryption.
                                      EncryptWindowsPageFile.ToString(), result);

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.BlockHibernation);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.HDEncryption.
                                      BlockHibernation.ToString(), result);

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.SupportLocalUsersCheckIn);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.HDEncryption.
                                      SupportLocalUsersCheckIn.ToString(), result);

                valueToSave =
                    legacyFormatter.GetSecurityPropertyValue(
                        LegacyUIPolicyFormatter.SecurityProperties.EnablePKI);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.HDEncryption.
                                      EnablePKI.ToString(), result);
            }

            if (
                !IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.FileShadowingProperties.
                                 UseGlobalFileShadowingMaxCacheSizeInMB))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetFileShadowingPropertyValue(
                        LegacyUIPolicyFormatter.FileShadowingProperties.
                            FileShadowingMaxCacheSizeInMB);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.ContentInspection.MaxFileCacheSizeInMB.
                                      ToString(), result);
            }

            if (
                !IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.FileShadowingProperties.
                                 UseGlobalFileShadowingFileCacheFallbackAction))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetFileShadowingPropertyValue(
                        LegacyUIPolicyFormatter.FileShadowingProperties.FileShadowingFileCacheFallbackAction);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.FileShadowing.
                                      FileShadowingFileCacheFallbackAction.ToString(), result);
            }

            if (
                !IsTurnedOn_(legacyFormatter,
                             LegacyUIPolicyFormatter.FileShadowingProperties.
                                 UseGlobalFileShadowingMaxFileSize))
            {
                requiredUpgrade = true;

                valueToSave =
                    legacyFormatter.GetFileShadowingPropertyValue(
                        LegacyUIPolicyFormatter.FileShadowingProperties.FileShadowingMaxFileSize);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.FileShadowing.
                                      FileShadowingMaxFileSize.ToString(), result);

                valueToSave =
                    legacyFormatter.GetFileShadowingPropertyValue(
                        LegacyUIPolicyFormatter.FileShadowingProperties.
                            FileShadowingMaxFileSizeUnits);
                SetPropertyValue_(valueToSave,
                                  Common.Policy.SettingsPolicyProperties.FileShadowing.
                                      FileShadowingMaxFileSizeUnits.ToString(), result);
            }

            return requiredUpgrade;
        }

        /// <summary>
        /// Supplies the bubble text for one tray icon source and trigger, or null when none is set.
        /// </summary>
        private delegate string GetTrayIconNotificationBubbleTextDelegate(
            Common.Policy.TrayIconSources source, Common.Policy.TrayIconTriggers trigger);

        /// <summary>
        /// Stores a bubble text for every source and trigger pair except Storage with Encrypt;
        /// pairs whose text is null are skipped. With S sources and T triggers, the callback is
        /// called S times T minus one times.
        /// </summary>
        private static void SetTrayIconNotifications_(GetTrayIconNotificationBubbleTextDelegate callback,
                                              Common.Policy.Inspector.SettingsPolicyBody settingsBody)
        {
            Common.Policy.TrayIconSources source;
            foreach (object enumObject in Enum.GetValues(typeof (Common.Policy.TrayIconSources)))
            {
                source = (Common.Policy.TrayIconSources) enumObject;
                foreach (Common.Policy.TrayIconTriggers trigger in
                    Enum.GetValues(typeof(Common.Policy.TrayIconTriggers)))
                {
                    if ((Common.Policy.TrayIconSources.Storage == source) && 
                        (Common.Policy.TrayIconTriggers.Encrypt == trigger))
                    {
                        continue;
                    }
                    string text = callback(source, trigger);
                    if (text != null)
                    {
                        Common.Policy.DlpPolicyUtils.SetTrayIconNotificationBubbleText(
                            settingsBody,
                            source,
                            trigger,
                            text);
                    }
                }
            }
        }

        private static void SetTrayIconNotifications_(
            Common.Policy.SettingsPolicyFormatter formatter,
            Common.Policy.Inspector.SettingsPolicyBody settingsBody)
        {
            // The method group converts to the delegate, so the shared loop reads texts from the
            // new-format formatter.
            SetTrayIconNotifications_(formatter.GetTrayIconNotificationBubbleText, settingsBody);
        }

        private static void SetTrayIconNotifications_(LegacyUIPolicyFormatter legacyFormatter,
                                              Common.Policy.Inspector.SettingsPolicyBody settingsBody)
        {
            // Same loop, reading texts from the legacy formatter.
            SetTrayIconNotifications_(legacyFormatter.GetTrayIconNotificationBubbleText, settingsBody);
        }

        /// <summary>
        /// Reads a legacy logging flag; a value that is not a BooleanPropertyValue, including a
        /// missing one, throws FormatException naming the property.
        /// </summary>
        private static bool IsTurnedOn_(LegacyUIPolicyFormatter legactFormatter,
                                        LegacyUIPolicyFormatter.LoggingProperties loggingProperty)
        {
            Common.Policy.BooleanPropertyValue boolProperty =
                legactFormatter.GetLoggingPropertyValue(loggingProperty) as
                Common.Policy.BooleanPropertyValue;
            if (boolProperty == null)
            {
                throw new FormatException(string.Format("Boolean property '{0}' is expected",
                                                        loggingProperty.ToString()));
            }
            return boolProperty.Value;
        }

        /// <summary>
        /// Content-inspection flags are read directly through their use-global getter, without the
        /// type check the other overloads make.
        /// </summary>
        private static bool IsTurnedOn_(LegacyUIPolicyFormatter legactFormatter,
                                        LegacyUIPolicyFormatter.ContentInspectionBuiltInProperties
                                            contentInspectionProperty)
        {
            return
                legactFormatter.GetContentInspectionPropertyUseGlobalFlag(
                    contentInspectionProperty.ToString());
        }

        private static bool IsTurnedOn_(LegacyUIPolicyFormatter legactFormatter,
                                        LegacyUIPolicyFormatter.SecurityProperties securityProperty)
        {
            Common.Policy.BooleanPropertyValue boolProperty =
                legactFormatter.GetSecurityPropertyValue(securityProperty) as
                Common.Policy.BooleanPropertyValue;
            if (boolProperty == null)
            {
                throw new FormatException(string.Format("Boolean property '{0}' is expected",
                                                        securityProperty.ToString()));
            }
            return boolProperty.Value;
        }

        private static bool IsTurnedOn_(LegacyUIPolicyFormatter legactFormatter,
                                        LegacyUIPolicyFormatter.TrayIconProperties trayProperty)
        {
            Common.Policy.BooleanPropertyValue boolProperty =
                legactFormatter.GetTrayIconPropertyValue(trayProperty) as
                Common.Policy.BooleanPropertyValue;
            if (boolProperty == null)
            {
                throw new FormatException(string.Format("Boolean property '{0}' is expected",
                                                        trayProperty.ToString()));
            }
            return boolProperty.Value;
        }

        private static bool IsTurnedOn_(LegacyUIPolicyFormatter legactFormatter,
                                        LegacyUIPolicyFormatter.FileShadowingProperties
                                            shadowingProperty)
        {
            Common.Policy.BooleanPropertyValue boolProperty =
                legactFormatter.GetFileShadowingPropertyValue(shadowingProperty) as
                Common.Policy.BooleanPropertyValue;
            if (boolProperty == null)
            {
                throw new FormatException(string.Format("Boolean property '{0}' is expected",
                                                        shadowingProperty.ToString()));
            }
            return boolProperty.Value;
        }

        /// <summary>
        /// Strict version used for settings bodies: a null value throws, a value whose runtime type
        /// does not match its declared type throws InvalidOperationException, and an unknown type
        /// throws ArgumentOutOfRangeException. Time spans are stored as ticks.
        /// </summary>
        private static void SetPropertyValue_(Common.Policy.PropertyValue propertyVal, string itemName,
                                      Common.Policy.Inspector.SettingsPolicyBody body)
        {
            Utils.ArgumentGuard.NotNull(propertyVal, @"propertyVal");
            switch (propertyVal.PropertyValueType)
            {
                case Common.Policy.PropertyValueTypes.EnumPropertyValue:
                    Common.Policy.EnumPropertyValue enumProperty =
                        propertyVal as Common.Policy.EnumPropertyValue;
                    if (enumProperty == null)
                    {
                        throw new InvalidOperationException(@"Expected enum property value");
                    }
                    body[itemName] = enumProperty.Value;
                    break;
                case Common.Policy.PropertyValueTypes.StringPropertyValue:
                    Common.Policy.StringPropertyValue strProperty =
                        propertyVal as Common.Policy.StringPropertyValue;
                    if (strProperty == null)
                    {
                        throw new InvalidOperationException(@"Expected string property value");
                    }
                    body[itemName] = strProperty.Value;
                    break;
                case Common.Policy.PropertyValueTypes.TimeSpanPropertyValue:
                    Common.Policy.TimeSpanPropertyValue timeSpanProp =
                        propertyVal as Common.Policy.TimeSpanPropertyValue;
                    if (timeSpanProp == null)
                    {
                        throw new InvalidOperationException(@"Expected time span property value");
                    }
                    body[itemName] = timeSpanProp.GetTimeSpan().Ticks;
                    break;
                case Common.Policy.PropertyValueTypes.BooleanPropertyValue:
                    Common.Policy.BooleanPropertyValue boolProperty =
                        propertyVal as Common.Policy.BooleanPropertyValue;
                    if (boolProperty == null)
                    {
                        throw new InvalidOperationException(@"Expected boolean property value");
                    }
                    body[itemName] = boolProperty.Value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(@"propertyVal");
            }
        }

        /// <summary>
        /// Unlike the settings policy, the encryptor body is created at version 3.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradeEncryptorToDlpVer4_(XmlElement policyElement,
            bool builtIn)
        {
            string body = GetBodyText_(policyElement);
            string newBody = GetUpgradedEncryptorBodyVer4_(body);
            return CreateDlpPolicy_(policyElement, @"$$$encryptor", 3, newBody, builtIn);
        }

        /// <summary>
        /// Converts the legacy encryptor text; if the legacy formatter or the conversion throws,
        /// the raw text is parsed with SecurityPolicyFormatter instead. Returns null when internal
        /// storage is not configured.
        /// </summary>
        private static string GetUpgradedEncryptorBodyVer4_(string policyText)
        {
            Common.Policy.SecurityPolicyFormatter newBody;
            try
            {
                LegacyUIPolicyFormatter legacyFormatter = new LegacyUIPolicyFormatter(policyText);
                newBody = ConvertToHdePolicy_(legacyFormatter);
            }
            catch
            {
                newBody = new Common.Policy.SecurityPolicyFormatter(policyText);
            }

            return newBody == null ? null : newBody.ToString();
        }

        private static Common.Policy.SecurityPolicyFormatter ConvertToHdePolicy_(
            LegacyUIPolicyFormatter legacyPolicy)
        {
            // Internal storage left unconfigured means there is no encryption policy, so null is
            // returned.
            return
                legacyPolicy.GetSecurityOfBuiltinStorageDeviceGroup(
                    Common.Policy.BuiltinStorageDeviceGroups.Internal) ==
                Common.Policy.ProtectorSecurityActions.NotConfigured
                    ? null
                    : new Common.Policy.SecurityPolicyFormatter(legacyPolicy.ToString());
        }

        /// <summary>
        /// Returns the body element's inner XML as text; the body element must exist.
        /// </summary>
        private static string GetBodyText_(XmlElement policyElement)
        {
            XmlElement bodyElement = (XmlElement) Utils.Xml.XmlUtils.GetNode(policyElement, @"body", true);
            return bodyElement.InnerXml;
        }

        /// <summary>
        /// No id means the policy is created offline with a feature-suffixed name.
        /// </summary>
        private static Common.Policy.DlpPolicy CreateDlpPolicy_(XmlElement policyElement,
            string featureName, int bodyVersion, string body, bool builtIn)
        {
            return CreateDlpPolicy_(policyElement, featureName, bodyVersion, body, builtIn, null);
        }

        /// <summary>
        /// Builds a policy document from the legacy element: it is copied into a new document, the
        /// root is renamed dlpPolicy, and the body element is moved under a new bodies element with
        /// feature and version attributes and replaced content. A null body returns null, which
        /// callers treat as "no policy for this feature".
        /// </summary>
        private static Common.Policy.DlpPolicy CreateDlpPolicy_(XmlElement policyElement,
            string featureName,  int bodyVersion, string body,
            bool builtIn, object id)
        {
            if (body == null)
            {
                return null;
            }

            XmlDocument doc = new XmlDocument();
            // ImportNode with deep copy leaves the source element untouched, so the same legacy
            // element can produce the settings, encryptor and protector policies in turn.
            XmlElement docElement = (XmlElement) doc.ImportNode(policyElement, true);
            doc.AppendChild(docElement);
            Utils.Xml.XmlUtils.RenameNode(doc.DocumentElement, @"dlpPolicy", true);

            XmlElement bodyElement = (XmlElement) Utils.Xml.XmlUtils.GetNode(doc.DocumentElement, @"body", false);
            if (bodyElement != null)
            {
                // The existing body element is detached from the root and reused under bodies,
                // keeping its other attributes.
                doc.DocumentElement.RemoveChild(bodyElement);
            }
            else
            {
                bodyElement = doc.CreateElement(@"body");
            }

            // For example, a settings body ends up as a body element with feature "$$$settings"
            // and version "1" inside the bodies element appended at the end of the dlpPolicy root.
            Utils.Xml.XmlUtils.SetAttributeValue(bodyElement, @"feature", featureName, false);
            Utils.Xml.XmlUtils.SetAttributeValue(bodyElement, @"version", bodyVersion.ToString(), false);
            bodyElement.InnerXml = body;

            XmlElement bodiesElement = doc.CreateElement(@"bodies");
            doc.DocumentElement.AppendChild(bodiesElement);
            bodiesElement.AppendChild(bodyElement);

            return CreateDlpPolicyFromXml_(featureName, builtIn, id, doc);
        }

        /// <summary>
        /// With no id, the policy is created offline and named "original name - cleaned feature
        /// name"; with an id, it is created under that id and keeps its name.
        /// </summary>
        private static Common.Policy.DlpPolicy CreateDlpPolicyFromXml_(string featureName,
            bool builtIn, object id, XmlDocument policyXml)
        {
            Common.Policy.DlpPolicy policy;
            if (id == null)
            {
                policy = Common.Policy.DlpPolicy.CreateOfflinePolicy(policyXml, builtIn);

                string newName =
                    string.Format(POLICY_NAME_FORMAT, policy.Name,
                                  Common.Policy.SecurityFeatures.
                                      CleanFeaturePrefix(featureName));
                policy.Name = newName;
            }
            else
            {
                policy = Common.Policy.DlpPolicy.CreatePolicy(policyXml, id, builtIn);
            }

            return policy;
        }

        /// <summary>
        /// Serialises the policy, stamps the protector body version 2 in the XML, and re-creates
        /// the policy from it with the same id and built-in flag. The new policy's protector body
        /// keeps only the given messages definition.
        /// </summary>
        private static Common.Policy.DlpPolicy UpgradeProtectorPolicyBody_(
            Common.Policy.DlpPolicy protectorPolicy, Common.Policy.Inspector.PolicyDefinition messageRefsDef)
        {
            // The messages definition must already be stored with an id, since it is referenced by
            // name and id from the new body.
            Utils.ArgumentGuard.NotNull(messageRefsDef);
            Utils.ArgumentGuard.NotNull(messageRefsDef.Id);
            XmlDocument policyDocument = protectorPolicy.ToXml(false);
            XmlElement bodiesElement = Utils.Xml.XmlUtils.GetChildElement(policyDocument.DocumentElement, @"bodies", false);
            XmlElement bodyElement = Utils.Xml.XmlUtils.GetFirstMatchingChildXmlElement(bodiesElement, @"body", @"feature", @"$$$protector", true);
            Utils.Xml.XmlUtils.SetAttributeValue(bodyElement, @"version", 2.ToString(), false);

            Common.Policy.DlpPolicy upgradedPolicy =
                Common.Policy.DlpPolicy.CreatePolicy(policyDocument, protectorPolicy.Id, protectorPolicy.BuiltIn);
            Common.Policy.Inspector.ProtectorPolicyBody protectorBody =
                (Common.Policy.Inspector.ProtectorPolicyBody) upgradedPolicy.GetBody(@"$$$protector");
            // Remove non converted body
            protectorBody.Definitions.Clear();
            protectorBody.Definitions[messageRefsDef.Name] = messageRefsDef;
            return upgradedPolicy;
        }

        private static Common.Policy.Inspector.PolicyDefinition CreateProtectorMessageDef_(
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource,
            Common.Policy.Inspector.ProtectorPolicyBody protectorBody, LegacyUIPolicyFormatter legacyFormatter)
        {
            // Creates a new messages definition in the database and references every global
            // Protector layout from it. When the legacy policy uses the global tray notifications,
            // the original layouts are referenced; otherwise each layout's text is replaced with
            // the legacy bubble text in a new non-global copy, falling back to the original when
            // the conversion returns null.
            string availableDefName = GetUnusedDefName_(protectorBody, @"$7-^$EndUserMsgs", policyDataSource, dbManager);

            Common.Policy.Inspector.PolicyDefinition messagesDef =
                Common.Policy.Inspector.PolicyDefinition.CreateOfflineDefinition(false);
            messagesDef.Name = availableDefName;

            messagesDef = policyDataSource.CreateDef(dbManager,
                                                          messagesDef, false);

            bool hasMoreItems;
            uint fromIndex;
            IList<Common.Policy.Inspector.DefItem> items =
                policyDataSource.GetAllDefItems(
                    dbManager, Common.Policy.Inspector.ReservedDefinitions.EndUserMessagesLayouts, 1000, 0, null,
                    false, true, false, true, out hasMoreItems, out fromIndex);

            // Throws FormatException if the legacy flag is not a boolean.
            bool keepExistingValues = IsTurnedOn_(legacyFormatter,
                LegacyUIPolicyFormatter.TrayIconProperties.UseGlobalTrayIconNotifications);
            MessageCenterLayout layout;
            Common.Policy.Inspector.DefItem messageRefItem;
            foreach (Common.Policy.Inspector.DefItem item in items)
            {
                layout = new MessageCenterLayout(item);
                if (!layout.Global || layout.LayoutType != MessageCenterLayoutTypes.Protector)
                {
                    continue;
                }

                messageRefItem = keepExistingValues ? null :
                    ConvertLegacyProtectorMessage_(legacyFormatter.GetTrayIconNotificationBubbleText, item,
                    layout, true);
                new Common.Policy.Inspector.DefItemRef(messagesDef).
                    TargetItem = (null == messageRefItem) ? item : messageRefItem;
            }

            return messagesDef;
        }

        // sets message's tip text and bubble text
        // this function is used when upgrading global settings policy
        // legacy message center stored some of its settings there
        private static void UpgradeGlobalTrayIconNotifications_(Common.Policy.Inspector.SettingsPolicyBody settingsBody,
            IPolicyDataSource policyDataSource,  Caltavex.Utils.DB.DBManager dbManager)
        {
            bool moreInfo;
            uint pageNumber;
            IList<Common.Policy.Inspector.DefItem> items =
                policyDataSource.GetAllDefItems(
                    dbManager, Common.Policy.Inspector.ReservedDefinitions.EndUserMessagesLayouts, 1000, 0,
                    null, false, true, false, true, out moreInfo, out pageNumber);
            // Returning early here is required: the commit below reads the definition from the
            // first item.
            if (items.Count == 0)
            {
                return;
            }
            MessageCenterLayout layout;
            GetTrayIconNotificationBubbleTextDelegate callback = null;
            foreach (Common.Policy.Inspector.DefItem item in items)
            {
                layout = new MessageCenterLayout(item);
                if (!layout.Global || (layout.LayoutType != MessageCenterLayoutTypes.Protector))
                {
                    continue;
                }
                // The delegate is built once, on the first matching layout, and reads texts from
                // settingsBody.
                if (null == callback)
                {
                    string GetText(Common.Policy.TrayIconSources src, Common.Policy.TrayIconTriggers trg)
                    {
                        return
                            Common.Policy.DlpPolicyUtils.
                                GetTrayIconNotificationBubbleText(settingsBody, src, trg);
                    }
                    callback = GetText;
                }
                // With createNew false, the item's PublicInfo is updated in place; the return
                // value is not needed.
                ConvertLegacyProtectorMessage_(callback, item, layout, false);
            }
            // All items come from the reserved end-user message layouts definition, so committing
            // the first item's definition stores every changed layout.
            policyDataSource.CommitDef(dbManager, items[0].Definition, true, true);
        }

        /// <summary>
        /// Replaces the message label text of a layout with the bubble text for its source and
        /// trigger. Any failure, including missing entries or XML nodes, returns null. With
        /// createNew, a new non-global item with a unique template id is returned; otherwise the
        /// template item's PublicInfo is changed and the same item returned.
        /// </summary>
        private static Common.Policy.Inspector.DefItem ConvertLegacyProtectorMessage_(
            GetTrayIconNotificationBubbleTextDelegate getTextDelegate,
            Common.Policy.Inspector.DefItem templateItem,
            MessageCenterLayout templateLayout,
            bool createNew)
        {
            try
            {
                Common.Policy.TrayIconSources source =
                    (Common.Policy.TrayIconSources)
                    Enum.Parse(typeof (Common.Policy.TrayIconSources),
                               templateLayout[MessageContextItems.TrayIconSource]);
                Common.Policy.TrayIconTriggers? trigger =
                    ConvertSecurityActionToTrayIconTrigger_(
                        templateLayout[MessageContextItems.SecurityAction]);
                // Security actions with no matching trigger are not converted.
                if (null == trigger)
                {
                    return null;
                }
                // Storage encryption has no bubble text, matching the pair skipped in
                // SetTrayIconNotifications_.
                if ((Common.Policy.TrayIconSources.Storage == source) && 
                    (Common.Policy.TrayIconTriggers.Encrypt == trigger))
                {
                    return null;
                }
                string newText = getTextDelegate(source, (Common.Policy.TrayIconTriggers) trigger);
                // An empty text leaves the layout unchanged.
                if (string.IsNullOrEmpty(newText))
                {
                    return null;
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(templateLayout.Layout);
                // Selects the label element, under the template's layout components, whose control
                // id attribute equals the message control id.
                string xpath = string.Format("/{0}/{1}/{2}/{3}[@{4}='{5}']",
                    WindowTemplate.Xml.WindowTemplate,
                    WindowTemplate.Xml.Layout,
                    WindowTemplate.Xml.Components,
                    WindowTemplate.Xml.Label,
                    WindowTemplate.Xml.ctlId,
                    MessageContextItems.MessageControlId);
                XmlNode textElement = doc.SelectSingleNode(xpath);
                if (textElement == null)
                {
                    return null;
                }
                textElement.Attributes[WindowTemplate.Xml.text].Value = newText;

                XmlNode templateIdNode;
                if (createNew)
                {
                    // Set before Metadata is read below, so the new item's metadata marks it as
                    // non-global; this also changes the caller's layout object.
                    templateLayout.Global = false;
                    xpath = string.Format("/{0}[@{1}]",
                        WindowTemplate.Xml.WindowTemplate, WindowTemplate.Xml.templateId);
                    templateIdNode = doc.SelectSingleNode(xpath);
                    if (templateIdNode == null)
                    {
                        return null;
                    }
                    // Appending an underscore and a new GUID makes the copy's template id unique,
                    // so copies made for different policies do not collide.
                    templateIdNode.Attributes[WindowTemplate.Xml.templateId].Value +=
                        string.Format("_{0}", Guid.NewGuid().ToString());
                    Common.Policy.Inspector.DefItem messageDefItem =
                        templateItem.Definition.GenerateDefItem(templateLayout.Metadata, doc.OuterXml,
                        templateItem.PrivateInfo);
                    messageDefItem.Name = templateIdNode.Attributes[WindowTemplate.Xml.templateId].Value;
                    messageDefItem.Description = templateItem.Description;
                    return messageDefItem;
                }
                else
                {
                    templateItem.PublicInfo = doc.OuterXml;
                    return templateItem;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// AllowEncrypted and Interactive both map to the Encrypt trigger; any other action must be
        /// a TrayIconTriggers name or number. A null or unknown string returns null.
        /// </summary>
        private static Common.Policy.TrayIconTriggers? ConvertSecurityActionToTrayIconTrigger_(string actionStr)
        {
            try
            {
                if ((actionStr == Common.Policy.ProtectorSecurityActions.AllowEncrypted.ToString()) ||
                    (actionStr == Common.Policy.ProtectorSecurityActions.Interactive.ToString()))
                {
                    return Common.Policy.TrayIconTriggers.Encrypt;
                }
                return (Common.Policy.TrayIconTriggers) Enum.Parse(typeof (Common.Policy.TrayIconTriggers), actionStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a definition name with the given prefix that the database does not use: the
        /// first body definition whose name starts with the prefix is tried first, then prefix plus
        /// a new GUID until an unused one is found. A body without such a definition goes straight
        /// to the GUID form.
        /// </summary>
        private static string GetUnusedDefName_(Common.Policy.BasePolicyBody body, string prefix,
           IDefinitionDataSource policyDataSource, Caltavex.Utils.DB.DBManager dbManager)
        {
            string defName = null;
            foreach (string curName in body.Definitions.Keys)
            {
                if (curName.StartsWith(prefix))
                {
                    defName = curName;
                    break;
                }
            }

            if (defName == null)
                defName = prefix + Guid.NewGuid().ToString();

            while (policyDataSource.IsDefNameUsed(dbManager, defName))
            {
                defName = prefix + Guid.NewGuid().ToString();
            }
            return defName;
        }

        /// <summary>
        /// Fills in missing media-encryption defaults, rewrites the global Protector message texts
        /// from the body's tray icon texts (committed to the database), and stamps version 2.
        /// </summary>
        private static void UpgradeGlobalSettingsPolicyBodyToVer2_(
            Common.Policy.DlpPolicy settingsPolicy, Caltavex.Utils.DB.DBManager dbManager,
            IPolicyDataSource policyDataSource)
        {
            Common.Policy.Inspector.SettingsPolicyBody settingsBody =
                (Common.Policy.Inspector.SettingsPolicyBody)settingsPolicy.GetBody(@"$$$settings");
            // Only missing keys are set; existing values, even false, are kept.
            SetValueIfNotExists_(settingsBody,
                Common.Policy.SettingsPolicyProperties.MediaEncryption.
                    AllowEncryptionPassword.ToString(), true);
            SetValueIfNotExists_(settingsBody,
                Common.Policy.SettingsPolicyProperties.MediaEncryption.
                    ReadonlyAccessOutsideOrganization.ToString(), false);
            SetValueIfNotExists_(settingsBody,
                Common.Policy.SettingsPolicyProperties.MediaEncryption.
                    RequireAccessPasswordForMedia.ToString(), true);
            SetValueIfNotExists_(settingsBody,
                Common.Policy.SettingsPolicyProperties.MediaEncryption.
                    AllowNonEncryptedReadOnly.ToString(), true);
            SetValueIfNotExists_(settingsBody,
                Common.Policy.SettingsPolicyProperties.MediaEncryption.
                    AllowDeviceEncryption.ToString(), true);
            SetValueIfNotExists_(settingsBody,
                Common.Policy.SettingsPolicyProperties.MediaEncryption.
                    AllowDeviceReintroduction.ToString(), true);
            UpgradeGlobalTrayIconNotifications_(settingsBody, policyDataSource, dbManager);
            settingsPolicy.SetBody(settingsBody, 2);
        }

        private static void UpgradeGlobalSettingsPolicyBodyToVer3_(Common.Policy.DlpPolicy settingsPolicy)
        {
            Common.Policy.Inspector.SettingsPolicyBody settingsBody =
                (Common.Policy.Inspector.SettingsPolicyBody)settingsPolicy.GetBody(@"$$$settings");
            // Adds two defaults only when missing; the minimum size for inspection notifications
            // is stored as the int 5120.
            SetValueIfNotExists_(settingsBody,
                Common.Policy.SettingsPolicyProperties.HDEncryption.
                    EnhancedAuthenticationProtection.ToString(), false);
            SetValueIfNotExists_(settingsBody,
                Common.Policy.SettingsPolicyProperties.ContentInspection.
                    MinSizeForInspectionNotificationInKB.ToString(), 5120);
            settingsPolicy.SetBody(settingsBody, 2);
        }

        /// <summary>
        /// Writes value only when the key is absent; a key that exists with any value, including
        /// false or null, keeps it.
        /// </summary>
        private static void SetValueIfNotExists_(Common.Policy.Inspector.SettingsPolicyBody settingsBody, string propertyName,
                                         object value)
        {
            if (!settingsBody.HasItem(propertyName))
            {
                settingsBody[propertyName] = value;
            }
        }

        /// <summary>
        /// Reads the first version attribute in the item's Value: a value containing version="3"
        /// gives 3, a value without one gives 0. A digit run too long for int makes int.Parse throw
        /// OverflowException.
        /// </summary>
        private static int GetPredicateVersion_(Common.Policy.Inspector.DefItem predItem)
        {
            Regex reg = new Regex(VERSION_PATTERN);
            Match match = reg.Match(predItem.Value);
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        /// <summary>
        /// Writes the version into the item's Value: an existing attribute is replaced, otherwise
        /// one is inserted before "/&gt;", so a value with an attribute a="1" closed by "/&gt;"
        /// gains version="2" before the closing. String.Replace changes every occurrence, so the
        /// value is expected to hold one self-closing element.
        /// </summary>
        private static void SetPredicateVersion_(Common.Policy.Inspector.DefItem predItem,
            int version)
        {
            Regex reg = new Regex(VERSION_PATTERN);
            Match match = reg.Match(predItem.Value);
            if (!match.Success)
            {
                predItem.Value = predItem.Value.Replace(@"/>",
                    string.Format(" version=\"{0}\"/>", version));
            }
            else
            {
                predItem.Value = predItem.Value.Replace(match.Value,
                                                        string.Format(VERSION_FORMAT,
                                                                      version.ToString()));
            }
        }

        /// <summary>
        /// Turns one matched param="N" into param="Name" using ContextParameters_344; a number with
        /// no enum member keeps its digits, since Enum.ToString returns the number for undefined
        /// values.
        /// </summary>
        private static string ReplaceLegacyContextParameter_(Match m)
        {
            var paramEnum = int.Parse(m.Groups[1].Value);
            var legacyParam = (ContextParameters_344)paramEnum;
            var newParam = legacyParam.ToString();
            return string.Format(LEGACY_CONTEXT_PARAM_FORMAT, newParam);
        }

        /// <summary>
        /// Only context predicates can need this upgrade; any other definition id returns false.
        /// </summary>
        private static bool IsUpgradeRequired_(Common.Policy.Inspector.DefItem predItem,
            Common.Policy.Inspector.ReservedDefinitions defId)
        {
            return (defId == Common.Policy.Inspector.ReservedDefinitions.ContextPredicates &&
                    GetPredicateVersion_(predItem) !=
                    Common.Policy.Inspector.ContextPredicate.Version);
        }

        /// <summary>
        /// Returns true for legacy metadata, for a policy version attribute (missing means 1)
        /// different from DlpPolicy.Version, or when any feature body needs an upgrade. The parsed
        /// document is a throwaway copy.
        /// </summary>
        private static bool IsUpgradeRequired_(string policyMetadata, string body)
        {
            Utils.ArgumentGuard.NotNullOrEmpty(policyMetadata);

            if (Common.Policy.DlpPolicyUtils.IsLegacyPolicyMetadata(policyMetadata))
            {
                return true;
            }

            XmlDocument policyDocument = new XmlDocument();
            policyDocument.XmlResolver = null;
            policyDocument.LoadXml(policyMetadata);
            XmlElement policyElement = policyDocument.DocumentElement;
            if (
                GetPolicyVersion_(policyElement, true) != Common.Policy.DlpPolicy.Version)
            {
                return true;
            }

            XmlElement bodyElement =
                (XmlElement) Utils.Xml.XmlUtils.GetNode(policyElement, @"bodies", true);
            // The body text replaces the bodies element's content in the throwaway document, so
            // each feature's body element can be looked up by its feature attribute.
            bodyElement.InnerXml = body;
            return IsDlpPolicyBodyUpgradeRequired_(bodyElement);
        }

        /// <summary>
        /// Checks inspector, discovery, protector, encryptor and settings bodies in that order and
        /// stops at the first one needing an upgrade.
        /// </summary>
        private static bool IsDlpPolicyBodyUpgradeRequired_(XmlElement bodiesElement)
        {
            if (IsDlpBodyUpgradeRequired_(bodiesElement, @"$$$inspector",
                Common.Policy.Inspector.InspectorPolicyBody.Version))
            {
                return true;
            }

            if (IsDlpBodyUpgradeRequired_(bodiesElement, @"$$$discovery",
                Common.Policy.Inspector.DiscoveryPolicyBody.Version))
            {
                return true;
            }

            if (IsDlpBodyUpgradeRequired_(bodiesElement, @"$$$protector",
                Common.Policy.Inspector.ProtectorPolicyBody.Version))
            {
                return true;
            }
            if (IsDlpBodyUpgradeRequired_(bodiesElement, @"$$$encryptor",
                Common.Policy.Inspector.EncryptorPolicyBody.Version))
            {
                return true;
            }

            if (IsDlpBodyUpgradeRequired_(bodiesElement, @"$$$settings",
                Common.Policy.Inspector.SettingsPolicyBody.Version))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A feature whose current version is 1 never needs an upgrade, and a policy without that
        /// feature's body does not either. A body without a version attribute does; otherwise a
        /// stored version 4 against a current version 5 does. A non-numeric version throws
        /// FormatException.
        /// </summary>
        private static bool IsDlpBodyUpgradeRequired_(XmlElement bodiesElement,
            string featureName, int currentVersion)
        {
            if (currentVersion == 1)
            {
                return false;
            }

            XmlElement bodyElement =
                Utils.Xml.XmlUtils.GetFirstMatchingChildXmlElement(bodiesElement, @"body",
                    @"feature", featureName, false);
            if (bodyElement == null)
            {
                return false;
            }

            string version = Utils.Xml.XmlUtils.GetAttributeValue(bodyElement, @"version", false);
            return version == null || Convert.ToInt32(version) < currentVersion;
        }

        /// <summary>
        /// Returns true only for well-formed XML whose root is protectorPolicy, with the version
        /// attribute (missing means 1) in policyVersion. For malformed XML, policyVersion keeps
        /// DlpPolicy.Version. A non-numeric version attribute throws FormatException, which is not
        /// caught.
        /// </summary>
        private static bool IsLegacyPolicyMetadata_(string policyMetadata, out int policyVersion)
        {
            policyVersion = Common.Policy.DlpPolicy.Version;
            Utils.ArgumentGuard.NotNullOrEmpty(policyMetadata);

            XmlDocument policyDocument = new XmlDocument();
            policyDocument.XmlResolver = null;
            try
            {
                policyDocument.LoadXml(policyMetadata);
                policyVersion = GetPolicyVersion_(policyDocument.DocumentElement, true);
            }
            catch (XmlException)
            {
                return false;
            }

            return policyDocument.DocumentElement.Name == @"protectorPolicy";
        }

        /// <summary>
        /// Adds each association to the policy in the collection's order; an empty collection
        /// leaves the policy without associations.
        /// </summary>
        private static void AddAssociationsToPolicy_(Common.Policy.DlpPolicy policy,
            ICollection<Common.Policy.EntityDescriptor> policyAssociations)
        {
            TRACER.Info(@"Adding associations to policy ID {0} Name {1}", policy.Id, policy.Name);
            foreach (Common.Policy.EntityDescriptor association in policyAssociations)
            {
                policy.AddAssociation(association); 
            }
        }

        /// <summary>
        /// Creates a policy from the template under a name not yet used, then adds the associations
        /// to the created copy and commits it. A null template, as returned for a feature the
        /// legacy body did not configure, is skipped.
        /// </summary>
        private static void CreatePolicyWithAssociations_(ICollection<Common.Policy.EntityDescriptor> policyAssociations,
            Caltavex.Utils.DB.DBManager dbManager, IPolicyDataSource policyDataSource,
            Common.Policy.DlpPolicy templatePolicy)
        {
            if (templatePolicy == null)
            {
                return;
            }
            templatePolicy.Name =
                GetUnusedPolicyName_(dbManager, templatePolicy.Name, policyDataSource);
            templatePolicy.UseGlobalPolicyVisibility = false;
            // The policy returned by CreatePolicy is the one associated and committed, not the
            // template.
            Common.Policy.DlpPolicy policy = policyDataSource.CreatePolicy(dbManager, templatePolicy, false);
            AddAssociationsToPolicy_(policy, policyAssociations);
            policyDataSource.CommitPolicy(dbManager, policy, false, true);
        }

        /// <summary>
        /// Returns the name unchanged when free; otherwise tries "name (1)", "name (2)" and so on
        /// until the data source reports a free one.
        /// </summary>
        private static string GetUnusedPolicyName_(
            Caltavex.Utils.DB.DBManager dbManager, string policyName,
            IPolicyDataSource policyDataSource)
        {
            string newPolicyName = policyName;
            int counter = 1;
            while (policyDataSource.IsPolicyNameUsed(dbManager, newPolicyName))
            {
                newPolicyName = string.Format(POLICY_NAME_FORMAT_COUNTER, policyName, counter++);
            }
            return newPolicyName;
        }

        /// <summary>
        /// A missing version attribute reads as 1 and is written onto the element unless readOnly
        /// is true. A non-numeric value makes int.Parse throw FormatException.
        /// </summary>
        private static int GetPolicyVersion_(XmlElement policyElement, bool readOnly)
        {
            string versionStr = Utils.Xml.XmlUtils.GetAttributeValue(policyElement, @"version", false);
            if (versionStr == null)
            {
                versionStr = @"1";
                if (!readOnly)
                {
                    Utils.Xml.XmlUtils.SetAttributeValue(policyElement, @"version", versionStr, false);
                }
            }

            return int.Parse(versionStr);
        }

        /// <summary>
        /// Collects the whitelist context predicates under a header predicate. If a MultiCondition
        /// child is found, the result from inside it replaces anything collected so far; inside it
        /// only children tagged WhitelistCondition are searched. Outside, every complex child's
        /// context predicates are collected, and non-complex top-level children are ignored.
        /// </summary>
        private static ICollection<Common.Policy.Inspector.ContextPredicate>
            GetWhitelistContextPredicates_(
            Common.Policy.Inspector.ComplexPredicate complexPred, bool fromMulti)
        {
            ICollection<Common.Policy.Inspector.ContextPredicate> whitelists =
                new List<Common.Policy.Inspector.ContextPredicate>();

            Common.Policy.Inspector.ComplexPredicate child;

            foreach (Common.Policy.Inspector.BasePredicate childPred in complexPred.Children)
            {
                if (childPred.Type == Common.Policy.Inspector.PredicateTypes.Complex)
                {
                    child = (Common.Policy.Inspector.ComplexPredicate) childPred;
                    if (child.Tag ==
                        Common.Policy.Inspector.
                        PredicateTagValues.MultiCondition.ToString())
                    {
                        // The first MultiCondition child ends the search, so later top-level
                        // children are not examined.
                        return GetWhitelistContextPredicates_(child, true);
                    }
                    else if (fromMulti &&
                             (child.Tag !=
                              Common.Policy.Inspector.PredicateTagValues.
                              WhitelistCondition.ToString()))
                    {
                        continue;
                    }
                    else
                    {
                        GetWhitelistContextPredicates_(child, whitelists);
                    }
                }
            }
            return whitelists;
        }

        /// <summary>
        /// Adds every context predicate found under the complex predicate, searching nested complex
        /// predicates depth-first.
        /// </summary>
        private static void GetWhitelistContextPredicates_(
            Common.Policy.Inspector.ComplexPredicate complexPred,
            ICollection<Common.Policy.Inspector.ContextPredicate> whitelists)
        {
            Common.Policy.Inspector.ContextPredicate childPred;
            foreach (Common.Policy.Inspector.BasePredicate pred in complexPred.Children)
            {
                if (pred.Type == Common.Policy.Inspector.PredicateTypes.Complex)
                {
                    GetWhitelistContextPredicates_((Common.Policy.Inspector.ComplexPredicate) pred,
                                                   whitelists);
                }
                else if (pred.Type == Common.Policy.Inspector.PredicateTypes.Context)
                {
                    childPred = (Common.Policy.Inspector.ContextPredicate) pred;
                    whitelists.Add(childPred);
                }
            }
        }

        /// <summary>
        /// Loads the embedded default global settings policy, localises its text for the current
        /// culture, and returns it as an offline built-in policy. It is re-read on every call. A
        /// missing resource makes GetManifestResourceStream return null and the StreamReader
        /// constructor throw ArgumentNullException.
        /// </summary>
        private static Common.Policy.DlpPolicy GetNewGlobalSettingsPolicy_()
        {
            Common.Policy.PolicyEntitiesLocalizer localizer =
                new Common.Policy.PolicyEntitiesLocalizer(Utils.Resources.LocalizationUtils.CultureInfo);
            XmlDocument defaultSettingsPolicyXml = new XmlDocument();
            using (
                StreamReader reader =
                    new StreamReader(
                    Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    GLOBAL_SETTINGS_POLICY)))
            {
                defaultSettingsPolicyXml.LoadXml(
                        localizer.Localize(reader.ReadToEnd()));
            }
            return Common.Policy.DlpPolicy.CreateOfflinePolicy(defaultSettingsPolicyXml, true);
        }

        #endregion

        #endregion

        #region Nested classes

        /// <summary>
        /// How an item reached a list built by GetAllDefItemsForDefinition_; AddToDefinition_
        /// re-adds Added items and registers every other state as an edit.
        /// </summary>
        private enum DefItemState
        {
            Added,
            Edited,
            Unchanged
        }

        /// <summary>
        /// Pairs a definition item with its pending state so a rebuilt descriptor can put the item
        /// back through AddItem or EditItem.
        /// </summary>
        private class StatedDefItem
        {
            public readonly Common.Policy.Inspector.DefItem Item;
            public readonly DefItemState State;

            public StatedDefItem(Common.Policy.Inspector.DefItem item, DefItemState state)
            {
                this.Item = item;
                this.State = state;
            }
        }
        #endregion
    }
}
