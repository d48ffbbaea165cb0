/*
 * Turns DLP policies into agent policy XML while publishing. Publish hands each requested policy
 * type to GenerateAgentPolicy_, which decodes the base agent policy from the configuration into a
 * PolicyFormatter COM object, checks its version, and then has Translate_ write metadata,
 * security, logging, tray icon, content inspection and file shadowing settings into it. The
 * translators read the DLP rules through SecurityPolicyFormatter and the global settings through
 * SettingsPolicyBody, and share one PolicyFormatterInfo that resolves config, port and category
 * indices. The order of steps matters: PnP group rules only go onto Diego ports that port control
 * has already left at Restrict, and storage ports are forced to Restrict before their categories
 * are filled. After encoding, older policy types are produced by chains of XML rewrites run from
 * the newest step to the oldest, and any failure is rethrown as one generation error.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Net;
using System.Globalization;
using System.IO;
using System.Reflection;

using PolicyFormatterLib;
using StorageHDEncryptionModes = ClientConstants.StorageHDEncryptionModes;

using Caltavex.Common.Device;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;
using Caltavex.Utils.Proxy;
using Caltavex.Utils.Users;

#endregion // Using Directives

namespace Caltavex.Common.Policy.Publishing
{
    /// <summary>
    /// The <c>TranslationSink</c> translates <see cref="Caltavex.Common.Policy.DlpPolicy">DLP policy</see> to <see cref="Caltavex.Common.Policy.Publishing.Agent.IAgentPolicy">Agent policy</see>.
    /// </summary>
    public class TranslationSink : IPublishSink, IDisposable
    {

        /// <summary> Names of configuration items, currently only string constants. </summary>
        public static class ConfigItems
        {
            /// <summary> The name of the config item holding the base agent policy body - <c>string</c>.</summary>
            public const string BaseAgentPolicyBodyString = "baseAgentPolicyBody";

            /// <summary> The name of the config item holding the revision of current publish operation was initialized - <c>string</c>.</summary>
            public const string PublishRevisionString = "publishRevision";

            /// <summary> The name of the config item holding whether this sink will ignore its mandatory properties and publish the initial policy - <c>bool</c>.</summary>
            public const string PublishInitialPolicyBoolean = "publishInitialPolicy";

            /// <summary> The name of the config item holding whether SDK Mode is active - <c>bool</c>.</summary>
            public const string SDKModeBoolean = "apiMode";

            /// <summary> The name of the config item containing the ProcChain file port handler - <c>FilePortsManager</c>.</summary>
            public const string GenericFilePortsHandler = "GenericFilePortsHandler";

            /// <summary> The name of the boolean config item indicating if encryption rule tokens should be translated or not </summary>
            public const string TranslateEncryptionRuleTokens = "translateEncryptionRuleTokens";

            /// <summary> The name of the <see cref="CloudStorageInfo"/> config item. </summary>
            public const string CloudStorageInfo = "CloudStorageInformation";
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="translateSecurityAndLogging">If true security and logging properties (such publish peroperties)
        /// will be handled.</param>
        public TranslationSink(bool translateSecurityAndLogging)
        {
            // The stored flag is only the default for whether port, device, file type, WiFi and
            // per-event logging rules are translated. Translate_ replaces it whenever the
            // configuration carries the publishInitialPolicy item, in both directions: an item set
            // to false enables that translation even when this flag is false, and an item set to
            // true disables it even when this flag is true.
            this.translateSecurityAndLogging_ = translateSecurityAndLogging;
        }

        #region IPublishSink Members

        /// <summary>
        /// Gets the unique name of this sink or its type.
        /// </summary>
        /// <value>The name as string.</value>
        public string Name
        {
            // The name comes from the runtime type, so a class derived from this sink reports its
            // own short class name rather than TranslationSink.
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Allows querying of the sink type, a mandatory sink can not be removed
        /// from the configuration.
        /// </summary>
        /// <value>true if this sink is mandatory, else false</value>
        public bool IsMandatory
        {
            get { return true; }
        }

        #endregion // IPublishSink Members

        #region IDisposable Members

        /// <summary>
        /// Called by the <see cref="ConfigurationFactory">factory</see> when the 
        /// configuration is no longer need it. This sink holds no resources
        /// that need to be released.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion // IDisposable Members

        /// <summary>
        /// Publishes the (DLP) policy.
        /// </summary>
        /// <param name="config">Publisher configuration; cannot be null</param>
        /// <param name="master">Master policy; cannot be null</param>
        /// <param name="policies">Policies mapping; cannot be null</param>
        /// <param name="targetCulture">The target culture</param>
        /// <param name="persist">Persisted publish configuration.</param>
        public void Publish(IConfiguration config, DlpPolicy master,
            Dictionary<PolicyTypes, PublishedPolicy> policies,
            CultureInfo targetCulture, IConfiguration persist)
        {
            // Generate agent policies from custom (DLP) policies
            foreach (KeyValuePair<PolicyTypes, PublishedPolicy> kvp in policies)
            {
                // When the master has no PublishRevision a fresh GUID string is made, and because
                // this runs inside the loop each policy type then gets a different revision. For
                // example, two requested types and a null master revision give two unrelated GUIDs
                // in the two agent policies' metadata, while a set master revision is shared by
                // all of them.
                string publishRevision = master.PublishRevision ?? Guid.NewGuid().ToString();
                string agentPolicyBody;
                // A failure surfaces here as the SOperationAbortedException thrown by
                // GenerateAgentPolicy_ and ends the loop. Policy types already handled keep the
                // PlainText set on earlier passes, and the remaining entries keep whatever
                // PlainText they had before this call.
                this.GenerateAgentPolicy_(config, kvp.Value.Policy, kvp.Key, publishRevision, out agentPolicyBody);
                // The PublishedPolicy object held in the dictionary is updated directly, so the
                // caller reads the generated XML, already downgraded for older types, through the
                // same map it passed in.
                kvp.Value.PlainText = agentPolicyBody;
            }
        }

        /// <summary>
        /// Unpublishes the (DLP) policy.
        /// </summary>
        /// <param name="config">Publisher configuration; cannot be null</param>
        /// <param name="master">Master policy; cannot be null</param>
        /// <param name="policies">Policies mapping; cannot be null</param>
        /// <param name="persist">Persisted publish configuration.</param>
        public void Unpublish(IConfiguration config, DlpPolicy master,
            Dictionary<PolicyTypes, PublishedPolicy> policies,
            IConfiguration persist)
        {
        }

        /// <summary>
        /// Downgrades an agent policy from 3.4.4 to 3.3.5
        /// </summary>
        /// <param name="agentPolicy">agent policy to downgrade</param>
        /// <returns>Downgraded policy</returns>
        public static string DowngradeTo34SP3(string agentPolicy)
        {
            // Runs this single XML rewrite on the given text with no version check and no other
            // steps. GenerateAgentPolicy_ runs it only after the newer steps in its chains, so a
            // caller of this wrapper decides for itself which steps come before it.
            return DowngradeFrom3_4_4To3_3_5_(agentPolicy);
        }

        /// <summary>
        /// Downgrades an agent policy from 3.4.6 to 3.4.5
        /// </summary>
        /// <param name="agentPolicy">agent policy to downgrade</param>
        /// <returns>Downgraded policy</returns>
        public static string DowngradeTo345(string agentPolicy)
        {
            // Exposes one step of the chain on its own. The step looks up the Internal Wired
            // Devices port and the Wireless Networking definition in the targetDriverId 8
            // configuration, so the input must still contain them or the rewrite throws.
            return DowngradeFrom3_4_6To3_4_5_(agentPolicy);
        }

        /// <summary>
        /// Downgrades an agent policy from 3.4.8 to 3.4.7
        /// </summary>
        /// <param name="agentPolicy">agent policy to downgrade</param>
        /// <returns>Downgraded policy</returns>
        public static string DowngradeTo347(string agentPolicy)
        {
            // Exposes the 3.4.8 step on its own. It removes five named storage ports from the
            // targetDriverId 6 configuration, and the input must still have every one of them, so
            // running it twice on the same text throws on the second run.
            return DowngradeFrom3_4_8To3_4_7_(agentPolicy);
        }

		/// <summary>
        /// Translates DLP policy to agent policy
        /// </summary>
        /// <param name="config">Publisher configuration</param>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyType">DLP policy type</param>
        /// <param name="publishRevision">revision of publish operation</param>
        /// <param name="agentPolicy">translated agent policy</param>
        private void GenerateAgentPolicy_(IConfiguration config, DlpPolicy policy,
                PolicyTypes policyType,
                string publishRevision, out string agentPolicy)
        {
            // Every failure in this block is caught below, including XML parse errors, int.Parse
            // errors, COM errors and the SOperationAbortedException instances thrown here for
            // decode and version problems, and is rethrown through
            // SOperationAbortedException.FromException with the GeneratingAgentPolicyFailed code.
            try
            {
                // A new COM formatter is created for each call, so each policy type is translated
                // from a clean copy of the template. Every translator and the formatter-level
                // downgrade write into this one object until Encode turns it into text.
                PolicyFormatterLib.IPolicyFormatter agentPolicyFormatter =
                new PolicyFormatterLib.PolicyFormatterClass();
                // The template text must be a string under the baseAgentPolicyBody item; a value
                // of any other type fails the cast here. The same item is read again by the 3.3H
                // downgrade to copy the untranslated Encryption port policy.
                string agentPolicyBody = (string)config[TranslationSink.ConfigItems.BaseAgentPolicyBodyString];
                string errorMessage;
                // Decode reports problems through the out message rather than by throwing; a null
                // message is taken as success and any non-null text aborts with
                // AgentPolicyDecodingFailed.
                agentPolicyFormatter.Decode(agentPolicyBody, out errorMessage);
                if (null != errorMessage)
                {
                    throw new SOperationAbortedException(Errors.AgentPolicyDecodingFailed,
                        errorMessage);
                }

                // Check policy version to be compatible with PolicyFormatterLib module version
                XmlDocument agentPolicyXml =
                    XmlUtils.LoadXml(agentPolicyBody, true);
                // The version is read from a second, managed parse of the same template. int.Parse
                // throws on a missing or non-numeric attribute value, and the outer catch turns
                // that into a generation failure.
                int version = int.Parse(XmlUtils.GetAttributeValue(
                    agentPolicyXml.DocumentElement, "version", true));
                // The template's version must equal the one the COM module reports, so a template
                // built for another formatter is rejected before anything is written into it. For
                // example, a template marked 5 against a module reporting 6 aborts with
                // InvalidPolicyVersion and both numbers in the message.
                if (version != agentPolicyFormatter.GetPolicyVersion())
                {
                    throw new SOperationAbortedException(Errors.InvalidPolicyVersion,
                        "Invalid policy version: expected version is {0}, actual is {1}",
                        agentPolicyFormatter.GetPolicyVersion(), version);
                }

                // The settings body is built from the globalPolicyBody item on every call, so the
                // changes TranslateContentInspection_ makes to it when content inspection is off
                // stay within this policy type. The same object is later passed to the 3.3H and
                // 3.2 downgrades.
                SettingsPolicyBody settingsPolicy = new SettingsPolicyBody(
                    (string)config["globalPolicyBody"]);
                TRACER.Info("Translating agent policy {0}", policy.Name);
                // All translation happens on the in-memory COM object; nothing is serialized until
                // Encode, so the formatter-level downgrade below still sees and changes the
                // translated state.
                this.Translate_(policy, policyType, publishRevision,
                    agentPolicyFormatter, settingsPolicy, config);
                TRACER.Info("Finished translating agent policy");

                // Downgrade the formatter
                if ((policyType & (PolicyTypes.V3_2 | PolicyTypes.V3_3 | PolicyTypes.V3_3_H | PolicyTypes.V3_3_5)) != 0)
                {
                    // Only the 3.2, 3.3, 3.3H and 3.3.5 types get the generic file port rework,
                    // and only when a file ports manager is configured; otherwise those types are
                    // encoded without it. It has to run before Encode because it works through the
                    // formatter, not on XML text.
                    if (config.HasItem(TranslationSink.ConfigItems.GenericFilePortsHandler))
                    {
                        // The item is cast directly, so anything stored under
                        // GenericFilePortsHandler must be a FilePortsManager or generation fails
                        // here.
                        FilePortsManager filePortsManager = (FilePortsManager)config[TranslationSink.ConfigItems.GenericFilePortsHandler];
                        DowngradeWithFormatter_(policy, agentPolicyFormatter, settingsPolicy, filePortsManager);
                    }
                }

                // Get the (Raw) agent policy 
                agentPolicy = agentPolicyFormatter.Encode();

                // Downgrade the agent policy
                if ((policyType & PolicyTypes.V3_3_5) != 0)
                {
                    // From this point the formatter has been encoded and every later change
                    // rewrites XML text. Each chain passes the output of one step to the next,
                    // from newest to oldest; the 3.3.5 chain stops at DowngradeFrom3_4_4To3_3_5_,
                    // and each older type repeats this chain and then adds its own later steps.
                    TRACER.Info("Downgrading agent policy to V3_3_5");
                    agentPolicy = DowngradeFrom3_4_9SP2HF5To3_4_9_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_9To3_4_8_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_8To3_4_7_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_6To3_4_5_(agentPolicy);                    
                    agentPolicy = DowngradeFrom3_4_5To3_4_4_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_4To3_3_5_(agentPolicy);
                }
                if ((policyType & PolicyTypes.V3_3_H) != 0)
                {
                    // Same six steps as the 3.3.5 chain, then the 3.3H step, which is the first in
                    // any chain to need the publisher configuration and settings body, because it
                    // copies URLs from the settings and the Encryption port policy from the base
                    // template.
                    TRACER.Info("Downgrading agent policy to V3_3_H");
                    agentPolicy = DowngradeFrom3_4_9SP2HF5To3_4_9_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_9To3_4_8_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_8To3_4_7_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_6To3_4_5_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_5To3_4_4_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_4To3_3_5_(agentPolicy);
                    agentPolicy = DowngradeFrom3_3_5To3_3H_(agentPolicy, config, settingsPolicy);
                }
                if ((policyType & PolicyTypes.V3_3) != 0)
                {
                    // Extends the 3.3H chain with Downgrade3_3HTo3_3_, which sets the root version
                    // attribute to 3 and strips hard disk encryption elements, so it must follow
                    // the 3.3H step that still edits hdEncryptionConfiguration.
                    TRACER.Info("Downgrading agent policy to V3_3");
                    agentPolicy = DowngradeFrom3_4_9SP2HF5To3_4_9_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_9To3_4_8_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_8To3_4_7_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_6To3_4_5_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_5To3_4_4_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_4To3_3_5_(agentPolicy);
                    agentPolicy = DowngradeFrom3_3_5To3_3H_(agentPolicy, config, settingsPolicy);
                    agentPolicy = Downgrade3_3HTo3_3_(agentPolicy);
                }
                if ((policyType & PolicyTypes.V3_2) != 0)
                {
                    // The longest chain: after the 3.3 steps, DowngradeFrom3_3To3_2_ needs the DLP
                    // policy itself, both for its source text and for its legacy body, which
                    // decides the fallback for strong-key external drive rules.
                    TRACER.Info("Downgrading agent policy to V3_2");
                    agentPolicy = DowngradeFrom3_4_9SP2HF5To3_4_9_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_9To3_4_8_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_8To3_4_7_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_6To3_4_5_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_5To3_4_4_(agentPolicy);
                    agentPolicy = DowngradeFrom3_4_4To3_3_5_(agentPolicy);
                    agentPolicy = DowngradeFrom3_3_5To3_3H_(agentPolicy, config, settingsPolicy);
                    agentPolicy = Downgrade3_3HTo3_3_(agentPolicy);
                    agentPolicy = DowngradeFrom3_3To3_2_(agentPolicy, policy, settingsPolicy);
                }
            }
            catch (Exception exc)
            {
                // On this path the out parameter is never assigned, which C# allows because the
                // method leaves by throwing; callers therefore never see a partly built agent
                // policy.
                throw SOperationAbortedException.FromException(
                    exc, Errors.GeneratingAgentPolicyFailed);
            }
        }

        /// <summary>
        /// Translates properties of DLP policy
        /// </summary>
        /// <param name="dlpPolicy">DLP policy to translate</param>
        /// <param name="policyType">DLP policy type</param>
        /// <param name="publishRevision">revision of publish operation</param>
        /// <param name="agentPolicyFormatter">PolicyFormatter COM component</param>
        /// <param name="settingsPolicy">settings policy</param>
        /// <param name="config">Publisher configuration</param>
        private void Translate_(DlpPolicy dlpPolicy, PolicyTypes policyType,
                string publishRevision,
                PolicyFormatterLib.IPolicyFormatter agentPolicyFormatter,
                SettingsPolicyBody settingsPolicy,
                IConfiguration config)
        {
            // A single PolicyFormatterInfo is shared by all translators below, so every step
            // resolves the Sidney and Diego config indices and the port and category indices of
            // the same formatter in the same way.
            PolicyFormatterInfo policyFormatterInfo = new PolicyFormatterInfo(agentPolicyFormatter);
            // The DLP security body is extracted once and passed to every translator that needs
            // port, device, file type or property rules.
            SecurityPolicyFormatter uiPolicyFormatter =
                PublishSinkUtils.GetPolicyBody(dlpPolicy);

            // Starts from the constructor flag; the configuration item below, when present,
            // replaces it entirely.
            bool translateNonProperties = this.translateSecurityAndLogging_;

            // In case of initial policy, ignore mandatory configuration
            if (config.HasItem(TranslationSink.ConfigItems.PublishInitialPolicyBoolean))
            {
                // The item must hold a bool, since it is cast directly. When it is true, port,
                // device, file type, WiFi and logging event rules are skipped while properties are
                // still written.
                translateNonProperties =
                    (!(bool)(config[TranslationSink.ConfigItems.PublishInitialPolicyBoolean]));
            }
            // Metadata carries the DLP policy's own revision next to the publish revision, and
            // policyType as its raw integer flag value.
            TranslateMetadata_(dlpPolicy, policyType, publishRevision, policyFormatterInfo);
            // Properties, hard disk encryption mode and storage encryption flags are written
            // whatever translateNonProperties says; only the rule-level parts inside
            // TranslateSecurity_ depend on it.
            TranslateSecurity_(uiPolicyFormatter, policyFormatterInfo, translateNonProperties, settingsPolicy, config);
            // Logging properties such as intervals, targets and restrictions are always written,
            // while per-event actions follow translateNonProperties.
            TranslateLogging_(policyFormatterInfo, translateNonProperties, settingsPolicy);
            TranslateTrayIcon_(uiPolicyFormatter, policyFormatterInfo, settingsPolicy);
            // When content inspection is disabled this step also rewrites content inspection items
            // in settingsPolicy from the file shadowing settings before writing them, which is why
            // TranslateFileShadowing_ after it reads only the enabled flag.
            TranslateContentInspection_(policyFormatterInfo, uiPolicyFormatter, settingsPolicy, config);
            TranslateFileShadowing_(policyFormatterInfo, settingsPolicy);
        }

        /// <summary>
        /// Builds the metadata from the DLP policy fields; a null Id is written as an empty string,
        /// while a null Name or Source is passed to the formatter as it is.
        /// </summary>
        private static void TranslateMetadata_(DlpPolicy policy, PolicyTypes policyType,
            string publishRevision, PolicyFormatterInfo policyFormatterInfo)
        {
            policyFormatterInfo.Formatter.SetPolicyMetadata(
              policy.Id == null ? string.Empty : policy.Id.ToString(),
              policy.Name,
              policy.Revision.ToString(),
              publishRevision,
              policy.Source,
              (int)policyType);
        }

        /// <summary>
        /// Splits security translation into steps that always run and rule steps that depend on
        /// translateNonProperties. Port control security must come before PnP approval because the
        /// PnP translators only visit Diego ports whose action is already Restrict.
        /// </summary>
        private static void TranslateSecurity_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, bool translateNonProperties,
            SettingsPolicyBody settingsPolicy, IConfiguration config)
        {
            TranslateSecurityProperties_(policy, policyFormatterInfo, settingsPolicy, config);
            TranslateHardDiskEncryptionMode_(policy, policyFormatterInfo, settingsPolicy);
            // Sets encryption, scan and application control bits on the disk on key, CD/DVD and
            // external drive ports, by reading their current flags and ORing bits in, so the bits
            // the template set are kept.
            TranslateStorageEncryptionMethod_(policy, policyFormatterInfo, config);
            if (translateNonProperties)
            {
                // Sets each configured port's action, the wired-LAN block bits and the UATP
                // allowance. The PnP steps after it select their ports from the actions this step
                // leaves, and the custom category code later reads the UATP allowance back.
                TranslateSecurityPortControlSecurity_(policy, policyFormatterInfo);
                TranslateSecurityPnpDeviceApproval_(policy, policyFormatterInfo, settingsPolicy);
                // Forces the Sidney storage ports to Restrict, then fills their Unknown and custom
                // categories. The internal storage port is excluded from that forcing and set by
                // ConfigureInternalStoragePort_ right after it.
                TranslateSecurityStorageApproval_(policy, policyFormatterInfo, settingsPolicy);
                ConfigureInternalStoragePort_(policy, policyFormatterInfo, settingsPolicy);
                // Runs after the storage steps and rewrites device id entries already present in
                // the categories of the HARD_DISK_ENCRYPTION port.
                TranslateEncryptionRuleTokens_(policyFormatterInfo, config);
                TranslateSecurityFileTypeControl_(policy, policyFormatterInfo, settingsPolicy);
                TranslateSecurityWifiApproval_(policy, policyFormatterInfo, settingsPolicy);
                // Logging is written last, so its category loop sees the categories the approval
                // steps added and skips those PolicyFormatterInfo reports as having a rule.
                TranslateSecurityPortControlLogging_(policy, policyFormatterInfo, settingsPolicy);
            }
        }

        /// <summary>
        /// Sets the internal storage port of the Sidney config to Restrict while its Unknown
        /// category is given an Allow rule, so the port action and the category rule are written
        /// separately.
        /// </summary>
        private static void ConfigureInternalStoragePort_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            int configIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            int portIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.INTERNAL_STORAGE);

            // Internal HD is configured as Restrict on port level
            formatter.SetSecurityOfPort(configIndex, portIndex, (int)ClientConstants.SecurityActions.Restrict);

            // Log is used when the DLP policy does not configure the internal port; a configured
            // port replaces it with its activity logging action, cast straight to the agent's
            // event action enum.
            ClientEventConstants.EventActions loggingAction =
                ClientEventConstants.EventActions.Log;// loggin is defined in logical layer by the category

            if (policy.IsSecurityOfPortConfigured(Ports.Internal))
            {
                loggingAction = GetAgentPolicyLoggingAction_(policy.GetLoggingOfPortActivity(Ports.Internal));
            }
            // When disconnect logging is on, the disconnect action equals the logging action
            // chosen above; when it is off, the disconnect action is Ignore.
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);
            // The DLP action is not consulted here: the internal storage category always receives
            // Allow, while the logging action above is the only part the policy can change.
            SetAgentPolicyStoragePortConfig_(policyFormatterInfo,
                RawPorts.INTERNAL_STORAGE,
                ClientConstants.SecurityActions.Allow,
                loggingAction,
                logDisconnectEvents);
        }

        /// <summary>
        /// Expand all device string tokens to their correct values
        /// </summary>
        /// <param name="policyFormatterInfo">Formatter info</param>
        /// <param name="config">
        /// If this configuration holds <see cref="TranslationSink.ConfigItems.TranslateEncryptionRuleTokens"/>
        /// and it is false, do not translate tokens
        /// </param>
        private static void TranslateEncryptionRuleTokens_(PolicyFormatterInfo policyFormatterInfo, IConfiguration config)
        {
            // Expansion is on by default, and only an explicit false item turns it off; the item
            // is cast directly, so it must hold a bool.
            bool translateRuleTokens = true;
            if (config.HasItem(TranslationSink.ConfigItems.TranslateEncryptionRuleTokens))
            {
                translateRuleTokens = (bool)config[TranslationSink.ConfigItems.TranslateEncryptionRuleTokens];
            }

            if (!translateRuleTokens)
                return;

            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            int configIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            // Only the categories of the HARD_DISK_ENCRYPTION port in the Sidney config are
            // searched for device strings to expand.
            int portIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(
                RawPorts.HARD_DISK_ENCRYPTION);

            int categories = formatter.GetSecurityCategoriesCount(configIndex, portIndex);
            // The local user profiles are read once and reused for every device string in every
            // category.
            List<UserProfile> users = UserUtils.GetUserProfiles();
            for (int i = 0; i < categories; ++i)
            {
                // The count is read per category and then adjusted inside the loop as entries are
                // replaced, so it is a local copy rather than a fresh query on each pass.
                int deviceIdCount = formatter.GetSecurityCategoryDeviceIdsCount(configIndex, portIndex, i);
                for (int j = 0; j < deviceIdCount; ++j)
                {
                    int compare;
                    int value;
                    int type;
                    string device;

                    // The entry's value, compare and type fields are kept so every expanded string
                    // is added back with the same three fields as the original.
                    formatter.GetSecurityCategoryDeviceId(configIndex,
                        portIndex, i, j, out value, out compare, out type, out device);

                    // An empty list means the string has nothing to expand, and the entry is left
                    // as it is.
                    List<string> expandedDevices = TranslationSinkUtils.ExpandDeviceStrings(device, users);
                    if (expandedDevices.Count <= 0)
                        continue;

                    // remove token that needed translation
                    formatter.RemoveSecurityCategoryDeviceId(configIndex, portIndex, i, j);
                    // After the removal, the entries that followed shift down one slot; stepping j
                    // back makes the next pass read the entry that moved into the removed slot.
                    --j;

                    // add all the translated tokens
                    foreach (string translatedToken in expandedDevices)
                        formatter.AddSecurityCategoryDeviceId(configIndex, portIndex, i, value, compare, type, translatedToken);

                    // Worked example: ids [T, A, B] where T expands to x and y. Removing T leaves
                    // [A, B], j becomes -1, then x and y are appended to give [A, B, x, y], and
                    // the count goes from 3 to 3 + 2 - 1 = 4. The loop then reads A at 0, B at 1,
                    // x at 2 and y at 3, so the appended values are passed through expansion as
                    // well.
                    deviceIdCount += expandedDevices.Count - 1; // update for loop termination condition
                }
            }
        }

        /// <summary>
        /// Copies global settings onto formatter properties one item at a time; each block writes
        /// only when its item exists, so a missing item leaves whatever the template held, except
        /// the proxy credentials and auto logon flag written in every case.
        /// </summary>
        private static void TranslateSecurityProperties_(SecurityPolicyFormatter policy, PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy, IConfiguration config)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;

            // 3.3 H - allow surprise removal of hdd
            bool flag;
            // Reused by the blocks below for the text each one has just read from the settings.
            string stringValue = null;
            // Stays null when the settings have no proxy item or hold an empty value, and then the
            // security, authentication and secret service proxy fields are written as a 0 flag
            // with blank user name and password.
            Caltavex.Utils.Proxy.IProxyConfiguration proxyConfig = null;
            // Surprise removal of hard disks is only written when the setting exists; otherwise
            // the template value is kept.
            if (settingsPolicy.HasItem(SettingsPolicyProperties.PortsAndDevices.AllowSurpriseRemoval.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.PortsAndDevices.AllowSurpriseRemoval.ToString()]);
                formatter.SetPnpSurpriseRemovalAllowed(flag ? 1 : 0);
            }
            // When an uninstall password is required, the admin password is used if
            // UseOnlyAdminPassword is true and an admin password exists, else the uninstall
            // password item if present. If neither item exists nothing is written. When no
            // password is required, the agent is told uninstall needs no password.
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.RequireUninstallPassword.ToString()) &&
                Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.Password.RequireUninstallPassword.ToString()]))
            {
                if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.UseOnlyAdminPassword.ToString()) &&
                    Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.Password.UseOnlyAdminPassword.ToString()]) &&
                    settingsPolicy.HasItem(SettingsPolicyProperties.Password.AdminPassword.ToString()))
                {
                    stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.AdminPassword.ToString()]);
                    formatter.SetUninstallPassword(stringValue);
                }
                else if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.UninstallPassword.ToString()))
                {
                    stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.UninstallPassword.ToString()]);
                    formatter.SetUninstallPassword(stringValue);
                }
            }
            else
            {
                formatter.SetAllowUninstallWithoutPassword(1);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Connection.ClientProxyConfiguration.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Connection.ClientProxyConfiguration.ToString()]);
                if (!string.IsNullOrEmpty(stringValue))
                {
                    // The proxy text is parsed once here and the same configuration object is
                    // reused for all three web service sections below.
                    proxyConfig = ProxyUtils.ParseConfiguration(stringValue);
                }
            }
            // The admin password is written whenever present, independent of the uninstall branch
            // above that may have used the same text as the uninstall password.
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.AdminPassword.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.AdminPassword.ToString()]);
                formatter.SetAdminPassword(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.OTPWebServiceURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.OTPWebServiceURL.ToString()]);
                // Security properties 0, 1 and 2 receive the OTP service URL, init URL and
                // certificate as raw settings text.
                formatter.SetSecurityProperty(0, stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.OTPWebServiceInitOTPURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.OTPWebServiceInitOTPURL.ToString()]);
                formatter.SetSecurityProperty(1, stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.OTPWebServiceCert.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.OTPWebServiceCert.ToString()]);
                formatter.SetSecurityProperty(2, stringValue);
            }
            // Security properties 12 to 14 take the proxy flag as the text 0 or 1 and the proxy
            // user name and password, blank when no proxy is configured.
            if (proxyConfig == null)
            {
                formatter.SetSecurityProperty(12, 0.ToString());
                formatter.SetSecurityProperty(13, string.Empty);
                formatter.SetSecurityProperty(14, string.Empty);
            }
            else
            {
                NetworkCredential credentials = proxyConfig.GetCredential(stringValue);
                formatter.SetSecurityProperty(12, 1.ToString());
                formatter.SetSecurityProperty(13, credentials.UserName);
                formatter.SetSecurityProperty(14, credentials.Password);
            }
            // Policy server properties 0 to 3 take the service URL, the machine and user policy
            // URLs and the certificate; properties 4 to 6 are filled further down from the refresh
            // intervals and directory provider.
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()]);
                formatter.SetPolicyServerProperty(0, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.Policy.PolicyWebServiceGetMachinePolicyURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Policy.PolicyWebServiceGetMachinePolicyURL.ToString()]);
                formatter.SetPolicyServerProperty(1, stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Policy.PolicyWebServiceGetUserPolicyURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Policy.PolicyWebServiceGetUserPolicyURL.ToString()]);
                formatter.SetPolicyServerProperty(2, stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Policy.PolicyWebServiceCert.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Policy.PolicyWebServiceCert.ToString()]);
                formatter.SetPolicyServerProperty(3, stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Authentication.AuthenticationWebServiceCert.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Authentication.AuthenticationWebServiceCert.ToString()]);
                // The authentication service properties are addressed by named ClientConstants
                // slots rather than raw indices, unlike the security and policy server properties
                // above.
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceCert, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.Authentication.AuthenticationWebServiceRegisterMachineURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Authentication.AuthenticationWebServiceRegisterMachineURL.ToString()]);
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceRegisterMachineUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.Authentication.AuthenticationWebServiceRegisterUserURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Authentication.AuthenticationWebServiceRegisterUserURL.ToString()]);
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceRegisterUserUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.Authentication.AuthenticationWebServiceUpdateMachineIDURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Authentication.AuthenticationWebServiceUpdateMachineIDURL.ToString()]);
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceUpdateMachineIDUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.Authentication.AuthenticationWebServiceURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Authentication.AuthenticationWebServiceURL.ToString()]);
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceUrl, stringValue);
            }
            // The authentication service gets the same proxy flag and credentials as the security
            // section, so all services share one proxy decision.
            if (proxyConfig == null)
            {
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceProxyUseCredentials, 0.ToString());
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceProxyUserName, string.Empty);
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceProxyPassword, string.Empty);
            }
            else
            {
                NetworkCredential credentials = proxyConfig.GetCredential(stringValue);
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceProxyUseCredentials, 1.ToString());
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceProxyUserName, credentials.UserName);
                formatter.SetAuthenticationWebServiceProperty(ClientConstants.AuthenticationWebServiceProxyPassword, credentials.Password);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceCert.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceCert.ToString()]);
                // The secret web service section follows the same pattern: a certificate, seven
                // operation URLs, the base URL, then the shared proxy credentials.
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceCert, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceGetMachineSecretsURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceGetMachineSecretsURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceGetMachineSecretsUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceGetUserSecretsURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceGetUserSecretsURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceGetUserSecretsUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceInsertMachineSecretURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceInsertMachineSecretURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceInsertMachineSecretsUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceInsertUserSecretURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceInsertUserSecretURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceInsertUserSecretsUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveAllMachineSecretsURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveAllMachineSecretsURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceRemoveAllMachineSecretsUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveAllUserSecretsURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveAllUserSecretsURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceRemoveAllUserSecretsUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveMachineSecretsURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveMachineSecretsURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceRemoveMachineSecretsUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveUserSecretsURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceRemoveUserSecretsURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceRemoveUserSecretsUrl, stringValue);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.SecretExchange.SecretWebServiceURL.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.SecretExchange.SecretWebServiceURL.ToString()]);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceUrl, stringValue);
            }
            // Third copy of the proxy decision, for the secret service; the three blocks only
            // differ in the setter and slot names they use.
            if (proxyConfig == null)
            {
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceProxyUseCredentials, 0.ToString());
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceProxyUserName, string.Empty);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceProxyPassword, string.Empty);
            }
            else
            {
                NetworkCredential credentials = proxyConfig.GetCredential(stringValue);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceProxyUseCredentials, 1.ToString());
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceProxyUserName, credentials.UserName);
                formatter.SetSecretWebServiceProperty(ClientConstants.SecretWebServiceProxyPassword, credentials.Password);
            }
            TimeSpan span;
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.Policy.PolicyRefreshInterval.ToString()))
            {
                // Intervals are stored in the settings as ticks and written in seconds. For
                // example, 36,000,000,000 ticks is one hour and is written as 3600; a non-integer
                // seconds value is written with the current culture's number format.
                span = TimeSpan.FromTicks(Convert.ToInt64(
                    settingsPolicy[SettingsPolicyProperties.Policy.PolicyRefreshInterval.ToString()]));
                formatter.SetPolicyServerProperty(4, span.TotalSeconds.ToString());
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.Policy.PolicyRefreshRetryInterval.ToString()))
            {
                span = TimeSpan.FromTicks(Convert.ToInt64(
                    settingsPolicy[SettingsPolicyProperties.Policy.PolicyRefreshRetryInterval.ToString()]));
                // The retry interval uses the same tick to seconds conversion as the refresh
                // interval and goes into policy server property 5.
                formatter.SetPolicyServerProperty(5, span.TotalSeconds.ToString());
            }
            DirectoryProviders directory;
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.DirectoryProvider.DirectoryProvider.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.DirectoryProvider.DirectoryProvider.ToString()]);
                // The provider name is parsed without regard to case and written as its enum
                // number into policy server property 6; a name that is not in DirectoryProviders
                // makes Enum.Parse throw and aborts generation.
                directory = (DirectoryProviders)Enum.Parse(typeof(DirectoryProviders), stringValue, true);
                formatter.SetPolicyServerProperty(6, ((int)directory).ToString());
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.PasswordRestrictions.ToString()))
            {
                stringValue =
                    Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.PasswordRestrictions.ToString()]);
                // Password restrictions go into security property 11 as text; the 3.2 downgrade
                // later removes property 11 from securitySettings again.
                formatter.SetSecurityProperty(11, stringValue);
            }

            // 3.3H - Encryption
            int encryptionAlgorithmId;
            if (settingsPolicy.HasItem(SettingsPolicyProperties.StorageEncryption.StorageEncryptionAlgorithm.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.StorageEncryption.StorageEncryptionAlgorithm.ToString()]);
                // Only a stored value equal to the exact name of Encryption256 selects algorithm
                // 1; every other value, including a differently cased name, selects 0.
                encryptionAlgorithmId =
                    stringValue == StorageEncryptionTypes.Encryption256.ToString() ?
                    1 : 0;
                formatter.SetStorageEncryptionAlgorithmId(encryptionAlgorithmId);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.StorageEncryption.StorageEncryptionSymKey256.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.StorageEncryption.StorageEncryptionSymKey256.ToString()]);
                // The 256-bit key and IV are set as the disk encryption key and IV, whereas the
                // older symmetric key below is passed to AddStorageDecryptionKey, which adds to a
                // list rather than setting one value.
                formatter.SetStorageDiskEncryptionKey(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.StorageEncryption.StorageEncryptionIV256.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.StorageEncryption.StorageEncryptionIV256.ToString()]);
                formatter.SetStorageDiskEncryptionIV(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.StorageEncryption.StorageEncryptionSymKey.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.StorageEncryption.StorageEncryptionSymKey.ToString()]);
                formatter.AddStorageDecryptionKey(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.MediaEncryption.AllowEncryptionPassword.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.MediaEncryption.AllowEncryptionPassword.ToString()]);
                // Security property 10 takes the text 1 or 0 for whether an encryption password is
                // allowed.
                formatter.SetSecurityProperty(10, (flag ? 1 : 0).ToString());
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.MediaEncryption.ReadonlyAccessOutsideOrganization.ToString()))
            {
                bool readOnlyOutsideOrganization = Convert.ToBoolean(
                    settingsPolicy[SettingsPolicyProperties.MediaEncryption.ReadonlyAccessOutsideOrganization.ToString()]);
                int readOnlyOutsideOrganizationFlag = readOnlyOutsideOrganization ? 1 : 0;
                formatter.SetStorageReadOnlyOutsideOrganization(readOnlyOutsideOrganizationFlag);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.MediaEncryption.RequireAccessPasswordForMedia.ToString()))
            {
                bool forcePasswordInOrganization = Convert.ToBoolean(
                    settingsPolicy[SettingsPolicyProperties.MediaEncryption.RequireAccessPasswordForMedia.ToString()]);
                int forcePasswordInOrganizationFlag = forcePasswordInOrganization ? 1 : 0;
                formatter.SetStorageForcePasswordInOrganization(forcePasswordInOrganizationFlag);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.MediaEncryption.AllowNonEncryptedReadOnly.ToString()))
            {
                // Unlike the boolean items around it, this value is passed through as an integer,
                // so values other than 0 and 1 reach the agent; the 3.4.5 downgrade later folds 0
                // and 2 into false and every other value into true.
                object value = settingsPolicy[SettingsPolicyProperties.MediaEncryption.AllowNonEncryptedReadOnly.ToString()];
                int allowNonEncryptedReadOnly = Convert.ToInt32(value);
                formatter.SetStorageBlockUnencryptedDevices(allowNonEncryptedReadOnly);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.MediaEncryption.AllowDeviceEncryption.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.MediaEncryption.AllowDeviceEncryption.ToString()]);
                // The flag is inverted: allowing device encryption writes 0 to the
                // hide-feasibility flag and disallowing writes 1.
                formatter.SetStorageHideEncryptionFeasibility(flag ? 0 : 1);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.MediaEncryption.AllowDeviceReintroduction.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.MediaEncryption.AllowDeviceReintroduction.ToString()]);
                formatter.SetStorageAVReintroductionFlag(flag ? 1 : 0);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.HDEncryption.BlockHibernation.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.HDEncryption.BlockHibernation.ToString()]);
                formatter.SetBlockHibernationFlag(flag ? 1 : 0);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.HDEncryption.TechnicianGroup.ToString()))
            {
                stringValue = Convert.ToString(
                    settingsPolicy[SettingsPolicyProperties.HDEncryption.TechnicianGroup.ToString()]);
                // The technician group is parsed from XML stored in the settings; local
                // technicians are added to the not-encrypted users by name and domain technicians
                // by SID.
                TechnicianGroup technicianGroup = TechnicianGroup.FromXml(stringValue);
                foreach (Technician technician in technicianGroup)
                {
                    if (technician.IsLocal)
                    {
                        formatter.AddNotEncryptedLocalUser(technician.Name);
                    }
                    else
                    {
                        formatter.AddNotEncryptedDomainUser(technician.Sid);
                    }
                }
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.HDEncryption.EnablePKI.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.HDEncryption.EnablePKI.ToString()]);
                formatter.SetSupportSCCheckIn(flag ? 1 : 0);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.HDEncryption.EncryptWindowsPageFile.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.HDEncryption.EncryptWindowsPageFile.ToString()]);
                formatter.SetEncryptPageFileFlag(flag ? 1 : 0);
            }
            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.HDEncryption.EncryptWindowsPasswordStore.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.HDEncryption.EncryptWindowsPasswordStore.ToString()]);
                formatter.SetEncryptWindowsPasswordStoreFlag(flag ? 1 : 0);
            }
            if (config.HasItem("ForceEncryptorCrawler"))
            {
                // This item and the next are read from the publisher configuration rather than
                // from the settings body, even though the second uses a settings property name as
                // its key.
                flag = Convert.ToBoolean(config["ForceEncryptorCrawler"]);
                formatter.SetForceEncryptorCrawler(flag ? 1 : 0);
            }
            if (config.HasItem(SettingsPolicyProperties.HDEncryption.EnhancedAuthenticationProtection.ToString()))
            {
                flag = Convert.ToBoolean(config[SettingsPolicyProperties.HDEncryption.EnhancedAuthenticationProtection.ToString()]);
                formatter.SetClearSecretsOnLogoffFlag(flag ? 1 : 0);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.HDEncryption.SupportLocalUsersCheckIn.ToString()))
            {
                flag = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.HDEncryption.SupportLocalUsersCheckIn.ToString()]);
                formatter.SetSupportLocalUserCheckIn(flag ? 1 : 0);
            }

            // Auto logon single sign-on is always enabled regardless of settings; the 3.3H
            // downgrade likewise forces its SSO attribute to true.
            formatter.SetAutoLogonSSOAllowed(1);

            // The property value is cast to BooleanPropertyValue; null leaves the granularity
            // flags as the template has them, true writes 0 and false writes -1.
            BooleanPropertyValue burnGranularity = (BooleanPropertyValue)policy.GetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.BlockUnsupportedBurning);
            if (burnGranularity != null)
            {
                formatter.SetStorageGranularityFlags(burnGranularity.Value ? 0 : -1);
            }

            if (settingsPolicy.HasItem(SettingsPolicyProperties.MediaEncryption.TrackHomeUsage.ToString()))
            {
                var value = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.MediaEncryption.TrackHomeUsage.ToString()]);
                int trackHomeUsage = value ? 1 : 0;
                formatter.SetStorageReportCollectedLogs(trackHomeUsage);
            }

            var enableProcessFiltering = (BooleanPropertyValue)policy.GetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.EnableProcessFiltering);
            if (enableProcessFiltering != null)
            {
                // The process whitelist bit is the whole flag value written to both application
                // control ports: true writes only that bit and false writes 0, so these ports do
                // not keep other flag bits they had.
                var fileTypeWhitelistFlags = enableProcessFiltering.Value ? (int)ClientConstants.PortFlags.AcctlProcessWhitelistEnabled : 0;
                var portIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.APPLICATION_CONTROL_FILE_TYPE_WHITELIST);
                var securityConfigIndex = policyFormatterInfo.GetSecurityConfigIndexOfPort(RawPorts.APPLICATION_CONTROL_FILE_TYPE_WHITELIST);
                formatter.SetSecurityPortFlags(securityConfigIndex, portIndex, fileTypeWhitelistFlags);
                
				portIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.APPLICATION_CONTROL_PROCESS_WHITELIST);
                securityConfigIndex = policyFormatterInfo.GetSecurityConfigIndexOfPort(RawPorts.APPLICATION_CONTROL_PROCESS_WHITELIST);
                formatter.SetSecurityPortFlags(securityConfigIndex, portIndex, fileTypeWhitelistFlags);
            }
        }

        /// <summary>
        /// Translate port control security acttions
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        private static void TranslateSecurityPortControlSecurity_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            // Every value of the Ports enum is tried; ports the policy does not configure are
            // skipped. The DLP action is mapped with restrictIsOff false, so Restrict stays
            // Restrict, Inspect becomes Restrict, and Encrypt would throw.
            foreach (Ports port in Enum.GetValues(typeof(Ports)))
            {
                if (policy.IsSecurityOfPortConfigured(port))
                {
                    ClientConstants.SecurityActions securityAction =
                        GetAgentPolicySecurityAction_(policy.GetSecurityOfPort(port), false, false);
                    // Ports and RawPorts are mapped by a plain cast, so the two enums must share
                    // numeric values; a raw port without a port policy gives index -1 and is
                    // skipped.
                    RawPorts rawPort = GetAgentPolicyPort_(port);
                    int portPolicyIndex =
                        policyFormatterInfo.GetSecurityPortPolicyIndex(rawPort);
                    if (portPolicyIndex != -1)
                    {
                        int configIndex =
                            policyFormatterInfo.GetSecurityConfigIndexOfPort(rawPort);
                        formatter.SetSecurityOfPort(configIndex, portPolicyIndex, (int)securityAction);
                    }
                }
            }
            // Only when wired LAN is blocked: each listed port's current flags are read and the
            // BlockWiredLan bit is ORed in, keeping every other bit.
            if (policy.WiredLanSecurity == SecurityActions.Block)
            {
                foreach (Ports port in policy.WiredLanBlockedPorts)
                {
                    RawPorts rawPort = GetAgentPolicyPort_(port);
                    int portPolicyIndex =
                        policyFormatterInfo.GetSecurityPortPolicyIndex(rawPort);
                    if (portPolicyIndex != -1)
                    {
                        int configIndex =
                            policyFormatterInfo.GetSecurityConfigIndexOfPort(rawPort);
                        int portFlags;
                        formatter.GetSecurityPortFlags(configIndex, portPolicyIndex, out portFlags);
                        portFlags |= (int)ClientConstants.PortFlags.BlockWiredLan;
                        formatter.SetSecurityPortFlags(configIndex, portPolicyIndex, portFlags);
                    }
                }
            }

            // The UATP allowance and logging are written on every run. When allowed, the UATP bit
            // is also ORed into the USB port flags. AddCustomCategoryToAgentPolicy_ reads the
            // allowance back with GetUatpAllowed, so this must run before any custom category is
            // added.
            formatter.SetUatpAllowed((policy.UATPSecurity == SecurityActions.Allow) ? 1 : 0);
            formatter.SetUatpLogging((int)policy.UATPLogging);
            if (policy.UATPSecurity == SecurityActions.Allow)
            {
                RawPorts rawPort = GetAgentPolicyPort_(Ports.USB);
                int portPolicyIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(rawPort);
                if (portPolicyIndex != -1)
                {
                    int configIndex = policyFormatterInfo.GetSecurityConfigIndexOfPort(rawPort);
                    int flags;
                    formatter.GetSecurityPortFlags(configIndex, portPolicyIndex, out flags);
                    flags |= (int)ClientConstants.PortFlags.UATP;
                    formatter.SetSecurityPortFlags(configIndex, portPolicyIndex, flags);
                }
            }
        }

        /// <summary>
        /// Translate port control logging actions
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateSecurityPortControlLogging_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            // Disconnect logging is one switch for all ports here: when on, the disconnect action
            // copies the connect action, and when off it is Ignore.
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);
            foreach (Ports port in Enum.GetValues(typeof(Ports)))
            {
                if (policy.IsSecurityOfPortConfigured(port))
                {
                    RawPorts rawPort = GetAgentPolicyPort_(port);
                    int portPolicyIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(rawPort);
                    if (portPolicyIndex != -1)
                    {
                        SecurityActions action = policy.GetSecurityOfPort(port);

                        int configIndex = policyFormatterInfo.GetSecurityConfigIndexOfPort(rawPort);
                        int loggingAction = (int)GetAgentPolicyLoggingAction_(policy.GetLoggingOfPortEstablishment(port));
                        // Ports mapped to RawPorts.Internal get no port-level logging here, though
                        // their category activity logging below is still written when their action
                        // is Allow.
                        if (rawPort != RawPorts.Internal)
                        {
                            formatter.SetLoggingOfPort(configIndex, portPolicyIndex,
                                loggingAction, logDisconnectEvents ? loggingAction : (int)ClientEventConstants.EventActions.Ignore);
                        }

                        // Set activity only if port action is allow
                        if (action == SecurityActions.Allow)
                        {
                            // Category activity logging is only written for Allow ports, and only
                            // for categories without a rule, so categories that received a rule
                            // from the approval steps keep the logging those steps set.
                            loggingAction = (int)GetAgentPolicyLoggingAction_(policy.GetLoggingOfPortActivity(port));
                            int categoriesCount = formatter.GetSecurityCategoriesCount(configIndex, portPolicyIndex);
                            for (int i = 0; i < categoriesCount; i++)
                            {
                                string categoryName;
                                formatter.GetSecurityCategoryName(configIndex, portPolicyIndex, i, out categoryName);
                                if (!policyFormatterInfo.IsRuleDefined(rawPort, categoryName))
                                {
                                    formatter.SetLoggingOfCategory(configIndex, portPolicyIndex,
                                        i, loggingAction,
                                        logDisconnectEvents ? loggingAction : (int)ClientEventConstants.EventActions.Ignore);
                                }
                            }
                        }
                    }
                }
            }
        }
      
        /// <summary>
        /// Translate PnP device approval component
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateSecurityPnpDeviceApproval_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            // Runs builtin groups, then custom groups, then unknown devices; all three use
            // GetRestrictedAgentPorts_, so they only touch Diego ports whose action is Restrict at
            // that moment.
            TranslateSecurityBuiltinPnpDeviceGroups_(policy, policyFormatterInfo, settingsPolicy);
            TranslateSecurityCustomPnpDeviceGroups_(policy, policyFormatterInfo, settingsPolicy);
            TranslateSecurityUnknownPnpDevices_(policy, policyFormatterInfo, settingsPolicy);
        }

        /// <summary>
        /// Translate builtin PnP device group approval component
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateSecurityBuiltinPnpDeviceGroups_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            // The unknown-device action decides blacklist mode: when unknown devices are allowed,
            // groups on USB, PCMCIA and FireWire map both Restrict and Block to BlockWhitelist and
            // Inspect to InspectAndNotify. Elsewhere, Restrict and Block both become Block and
            // Inspect becomes Restrict.
            SecurityActions unknownPnpDevicesSecurityAction =
                policy.GetSecurityOfUnknownPnpDevices();
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);

            foreach (RawPorts rawPort in GetRestrictedAgentPorts_(
                policyFormatterInfo,
                policyFormatterInfo.DiegoSecurityConfigIndex))
            {
                foreach (BuiltinPnpDeviceGroups group in Enum.GetValues(typeof(BuiltinPnpDeviceGroups)))
                {
                    if (policy.IsSecurityOfBuiltinPnpDeviceGroupConfigured(group))
                    {
                        bool isBlackListOn =
                            SecurityActions.Allow == unknownPnpDevicesSecurityAction &&
                            IsBlackListAffectsRawPort_(rawPort);
                        // The builtin PnP group enum is cast to the raw group enum, so their
                        // numeric values must line up; a group with no category on this port gives
                        // -1 and is skipped.
                        RawBuiltinDeviceGroups rawGroup = (RawBuiltinDeviceGroups)group;
                        int builtinGorupIndex =
                            policyFormatterInfo.GetSecurityBuiltinCategoryIndex(rawPort, rawGroup);
                        if (builtinGorupIndex != -1)
                        {
                            ClientConstants.SecurityActions securityAction =
                                GetAgentPolicySecurityAction_(
                                    policy.GetSecurityOfBuiltinPnpDeviceGroup(group), true, isBlackListOn);
                            int configIndex =
                                policyFormatterInfo.GetSecurityConfigIndexOfPort(rawPort);
                            int portIndex =
                                policyFormatterInfo.GetSecurityPortPolicyIndex(rawPort);
                            // The rule is looked up by the category name and either added or has
                            // its action replaced, so repeating this translation on the same
                            // formatter does not add duplicate rules.
                            AddCategorySecurityRuleToAgentPolicy_(policyFormatterInfo,
                                    configIndex, portIndex, builtinGorupIndex, securityAction);
                            ClientEventConstants.EventActions loggingAction =
                                GetAgentPolicyLoggingAction_(
                                policy.GetLoggingOfPnpDevicesActivity(group));
                            formatter.SetLoggingOfCategory(
                                configIndex, portIndex, builtinGorupIndex,
                                (int)loggingAction,
                                logDisconnectEvents ? (int)loggingAction : (int)ClientEventConstants.EventActions.Ignore);
                        }
                    }
                }
            }

            //IsUsbKeyLoggerAllowed flag.
            SecurityActions keyLoggersSecurityAction =
                policy.GetSecurityOfBuiltinPnpDeviceGroup(BuiltinPnpDeviceGroups.KeyLoggers);
            // Allowing key loggers writes 0 to the anti key logger flag; any other action writes
            // 1.
            formatter.SetPS2AntiKeyLoggerAllowed((keyLoggersSecurityAction == SecurityActions.Allow) ? 0 : 1);

            //Check if Spy Keyboard settings overris policy
            {
                // Unlike most settings here, the IgnorePS2KeyLoggers item is read without a
                // HasItem check. When true, it overwrites the value just written with 0 whatever
                // the policy's key logger action is.
                bool ignorePS2KeyLoggers = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.PortsAndDevices.IgnorePS2KeyLoggers.ToString()]);
                if (ignorePS2KeyLoggers)
                {
                    formatter.SetPS2AntiKeyLoggerAllowed(0);
                }
            }
        }

        /// <summary>
        /// Determines if the currently active black-list affects the given raw-port
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private static bool IsBlackListAffectsRawPort_(RawPorts port)
        {
            // Only USB, PCMCIA and FireWire take part in blacklist handling; every other raw port
            // is mapped with the plain actions.
            return
                RawPorts.USB == port ||
                RawPorts.PCMCIA == port ||
                RawPorts.FireWire == port;
        }

        /// <summary>
        /// Translate custom PnP device group approval component
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateSecurityCustomPnpDeviceGroups_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);
            string[] customGroupNames = policy.GetCustomPnpDeviceGroupNames();
            foreach (RawPorts rawPort in GetRestrictedAgentPorts_(
                policyFormatterInfo,
                policyFormatterInfo.DiegoSecurityConfigIndex))
            {
                // Computed per port: on the three blacklist ports an allowed custom group becomes
                // Allow combined with BlockWhitelist; other actions, and every action on other
                // ports, keep the plain mapping.
                bool isBlackListOn = IsBlackListAffectsRawPort_(rawPort);
                foreach (string groupName in customGroupNames)
                {
                    CustomGroup customGroup = policy.GetCustomPnpDeviceGroup(groupName);
                    // Mapped with restrictIsOff true and no blacklist, so Restrict and Block both
                    // become Block, Inspect becomes Restrict, and Encrypt throws
                    // NotSupportedException.
                    ClientConstants.SecurityActions securityAction =
                        GetAgentPolicySecurityAction_(
                        policy.GetSecurityOfCustomPnpDeviceGroup(groupName), true, false);
                    if (securityAction == ClientConstants.SecurityActions.Allow)
                    {
                        if (isBlackListOn)
                        {
                            securityAction = ClientConstants.SecurityActions.Allow | ClientConstants.SecurityActions.BlockWhitelist;
                        }
                    }
                    int configIndex =
                        policyFormatterInfo.GetSecurityConfigIndexOfPort(rawPort);
                    int portIndex =
                        policyFormatterInfo.GetSecurityPortPolicyIndex(rawPort);
                    // A new category is added for each custom group on each restricted port,
                    // without parent ids, while its rule is found by the group's name; two groups
                    // with the same name on one port would share a single rule.
                    int customCategoryIndex =
                        AddCustomCategoryToAgentPolicy_(policyFormatterInfo,
                            configIndex, portIndex, customGroup, false);
                    AddCategorySecurityRuleToAgentPolicy_(policyFormatterInfo,
                        configIndex, portIndex, customGroup.Name, securityAction);
                    ClientEventConstants.EventActions loggingAction =
                        GetAgentPolicyLoggingAction_(
                        policy.GetLoggingOfPnpDevicesActivity(customGroup.Name));
                    // The logging is set on the category index just returned by
                    // AddCustomCategoryToAgentPolicy_, not looked up by name.
                    formatter.SetLoggingOfCategory(
                        configIndex, portIndex, customCategoryIndex,
                        (int)loggingAction,
                        logDisconnectEvents ? (int)loggingAction : (int)ClientEventConstants.EventActions.Ignore);
                }
            }
        }

        /// <summary>
        /// Translate unknown PnP devices approval component
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateSecurityUnknownPnpDevices_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            SecurityActions securityAction =
                policy.GetSecurityOfUnknownPnpDevices();
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);
            ClientEventConstants.EventActions loggingAction =
                GetAgentPolicyLoggingAction_(
                policy.GetLoggingOfUnknownPnpDevicesActivity());
            foreach (RawPorts rawPort in GetRestrictedAgentPorts_(
                policyFormatterInfo,
                policyFormatterInfo.DiegoSecurityConfigIndex))
            {
                int configIndex =
                    policyFormatterInfo.GetSecurityConfigIndexOfPort(rawPort);
                int portIndex =
                    policyFormatterInfo.GetSecurityPortPolicyIndex(rawPort);
                int category =
                    policyFormatterInfo.GetSecurityBuiltinCategoryIndex(rawPort,
                        RawBuiltinDeviceGroups.Unknown);
                if (category != -1)
                {
                    // Only Allow stays Allow for unknown devices; every other DLP action,
                    // including Restrict and ReadOnly, becomes Block on the Unknown category.
                    ClientConstants.SecurityActions agentSecurityAction =
                        SecurityActions.Allow == securityAction ?
                        ClientConstants.SecurityActions.Allow : ClientConstants.SecurityActions.Block;
                    AddCategorySecurityRuleToAgentPolicy_(policyFormatterInfo,
                        configIndex, portIndex, category, agentSecurityAction);
                    formatter.SetLoggingOfCategory(configIndex,
                        portIndex, category, (int)loggingAction,
                        logDisconnectEvents ? (int)loggingAction : (int)ClientEventConstants.EventActions.Ignore);
                }
            }
        }

        /// <summary>
        /// Translate storage approval component
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateSecurityStorageApproval_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            // Must run first: it puts the Sidney storage ports at Restrict, and the group steps
            // then write rules onto those ports' Unknown and custom categories.
            SetAgentPolicyStoragePortsToRestrict_(policyFormatterInfo);
            TranslateSecurityBuiltinStorageDeviceGroups_(policy, policyFormatterInfo, settingsPolicy);
            TranslateSecurityCustomStorageDeviceGroups_(policy, policyFormatterInfo, settingsPolicy);
            // The autorun flag is written even when no storage group is configured.
            TranslateSecurityAutorunApproval_(policy, policyFormatterInfo);
        }

        /// <summary>
        /// Translate hard disk encryption mode and keys
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateHardDiskEncryptionMode_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            // The value is cast and dereferenced with no null check, so the policy body must carry
            // InternalHardDiskEncryptionEnabled; when it is false the mode is None whatever the
            // internal group action is.
            BooleanPropertyValue internalHarddiskEncryptionEnabled =
            (BooleanPropertyValue)policy.GetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.InternalHardDiskEncryptionEnabled);
            if (!internalHarddiskEncryptionEnabled.Value)
            {
                formatter.SetStorageHDEncryptionMode((int)StorageHDEncryptionModes.None);
            }
            else
            {
                // The internal storage group action picks the mode: Allow gives NoPropogation,
                // Encrypt gives Propagation and Block gives Uninstall; any other action aborts
                // with InvalidSecurityOfBuiltinDeviceGroup.
                SecurityActions hardDiskAction =
                    policy.GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.Internal);
                if (SecurityActions.Allow == hardDiskAction)
                {
                    formatter.SetStorageHDEncryptionMode(
                        (int)StorageHDEncryptionModes.NoPropogation);
                }
                else if (SecurityActions.Encrypt == hardDiskAction)
                {
                    formatter.SetStorageHDEncryptionMode(
                        (int)StorageHDEncryptionModes.Propagation);
                }
                else if((int)SecurityActions.Block == (int)hardDiskAction)
                {
                    formatter.SetStorageHDEncryptionMode(
                        (int)StorageHDEncryptionModes.Uninstall);
                }
                else
                {
                    throw new SOperationAbortedException(Errors.InvalidSecurityOfBuiltinDeviceGroup,
                        "Security of builtin storage device group: Internal is invalid");
                }
            }

            //translate HDD keys
            string keys = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.PublicRsaConfig.ToString()]);
            // The logging public RSA configuration text is added as the hard disk encryption key
            // even when the mode is None; it is read without a HasItem check.
            formatter.AddStorageHDEncryptionKey(keys);
        }

        /// <summary>
        /// Translate Storage Encryption Method
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="config">Publisher configuration</param>
        private static void TranslateStorageEncryptionMethod_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            IConfiguration config)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            // SDK mode comes from the apiMode item, which must hold a bool. It only affects the
            // ForceHardwareEncryption bit of CD/DVD and external drives, clearing it in SDK mode
            // and setting it otherwise; removable devices always get that bit.
            bool apiMode = false;
            if(config.HasItem("apiMode"))
            {
                apiMode = (bool)config["apiMode"];
            }
            int portFlags;
            int portIndex;
            int securityConfigIndex;

            // Removable devices
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.Removable))
            {
                portIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.DISK_ON_KEYS);
                securityConfigIndex = policyFormatterInfo.GetSecurityConfigIndexOfPort(RawPorts.DISK_ON_KEYS);
                // Flags are read first and bits ORed in, so bits from the template survive. The
                // scan and application control bits are added only when those DLP modes are Allow.
                formatter.GetSecurityPortFlags(securityConfigIndex, portIndex, out portFlags);
                portFlags |= (int)ClientConstants.PortFlags.ForceHardwareEncryption;
                if (SecurityActions.Allow == policy.GetAntiVirusScanMode())
                {
                    portFlags |= (int)ClientConstants.PortFlags.AmbFilterEnableScan;
                }
                if (SecurityActions.Allow == policy.GetAuthorizedAppAccessMode())
                {
                    portFlags |= (int)ClientConstants.PortFlags.AmbAppsControl;
                }
                formatter.SetSecurityPortFlags(securityConfigIndex, portIndex, portFlags);
            }

            // CD/DVD drives
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.CdDvd))
            {
                portIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.DVD_CDROM_DRIVES_PORT);
                securityConfigIndex = policyFormatterInfo.GetSecurityConfigIndexOfPort(RawPorts.DVD_CDROM_DRIVES_PORT);
                formatter.GetSecurityPortFlags(securityConfigIndex, portIndex, out portFlags);
                // In SDK mode the bit is cleared with a mask instead of left alone, so a template
                // that already set it for CD/DVD drives ends up without it.
                if(apiMode)
                {
                    portFlags &= unchecked((int)(~(ClientConstants.PortFlags.ForceHardwareEncryption)));
                }
                else
                {
                    portFlags |= (int)ClientConstants.PortFlags.ForceHardwareEncryption;
                }
                formatter.SetSecurityPortFlags(securityConfigIndex, portIndex, portFlags);
            }

            // External hard drive
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.External))
            {
                portIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.EXTERNAL_HARD_DRIVES);
                securityConfigIndex = policyFormatterInfo.GetSecurityConfigIndexOfPort(RawPorts.EXTERNAL_HARD_DRIVES);
                formatter.GetSecurityPortFlags(securityConfigIndex, portIndex, out portFlags);                
                if (SecurityActions.Allow == policy.GetAntiVirusScanMode())
                {
                    portFlags |= (int)ClientConstants.PortFlags.AmbFilterEnableScan;
                }
                if (SecurityActions.Allow == policy.GetAuthorizedAppAccessMode())
                {
                    portFlags |= (int)ClientConstants.PortFlags.AmbAppsControl;
                }
                if (apiMode)
                {
                    portFlags &= unchecked((int)(~(ClientConstants.PortFlags.ForceHardwareEncryption)));
                }
                else
                {
                    portFlags |= (int)ClientConstants.PortFlags.ForceHardwareEncryption;
                }
                formatter.SetSecurityPortFlags(securityConfigIndex, portIndex, portFlags);
            }
        }

        /// <summary>
        /// Translate builtin storage device groups approval component
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateSecurityBuiltinStorageDeviceGroups_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.Removable))
            {
                // Disks on key port
                SetAgentPolicyBuiltinStorageGroupConfig_(policy,
                    policyFormatterInfo,
                    BuiltinStorageDeviceGroups.Removable,
                    RawPorts.DISK_ON_KEYS,
                    settingsPolicy);
                // The smart disks port reuses the Removable group's action with Encrypt replaced
                // by Allow, since GetAgentPolicySecurityAction_ throws on Encrypt.
                SecurityActions securityActionForMisc =
                    policy.GetSecurityOfBuiltinStorageDeviceGroup(BuiltinStorageDeviceGroups.Removable);
                if (securityActionForMisc == SecurityActions.Encrypt)
                {
                    securityActionForMisc = SecurityActions.Allow;

                } // Smart disks port
                // A blocked smart functionality forces Block; otherwise the action is mapped with
                // restrictIsOff true, so Restrict also ends as Block.
                ClientConstants.SecurityActions securityAction =
                    SecurityActions.Block == policy.GetSmartFunctionalitySecurityAction(
                        BuiltinStorageDeviceGroups.Removable) ?
                        ClientConstants.SecurityActions.Block :
                        GetAgentPolicySecurityAction_(securityActionForMisc, true, false);
                SetAgentPolicyBuiltinStorageGroupConfig_(policy,
                    policyFormatterInfo,
                    BuiltinStorageDeviceGroups.Removable,
                    securityAction,
                    RawPorts.SMART_DISKS_PORT,
                    settingsPolicy);
            }

            // External hard drives port
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.External))
            {
                // External drives, CD/DVD, floppy, tape and redirected storage each map one
                // builtin group onto one raw port, and only when that group is configured.
                SetAgentPolicyBuiltinStorageGroupConfig_(policy,
                    policyFormatterInfo,
                    BuiltinStorageDeviceGroups.External,
                    RawPorts.EXTERNAL_HARD_DRIVES,
                    settingsPolicy);
            }

            // Cd/Dvd port
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.CdDvd))
            {
                SetAgentPolicyBuiltinStorageGroupConfig_(policy,
                    policyFormatterInfo,
                    BuiltinStorageDeviceGroups.CdDvd,
                    RawPorts.DVD_CDROM_DRIVES_PORT,
                    settingsPolicy);
            }

            // Floppy port
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.Floppy))
            {
                SetAgentPolicyBuiltinStorageGroupConfig_(policy,
                    policyFormatterInfo,
                    BuiltinStorageDeviceGroups.Floppy,
                    RawPorts.FLOPPY_PORT,
                    settingsPolicy);
            }

            // Tape port
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.Tape))
            {
                SetAgentPolicyBuiltinStorageGroupConfig_(policy,
                    policyFormatterInfo,
                    BuiltinStorageDeviceGroups.Tape,
                    RawPorts.TAPE_DRIVES_PORT,
                    settingsPolicy);
            }

            // Redirected storage port
            if (policy.IsSecurityOfBuiltinStorageDeviceGroupConfigured(BuiltinStorageDeviceGroups.Redirected))
            {
                SetAgentPolicyBuiltinStorageGroupConfig_(policy,
                    policyFormatterInfo,
                    BuiltinStorageDeviceGroups.Redirected,
                    RawPorts.REDIRECTED_STORAGE,
                    settingsPolicy);
            }
        }

        /// <summary>
        /// Translate custom storage device groups approval component
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateSecurityCustomStorageDeviceGroups_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);
            string[] customGroupNames = policy.GetCustomStorageDeviceGroupNames();
            // All custom storage categories live in the Sidney config; the four port indices pick
            // which port definitions receive them.
            int configIndex =
                      policyFormatterInfo.SidneySecurityConfigIndex;
            int smartDisksPortIndex =
                  policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.SMART_DISKS_PORT);
            int diskOnKeysPortIndex =
                policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.DISK_ON_KEYS);
            int cdDvdPortIndex =
                   policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.DVD_CDROM_DRIVES_PORT);
            int externalHardDrivesPortIndex =
                policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.EXTERNAL_HARD_DRIVES);
            // The DOK encryption type is read once and chooses between virtual volume and wild-out
            // encryption for every custom group that is set to Encrypt.
            EnumPropertyValue enumValue = (EnumPropertyValue)policy.GetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.DOKEncryptionType);
            SecurityPolicyFormatter.EncryptionTypes encryptionType =
                (SecurityPolicyFormatter.EncryptionTypes)enumValue.Value;
            bool isSmartFunctionalityOn = policy.GetSmartFunctionalitySecurityAction(
                    BuiltinStorageDeviceGroups.Removable) == SecurityActions.Allow;
            // Iterate all the ports defined in the categories
            for (int i = 0; i < formatter.GetSecurityPortDefinitionsCount(configIndex); ++i)
            {
                // Only the smart disks, disk on key, CD/DVD and external drive definitions receive
                // custom categories; smart disks is skipped unless smart functionality is Allow.
                if (i == smartDisksPortIndex ||
                    i == diskOnKeysPortIndex ||
                    i == cdDvdPortIndex ||
                    i == externalHardDrivesPortIndex)
                {
                    if (!isSmartFunctionalityOn && i == smartDisksPortIndex)
                    {
                        continue;
                    }
                    // Iterate all the custom categories
                    foreach (string customGroupName in customGroupNames)
                    {
                        // Add this dummy category to the top level policy
                        CustomGroup customStorageGroup =
                            policy.GetCustomStorageDeviceGroup(customGroupName);

                        // Ignore media groups for ports other than CD/DVD.
                        if (customStorageGroup.Type != CustomGroup.GroupTypes.Media || i == cdDvdPortIndex)
                        {
                            SecurityActions securityActionForMisc =
                                policy.GetSecurityOfCustomStorageDeviceGroup(customGroupName);
                            // Encrypt is kept only on disk on key, external and CD/DVD ports; on
                            // smart disks, the only other port that reaches this point, it becomes
                            // Allow.
                            if ((i != diskOnKeysPortIndex) &&
                                (i != externalHardDrivesPortIndex) &&
                                (i != cdDvdPortIndex) &&
                                securityActionForMisc == SecurityActions.Encrypt)
                            {
                                securityActionForMisc = SecurityActions.Allow;
                            }
                            // Encrypt becomes Allow combined with EncryptVirtualVolume or
                            // EncryptWildOut; other actions use the restrict-off mapping, so
                            // Restrict and Block both become Block.
                            ClientConstants.SecurityActions securityAction =
                                securityActionForMisc == SecurityActions.Encrypt ?
                                GetAgentPolicySecurityActionEncrypt_(encryptionType) :
                                GetAgentPolicySecurityAction_(securityActionForMisc, true, false);
                            
                            // Categories are added with parent ids, so device ids in them are
                            // written in the parent id classes, and PCMCIA and free-text members
                            // get extra entries.
                            int customCategoryIndex =
                                AddCustomCategoryToAgentPolicy_(policyFormatterInfo,
                                    configIndex, i, customStorageGroup, true);
                            ClientEventConstants.EventActions loggingAction =
                                GetAgentPolicyLoggingAction_(
                                policy.GetLoggingOfStorageDevicesActivity(customGroupName));
                            formatter.SetLoggingOfCategory(
                                configIndex, i, customCategoryIndex, (int)loggingAction,
                                logDisconnectEvents ? (int)loggingAction :
                                (int)ClientEventConstants.EventActions.Ignore);
                            // The rule is written by category index, which resolves the category
                            // name and then finds or adds a rule under that name.
                            AddCategorySecurityRuleToAgentPolicy_(
                                policyFormatterInfo,
                                configIndex, i, customCategoryIndex,
                                securityAction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translate autorun policy
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component wrapper</param>
        private static void TranslateSecurityAutorunApproval_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            bool isAutorunAllowed =
                SecurityActions.Allow == policy.GetSecurityOfAutorun();
            // Allowed autorun writes 0 to the block flag and any other action writes 1.
            formatter.SetStorageBlockCdAutorun(isAutorunAllowed ? 0 : 1);
        }
        #region File Type Control

        /// <summary>
        /// Built-in ports are handled first, then one read and write port pair per non-media custom
        /// storage group.
        /// </summary>
        private static void TranslateSecurityFileTypeControl_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            TranslateSecurityFileTypeControlOfBuiltInPorts_(policy, policyFormatterInfo, settingsPolicy);
            TranslateSecurityFileTypeControlOfCustomCategories_(policy, policyFormatterInfo, settingsPolicy);
        }

        /// <summary> Translate file type control policy of built-in external and removeable ports </summary>
        private static void TranslateSecurityFileTypeControlOfBuiltInPorts_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            // This array and the next are parallel: the group at each position is translated onto
            // the raw port at the same position.
            BuiltinStorageDeviceGroups[] builtinGroups =
            {
                BuiltinStorageDeviceGroups.External,
                BuiltinStorageDeviceGroups.Removable,
                BuiltinStorageDeviceGroups.CdDvd
            };

            RawPorts[] rawPorts =
            {
                RawPorts.EXTERNAL_HARD_DRIVES,
                RawPorts.DISK_ON_KEYS,
                RawPorts.DVD_CDROM_DRIVES_PORT
            };

            for (int i = 0; i < builtinGroups.Length; i++)
            {
                TranslateSecurityFileTypeControlOfPort_(policyFormatterInfo, rawPorts[i], builtinGroups[i], policy, settingsPolicy);
            }
        }
            
        /// <summary> Translate file type control policy of a specifc port of a built-in group </summary>
        /// <param name="policyFormatterInfo"></param>
        /// <param name="rawPort">port to translate</param>
        /// <param name="builtinGroup">builtin group the portPolicy applies to</param>
        /// <param name="policy"></param>
        /// <param name="settingsPolicy"></param>
        private static void TranslateSecurityFileTypeControlOfPort_(PolicyFormatterInfo policyFormatterInfo, RawPorts rawPort,
            BuiltinStorageDeviceGroups builtinGroup, SecurityPolicyFormatter policy, SettingsPolicyBody settingsPolicy)
        {
            // Translate the read port
            string portName;
            int securityConfigIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            int portPolicyIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(rawPort);
            // The port's definition name selects its file control pair in the BUILTIN group; the
            // third argument 1 picks the read port and 0 the write port.
            policyFormatterInfo.Formatter.GetSecurityPortName(securityConfigIndex, portPolicyIndex, out portName);
            int fileTypeControlReadPort = policyFormatterInfo.Formatter.GetFileControlPortId(securityConfigIndex,
                (int)FileControlConsts.GroupId.BUILTIN, 1, portName);

            int fileTypeControlWritePort = policyFormatterInfo.Formatter.GetFileControlPortId(securityConfigIndex,
                (int)FileControlConsts.GroupId.BUILTIN, 0, portName);
            // Both ports receive the same pair of actions; the isWritePort argument later decides
            // which bit of each applies to that port.
            FileTypeControlActions fileTypeControlSecurity = policy.GetFileTypeControlActionOfStorageDevicesActivity(builtinGroup);
            FileTypeControlActions fileShadowingSecurity = policy.GetFileShadowingActionsOfStorageDevices(builtinGroup);

            TranslateSecurityFileTypeControlForSpecificPort_(policy, policyFormatterInfo, securityConfigIndex, fileTypeControlReadPort,
                false, fileTypeControlSecurity, fileShadowingSecurity, settingsPolicy);
            TranslateSecurityFileTypeControlForSpecificPort_(policy, policyFormatterInfo, securityConfigIndex, fileTypeControlWritePort,
                true, fileTypeControlSecurity, fileShadowingSecurity, settingsPolicy);

            // Runs after the generic write-port translation, so the Restrict action and Allow
            // rules it writes replace what that translation set on the CD/DVD write port.
            if (builtinGroup == BuiltinStorageDeviceGroups.CdDvd)
            {
                // The CD/DVD write port has no significance for File Type Control, because CD/DVDs are read-only.
                // Thus, make it allow everything and set all the file type groups to allow.
                TranslateSecurityFileTypeControlOfCdDvdWritePort_(policyFormatterInfo, securityConfigIndex, fileTypeControlWritePort);
            }
        }

        /// <summary>
        /// Restricts the given port and gives every builtin file type category an Allow rule; the
        /// mapping of Allow always yields Allow.
        /// </summary>
        private static void TranslateSecurityFileTypeControlOfCdDvdWritePort_(PolicyFormatterInfo policyFormatterInfo, int securityConfigIndex, int portIndex)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;

            formatter.SetSecurityOfPort(securityConfigIndex, portIndex, (int)ClientConstants.SecurityActions.Restrict);

            ClientConstants.SecurityActions agentSecurityAction = GetAgentPolicySecurityAction_(SecurityActions.Allow, false, false);

            foreach (RawBuiltinFileTypeGroups group in policyFormatterInfo.GetSecurityBuiltinFileTypeCategories())
            {
                // Categories are looked up on the write side; file type groups without a category
                // on this port give -1 and are skipped.
                int builtinGroupIndex = policyFormatterInfo.GetSecurityBuiltinFileTypeCategoryIndex(true, group);
                if (builtinGroupIndex != -1)
                {
                    AddCategorySecurityRuleToAgentPolicy_(policyFormatterInfo, securityConfigIndex, portIndex, builtinGroupIndex, agentSecurityAction);
                }
            }
        }

        /// <summary> Translates file type control policy of custom categories </summary>
        private static void TranslateSecurityFileTypeControlOfCustomCategories_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {

            string[] customCategories = policy.GetCustomStorageDeviceGroupNames();
            int securityConfigIndex = policyFormatterInfo.SidneySecurityConfigIndex;

            // Each non-media custom group gets its own read and write file control ports from
            // AddFileControlPorts, named after the group in the CUSTOM group.
            foreach (string categoryName in customCategories)
            {
                // No file type control for media
                if (CustomGroup.GroupTypes.Media == policy.GetCustomStorageDeviceGroup(categoryName).Type)
                    continue;

                FileTypeControlActions fileTypeControlAction = policy.GetFileTypeControlActionOfStorageDevicesActivity(categoryName);
                FileTypeControlActions fileShadowingAction = policy.GetFileShadowingActionOfStorageDevicesActivity(categoryName);
                int fileTypeControlReadPort;
                int fileTypeControlWritePort;
                policyFormatterInfo.Formatter.AddFileControlPorts(securityConfigIndex, (int)FileControlConsts.GroupId.CUSTOM, categoryName,
                    out fileTypeControlReadPort, out fileTypeControlWritePort);

                TranslateSecurityFileTypeControlForSpecificPort_(policy, policyFormatterInfo, securityConfigIndex, fileTypeControlReadPort,
                    false, fileTypeControlAction, fileShadowingAction, settingsPolicy);
                TranslateSecurityFileTypeControlForSpecificPort_(policy, policyFormatterInfo, securityConfigIndex, fileTypeControlWritePort,
                    true, fileTypeControlAction, fileShadowingAction, settingsPolicy);
            }
        }

        /// <summary> Translate file type control policy of a single port. if port is undefined, its added as an custom category </summary>
        private static void TranslateSecurityFileTypeControlForSpecificPort_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, int securityConfigIndex, int portIndex, bool isWritePort,
            FileTypeControlActions fileTypeControlSecurity, FileTypeControlActions fileShadowingAndLoggingSecurity,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;

            // The port's direction as one FileTypeControlActions bit, masked below against the
            // group's control and shadowing actions.
            FileTypeControlActions fileTypeControlAction =
                isWritePort ? FileTypeControlActions.Write : FileTypeControlActions.Read;
            
            // Read without a HasItem check, so the ContentInspectionEnabled item must be present
            // in the settings.
            bool contentInspectionEnabled = 
                Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.ContentInspection.ContentInspectionEnabled.ToString()]);

            // On close, for write port we must collect logs
            bool shouldEnableFileTypeControl = (isWritePort && contentInspectionEnabled) || ((fileTypeControlAction & fileTypeControlSecurity) != FileTypeControlActions.None);
            // Worked example with inspection off: control actions Read and shadowing actions Write
            // make the read port enforce rules without logging, and the write port log without
            // rules. With inspection on, a write port is always active for both.
            bool shouldEnableFileShadowingAndLogging = (isWritePort && contentInspectionEnabled) || ((fileTypeControlAction & fileShadowingAndLoggingSecurity) != FileTypeControlActions.None);
            
            // A port needing neither control nor logging is disabled and left otherwise untouched,
            // except the default port, which is never disabled.
            if (!shouldEnableFileTypeControl && !shouldEnableFileShadowingAndLogging)
            {
                if (portIndex != ClientConstants.DEFAULT_PORT_ID)
                {
                    policyFormatterInfo.Formatter.SetFileControlPortDisabled(securityConfigIndex, portIndex);
                }
                return;
            }

            // Set security of port
            formatter.SetSecurityOfPort(securityConfigIndex, portIndex, (int)ClientConstants.SecurityActions.Restrict);

            // Disconnect logging mirrors the category logging action when on and is Ignore when
            // off.
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);

            // When the other-file-type group is not blocked, each named file type category is
            // mapped in blacklist mode, so Restrict and Inspect become InspectAndNotify and Block
            // becomes BlockWhitelist.
            bool shouldTranslateOtherFileTypeGroup = (policy.GetSecurityOfOtherFileTypeGroup(isWritePort) != SecurityActions.Block);

            // Translate categories
            foreach (RawBuiltinFileTypeGroups fileTypeGroup in policyFormatterInfo.GetSecurityBuiltinFileTypeCategories())
            {
                int builtinGroupIndex = policyFormatterInfo.GetSecurityBuiltinFileTypeCategoryIndex(isWritePort, fileTypeGroup);
                if (builtinGroupIndex != -1)
                {
                    SecurityActions securityAction;
                    EventActions logAction;
                    // A file type group with no setting of its own for this direction takes the
                    // other-file-type group's action and logging.
                    if (policy.IsBuiltInFileGroupConfigured(fileTypeGroup, isWritePort))
                    {
                        securityAction = policy.GetSecurityOfBuiltInFileTypeGroup(fileTypeGroup, isWritePort);
                        logAction = policy.GetLoggingOfBuiltInFileTypeGroup(fileTypeGroup, isWritePort);
                    }
                    else
                    {
                        securityAction = policy.GetSecurityOfOtherFileTypeGroup(isWritePort);
                        logAction = policy.GetLoggingOfOtherFileTypeGroup(isWritePort);
                    }

                    // Without content inspection, Inspect becomes Allow, and AllowAndShadow keeps
                    // shadowing only when this port has shadowing or logging enabled.
                    if (!contentInspectionEnabled)
                    {
                        if (securityAction == SecurityActions.Inspect)
                        {
                            securityAction = SecurityActions.Allow;
                        }
                        else if (securityAction == SecurityActions.AllowAndShadow)
                        {
                            securityAction = shouldEnableFileShadowingAndLogging ? SecurityActions.AllowAndShadow : SecurityActions.Allow;
                        }
                    }
                    else
                    {
                        if (isWritePort)
                        {
                            // With inspection on, a write port inspects and ignores logging for
                            // every action except a Block that type control enforces on writes.
                            // For example, Block with control actions Read only becomes Inspect on
                            // the write port.
                            if (securityAction != SecurityActions.Block || (fileTypeControlAction & fileTypeControlSecurity) == 0)
                            {
                                securityAction = SecurityActions.Inspect;
                                logAction = EventActions.Ignore;
                            }
                        }
                        else
                        {
                            // On a read port with inspection on, AllowAndShadow becomes Allow, and
                            // so does every action when type control is off for reads.
                            if (securityAction == SecurityActions.AllowAndShadow || (fileTypeControlAction & fileTypeControlSecurity) == 0)
                            {
                                securityAction = SecurityActions.Allow;
                            }
                        }
                    }

                    // The AllOthers category is never mapped in blacklist mode, so its Restrict
                    // stays Restrict.
                    var agentSecurityAction = GetAgentPolicySecurityAction_(securityAction, false, fileTypeGroup == RawBuiltinFileTypeGroups.AllOthers ? false : shouldTranslateOtherFileTypeGroup);
                    // Rules and logging are written independently, so a port active only for
                    // shadowing gets category logging but no rules, while still set to Restrict
                    // above.
                    if (shouldEnableFileTypeControl)
                    {                    
                        AddCategorySecurityRuleToAgentPolicy_(policyFormatterInfo, securityConfigIndex, portIndex,
                            builtinGroupIndex, agentSecurityAction);
                    }
                    if (shouldEnableFileShadowingAndLogging)
                    {
                        // Set activity only if port action is allow or inspect
                        formatter.SetLoggingOfCategory(securityConfigIndex, portIndex, builtinGroupIndex,
                            (int)logAction, logDisconnectEvents ? (int)logAction : (int)ClientEventConstants.EventActions.Ignore);
                    }
                }
            }
        }

        #endregion File Type Control

        #region Security WiFi Approval

        /// <summary>
        /// WiFi link rules are only written when the WiFi port itself is Restrict; any other WiFi
        /// action leaves links untranslated.
        /// </summary>
        private static void TranslateSecurityWifiApproval_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            if (SecurityActions.Restrict != policy.GetSecurityOfPort(Ports.WiFi))
            {
                return;
            }

            TranslateSecurityDetailedWiFiApproval_(policy, policyFormatterInfo, settingsPolicy);
        }

        private static void TranslateSecurityDetailedWiFiApproval_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            TranslateSecurityLinkTypes_(policy, policyFormatterInfo, settingsPolicy);
            TranslateSecurityCustomWiFiLinkGroups_(policy, policyFormatterInfo, settingsPolicy);
        }

        /// <summary>
        /// Builtin WiFi links are written onto the WiFi port's builtin categories, with the same
        /// rule and logging steps as builtin PnP groups but without blacklist handling.
        /// </summary>
        private static void TranslateSecurityLinkTypes_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);
            foreach (BuiltinWifiLinks builtinWifiLink in Enum.GetValues(typeof(BuiltinWifiLinks)))
            {
                if (policy.IsSecurityOfBuiltinWifiLinkConfigured(builtinWifiLink))
                {
                    // The builtin link enum is cast to the raw group enum, so values must line up;
                    // links with no category on the WiFi port give -1 and are skipped.
                    RawBuiltinDeviceGroups rawGroup = (RawBuiltinDeviceGroups)builtinWifiLink;
                    int builtinGorupIndex =
                        policyFormatterInfo.GetSecurityBuiltinCategoryIndex(RawPorts.WiFi, rawGroup);
                    if (builtinGorupIndex != -1)
                    {
                        // Mapped with restrictIsOff true, so Restrict and Block both become Block
                        // and Inspect becomes Restrict.
                        ClientConstants.SecurityActions securityAction =
                            GetAgentPolicySecurityAction_(
                                policy.GetSecurityOfBuiltinWifiLink(builtinWifiLink), true, false);
                        int configIndex =
                            policyFormatterInfo.GetSecurityConfigIndexOfPort(RawPorts.WiFi);
                        int portIndex =
                            policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.WiFi);
                        AddCategorySecurityRuleToAgentPolicy_(policyFormatterInfo,
                                configIndex, portIndex, builtinGorupIndex, securityAction);
                        ClientEventConstants.EventActions loggingAction =
                            GetAgentPolicyLoggingAction_(
                            policy.GetLoggingOfWifiLinkActivity(builtinWifiLink));
                        formatter.SetLoggingOfCategory(
                            configIndex, portIndex, builtinGorupIndex,
                            (int)loggingAction,
                            logDisconnectEvents ? (int)loggingAction : (int)ClientEventConstants.EventActions.Ignore);
                    }
                }
            }
        }

        private static void TranslateSecurityCustomWiFiLinkGroups_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);
            string[] customWifiLinkGroupNames = policy.GetCustomWifiLinkGroupNames();
            foreach (string wifiLinkGroupName in customWifiLinkGroupNames)
            {
                CustomGroup wifiLinkGroup = policy.GetCustomWifiLinkGroup(wifiLinkGroupName);
                for (int j = 0; j < wifiLinkGroup.Size; j++)
                {
                    CustomGroup.Member member = wifiLinkGroup.GetMember(j);
                    // Workaround for Agent bug in comparing Mac addresses with upper case memebers to MAC addresses with lower case items.
                    string macAddress = member.GetAttribute("mac");
                    member.SetAttribute("mac", macAddress.ToUpper());
                }

                ClientConstants.SecurityActions securityAction =
                    GetAgentPolicySecurityAction_(
                    policy.GetSecurityOfCustomWifiLinkGroup(wifiLinkGroupName), true, false);
                int configIndex =
                    policyFormatterInfo.GetSecurityConfigIndexOfPort(RawPorts.WiFi);
                int portIndex =
                    policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.WiFi);
                // Each custom link group becomes one WiFi category without parent ids;
                // AddCustomCategoryToAgentPolicy_ formats its members as WiFi device ids.
                int customCategoryIndex =
                    AddCustomCategoryToAgentPolicy_(policyFormatterInfo,
                        configIndex, portIndex, wifiLinkGroup, false);
                AddCategorySecurityRuleToAgentPolicy_(policyFormatterInfo,
                    configIndex, portIndex, wifiLinkGroup.Name, securityAction);
                ClientEventConstants.EventActions loggingAction =
                    GetAgentPolicyLoggingAction_(
                    policy.GetLoggingOfWifiLinkActivity(wifiLinkGroup.Name));
                formatter.SetLoggingOfCategory(
                    configIndex, portIndex, customCategoryIndex,
                    (int)loggingAction,
                    logDisconnectEvents ? (int)loggingAction : (int)ClientEventConstants.EventActions.Ignore);
            }
        }
        #endregion // Security WiFi Approval

        /// <summary>
        /// Translates logging policy
        /// </summary>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component</param>
        /// <param name="translateNonProperties">If true non publish properties should be translated</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateLogging_(PolicyFormatterInfo policyFormatterInfo,
            bool translateNonProperties, SettingsPolicyBody settingsPolicy)
        {
            // Properties are always written; client event actions only when translateNonProperties
            // is true.
            TranslateLoggingProperties_(policyFormatterInfo, settingsPolicy);
            if (translateNonProperties)
            {
                TranslateLoggingEvents_(policyFormatterInfo, settingsPolicy);
            }
        }

        /// <summary>
        /// Translates logging properties
        /// </summary>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateLoggingProperties_(PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            
            string stringValue;

            // Set restrictions
            var loggingRestrictions = new LoggingRestrictions((string)settingsPolicy[SettingsPolicyBody.LoggingRestrictions]);
            // Converts the maximum delay from seconds to days by dividing by 86,400, so 172,800
            // seconds gives 2.
            var maxDelayInDays = loggingRestrictions.MaxDelayInSeconds / (60 * 60 * 24);
            // Restrictions apply only when enabled, and then separately to logs and to alerts,
            // both using the same From, To and day delay.
            if (loggingRestrictions.IsEnabled)
            {
                if (loggingRestrictions.ApplyToLogs)
                {
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LogDisabledFrom, loggingRestrictions.From.ToString());
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LogDisabledTo, loggingRestrictions.To.ToString());
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.MaxDelayForLogs, maxDelayInDays.ToString());
                }
                if (loggingRestrictions.ApplyToAlerts)
                {
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.AlertDisabledFrom, loggingRestrictions.From.ToString());
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.AlertDisabledTo, loggingRestrictions.To.ToString());
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.MaxDelayForAlerts, maxDelayInDays.ToString());
                }
            }

            if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.PublicRsaConfig.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.PublicRsaConfig.ToString()]);
                formatter.SetLoggingPublicKey(stringValue);
            }

            TimeSpan timeSpan;
            // SendLogsImmediately takes precedence over LogInterval. A LogInterval of zero ticks
            // first writes 0 seconds and then overwrites it with the Immediate value.
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.SendLogsImmediately.ToString()) &&
                Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.Logging.SendLogsImmediately.ToString()]))
            {
                formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LoggingInterval,
                    ((int)ClientConstants.LoggingInterval.Immediate).ToString());
            }
            else if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.LogInterval.ToString()))
            {
                timeSpan = TimeSpan.FromTicks(Convert.ToInt64(
                    settingsPolicy[SettingsPolicyProperties.Logging.LogInterval.ToString()]));
                formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LoggingInterval,
                    timeSpan.TotalSeconds.ToString());
                if (timeSpan.Ticks == 0)
                {
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LoggingInterval,
                        ((int)ClientConstants.LoggingInterval.Immediate).ToString());
                }
            }

            // The target starts as None and gains the Folder and WebService bits, so it can be
            // neither, either or both; it is written once after both blocks.
            ClientConstants.LoggingTarget target =
                ClientConstants.LoggingTarget.None;
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.SubmitEventsToSharedFolder.ToString()) &&
                Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.Logging.SubmitEventsToSharedFolder.ToString()]))
            {
                target |= ClientConstants.LoggingTarget.Folder;
                if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.SharedFolderPath.ToString()))
                {
                    stringValue = Convert.ToString(
                        settingsPolicy[SettingsPolicyProperties.Logging.SharedFolderPath.ToString()]);
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.FolderURL, stringValue);
                }
                string userName = null;
                if (settingsPolicy.HasItem(
                    SettingsPolicyProperties.Logging.SharedFolderUserName.ToString()))
                {
                    stringValue = Convert.ToString(
                        settingsPolicy[SettingsPolicyProperties.Logging.SharedFolderUserName.ToString()]);
                    // Leading and trailing whitespace is trimmed from the user name and, below,
                    // from the domain.
                    userName = stringValue.Trim();
                }
                string domain = null;
                if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.SharedFolderUserDomain.ToString()))
                {
                    stringValue = Convert.ToString(
                        settingsPolicy[SettingsPolicyProperties.Logging.SharedFolderUserDomain.ToString()]);
                    domain = stringValue.Trim();
                }

                domain = string.IsNullOrEmpty(domain) ? String.Empty : domain + Path.DirectorySeparatorChar;

                formatter.SetLoggingProperty(
                    (int)ClientConstants.LoggingConfigurationProperties.FolderUserName,
                    string.Format("{0}{1}", domain, userName));
                if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.SharedFolderUserPw.ToString()))
                {
                    stringValue = Convert.ToString(
                        settingsPolicy[SettingsPolicyProperties.Logging.SharedFolderUserPw.ToString()]);
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.FolderUserPassword, stringValue);
                }
            }

            if (settingsPolicy.HasItem(
                SettingsPolicyProperties.Logging.SubmitEventsToWebService.ToString()) &&
                Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.Logging.SubmitEventsToWebService.ToString()]))
            {
                target |= ClientConstants.LoggingTarget.WebService;
                if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.SubmitEventsToWebService.ToString()))
                {
                    stringValue =
                        Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.WebServiceURL.ToString()]);
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LoggingServiceURL, stringValue);
                    // The logging proxy credentials are resolved against the logging service URL
                    // just written.
                    TranslateLoggingProxy_(formatter, settingsPolicy, stringValue);

                }
                if (settingsPolicy.HasItem(
                    SettingsPolicyProperties.Logging.WebServiceSubmitLogsURL.ToString()))
                {
                    stringValue =
                        Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.WebServiceSubmitLogsURL.ToString()]);
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LogSubmitURL, stringValue);
                }
                if (settingsPolicy.HasItem(
                    SettingsPolicyProperties.Logging.WebServiceSubmitAlertsURL.ToString()))
                {
                    stringValue =
                        Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.WebServiceSubmitAlertsURL.ToString()]);
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.AlertSubmitURL, stringValue);
                }
                if (settingsPolicy.HasItem(
                    SettingsPolicyProperties.Logging.WebServiceCert.ToString()))
                {
                    stringValue =
                        Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.WebServiceCert.ToString()]);
                    formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LoggingSSLCert, stringValue);
                }
            }

            // Written last, once both target blocks have had their chance to add their bits.
            formatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.LoggingTarget,
                ((int)target).ToString());
        }

        /// <summary>
        /// Parses the proxy settings separately from TranslateSecurityProperties_; an absent or
        /// empty value writes 0 with blank credentials and returns early.
        /// </summary>
        private static void TranslateLoggingProxy_(PolicyFormatterLib.IPolicyFormatter agentPolicyFormatter, SettingsPolicyBody settingsPolicy, string resourceName)
        {
            string proxyConfiguration = null;
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Connection.ClientProxyConfiguration.ToString()))
            {
                proxyConfiguration = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Connection.ClientProxyConfiguration.ToString()]);
            }

            if (string.IsNullOrEmpty(proxyConfiguration))
            {
                agentPolicyFormatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.AuthenticateProxy, 0.ToString());
                agentPolicyFormatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.ProxyUserName, string.Empty);
                agentPolicyFormatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.ProxyUserPassword, string.Empty);
                return;
            }

            Caltavex.Utils.Proxy.IProxyConfiguration proxyConfigurationObject = Caltavex.Utils.Proxy.ProxyUtils.ParseConfiguration(proxyConfiguration);
            NetworkCredential cred = proxyConfigurationObject.GetCredential(resourceName);

            agentPolicyFormatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.AuthenticateProxy, 1.ToString());
            agentPolicyFormatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.ProxyUserName, cred.UserName);
            agentPolicyFormatter.SetLoggingProperty((int)ClientConstants.LoggingConfigurationProperties.ProxyUserPassword, cred.Password);
        }

        /// <summary>
        /// Every client event with a settings entry is written except the three excluded events;
        /// the stored value is cast straight to EventActions.
        /// </summary>
        private static void TranslateLoggingEvents_(PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            EventActions eventAction;
            foreach (ClientEvents clientEvent in Enum.GetValues(typeof(ClientEvents)))
            {
                if (settingsPolicy.HasItem(
                    string.Format(SettingsPolicyBody.ClientEventsValueFormat, clientEvent.ToString()))
                    && clientEvent != ClientEvents.ClientMissingEvents
                    && clientEvent != ClientEvents.MachineAuthenticationFailure
                    && clientEvent != ClientEvents.UserAuthenticationFailure)
                {
                    eventAction = (EventActions)settingsPolicy[
                        string.Format(SettingsPolicyBody.ClientEventsValueFormat, clientEvent.ToString())];
                    formatter.SetLoggingEvent((int)clientEvent, (int)eventAction, 0, 0);
                    // The wrong access password event also drives user logging: Ignore disables it
                    // and any other action enables it.
                    if (ClientEvents.HDWrongAccessPwd == clientEvent)
                    {
                        formatter.SetEnableUserLogging(EventActions.Ignore == eventAction ? 0 : 1);
                    }
                }
            }
        }

        /// <summary>
        /// Translates tray icon policy
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component</param>
        /// <param name="settingsPolicy">settings policy</param>
        private void TranslateTrayIcon_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            // Visibility is handled by a virtual method that a derived sink can override; the
            // notification texts are not overridable.
            TranslateTrayIconProperties_(policy, policyFormatterInfo, settingsPolicy);
            TranslateTrayIconNotifications_(policyFormatterInfo, settingsPolicy);
        }

        /// <summary>
        /// Translates tray icon properties
        /// </summary>
        /// <param name="policy">DLP policy to translate</param>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component</param>
        /// <param name="settingsPolicy">settings policy</param>
        protected virtual void TranslateTrayIconProperties_(SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            // The stored value is unboxed as the visibility enum and written as its integer; the
            // 3.2 downgrade later rewrites this attribute.
            if (settingsPolicy.HasItem(SettingsPolicyProperties.TrayIcon.TrayIconVisibility.ToString()))
            {
                formatter.SetTrayIconVisibility((int)(SettingsPolicyProperties.TrayIconVisibility)
                    settingsPolicy[SettingsPolicyProperties.TrayIcon.TrayIconVisibility.ToString()]);
            }
        }

        /// <summary>
        /// Translates tray icon notifications
        /// </summary>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateTrayIconNotifications_(PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;

            // For each source and trigger pair with configured text, the first string of the
            // matching event whose language is 1 is replaced; pairs without text, or without an
            // event in the template, keep the template strings.
            foreach (TrayIconSources modelSource in Enum.GetValues(typeof(TrayIconSources)))
            {
                ClientConstants.TrayIconSources agentPolicySource =
                    GetAgentPolicyTrayIconSource_(modelSource);
                foreach (TrayIconTriggers modelTrigger in Enum.GetValues(typeof(TrayIconTriggers)))
                {
                    //We  dont support encryption notifications for emebdded storage.
                    if ((TrayIconSources.Storage == modelSource && TrayIconTriggers.Encrypt == modelTrigger))
                    {
                        continue;
                    }
                    string notification =
                        DlpPolicyUtils.GetTrayIconNotificationBubbleText(settingsPolicy, modelSource, modelTrigger);
                    if (null != notification)
                    {
                        ClientConstants.TrayIconTriggers agentPolicyTrigger =
                            GetAgentPolicyTrayIconTrigger_(modelTrigger);
                        int eventIndex = policyFormatterInfo.GetTrayIconNotificationEventIndex(
                            agentPolicySource, agentPolicyTrigger);
                        if (eventIndex != -1)
                        {
                            for (int i = 0; i < formatter.GetTrayIconNotificationEventStringsCount(eventIndex); ++i)
                            {
                                int language;
                                string trayIconString;
                                formatter.GetTrayIconNotificationEventString(eventIndex, i,
                                    out language, out trayIconString);
                                if (1 == language)
                                {
                                    formatter.SetTrayIconNotificationEventString(eventIndex, i, notification);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The Storage and File block texts are written again onto the agent's Media and File
            // block events.
            SetMediaBlockBubbleString_(policyFormatterInfo, formatter, settingsPolicy);
            SetMediaFileShadowingBubbleString_(policyFormatterInfo, formatter, settingsPolicy);
            SetAdditionalNotificationSettings(policyFormatterInfo);
        }

        /// <summary>
        /// Adds one more notification event with a fixed type and gives its first string a fixed
        /// placeholder text.
        /// </summary>
        private static void SetAdditionalNotificationSettings(PolicyFormatterInfo policyFormatterInfo)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            formatter.SetTrayIconNotificationEvent(2097152, 1); // Fixed password used not notification, only for logging
            // Takes the last event index as the one just added, so SetTrayIconNotificationEvent
            // has to append a new event for this index to address it.
            int eventIndex = formatter.GetTrayIconNotificationEventsCount() - 1;
            formatter.SetTrayIconNotificationEventString(eventIndex, 0, "%30%");
        }

        /// <summary>
        /// Copies the Storage source's block text onto the agent's Media block event, replacing its
        /// language 1 string; it returns early when no text is configured.
        /// </summary>
        private static void SetMediaBlockBubbleString_(PolicyFormatterInfo policyFormatterInfo, PolicyFormatterLib.IPolicyFormatter agentPolicyFormatter, SettingsPolicyBody settingsPolicy)
        {
            string mediaBubbleMessage =
                DlpPolicyUtils.GetTrayIconNotificationBubbleText(settingsPolicy, TrayIconSources.Storage, TrayIconTriggers.Block);
            if (mediaBubbleMessage == null)
            {
                return;
            }

            int eventIndex = policyFormatterInfo.GetTrayIconNotificationEventIndex(ClientConstants.TrayIconSources.Media, ClientConstants.TrayIconTriggers.Block);

            for (int i = 0; i < agentPolicyFormatter.GetTrayIconNotificationEventStringsCount(eventIndex); i++)
            {
                int language;
                string trayIconString;
                agentPolicyFormatter.GetTrayIconNotificationEventString(eventIndex, i,
                    out language, out trayIconString);

                if (1 == language)
                {
                    agentPolicyFormatter.SetTrayIconNotificationEventString(eventIndex, i, mediaBubbleMessage);
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the File source's block text onto the agent's File block event, in the same way
        /// as the media block text.
        /// </summary>
        private static void SetMediaFileShadowingBubbleString_(PolicyFormatterInfo policyFormatterInfo, PolicyFormatterLib.IPolicyFormatter agentPolicyFormatter, SettingsPolicyBody settingsPolicy)
        {
            string fileShadowingBubbleMessage =
               DlpPolicyUtils.GetTrayIconNotificationBubbleText(settingsPolicy, TrayIconSources.File, TrayIconTriggers.Block);
            if (fileShadowingBubbleMessage == null)
            {
                return;
            }

            int eventIndex = policyFormatterInfo.GetTrayIconNotificationEventIndex(ClientConstants.TrayIconSources.File, ClientConstants.TrayIconTriggers.Block);

            for (int i = 0; i < agentPolicyFormatter.GetTrayIconNotificationEventStringsCount(eventIndex); i++)
            {
                int language;
                string trayIconString;
                agentPolicyFormatter.GetTrayIconNotificationEventString(eventIndex, i,
                    out language, out trayIconString);

                if (1 == language)
                {
                    agentPolicyFormatter.SetTrayIconNotificationEventString(eventIndex, i, fileShadowingBubbleMessage);
                    break;
                }
            }
        }

        /// <summary>
        /// Translates content inspection policy
        /// </summary>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateContentInspection_(PolicyFormatterInfo policyFormatterInfo,
            SecurityPolicyFormatter policy,
            SettingsPolicyBody settingsPolicy,
            IConfiguration config)
        {
            // With inspection off, the content inspection items are filled from the file shadowing
            // settings so that the property writes below configure shadowing: vendor name,
            // fallback action and a size limit. This changes settingsPolicy, which
            // GenerateAgentPolicy_ builds per policy type.
            if (!Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.ContentInspection.ContentInspectionEnabled.ToString()]))
            {
                // Fill the ContentInspection properties with the File Shadowing properties
                settingsPolicy[SettingsPolicyProperties.ContentInspection.VendorName.ToString()] = ClientConstants.FileShadowingVendorName;
                settingsPolicy[SettingsPolicyProperties.ContentInspection.FileCacheFallbackAction.ToString()] =
                    settingsPolicy[SettingsPolicyProperties.FileShadowing.FileShadowingFileCacheFallbackAction.ToString()];

                // The size limit is the shadowing size times the integer value of its unit enum,
                // stored as text under the KB item with the specify flag set to true; for example,
                // size 5 with a unit value of 2 gives 10.
                int maxShadowingFileSize = Convert.ToInt32(Convert.ToString(settingsPolicy[SettingsPolicyProperties.FileShadowing.FileShadowingMaxFileSize.ToString()]));
                int fileSizeUnits = Convert.ToInt32((SettingsPolicyProperties.SizeUnit)settingsPolicy[SettingsPolicyProperties.FileShadowing.FileShadowingMaxFileSizeUnits.ToString()]);
                settingsPolicy[SettingsPolicyProperties.ContentInspection.MaxSizeForContentInspectionInKB.ToString()] = (maxShadowingFileSize * fileSizeUnits).ToString();
                settingsPolicy[SettingsPolicyProperties.ContentInspection.SpecifyMaxSizeForContentInspection.ToString()] = true;
            }

            TranslateContentInspectionProperties_(policyFormatterInfo, settingsPolicy);
            TranslateCloudStoragePorts_(policyFormatterInfo, policy, config);
        }

        /// <summary>
        /// Cloud storage ports are set to Allow when inspection is absent or false. When enabled
        /// but the configuration has no CloudStorageInfo item, an error is traced and the ports
        /// keep their template actions.
        /// </summary>
        private static void TranslateCloudStoragePorts_(PolicyFormatterInfo formatterInfo, SecurityPolicyFormatter policy, IConfiguration config)
        {
            var enableCloudStorageInspection = (BooleanPropertyValue)policy.GetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.EnableCloudStorageInspection);
            if (enableCloudStorageInspection == null || !enableCloudStorageInspection.Value)
            {
                DisableCloudStoragePorts_(formatterInfo);
                return;
            }

            if (!config.HasItem(TranslationSink.ConfigItems.CloudStorageInfo))
            {
                TRACER.Error("Cloud storage policy is enabled but no information could be found");
                return;
            }

            CloudStorageInfo info = (CloudStorageInfo)config[TranslationSink.ConfigItems.CloudStorageInfo];
            TranslateCloudStorageExecutables_(info.Executables, formatterInfo);
            TranslateCloudStorageRepositories_(info.Repositories, formatterInfo);
        }

        /// <summary>
        /// Sets both cloud storage ports to Allow; their categories are left as they are.
        /// </summary>
        private static void DisableCloudStoragePorts_(PolicyFormatterInfo formatterInfo)
        {
            int config = formatterInfo.GetSecurityConfigIndexOfPort(RawPorts.CloudStorageExecutables);
            int port = formatterInfo.GetSecurityPortPolicyIndex(RawPorts.CloudStorageExecutables);
            formatterInfo.Formatter.SetSecurityOfPort(config, port, (int)ClientConstants.SecurityActions.Allow);

            config = formatterInfo.GetSecurityConfigIndexOfPort(RawPorts.CloudStorageRepositories);
            port = formatterInfo.GetSecurityPortPolicyIndex(RawPorts.CloudStorageRepositories);
            formatterInfo.Formatter.SetSecurityOfPort(config, port, (int)ClientConstants.SecurityActions.Allow);
        }

        /// <summary> Translate the <c>ICollection&lt;string&gt;</c> to cloud storage executables port.
        /// collection. </summary>
        private static void TranslateCloudStorageExecutables_(ICollection<string> paths, PolicyFormatterInfo formatterInfo)
        {
            const int EQUAL_EXE_TYPE = (int)ClientConstants.Operators.EqualExe;

            int config = formatterInfo.GetSecurityConfigIndexOfPort(RawPorts.CloudStorageExecutables);
            int port = formatterInfo.GetSecurityPortPolicyIndex(RawPorts.CloudStorageExecutables);

            // The executables port becomes Restrict only when paths exist, but the fixed whitelist
            // entries below are added in every case.
            if (paths.Count > 0)
            {
                formatterInfo.Formatter.SetSecurityOfPort(config, port, (int)ClientConstants.SecurityActions.Restrict);
            }

            // Register cloud storage executables
            int category = formatterInfo.GetSecurityBuiltinCategoryIndex(RawPorts.CloudStorageExecutables,
                        RawBuiltinDeviceGroups.CloudStorageExecutables);
            foreach (string executable in paths)
            {
                // Paths are stored upper-cased with the invariant culture, the same form used for
                // the whitelist entries below.
                formatterInfo.Formatter.AddSecurityCategoryDeviceId(config, port, category, (int)ClientConstants.DeviceIdClasses.ExecutableFilePath, EQUAL_EXE_TYPE, (int)ClientConstants.Types.FileIdType.String, executable.ToUpperInvariant());
            }

            // Register DropBox whitelisted executables - workaround for a bug in the DropBox client which fails the Restrict on it when we use DIEGO
            category = formatterInfo.GetSecurityBuiltinCategoryIndex(RawPorts.CloudStorageExecutables, RawBuiltinDeviceGroups.WhitelistedExecutables);
            // Whitelisted names are combined with the folder of the assembly that is running, and
            // the full path is upper-cased.
            string agentExecutablesFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (string executable in WHITELISTED_CLOUD_STORAGE_EXECUTABLES)
            {
                formatterInfo.Formatter.AddSecurityCategoryDeviceId(config, port, category, (int)ClientConstants.DeviceIdClasses.ExecutableFilePath, EQUAL_EXE_TYPE, (int)ClientConstants.Types.FileIdType.String, Path.Combine(agentExecutablesFolder, executable).ToUpperInvariant());
            }            
        }

        /// <summary> Translate the <c>ICollection&lt;string&gt;</c> to cloud storage repositories port. </summary>
        /// <param name="paths">The paths.</param>
        /// <param name="formatterInfo">The formatter info.</param>
        private static void TranslateCloudStorageRepositories_(ICollection<string> paths, PolicyFormatterInfo formatterInfo)
        {
            const int WILDCARD_LIST_TYPE = 66;

            int config = formatterInfo.GetSecurityConfigIndexOfPort(RawPorts.CloudStorageRepositories);
            int port = formatterInfo.GetSecurityPortPolicyIndex(RawPorts.CloudStorageRepositories);

            // Without paths the repositories port is left as it is and nothing is added.
            if (paths.Count > 0)
            {
                formatterInfo.Formatter.SetSecurityOfPort(config, port, (int)ClientConstants.SecurityActions.Restrict);
            }
            else
            {
                return;
            }

            int category = formatterInfo.GetSecurityBuiltinCategoryIndex(RawPorts.CloudStorageRepositories,
                        RawBuiltinDeviceGroups.CloudStorageRepositories);
            foreach (string path in paths)
            {
                const int IS_WRITE_ID = 8;
                const int WILDCARD_LIST_ID_TYPE = 5;
                // Each path becomes a folder wildcard: a trailing backslash is kept or added, then
                // |* is appended, and the result is upper-cased. For example, c:\data gives
                // C:\DATA\|*.
                string token = path.EndsWith("\\") ? "{0}|*" : "{0}\\|*";
                string translated = string.Format(token, path).ToUpperInvariant();
                formatterInfo.Formatter.AddSecurityCategoryDeviceId(config, port, category, WILDCARD_LIST_TYPE, IS_WRITE_ID, WILDCARD_LIST_ID_TYPE,
                    translated);
            }
        }

        /// <summary>
        /// Translate file shadowing properties
        /// </summary>
        private static void TranslateFileShadowing_(PolicyFormatterInfo policyFormatterInfo, SettingsPolicyBody settingsPolicy)
        {
            // Read without a HasItem check; with inspection on the method returns and the file
            // content flags keep the template value.
            bool contentInspectionEnabled = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.ContentInspection.ContentInspectionEnabled.ToString()]);

            if (contentInspectionEnabled)
            {
                return;
            }

            // The setting is unboxed directly as the encoding enum, so it must exist and hold that
            // type.
            SettingsPolicyProperties.FileShadowingFileEncoding fileEncoding = (SettingsPolicyProperties.FileShadowingFileEncoding)settingsPolicy[SettingsPolicyProperties.FileShadowing.FileShadowingFileEncoding.ToString()];
            policyFormatterInfo.Formatter.SetFileContentFlags((int)fileEncoding);
        }

        /// <summary>
        /// Translates content inspection properties
        /// </summary>
        /// <param name="policyFormatterInfo">PolicyFormatter COM component</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void TranslateContentInspectionProperties_(PolicyFormatterInfo policyFormatterInfo,
            SettingsPolicyBody settingsPolicy)
        {
            string stringValue;
            bool boolValue;
            // The vendor configuration is parsed only when present and non-empty; otherwise an
            // empty configuration string is written at the end.
            XmlDocument vendorConfiguration = null;
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.VendorConfiguration.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.ContentInspection.VendorConfiguration.ToString()]);
                if (stringValue.Length > 0)
                {
                    vendorConfiguration = XmlUtils.LoadXml(stringValue, true);
                }
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.VendorName.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.ContentInspection.VendorName.ToString()]);
                policyFormatterInfo.Formatter.SetContentInspectionVendorName(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.BlockEnabled.ToString()))
            {
                boolValue = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.ContentInspection.BlockEnabled.ToString()]);
                policyFormatterInfo.Formatter.SetContentInspectionBlockEnabledFlag(boolValue ? 1 : 0);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.BlockWhenOffline.ToString()))
            {
                boolValue = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.ContentInspection.BlockWhenOffline.ToString()]);
                policyFormatterInfo.Formatter.SetContentInspectionBlockWhenOfflineFlag(boolValue ? 1 : 0);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.FileCacheFallbackAction.ToString()))
            {
                SettingsPolicyProperties.FileCacheFallbackAction fileCacheFallbackAction =
                    (SettingsPolicyProperties.FileCacheFallbackAction)settingsPolicy[SettingsPolicyProperties.ContentInspection.FileCacheFallbackAction.ToString()];
                policyFormatterInfo.Formatter.SetFileCacheFallbackAction((int)fileCacheFallbackAction);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.FileCacheLocation.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.ContentInspection.FileCacheLocation.ToString()]);
                policyFormatterInfo.Formatter.SetFileCacheDirectoryName(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.MaxFileCacheSizeInMB.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.ContentInspection.MaxFileCacheSizeInMB.ToString()]);
                // int.Parse on the stored text, so non-numeric text throws and aborts the whole
                // generation.
                policyFormatterInfo.Formatter.SetMaxFileCacheSize(int.Parse(stringValue));
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.MaxSizeForContentInspectionInKB.ToString()))
            {
                // The limit is 0 unless the specify flag is true, so unchecking the flag writes 0
                // even when a size is stored.
                int maxContentInspectionSize = 0;
                if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.SpecifyMaxSizeForContentInspection.ToString()) && Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.ContentInspection.SpecifyMaxSizeForContentInspection.ToString()]))
                {
                    maxContentInspectionSize = Convert.ToInt32(settingsPolicy[SettingsPolicyProperties.ContentInspection.MaxSizeForContentInspectionInKB.ToString()]);
                }
                policyFormatterInfo.Formatter.SetMaxSizeForContentInspection(maxContentInspectionSize);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.ContentInspection.SendAlertForSensitiveFiles.ToString()))
            {
                boolValue = Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.ContentInspection.SendAlertForSensitiveFiles.ToString()]);
                policyFormatterInfo.Formatter.SetSendAlertForSensitiveFilesFlag(boolValue ? 1 : 0);
            }
            if (vendorConfiguration != null)
            {
                IList<string> keys;
                IList<string> values;
                IList<string> tokens;
                // Custom properties come as parallel lists; a value replaces the text of the node
                // its token selects, and entries with an empty token or no matching node are
                // ignored.
                DlpPolicyUtils.GetCustomContentInspectionProperties(settingsPolicy, out keys, out values, out tokens);
                for (int i = 0; i < keys.Count; i++)
                {
                    if (tokens[i].Length > 0)
                    {
                        XmlNode node = XmlUtils.GetNode(vendorConfiguration.DocumentElement, tokens[i], false);
                        if (node != null)
                        {
                            node.InnerText = values[i];
                        }
                    }
                }
                // Only the document element's markup is sent, without an XML declaration.
                string stringVendorConfiguration = vendorConfiguration.DocumentElement.OuterXml;
                policyFormatterInfo.Formatter.SetContentInspectionVendorConfiguration(stringVendorConfiguration);
            }
            else
            {
                policyFormatterInfo.Formatter.SetContentInspectionVendorConfiguration(string.Empty);
            }
        }

        /// <summary>
        /// Security action used by agent for encrypt DOkeys
        /// </summary>
        /// <returns></returns>
        private static ClientConstants.SecurityActions GetAgentPolicySecurityActionEncrypt_(
            SecurityPolicyFormatter.EncryptionTypes encryptionType)
        {
            // VirtualVolumeEncryption gives Allow combined with EncryptVirtualVolume; every other
            // type gives Allow combined with EncryptWildOut.
            return
                ClientConstants.SecurityActions.Allow |
                    (encryptionType == SecurityPolicyFormatter.EncryptionTypes.VirtualVolumeEncryption ?
                    ClientConstants.SecurityActions.EncryptVirtualVolume : ClientConstants.SecurityActions.EncryptWildOut);
        }

        /// <summary>
        /// Converts security action to agent policy flag
        /// </summary>
        /// <param name="securityAction">securiry action to convert</param>
        /// <param name="restrictIsOff">if true restrict is off</param>
        /// <param name="isBlackList">indicated is security action is security of black list group</param>
        /// <returns>Agent policy equivalent security action</returns>
        private static ClientConstants.SecurityActions GetAgentPolicySecurityAction_
            (SecurityActions securityAction, bool restrictIsOff, bool isBlackList)
        {
            // This case is a bug
            if (SecurityActions.Encrypt == securityAction)
            {
                // Encrypt must be resolved by GetAgentPolicySecurityActionEncrypt_ before calling
                // here; passing it throws, and that ends generation as a failure.
                throw new NotSupportedException("Use _GetAgentPolicySecurityActionEncrypt");
            }
            if (SecurityActions.Allow == securityAction)
            {
                return ClientConstants.SecurityActions.Allow;
            }
            if (SecurityActions.ReadOnly == securityAction)
            {
                return ClientConstants.SecurityActions.ReadOnly;
            }
            // With restrictIsOff false, Restrict becomes InspectAndNotify in blacklist mode and
            // Restrict otherwise; with restrictIsOff true it falls through to the checks below.
            if (isBlackList && !restrictIsOff && SecurityActions.Restrict == securityAction)
            {
                return ClientConstants.SecurityActions.InspectAndNotify;
            }
            if (!restrictIsOff && SecurityActions.Restrict == securityAction)
            {
                return ClientConstants.SecurityActions.Restrict;
            }
            // In blacklist mode, Block becomes BlockWhitelist whatever restrictIsOff is.
            if (isBlackList && SecurityActions.Block == securityAction)
            {
                return ClientConstants.SecurityActions.BlockWhitelist;
            }
            if (isBlackList)
            {
                if (restrictIsOff && SecurityActions.Restrict == securityAction)
                {
                    return ClientConstants.SecurityActions.BlockWhitelist;
                }
            }
            // Inspect ignores restrictIsOff: InspectAndNotify in blacklist mode and Restrict
            // otherwise.
            if (SecurityActions.Inspect == securityAction)
            {
                if (!isBlackList)
                {
                    return ClientConstants.SecurityActions.Restrict;
                }
                return ClientConstants.SecurityActions.InspectAndNotify;
            }
            // Anything not matched above, such as Block outside blacklist mode or Restrict with
            // restrictIsOff true outside blacklist mode, becomes Block.
            return ClientConstants.SecurityActions.Block;
        }

        /// <summary>
        /// Converts Tray icon source to Agent policy equivalent
        /// </summary>
        /// <returns></returns>
        private static ClientConstants.TrayIconSources
            GetAgentPolicyTrayIconSource_(TrayIconSources source)
        {
            // A plain cast, so the model and agent tray icon source enums must share numeric
            // values.
            return (ClientConstants.TrayIconSources)source;
        }

        /// <summary>
        /// Converts Tray icon trigger to Agent policy equivalent
        /// </summary>
        /// <returns></returns>
        private static ClientConstants.TrayIconTriggers
            GetAgentPolicyTrayIconTrigger_(TrayIconTriggers trigger)
        {
            return (ClientConstants.TrayIconTriggers)trigger;
        }

        /// <summary>
        /// Converts port type to Agent policy equivalent
        /// </summary>
        /// <returns></returns>
        private static RawPorts GetAgentPolicyPort_(Ports port)
        {
            // A plain cast, so Ports and RawPorts must share numeric values for each port.
            return (RawPorts)port;
        }

        /// <summary>
        /// Gets restricted raw ports in port policy
        /// </summary>
        /// <param name="policyFormatterInfo">policy formatter info object used to access the porcies</param>
        /// <param name="securityConfigIndex">security config index of security config to search within</param>
        /// <returns></returns>
        private static IEnumerable<RawPorts> GetRestrictedAgentPorts_(
            PolicyFormatterInfo policyFormatterInfo, int securityConfigIndex)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            // Only ports that have a port policy in the given config are checked; the result is a
            // list built now, so ports set to Restrict after the call are not in it.
            IEnumerable<RawPorts> tempPorts =
                policyFormatterInfo.GetSecurityPortsWithPolicies(securityConfigIndex);
            List<RawPorts> ports = new System.Collections.Generic.List<RawPorts>();
            foreach (RawPorts port in tempPorts)
            {
                int portPolicyIndex =
                    policyFormatterInfo.GetSecurityPortPolicyIndex(port);
                int action;
                formatter.GetSecurityOfPort(securityConfigIndex, portPolicyIndex, out action);
                if ((int)ClientConstants.SecurityActions.Restrict == action)
                {
                    ports.Add(port);
                }
            }
            return ports;
        }

        /// <summary>
        /// Convert logging action to agnet policy equivalent
        /// </summary>
        /// <param name="loggingAction"></param>
        /// <returns></returns>
        private static ClientEventConstants.EventActions
                GetAgentPolicyLoggingAction_(EventActions loggingAction)
        {
            // A plain cast, so the model and agent event action enums must share numeric values.
            return (ClientEventConstants.EventActions)loggingAction;
        }

        /// <summary>
        /// False when the item is missing, otherwise its boolean conversion; every logging write in
        /// this class uses it to choose the disconnect action.
        /// </summary>
        private static bool GetLogDisconnectEventsLoggingPropertyValue_(SettingsPolicyBody settingsPolicy)
        {
            return settingsPolicy.HasItem(SettingsPolicyProperties.Logging.LogDisconnectEvents.ToString()) &&
                Convert.ToBoolean(settingsPolicy[SettingsPolicyProperties.Logging.LogDisconnectEvents.ToString()]);
        }

        /// <summary>
        /// Adds custom category to Agent policy
        /// </summary>
        /// <param name="policyFormatterInfo">policy formatter info object used to access PolicyFormatter</param>
        /// <param name="securityConfigIndex">Agent security config index in which port the custom category exists</param>
        /// <param name="agentPortPolicyIndex">Agent port policy index in which port the custom category exists</param>
        /// <param name="customGroup">Custom group to add</param>
        /// <param name="hasParentIds">
        /// A flag indicating if the UI model translation needs a driver ID of the ports
        /// device should be or is connected to</param>
        /// <returns>agent policy index of custom category</returns>
        private static int AddCustomCategoryToAgentPolicy_(PolicyFormatterInfo policyFormatterInfo,
            int securityConfigIndex, int agentPortPolicyIndex, CustomGroup customGroup, bool hasParentIds)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            int customCategoryIndex;
            // The category is added with the AnyDeviceInGroup operator and no user condition, and
            // its new index comes back through the out parameter.
            formatter.AddSecurityCategory(securityConfigIndex,
                agentPortPolicyIndex, customGroup.Name, (int)ClientConstants.ApplyOperators.AnyDeviceInGroup,
                (int)ClientConstants.InherentUse.UserNotUsed, out customCategoryIndex);
            for (int i = 0; i < customGroup.Size; i++)
            {
                CustomGroup.Member member = customGroup.GetMember(i);
                string id;
                int idClass;
                Caltavex.Common.Device.ComparisonOperator idCompare;
                Caltavex.Common.Device.IdTypes idType;
                switch (customGroup.Type)
                {
                    case CustomGroup.GroupTypes.DeviceModels:
                        // Device model members produce hardware ids; with hasParentIds the id
                        // class is mapped to its parent variant, and GetAgentPolicyIdClass_ throws
                        // for classes without one.
                        Caltavex.Common.Device.Device.GetHardwareIdProperties(member, out id, out idCompare, out idType);
                        idClass = (int)GetAgentPolicyIdClass_(idType, hasParentIds);
                        int compOp = (int)GetAgentPolicyIdCompareOp_(idCompare);
                        int multiOperator;
                        // The UATP allowance, read back from the formatter into multiOperator,
                        // enables instance counts. When it is 1 and a non-free-text member has a
                        // non-negative integer instances attribute, the id gets the instances
                        // appended and the DeviceIdWithInstances class. For example, id ABC with
                        // instances 3 becomes ABC||3.
                        formatter.GetUatpAllowed(out multiOperator);
                        if (multiOperator == 1 && member.ContainsAttribute("instances") && !PortId.IsFreeTextMember(member))
                        {
                            string instances = member.GetAttribute("instances");
                            int tmpInstances;
                            var success = Int32.TryParse(instances, out tmpInstances);
                            if (success && tmpInstances >= 0)
                            {
                                id = ConcatIdAndInstances(id, instances);
                                idClass = (int)ClientConstants.DeviceIdClasses.DeviceIdWithInstances;
                            }
                        }
                        formatter.AddSecurityCategoryDeviceId(
                            securityConfigIndex, agentPortPolicyIndex,
                            customCategoryIndex, idClass,
                            (int)ClientConstants.Operators.EqualString,
                            compOp, id);

                        // With parent ids, PCMCIA members get a second entry with the non-parent
                        // id class.
                        if (hasParentIds && Caltavex.Common.Device.PortId.IsPcmcia(member))
                        {
                            formatter.AddSecurityCategoryDeviceId(
                            securityConfigIndex, agentPortPolicyIndex,
                            customCategoryIndex, (int)GetAgentPolicyIdClass_(idType, false),
                            (int)ClientConstants.Operators.EqualString,
                            compOp, id);
                        }

                        // With parent ids, free-text members also get an entry of the plain
                        // DeviceId class.
                        if (hasParentIds && Caltavex.Common.Device.PortId.IsFreeTextMember(member))
                        {
                            formatter.AddSecurityCategoryDeviceId(
                            securityConfigIndex, agentPortPolicyIndex,
                            customCategoryIndex, (int)ClientConstants.DeviceIdClasses.DeviceId,
                            (int)ClientConstants.Operators.EqualString,
                            compOp, id);
                        }

                        break;
                    case CustomGroup.GroupTypes.DistinctDevices:
                        // Distinct devices use instance ids and follow the same steps as device
                        // models, except that a free-text member's extra entry uses the
                        // FullDeviceId class.
                        Caltavex.Common.Device.Device.GetInstanceIdProperties(member, out id, out idCompare, out idType, true);
                        idClass = (int)GetAgentPolicyIdClass_(idType, hasParentIds);
                        compOp = (int)GetAgentPolicyIdCompareOp_(idCompare);
                        formatter.GetUatpAllowed(out multiOperator);
                        if (multiOperator == 1 && member.ContainsAttribute("instances") && !PortId.IsFreeTextMember(member))
                        {
                            string instances = member.GetAttribute("instances");
                            int tmpInstances;
                            var success = Int32.TryParse(instances, out tmpInstances);
                            if (success && tmpInstances >= 0)
                            {
                                id = ConcatIdAndInstances(id, instances);
                                idClass = (int)ClientConstants.DeviceIdClasses.DeviceIdWithInstances;
                            }
                        }
                        formatter.AddSecurityCategoryDeviceId(
                            securityConfigIndex, agentPortPolicyIndex,
                            customCategoryIndex, idClass,
                            (int)ClientConstants.Operators.EqualString,
                            compOp, id);

                        if (hasParentIds && Caltavex.Common.Device.PortId.IsPcmcia(member))
                        {
                            // Both PhysicalDeviceObject name and free text pcmcia devices are using the
                            // the PhysicalDeviceObject name
                            formatter.AddSecurityCategoryDeviceId(
                            securityConfigIndex, agentPortPolicyIndex,
                            customCategoryIndex, (int)GetAgentPolicyIdClass_(idType, false),
                            (int)ClientConstants.Operators.EqualString,
                            compOp, id);
                        }

                        if (hasParentIds && Caltavex.Common.Device.PortId.IsFreeTextMember(member))
                        {
                            formatter.AddSecurityCategoryDeviceId(
                            securityConfigIndex, agentPortPolicyIndex,
                            customCategoryIndex, (int)ClientConstants.DeviceIdClasses.FullDeviceId,
                            (int)ClientConstants.Operators.EqualString,
                            compOp, id);
                        }

                        break;
                    case CustomGroup.GroupTypes.WiFiLinks:
                        // WiFi members are formatted by PortId.FormatWifiId and stored as a string
                        // id compared with EqualCustomString.
                        string printableLink = Caltavex.Common.Device.PortId.FormatWifiId(member);
                        formatter.AddSecurityCategoryDeviceId(
                            securityConfigIndex, agentPortPolicyIndex,
                            customCategoryIndex, (int)ClientConstants.DeviceIdClasses.WiFiTargetMacAddressMix,
                            (int)ClientConstants.Operators.EqualCustomString,
                            (int)ClientConstants.Types.FileIdType.String,
                            printableLink);
                        break;
                    case CustomGroup.GroupTypes.Media:
                        // Media members are matched by their longFingerprint attribute using
                        // EqualByte.
                        formatter.AddSecurityCategoryDeviceId(
                            securityConfigIndex, agentPortPolicyIndex,
                            customCategoryIndex, (int)ClientConstants.DeviceIdClasses.DpkFingerprint,
                            (int)ClientConstants.Operators.EqualByte,
                            (int)ClientConstants.Types.FileIdType.String,
                            member.GetAttribute("longFingerprint"));
                        break;
                    default:
                        // Any other group type aborts translation with InternalErrorException.
                        throw new InternalErrorException("Unknown membership type: {0}", customGroup.Type);
                }
            }
            return customCategoryIndex;
        }

        /// <summary>
        /// Converts id type to [+a]gent policy equivalent
        /// </summary>
        /// <param name="idType">Id type to convert</param>
        /// <param name="isParentId">True if the Id is Parent Id</param>
        /// <returns>Agent policy id type</returns>
        private static ClientConstants.DeviceIdClasses
            GetAgentPolicyIdClass_(Caltavex.Common.Device.IdTypes idType, bool isParentId)
        {
            // The id type is cast directly to the agent class. Only DeviceId, FullDeviceId and
            // ClassGuid have parent variants; any other type with isParentId throws
            // InvalidOperationException.
            ClientConstants.DeviceIdClasses temp = (ClientConstants.DeviceIdClasses)idType;
            if (isParentId)
            {
                if (ClientConstants.DeviceIdClasses.DeviceId == temp)
                    return ClientConstants.DeviceIdClasses.ParentDeviceId;
                if (ClientConstants.DeviceIdClasses.FullDeviceId == temp)
                    return ClientConstants.DeviceIdClasses.ParentFullDeviceId;
                if (ClientConstants.DeviceIdClasses.ClassGuid == temp)
                    return ClientConstants.DeviceIdClasses.ParentClassGuid;

                throw new InvalidOperationException(string.Format(
                    "{0} of parent can't be obtained", temp));
            }
            return temp;
        }

        /// <summary>
        /// Converts id compare operator to Agent policy equivalent
        /// </summary>
        /// <param name="compOp">Compare operator to convert</param>
        /// <returns>Agent policy equivalent compare operator</returns>
        private static ClientConstants.Operators
            GetAgentPolicyIdCompareOp_(Caltavex.Common.Device.ComparisonOperator compOp)
        {
            return (ClientConstants.Operators)compOp;
        }

        /// <summary>
        /// Gets index of rule in category
        /// </summary>
        /// <param name="formatter">formatter as in PolicyFormatter</param>
        /// <param name="configIndex">index of the security config</param>
        /// <param name="portIndex">index of the port</param>
        /// <param name="name">name of the rule</param>
        /// <returns>index of the rule if exists, else -1</returns>
        private static int GetSecurityRuleByName_(PolicyFormatterLib.IPolicyFormatter formatter,
            int configIndex, int portIndex, string name)
        {
            // A linear scan comparing each rule's parameter 0 with the name; it returns the first
            // match, or -1 when none matches.
            int rulesCount = formatter.GetSecurityRulesCount(configIndex, portIndex);
            for (int rule = 0; rule < rulesCount; ++rule)
            {
                int parameterCount, ruleAction;
                string parameter1;
                formatter.GetSecurityRuleParam(configIndex, portIndex, rule, 0, out parameterCount, out ruleAction, out parameter1);
                if (parameter1 == name)
                {
                    return rule;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds rule of category to port
        /// </summary>
        /// <param name="policyFormatterInfo">policy formatter info object used to access PolicyFormatter</param>
        /// <param name="securityConfigIndex">index of the security config</param>
        /// <param name="agentPortIndex">index of the port</param>
        /// <param name="categoryName">Name of the rule category</param>
        /// <param name="agentSecurityAction">security action of rule</param>
        private static void AddCategorySecurityRuleToAgentPolicy_(
            PolicyFormatterInfo policyFormatterInfo, int securityConfigIndex, int agentPortIndex, string categoryName,
            ClientConstants.SecurityActions agentSecurityAction)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;
            int securityRuleIndex = GetSecurityRuleByName_(formatter, securityConfigIndex, agentPortIndex, categoryName);
            // A missing rule is created as a Category rule with the name as its parameter; an
            // existing rule only has its action replaced, so repeated calls for one name never add
            // a second rule.
            if (securityRuleIndex < 0)
            {
                formatter.AddSecurityRule(securityConfigIndex, agentPortIndex,
                    (int)ClientConstants.PortRules.Category, (int)agentSecurityAction,
                    out securityRuleIndex);
                formatter.AddSecurityRuleParam(securityConfigIndex, agentPortIndex, securityRuleIndex,
                    ClientConstants.SecurityRuleConsts.CATEGORY_NAME_PARAM_INDEX,
                    (int)ClientConstants.Types.SecurityRuleParamType.String, categoryName);
            }
            else
            {
                formatter.SetSecurityRuleAction(securityConfigIndex, agentPortIndex, securityRuleIndex,
                    (int)agentSecurityAction);
            }
        }

        /// <summary>
        /// Adds rule of category to port
        /// </summary>
        /// <param name="policyFormatterInfo">policy formatter info object used to access PolicyFormatter</param>
        /// <param name="securityConfigIndex">index of the security config</param>
        /// <param name="portIndex">index of the port</param>
        /// <param name="categoryIndex">index of the rule category</param>
        /// <param name="agentSecurityAction">security action of rule</param>
        private static void AddCategorySecurityRuleToAgentPolicy_(
            PolicyFormatterInfo policyFormatterInfo, int securityConfigIndex, int portIndex,
            int categoryIndex, ClientConstants.SecurityActions agentSecurityAction)
        {
            string categoryName;
            // Resolves the category name from its index and delegates, so rules are always keyed
            // by category name.
            policyFormatterInfo.Formatter.GetSecurityCategoryName
                (securityConfigIndex, portIndex, categoryIndex, out categoryName);
            AddCategorySecurityRuleToAgentPolicy_(policyFormatterInfo, securityConfigIndex,
                portIndex, categoryName, agentSecurityAction);
        }

        /// <summary>
        /// Sets storage raw ports to be restricted
        /// </summary>
        /// <param name="policyFormatterInfo">policy formatter info object used to access PolicyFormatter</param>
        private static void SetAgentPolicyStoragePortsToRestrict_(
            PolicyFormatterInfo policyFormatterInfo)
        {
            int securityConfigIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;

            // The internal storage port and both cloud storage ports are excluded because
            // ConfigureInternalStoragePort_ and TranslateCloudStoragePorts_ set them.
            List<int> storagePortsConfiguredSeparately = new List<int>();
            storagePortsConfiguredSeparately.Add(policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.INTERNAL_STORAGE));
            storagePortsConfiguredSeparately.Add(policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.CloudStorageExecutables));
            storagePortsConfiguredSeparately.Add(policyFormatterInfo.GetSecurityPortPolicyIndex(RawPorts.CloudStorageRepositories));

            for (int i = 0; i < formatter.GetSecurityPortDefinitionsCount(securityConfigIndex); ++i)
            {
                // File control ports are also skipped, so only Sidney ports that are neither
                // excluded nor file control ports become Restrict.
                if (!storagePortsConfiguredSeparately.Contains(i) &&
                    (int)FileControlConsts.PortTypes.FILE_CONTROL_PORT != formatter.IsFileControlPort(securityConfigIndex, i))
                {
                    formatter.SetSecurityOfPort(securityConfigIndex, i, (int)ClientConstants.SecurityActions.Restrict);
                }
            }
        }

        /// <summary>
        /// Sets storage builtin non-unknwon device group in agent policy
        /// </summary>
        /// <param name="policy">DLP policy</param>
        /// <param name="policyFormatterInfo">policy formatter info object used to access PolicyFormatter</param>
        /// <param name="builtinGroup">builtin non-unknown relevant group</param>
        /// <param name="agentPort">relevant port</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void SetAgentPolicyBuiltinStorageGroupConfig_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            BuiltinStorageDeviceGroups builtinGroup, RawPorts agentPort,
            SettingsPolicyBody settingsPolicy)
        {
            // Encrypt is resolved through DOKEncryptionType for every builtin storage group that
            // carries it, not only removable devices.
            SecurityActions securityAction =
                policy.GetSecurityOfBuiltinStorageDeviceGroup(builtinGroup);
            ClientConstants.SecurityActions agentSecurityAction;
            if (securityAction == SecurityActions.Encrypt)
            {
                EnumPropertyValue enumPropertyValue = (EnumPropertyValue)policy.GetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.DOKEncryptionType);
                SecurityPolicyFormatter.EncryptionTypes encryptionType =
                    (SecurityPolicyFormatter.EncryptionTypes)enumPropertyValue.Value;
                agentSecurityAction = GetAgentPolicySecurityActionEncrypt_(encryptionType);
            }
            else
            {
                agentSecurityAction = GetAgentPolicySecurityAction_(securityAction, true, false);
            }
            SetAgentPolicyBuiltinStorageGroupConfig_(policy, policyFormatterInfo, builtinGroup, agentSecurityAction, agentPort, settingsPolicy);
        }

        /// <summary>
        /// Sets storage builtin non-unknwon device group in agent policy
        /// </summary>
        /// <param name="policy">DLP policy</param>
        /// <param name="policyFormatterInfo">policy formatter info object used to access PolicyFormatter</param>
        /// <param name="builtinGroup">builtin non-unknown relevant group</param>
        /// <param name="securityAction">binutin group Agent security action</param>
        /// <param name="agentPort">relevant port</param>
        /// <param name="settingsPolicy">settings policy</param>
        private static void SetAgentPolicyBuiltinStorageGroupConfig_(
            SecurityPolicyFormatter policy,
            PolicyFormatterInfo policyFormatterInfo,
            BuiltinStorageDeviceGroups builtinGroup, ClientConstants.SecurityActions securityAction,
            RawPorts agentPort, SettingsPolicyBody settingsPolicy)
        {
            // The group's activity logging goes onto the port's Unknown category, with the
            // disconnect action mirroring it when disconnect logging is on.
            bool logDisconnectEvents = GetLogDisconnectEventsLoggingPropertyValue_(settingsPolicy);
            ClientEventConstants.EventActions loggingAction =
                GetAgentPolicyLoggingAction_(
                policy.GetLoggingOfStorageDevicesActivity(builtinGroup));
            SetAgentPolicyStoragePortConfig_(policyFormatterInfo,
                agentPort, securityAction, loggingAction, logDisconnectEvents);
        }

        /// <summary>
        /// Sets Sidney port configuration
        /// </summary>
        /// <param name="policyFormatterInfo">policy formatter info object used to access PolicyFormatter</param>
        /// <param name="agentPort">relevant port</param>
        /// <param name="securityAction">security action</param>
        /// <param name="loggingAction">logging action</param>
        /// <param name="logDisconnected"> log disconnect</param>
        private static void SetAgentPolicyStoragePortConfig_(
            PolicyFormatterInfo policyFormatterInfo,
            RawPorts agentPort,
            ClientConstants.SecurityActions securityAction,
            ClientEventConstants.EventActions loggingAction,
            bool logDisconnected)
        {
            PolicyFormatterLib.IPolicyFormatter formatter = policyFormatterInfo.Formatter;

            int securityConfigIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            int portPolicyIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(agentPort);
            // The rule and logging go onto the Unknown builtin category of the port in the Sidney
            // config.
            int categoryIndex = policyFormatterInfo.GetSecurityBuiltinCategoryIndex(
                agentPort, RawBuiltinDeviceGroups.Unknown);
            AddCategorySecurityRuleToAgentPolicy_(
                policyFormatterInfo, securityConfigIndex,
                portPolicyIndex, categoryIndex, securityAction);
            formatter.SetLoggingOfCategory(securityConfigIndex,
                portPolicyIndex, categoryIndex, (int)loggingAction,
                logDisconnected ? (int)loggingAction :
                (int)ClientEventConstants.EventActions.Ignore);
        }

        /// <summary>
        /// Downgrades port control from the 3.3 structure to the 3.2 structure
        /// </summary>
        /// <param name="dlpPolicy">The dlp policy to downgrade from</param>
        /// <param name="agentPolicyFormatter">The policy formatter</param>
        /// <param name="settingsPolicy">setting policy</param>
        /// <param name="handler">File ports manager</param>
        private static void DowngradeWithFormatter_(DlpPolicy dlpPolicy,
            PolicyFormatterLib.IPolicyFormatter agentPolicyFormatter,
            SettingsPolicyBody settingsPolicy,
            FilePortsManager handler)
        {
            // Builds a fresh PolicyFormatterInfo over the same formatter and extracts the policy
            // body again; the generic file ports are added first, then the built-in and custom
            // file ports are removed.
            PolicyFormatterInfo policyFormatterInfo = new PolicyFormatterInfo(agentPolicyFormatter);
            SecurityPolicyFormatter uiPolicyFormatter = PublishSinkUtils.GetPolicyBody(dlpPolicy);
            AddGeneralFilePorts_(policyFormatterInfo, uiPolicyFormatter, settingsPolicy, handler);
            RemoveFilePorts_(policyFormatterInfo, uiPolicyFormatter);
        }

        /// <summary>
        /// Adds all the new "Universal ports"
        /// </summary>
        /// <param name="policyFormatterInfo">The policy formatter info</param>
        /// <param name="uiPolicyFormatter">The UI policy formatter</param>
        /// <param name="settingsPolicy">setting policy</param>
        /// <param name="handler">PortHandler</param>
        private static void AddGeneralFilePorts_(PolicyFormatterInfo policyFormatterInfo,
            SecurityPolicyFormatter uiPolicyFormatter, SettingsPolicyBody settingsPolicy, FilePortsManager handler)
        {
            // One generic port is created for each FileStoragePorts value.
            foreach (FileStoragePorts port in Enum.GetValues(typeof(FileStoragePorts)))
            {
                AddGeneralFilePort_(port, policyFormatterInfo, uiPolicyFormatter, settingsPolicy, handler);
            }
        }

        /// <summary>
        /// Add file type control of a universal port
        /// </summary>
        /// <param name="port">The port to add</param>
        /// <param name="policyFormatterInfo">The policy formatter info</param>
        /// <param name="uiPolicyFormatter">The UI policy formatter</param>
        /// <param name="settingsPolicy">setting policy</param>
        /// <param name="handler">PortHandler</param>
        private static void AddGeneralFilePort_(FileStoragePorts port, PolicyFormatterInfo policyFormatterInfo,
            SecurityPolicyFormatter uiPolicyFormatter, SettingsPolicyBody settingsPolicy, FilePortsManager handler)
        {
            int securityConfigIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            int fileTypeControlReadPort;
            int fileTypeControlWritePort;
            // Creates a read and write file control pair named after the enum value in the CUSTOM
            // group.
            policyFormatterInfo.Formatter.AddFileControlPorts(securityConfigIndex,
                (int)FileControlConsts.GroupId.CUSTOM, port.ToString(), out fileTypeControlReadPort, out fileTypeControlWritePort);

            // Only the FTC port gets file type rules, with both action sets forced to Read and
            // Write so both of its ports are active.
            if (FileStoragePorts.FTC == port)
            {
                TranslateSecurityFileTypeControlForSpecificPort_(uiPolicyFormatter, policyFormatterInfo, securityConfigIndex,
               fileTypeControlReadPort, false, FileTypeControlActions.Read | FileTypeControlActions.Write,
               FileTypeControlActions.Read | FileTypeControlActions.Write, settingsPolicy);
                TranslateSecurityFileTypeControlForSpecificPort_(uiPolicyFormatter, policyFormatterInfo, securityConfigIndex,
                    fileTypeControlWritePort, true, FileTypeControlActions.Read | FileTypeControlActions.Write,
                    FileTypeControlActions.Read | FileTypeControlActions.Write, settingsPolicy);
            }

            // Raw device ports and whitelist entries from the manager are attached for both
            // directions, where 1 means read and 0 means write.
            AddRawDevicesForPort_(port, 1, policyFormatterInfo, securityConfigIndex, handler);
            AddRawDevicesForPort_(port, 0, policyFormatterInfo, securityConfigIndex, handler);

            AddWLDevicesForPort_(port, 1, policyFormatterInfo, securityConfigIndex, handler);
            AddWLDevicesForPort_(port, 0, policyFormatterInfo, securityConfigIndex, handler);

            if (FileStoragePorts.FTC == port)
            {
                // The FTC read and write ports are set to Restrict again after their devices have
                // been attached.
                policyFormatterInfo.Formatter.SetSecurityOfPort(securityConfigIndex, fileTypeControlReadPort, (int)ClientConstants.SecurityActions.Restrict);
                policyFormatterInfo.Formatter.SetSecurityOfPort(securityConfigIndex, fileTypeControlWritePort, (int)ClientConstants.SecurityActions.Restrict);
            }
        }

        /// <summary> Add raw devices for a universal port</summary>
        private static void AddRawDevicesForPort_(FileStoragePorts port, int isRead,
            PolicyFormatterInfo policyFormatterInfo, int securityConfigIndex, FilePortsManager handler)
        {
            // Each raw port the manager returns for this generic port and direction is attached to
            // the generic port's file control id.
            IList<RawPorts> rawDevices = handler.GetRawPortsForGenericPort(port, (1 == isRead));
            foreach (RawPorts device in rawDevices)
            {
                int switchToSpecificPort = policyFormatterInfo.GetSecurityPortPolicyIndex(device);
                int productSpecificPort = policyFormatterInfo.Formatter.GetFileControlPortId(securityConfigIndex,
                        (int)FileControlConsts.GroupId.CUSTOM, isRead, port.ToString());
                policyFormatterInfo.Formatter.AddDeviceToPort(securityConfigIndex,
                    productSpecificPort, switchToSpecificPort, isRead);
            }
        }

        /// <summary> Add white-list devices for a universal port</summary>
        private static void AddWLDevicesForPort_(FileStoragePorts port, int isRead,
            PolicyFormatterInfo policyFormatterInfo, int securityConfigIndex, FilePortsManager handler)
        {
            // Each whitelist string the manager returns is attached as a custom device to the
            // generic port's file control id for that direction.
            IList<string> whiteList = handler.GetPortWhitelistsForGenericPort(port, (1 == isRead));
            foreach (string device in whiteList)
            {
                int productSpecificPort = policyFormatterInfo.Formatter.GetFileControlPortId(securityConfigIndex,
                        (int)FileControlConsts.GroupId.CUSTOM, isRead, port.ToString());
                policyFormatterInfo.Formatter.AddCustomDeviceToPort(securityConfigIndex,
                    productSpecificPort, device, isRead);
            }
        }

        /// <summary> Remove all file type control ports </summary>
        private static void RemoveFilePorts_(PolicyFormatterInfo policyFormatterInfo, SecurityPolicyFormatter uiPolicyFormatter)
        {
            // Removes the built-in file ports of external drives, disk on keys and CD/DVD, then
            // each non-media custom group's pair, then the default devices on the generic ports.
            int securityConfigIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            RawPorts[] portsToRemove =
                {
                    RawPorts.EXTERNAL_HARD_DRIVES,
                    RawPorts.DISK_ON_KEYS,
                    RawPorts.DVD_CDROM_DRIVES_PORT
                };
            foreach (RawPorts port in portsToRemove)
            {
                RemoveRawFilePort_(port, policyFormatterInfo);
            }

            string[] customCategories = uiPolicyFormatter.GetCustomStorageDeviceGroupNames();
            foreach (string categoryName in customCategories)
            {
                if (CustomGroup.GroupTypes.Media == uiPolicyFormatter.GetCustomStorageDeviceGroup(categoryName).Type)
                {
                    continue;
                }
                policyFormatterInfo.Formatter.RemoveFileControlPorts(securityConfigIndex,
                    (int)FileControlConsts.GroupId.CUSTOM, categoryName);
            }

            // Remove all the device from the general port that pointed at raw product-specific ports
            RemoveDefaultDevicesFromGeneralPorts_(policyFormatterInfo);
        }

        /// <summary> Remove all devices from the universal ports</summary>
        private static void RemoveDefaultDevicesFromGeneralPorts_(PolicyFormatterInfo policyFormatterInfo)
        {
            foreach (FileStoragePorts port in Enum.GetValues(typeof(FileStoragePorts)))
            {
                RemoveDefaultDeviceFormPort_(port, policyFormatterInfo);
            }
        }

        /// <summary> Remove a single device from a universal port</summary>
        private static void RemoveDefaultDeviceFormPort_(FileStoragePorts port, PolicyFormatterInfo policyFormatterInfo)
        {
            int securityConfigIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            RemoveDefaultDeviceFromPort_(port, policyFormatterInfo, securityConfigIndex, 1);
            RemoveDefaultDeviceFromPort_(port, policyFormatterInfo, securityConfigIndex, 0);
        }

        /// <summary> Remove a single device from a universal port</summary>
        private static void RemoveDefaultDeviceFromPort_(FileStoragePorts port, PolicyFormatterInfo policyFormatterInfo, int securityConfigIndex, int isRead)
        {
            // Removes the device named after the generic port itself from that port's file control
            // id in the given direction.
            int switchToSpecificPort = policyFormatterInfo.Formatter.GetFileControlPortId(securityConfigIndex,
                (int)FileControlConsts.GroupId.CUSTOM, isRead, port.ToString());
            policyFormatterInfo.Formatter.RemoveDeviceFromPort(securityConfigIndex,
                switchToSpecificPort, port.ToString());
        }

        /// <summary>
        /// Given a robust raw port, this method removes it from the file type control.
        /// </summary>
        /// <param name="port">The raw port to remove</param>
        /// <param name="policyFormatterInfo">The policy formatter info</param>
        private static void RemoveRawFilePort_(RawPorts port, PolicyFormatterInfo policyFormatterInfo)
        {
            string portName;
            int securityConfigIndex = policyFormatterInfo.SidneySecurityConfigIndex;
            // Finds the raw port's definition name and removes the BUILTIN file control pair
            // registered under it.
            int portPolicyIndex = policyFormatterInfo.GetSecurityPortPolicyIndex(port);
            policyFormatterInfo.Formatter.GetSecurityPortName(securityConfigIndex, portPolicyIndex, out portName);
            policyFormatterInfo.Formatter.RemoveFileControlPorts(securityConfigIndex,
                (int)FileControlConsts.GroupId.BUILTIN, portName);
        }

        /// <summary>
        /// Downgrades from 3.4.5 to 3.4.4 policy
        /// </summary>
        /// <param name="agentPolicy">agent to downgrade</param>
        /// <returns>Downgraded policy</returns>
        private static string DowngradeFrom3_4_5To3_4_4_(string agentPolicy)
        {
            // Parses the text, rewrites one attribute on the first storageConfiguration
            // descendant, and serializes from the root again.
            XmlDocument agentPolicyXml = XmlUtils.LoadXml(agentPolicy, true);
            XmlNode agentPolicyRoot = agentPolicyXml.DocumentElement;

            // Values 0 and 2 are mapped to false, all other values are mapped to true
            XmlElement storageConfigurationElement =
               (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::storageConfiguration", true);
            int value = Convert.ToInt32(XmlUtils.GetAttributeValue(storageConfigurationElement, AgentPolicyXmlConsts.BLOCK_UNENCRYPTED_DEVICES, true));
            string newValue = ((0 == value) || (2 == value)) ? AgentPolicyXmlConsts.FALSE_LITERAL : AgentPolicyXmlConsts.TRUE_LITERAL;
            XmlUtils.SetAttributeValue(storageConfigurationElement, AgentPolicyXmlConsts.BLOCK_UNENCRYPTED_DEVICES, newValue, true);

            return XmlUtils.ToString(agentPolicyRoot, true);
        }

        /// <summary>
        /// Downgrades from 3.4.9SP2HF5 to 3.4.9
        /// </summary>
        /// <param name="agentPolicy"></param>
        private static string DowngradeFrom3_4_9SP2HF5To3_4_9_(string agentPolicy)
        {
            XmlDocument agentPolicyXml = XmlUtils.LoadXml(agentPolicy, true);
            XmlElement agentPolicyRoot = agentPolicyXml.DocumentElement;

            // uatpConfiguration must be a direct child of the root; if it is absent, ParentNode is
            // dereferenced on null and this step throws.
            XmlNode uatpConfig = agentPolicyRoot.SelectSingleNode("uatpConfiguration");
            uatpConfig.ParentNode.RemoveChild(uatpConfig);

            //Bl whitelist is now on for all ports
            XmlNode storageConfig = agentPolicyRoot.SelectSingleNode("securityConfiguration[@targetDriverId='5']");
            XmlNode usbPort = storageConfig.SelectSingleNode("portDefinitions/portDefinition[@name='Universal Serial Bus']");
            string portFlags = usbPort.Attributes["portFlags"].Value;
            int portFlagValue;
            // A non-numeric portFlags value is left unchanged.
            bool parsed = int.TryParse(portFlags, out portFlagValue);
            if (parsed == true)
            {
                usbPort.Attributes["portFlags"].Value = (portFlagValue & ~65536).ToString(); //Remove BL whitelist flag
            }

            //mobile handling is now on the same port as Erik
            string[] portNames = new string[] { "Universal Serial Bus", "PCMCIA adapters", "IEEE 1394 Bus host controllers" };
            // For the USB, PCMCIA and IEEE 1394 port policies, device ids of class 96 in
            // categories of type 1 become class 0, and any value is cut at its first bar, undoing
            // ConcatIdAndInstances. For example, ABC||3 becomes ABC.
            foreach (string portName in portNames)
            {
                XmlNode portPolicy = storageConfig.SelectSingleNode("portPolicies/portPolicy[@name='" + portName + "']");
                XmlNodeList classGroups = portPolicy.SelectNodes("deviceCategories/deviceCategory[@type='1']");
                foreach (XmlNode classGroup in classGroups)
                {
                    XmlNodeList deviceIds = classGroup.SelectNodes("deviceId[@class='96']");
                    foreach (XmlNode deviceId in deviceIds)
                    {
                        deviceId.Attributes["class"].Value = "0";
                        string deviceString = deviceId.Attributes["value"].Value;
                        if (deviceString.Contains("|"))
                        {
                            deviceId.Attributes["value"].Value = deviceString.Substring(0, deviceString.IndexOf('|'));
                        }
                    }
                }
            }

            // This returns the edited XML, serialized from the parsed copy.
            return XmlUtils.ToString(agentPolicyRoot, true);
        }

        /// <summary>
        /// Downgrades from 3.4.9 to 3.4.8
        /// </summary>
        /// <param name="agentPolicy"></param>
        private static string DowngradeFrom3_4_9To3_4_8_(string agentPolicy)
        {
            // Returns its input unchanged; it only holds a place in the chain between 3.4.9 and
            // 3.4.8.
            return agentPolicy;
        }

        /// <summary>
        /// Downgrades from 3.4.8 to 3.4.7
        /// </summary>
        /// <param name="agentPolicy"></param>
        private static string DowngradeFrom3_4_8To3_4_7_(string agentPolicy)
        {
            XmlDocument agentPolicyXml = XmlUtils.LoadXml(agentPolicy, true);
            XmlElement agentPolicyRoot = agentPolicyXml.DocumentElement;

            // The five named port definitions and policies of the targetDriverId 6 config must all
            // exist, since RemoveChild throws when SelectSingleNode finds nothing.
            XmlElement diegoConfig =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "//securityConfiguration[@targetDriverId='6']", true);

            // Remove cloud storage ports
            string[] storagePortsToRemove =
            {
                "Cloud Storage Executables", "Cloud Storage Repositories", "Redirected Storage",
                "Redirected Storage - File Read", "Redirected Storage - File Write"
            };
            var definitions = diegoConfig.SelectSingleNode("portDefinitions");
            var policies = diegoConfig.SelectSingleNode("portPolicies");
            foreach (var portToRemove in storagePortsToRemove)
            {
                definitions.RemoveChild(definitions.SelectSingleNode(string.Format("portDefinition[@name='{0}']", portToRemove)));
                policies.RemoveChild(policies.SelectSingleNode(string.Format("portPolicy[@name='{0}']", portToRemove)));
            }

            // Remove passport procuct id from PGP Encrypted device category
            var categories = diegoConfig.SelectNodes(".//portPolicy/deviceCategories/deviceCategory[@name='PGP Encrypted']");
            // Each category with that name must contain a deviceId with value 141, which is
            // removed; a category without one makes RemoveChild throw.
            foreach (XmlNode category in categories)
            {
                category.RemoveChild(category.SelectSingleNode("deviceId[@value='141']"));
            }

            return XmlUtils.ToString(agentPolicyRoot, true);
        }

        /// <summary>
        /// Downgrades from 3.4.6 to 3.4.5
        /// </summary>
        /// <param name="agentPolicy"></param>
        private static string DowngradeFrom3_4_6To3_4_5_(string agentPolicy)
        {
            XmlDocument agentPolicyXml = XmlUtils.LoadXml(agentPolicy, true);
            XmlElement agentPolicyRoot = agentPolicyXml.DocumentElement;
            // Removes the Internal Wired Devices port from the targetDriverId 8 config and sets
            // the Wireless Networking definition's flags to 0, discarding every bit it had.
            XmlElement diegoConfig =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "//securityConfiguration[@targetDriverId='8']", true);
            XmlNode portDefinitions = diegoConfig.SelectSingleNode("portDefinitions");
            portDefinitions.RemoveChild(portDefinitions.SelectSingleNode("portDefinition[@name='Internal Wired Devices']"));
            XmlNode portPolicies = diegoConfig.SelectSingleNode("portPolicies");
            portPolicies.RemoveChild(portPolicies.SelectSingleNode("portPolicy[@name='Internal Wired Devices']"));
            XmlNode definition = portDefinitions.SelectSingleNode("portDefinition[@name='Wireless Networking']");
            definition.Attributes["portFlags"].Value = "0";

            return XmlUtils.ToString(agentPolicyRoot, true);
        }

        /// <summary>
        /// Downgrades from 3.4.4 to 3.3.5
        /// </summary>
        /// <param name="agentPolicy"></param>
        private static string DowngradeFrom3_4_4To3_3_5_(string agentPolicy)
        {
            XmlDocument agentPolicyXml = XmlUtils.LoadXml(agentPolicy, true);
            XmlElement agentPolicyRoot = agentPolicyXml.DocumentElement;
            // Remove WPD configuration
            XmlElement wpdConfigElement =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::WPDConfiguration", false);
            // The WPD element is optional; when found it is removed from the root.
            if (null != wpdConfigElement)
            {
                agentPolicyRoot.RemoveChild(wpdConfigElement);
            }
            
            //Add explorer.exe to "Application Control Process Whitelist" list.
            XmlElement addExplorerConfigElement =
                (XmlElement)(XmlUtils.GetNode(agentPolicyRoot, "//portPolicy[@name='Application Control Process Whitelist']/deviceCategories/deviceCategory[@type='0']", false));
            // When the process whitelist's type 0 category exists, an EXPLORER.EXE device id with
            // fixed operator, class and type is appended; running this step twice appends it
            // twice.
            if (null != addExplorerConfigElement)
            {
                XmlElement idExplorerElement = agentPolicyXml.CreateElement("deviceId");
                idExplorerElement.SetAttribute("operator", "1");
                idExplorerElement.SetAttribute("class", "37");
                idExplorerElement.SetAttribute("type", "5");
                idExplorerElement.SetAttribute("value", "EXPLORER.EXE");
                addExplorerConfigElement.AppendChild(idExplorerElement);
            }

            return XmlUtils.ToString(agentPolicyRoot, true);
        }

        /// <summary>
        /// Downgrades from 3.3.5 to 3.3H
        /// </summary>
        /// <param name="agentPolicy"></param>
        /// <param name="config"></param>
        /// <param name="settingsPolicy"></param>
        private static string DowngradeFrom3_3_5To3_3H_(string agentPolicy,
            IConfiguration config, SettingsPolicyBody settingsPolicy)
        {
            XmlDocument agentPolicyXml = XmlUtils.LoadXml(agentPolicy, true);
            XmlElement agentPolicyRoot = agentPolicyXml.DocumentElement;
            // Remove Authentication WS settings
            XmlElement authenticationWsXmlElement =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::authenticationWSSettings", false);
            // The authentication service settings are removed when present.
            if (null != authenticationWsXmlElement)
            {
                agentPolicyRoot.RemoveChild(authenticationWsXmlElement);
            }
            // Set OTP URL
            XmlElement securitySettings = (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::securitySettings", true);
            XmlElement otpUrlSettings = XmlUtils.GetFirstMatchingChildXmlElement(
                securitySettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                ((int)ClientConstants.SecurityConfigurationProperties.OTP_WEB_SERVICE_INIT_OTP_URL).ToString(), true);
            // The OTP init URL, machine and user policy URLs, and log and alert submit URLs are
            // copied from settings into their properties as raw inner XML, replacing the
            // translated values.
            otpUrlSettings.InnerXml = Convert.ToString(
                settingsPolicy[SettingsPolicyProperties.Password.OTPWebServiceInitOTPURL.ToString()]);
            // Set Policy Web Service URLs
            XmlElement policyServerSettings =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::policyServerSettings", true);
            XmlElement policyUrlSettings = XmlUtils.GetFirstMatchingChildXmlElement(
                policyServerSettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                ((int)ClientConstants.PolicyServerProperties.SIDNEY_POLICY_SERVER_WEB_SERVICE_GET_MACHINE_POLICY_URL).ToString(), true);
            policyUrlSettings.InnerXml = Convert.ToString(
                settingsPolicy[SettingsPolicyProperties.Policy.PolicyWebServiceGetMachinePolicyURL.ToString()]);
            XmlElement userPolicyUrlSettings = XmlUtils.GetFirstMatchingChildXmlElement(
                policyServerSettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                ((int)ClientConstants.PolicyServerProperties.SIDNEY_POLICY_SERVER_WEB_SERVICE_GET_USER_POLICY_URL).ToString(), true);
            userPolicyUrlSettings.InnerXml = Convert.ToString(
                settingsPolicy[SettingsPolicyProperties.Policy.PolicyWebServiceGetUserPolicyURL.ToString()]);

            // Set Log Web Service URLs
            XmlElement logSettings =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::loggingConfiguration/logSettings", true);
            XmlElement logSubmitItem =
                XmlUtils.GetFirstMatchingChildXmlElement(
                    logSettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                    ((int)ClientConstants.LoggingConfigurationProperties.LogSubmitURL).ToString(), true);
            logSubmitItem.InnerXml =
                Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.WebServiceSubmitLogsURL.ToString()]);
            XmlElement alertSubmitItem =
                XmlUtils.GetFirstMatchingChildXmlElement(
                    logSettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                    ((int)ClientConstants.LoggingConfigurationProperties.AlertSubmitURL).ToString(), true);
            alertSubmitItem.InnerXml =
                Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.WebServiceSubmitAlertsURL.ToString()]);

            // Remove Secret web service 
            XmlElement secretSettings =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::secretWSSettings", true);
            // The secret web service section is required here and removed from the root.
            agentPolicyRoot.RemoveChild(secretSettings);

            XmlElement storageConfiguration =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::storageConfiguration", true);
            string hdEncryptionMode =
                XmlUtils.GetAttributeValue(storageConfiguration, AgentPolicyXmlConsts.HARD_DISK_ENCRYPTION_MODE_ATTR, true);
            // Uninstall mode becomes NoPropogation; other modes stay as they are.
            if (hdEncryptionMode == ((int)ClientConstants.StorageHDEncryptionModes.Uninstall).ToString())
            {
                XmlUtils.SetAttributeValue(storageConfiguration, AgentPolicyXmlConsts.HARD_DISK_ENCRYPTION_MODE_ATTR,
                    ((int)ClientConstants.StorageHDEncryptionModes.NoPropogation).ToString(), true);
            }
            if (storageConfiguration.HasAttribute(AgentPolicyXmlConsts.HIDE_ENCRYPTION_FEASIBILITY))
            {
                storageConfiguration.RemoveAttribute(AgentPolicyXmlConsts.HIDE_ENCRYPTION_FEASIBILITY);
            }
            if (storageConfiguration.HasAttribute(AgentPolicyXmlConsts.READ_ONLY_OUTSIDE_ORGANIZATION))
            {
                storageConfiguration.RemoveAttribute(AgentPolicyXmlConsts.READ_ONLY_OUTSIDE_ORGANIZATION);
            }

            XmlElement hdEncryptionConfiguration =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::hdEncryptionConfiguration", true);
            string encryptPageFile = XmlUtils.GetAttributeValue(hdEncryptionConfiguration, AgentPolicyXmlConsts.ENCRYPT_PAGE_FILE_ATTR, true);
            // The page file flag is copied to the delete-page-file attribute before the encrypt
            // attribute and the reboot message attributes are removed; SSO is then set to true.
            XmlUtils.SetAttributeValue(hdEncryptionConfiguration, AgentPolicyXmlConsts.DELETE_PAGE_FILE_ATTR, encryptPageFile, false);
            if (hdEncryptionConfiguration.HasAttribute(AgentPolicyXmlConsts.ENCRYPT_PAGE_FILE_ATTR))
            {
                hdEncryptionConfiguration.RemoveAttribute(AgentPolicyXmlConsts.ENCRYPT_PAGE_FILE_ATTR);
            }
            if (hdEncryptionConfiguration.HasAttribute(AgentPolicyXmlConsts.ENCRYPT_PASSWORD_STORE_ATTR))
            {
                hdEncryptionConfiguration.RemoveAttribute(AgentPolicyXmlConsts.ENCRYPT_PASSWORD_STORE_ATTR);
            }
            if (hdEncryptionConfiguration.HasAttribute(AgentPolicyXmlConsts.REBOOT_MSG_REQUIRED_ATTR))
            {
                hdEncryptionConfiguration.RemoveAttribute(AgentPolicyXmlConsts.REBOOT_MSG_REQUIRED_ATTR);
            }
            if (hdEncryptionConfiguration.HasAttribute(AgentPolicyXmlConsts.REBOOT_MSG_TOP_MOST_ATTR))
            {
                hdEncryptionConfiguration.RemoveAttribute(AgentPolicyXmlConsts.REBOOT_MSG_TOP_MOST_ATTR);
            }
            if (hdEncryptionConfiguration.HasAttribute(AgentPolicyXmlConsts.REBOOT_MSG_DRAGABLE_ATTR))
            {
                hdEncryptionConfiguration.RemoveAttribute(AgentPolicyXmlConsts.REBOOT_MSG_DRAGABLE_ATTR);
            }
            if (hdEncryptionConfiguration.HasAttribute(AgentPolicyXmlConsts.REBOOT_MSG_CLOSABLE_ATTR))
            {
                hdEncryptionConfiguration.RemoveAttribute(AgentPolicyXmlConsts.REBOOT_MSG_CLOSABLE_ATTR);
            }
            if (hdEncryptionConfiguration.HasAttribute(AgentPolicyXmlConsts.REBOOT_MSG_MINIMIZABLE_ATTR))
            {
                hdEncryptionConfiguration.RemoveAttribute(AgentPolicyXmlConsts.REBOOT_MSG_MINIMIZABLE_ATTR);
            }
            XmlUtils.SetAttributeValue(hdEncryptionConfiguration, AgentPolicyXmlConsts.SSO_ALLOWED_ATTR, AgentPolicyXmlConsts.TRUE_LITERAL, true);

            XmlDocument baseAgentPolicyXml =
                XmlUtils.LoadXml((string)config[TranslationSink.ConfigItems.BaseAgentPolicyBodyString], true);
            XmlNode agentEncryptionPolicy =
                XmlUtils.GetNode(baseAgentPolicyXml.DocumentElement, "descendant::portPolicy[@name=\"Encryption\"]", true);
            XmlNode originalEncryptionPolicy =
                XmlUtils.GetNode(agentPolicyRoot, "descendant::portPolicy[@name=\"Encryption\"]", true);
            // The translated Encryption port policy is replaced by the base template's one;
            // ImportNode with deep true copies it into this document so ReplaceChild can accept
            // it.
            agentEncryptionPolicy = agentPolicyXml.ImportNode(agentEncryptionPolicy, true);
            originalEncryptionPolicy.ParentNode.ReplaceChild(agentEncryptionPolicy, originalEncryptionPolicy);

            if (storageConfiguration.HasAttribute(AgentPolicyXmlConsts.FORCE_PASSWORD_IN_ORGANIZATION))
            {
                storageConfiguration.RemoveAttribute(AgentPolicyXmlConsts.FORCE_PASSWORD_IN_ORGANIZATION);
            }

            //Removes UP whitelist attribute.
            XmlElement diegoRoot =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "securityConfiguration[@targetDriverId = \"6\"]", true);
            XmlElement diegoPorts = XmlUtils.GetChildElement(diegoRoot, "portDefinitions", false);
            // Both application control whitelist ports are removed from the targetDriverId 6
            // definitions and policies; all four nodes must exist.
            diegoPorts.RemoveChild(XmlUtils.GetNode(diegoRoot,
                "descendant::portDefinition[@name=\"Application Control File Type Whitelist\"]", true));
            diegoPorts.RemoveChild(XmlUtils.GetNode(diegoRoot,
                "descendant::portDefinition[@name=\"Application Control Process Whitelist\"]", true));

            XmlElement diegoPolicies = XmlUtils.GetChildElement(diegoRoot, "portPolicies", false);
            diegoPolicies.RemoveChild(XmlUtils.GetNode(diegoRoot,
                "descendant::portPolicy[@name=\"Application Control File Type Whitelist\"]", true));
            diegoPolicies.RemoveChild(XmlUtils.GetNode(diegoRoot,
                "descendant::portPolicy[@name=\"Application Control Process Whitelist\"]", true));

            return XmlUtils.ToString(agentPolicyRoot, true);
        }

        /// <summary>
        /// Downgrades from 3.3H to 3.3
        /// </summary>
        /// <param name="agentPolicy"></param>
        private static string Downgrade3_3HTo3_3_(string agentPolicy)
        {
            XmlDocument agentPolicyXml = XmlUtils.LoadXml(agentPolicy, true);
            XmlElement agentPolicyRoot = agentPolicyXml.DocumentElement;
            // Set attribute as 3 instead of 3.1
            XmlUtils.SetAttributeValue(agentPolicyRoot, "version", "3", true);
            // Also removes the HD encryption keys and mode, the Encryption port, the
            // hdEncryptionConfiguration element and some tray notification events.
            DowngradeHDEncryption_(agentPolicyRoot);

            return XmlUtils.ToString(agentPolicyRoot, true);
        }

        /// <summary>
        /// Downgrades from 3.3 to 3.2
        /// </summary>
        /// <param name="agentPolicy"></param>
        /// <param name="policy"></param>
        /// <param name="settingsPolicy"></param>
        private static string DowngradeFrom3_3To3_2_(string agentPolicy,
            DlpPolicy policy, SettingsPolicyBody settingsPolicy)
        {
            XmlDocument agentPolicyXml = XmlUtils.LoadXml(agentPolicy, true);
            XmlElement agentPolicyRoot = agentPolicyXml.DocumentElement;

            // Set OTP URL && OTP CERT
            XmlElement securitySettings = (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::securitySettings", true);
            XmlElement otpUrlSettings = XmlUtils.GetFirstMatchingChildXmlElement(
                securitySettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                ((int)ClientConstants.SecurityConfigurationProperties.OTP_WEB_SERVICE_URL).ToString(), true);
            XmlElement otpCertSettings = XmlUtils.GetFirstMatchingChildXmlElement(
                            securitySettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                            ((int)ClientConstants.SecurityConfigurationProperties.OTP_WEB_SERVICE_CERT).ToString(), true);
            // Reads the body named $$$protector as a legacy body only to get
            // AllowNonEncryptedReadOnly.
            SecurityPolicyFormatter uiPolicyFormatter =
                new SecurityPolicyFormatter(policy.GetBody("$$$protector").GetLegacyBody());
            string stringValue;
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.OTPWebServiceURL.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.OTPWebServiceURL.ToString()]);
                // Settings may hold several values separated by ;, and the 3.2 format keeps only
                // the first, so a;b gives a.
                otpUrlSettings.InnerXml = GetFirstValue_(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Password.OTPWebServiceCert.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Password.OTPWebServiceCert.ToString()]);
                otpCertSettings.InnerXml = GetFirstValue_(stringValue);
            }

            // Set Policy Web Service URLs && Policy Web Service Cert
            XmlElement policyServerSettings =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::policyServerSettings", true);
            XmlElement policyUrlSettings = XmlUtils.GetFirstMatchingChildXmlElement(
                policyServerSettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                ((int)ClientConstants.PolicyServerProperties.SIDNEY_POLICY_SERVER_WEB_SERVICE_URL).ToString(), true);
            XmlElement policyCertSettings = XmlUtils.GetFirstMatchingChildXmlElement(
                policyServerSettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                ((int)ClientConstants.PolicyServerProperties.SIDNEY_POLICY_SERVER_WEB_SERVICE_CERT).ToString(), true);
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Policy.PolicyWebServiceURL.ToString()]);
                policyUrlSettings.InnerXml = GetFirstValue_(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Policy.PolicyWebServiceCert.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Policy.PolicyWebServiceCert.ToString()]);
                policyCertSettings.InnerXml = GetFirstValue_(stringValue);
            }
            // Set Log Web Service URL && Log Web Service Cert
            XmlElement logSettings =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::loggingConfiguration/logSettings", true);
            XmlElement logUrlSettings =
                XmlUtils.GetFirstMatchingChildXmlElement(
                    logSettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                    ((int)ClientConstants.LoggingConfigurationProperties.LoggingServiceURL).ToString(), true);
            XmlElement logCertSettings =
                XmlUtils.GetFirstMatchingChildXmlElement(
                    logSettings, AgentPolicyXmlConsts.PROPERTY, AgentPolicyXmlConsts.PROPERTY_ID,
                    ((int)ClientConstants.LoggingConfigurationProperties.LoggingSSLCert).ToString(), true);
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.WebServiceURL.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.WebServiceURL.ToString()]);
                logUrlSettings.InnerXml = GetFirstValue_(stringValue);
            }
            if (settingsPolicy.HasItem(SettingsPolicyProperties.Logging.WebServiceCert.ToString()))
            {
                stringValue = Convert.ToString(settingsPolicy[SettingsPolicyProperties.Logging.WebServiceCert.ToString()]);
                logCertSettings.InnerXml = GetFirstValue_(stringValue);
            }

            //Config file. Set policy source
            XmlElement metadata =
                (XmlElement)XmlUtils.GetNode(agentPolicyRoot, "descendant::metadata", true);
            // The policy source is also reduced to its first ;-separated value.
            XmlUtils.SetAttributeValue(metadata,
                "source", GetFirstValue_(policy.Source), true);

            RemovePasswordCheckerDefinitions_(agentPolicyRoot);
            RemoveFileShadowingVendorName_(agentPolicyRoot);

            BooleanPropertyValue allowNonEncryptedReadOnly = (BooleanPropertyValue)uiPolicyFormatter.GetSecurityPropertyValue(SecurityPolicyFormatter.SecurityProperties.AllowNonEncryptedReadOnly);
            // Strong-key external drive rules fall back to Block, or to ReadOnly when the legacy
            // body allows non-encrypted read-only access.
            SecurityActions extHdFallbackAction = SecurityActions.Block;
            if (allowNonEncryptedReadOnly != null && allowNonEncryptedReadOnly.Value)
            {
                extHdFallbackAction = SecurityActions.ReadOnly;
            }

            DowngradeStorageEncryption_(agentPolicyRoot, extHdFallbackAction);
            RemoveIPhonesCategory_(agentPolicyRoot);
            DowngradeTrayIconVisibility_(agentPolicyRoot);

            return XmlUtils.ToString(agentPolicyRoot, true);
        }

        /// <summary>
        /// Downgrade tray icon visibility value
        /// </summary>
        /// <param name="rootElement">The root element of the DLP policy xml</param>
        private static void DowngradeTrayIconVisibility_(XmlElement rootElement)
        {
            // Get the visibility attribute element
            XmlElement trayIconElement = (XmlElement)rootElement.SelectSingleNode("descendant::trayIconConfiguration");
            string visibilityText = XmlUtils.GetAttributeValue(trayIconElement, "visibility", true);

            // Get the value as string
            SettingsPolicyProperties.TrayIconVisibility value =
                (SettingsPolicyProperties.TrayIconVisibility)Enum.Parse(typeof(SettingsPolicyProperties.TrayIconVisibility), visibilityText);

            // Stealth and any unlisted value become 0; Partial and Full become fixed bitmask
            // values.
            string tranaslatedValue = "0";
            switch (value)
            {
                case SettingsPolicyProperties.TrayIconVisibility.Stealth:
                    break;
                case SettingsPolicyProperties.TrayIconVisibility.Partial:
                    tranaslatedValue = "1210085389"; // Bubbles 
                    break;
                case SettingsPolicyProperties.TrayIconVisibility.Full:
                    tranaslatedValue = "1210118157"; // Bubbles and title 
                    break;
                default:
                    break;
            }

            // Convert back to string and set it on the element
            XmlUtils.SetAttributeValue(trayIconElement, "visibility", tranaslatedValue, true);
        }

        /// <summary>
        /// In the targetDriverId 5 USB port policy, the IPhones category and the first rule whose
        /// parameter names it are removed when present.
        /// </summary>
        private static void RemoveIPhonesCategory_(XmlElement rootElement)
        {
            XmlElement mobileUsbConfigurationnode =
                (XmlElement)rootElement.SelectSingleNode("descendant::securityConfiguration[@targetDriverId=\"5\"]/portPolicies/portPolicy[@name=\"Universal Serial Bus\"]");
            XmlElement deviceCategoriesNode =
                XmlUtils.GetFirstMatchingChildXmlElement(mobileUsbConfigurationnode, "deviceCategories", true);

            XmlElement iphoneCategoryNode = XmlUtils.GetFirstMatchingChildXmlElement(
                deviceCategoriesNode, AgentPolicyXmlConsts.DEVICE_CATEGORY, AgentPolicyXmlConsts.NAME, "IPhones", false);
            if (iphoneCategoryNode != null)
            {
                deviceCategoriesNode.RemoveChild(iphoneCategoryNode);
            }

            XmlElement securityRulesNode = XmlUtils.GetFirstMatchingChildXmlElement(mobileUsbConfigurationnode, AgentPolicyXmlConsts.SECURITY_RULES, true);
            XmlElement iphoneRuleNode = (XmlElement)securityRulesNode.SelectSingleNode("securityRule/ruleParam[@value=\"IPhones\"]");
            if (iphoneRuleNode != null)
            {
                securityRulesNode.RemoveChild(iphoneRuleNode.ParentNode);
            }
        }

        /// <summary>
        /// Removes strong-key bits from the targetDriverId 6 port definitions and turns strong-key
        /// rules into older actions.
        /// </summary>
        private static void DowngradeStorageEncryption_(XmlNode rootElement, SecurityActions extHdFallbackAction)
        {
            // Remove the high strength bit from the port flags for the Disk on Key port
            string filter = @"securityConfiguration[@targetDriverId=""6""]/portDefinitions/portDefinition";
            foreach (XmlNode node in rootElement.SelectNodes(filter))
            {
                var portFlags =
                    (ClientConstants.PortFlags)Convert.ToInt32(node.Attributes["portFlags"].Value);
                portFlags &= ~ClientConstants.PortFlags.StrongEncryptionKey;
                node.Attributes["portFlags"].Value = ((int)portFlags).ToString();
            }
            // Change all security rules with a high strength action to all "Encrypt-virtual-volume" on Disk on Keys port
            filter = @"securityConfiguration[@targetDriverId=""6""]/portPolicies/portPolicy[@name=""Disk On Keys""]/securityRules/securityRule";
            foreach (XmlNode node in rootElement.SelectNodes(filter))
            {
                var action =
                    (ClientConstants.SecurityActions)Convert.ToInt32(node.Attributes["action"].Value);
                // On Disk On Keys, a rule carrying the strong-key bit loses it and gains
                // EncryptVirtualVolume, keeping its other bits.
                if ((action & ClientConstants.SecurityActions.StrongEncryptionKey) != ClientConstants.SecurityActions.None)
                {
                    action &= ~ClientConstants.SecurityActions.StrongEncryptionKey;
                    action |= ClientConstants.SecurityActions.EncryptVirtualVolume;
                    node.Attributes["action"].Value = ((int)action).ToString();
                }
            }
            // Change all other security rules with a high strength action to the fallback action on Ext. hard-drives port
            filter = @"securityConfiguration[@targetDriverId=""6""]/portPolicies/portPolicy[@name=""External Hard Drives""]/securityRules/securityRule";
            var fallbackAction = 
                (extHdFallbackAction == SecurityActions.Block ? 
                    ClientConstants.SecurityActions.Block : 
                    ClientConstants.SecurityActions.ReadOnly);
            foreach (XmlNode node in rootElement.SelectNodes(filter))
            {
                var action =
                    (ClientConstants.SecurityActions)Convert.ToInt32(node.Attributes["action"].Value);
                // On External Hard Drives, a strong-key rule loses that bit and gains the fallback
                // action, keeping its other bits.
                if ((action & ClientConstants.SecurityActions.StrongEncryptionKey) != ClientConstants.SecurityActions.None)
                {
                    action &= ~ClientConstants.SecurityActions.StrongEncryptionKey;
                    action |= fallbackAction;
                    node.Attributes["action"].Value = ((int)action).ToString();
                }
            }
        }

        private static void RemoveFileShadowingVendorName_(XmlNode rootElement)
        {

            // Only a direct child contentInspectionConfiguration whose vendorName is FileShadowing
            // is blanked; other vendors are left alone.
            XmlElement xmlElement = (XmlElement)rootElement.SelectSingleNode("contentInspectionConfiguration[@vendorName=\"FileShadowing\"]");
            if (xmlElement != null)
            {
                XmlUtils.SetAttributeValue(xmlElement, "vendorName", string.Empty, true);
            }
        }

        private static void RemovePasswordCheckerDefinitions_(XmlNode rootElement)
        {
            // Property 11 of securitySettings, written from PasswordRestrictions, is removed; it
            // must be present, since the node is dereferenced with no check.
            string id = 11.ToString();
            XmlElement xmlElement = (XmlElement)rootElement.SelectSingleNode(string.Format("securitySettings/property[@propertyId=\"{0}\"]", id));
            xmlElement.ParentNode.RemoveChild(xmlElement);
        }

        /// <summary>
        /// Downgrades hard disk encryption by removing the HDEncryption config and ecnryption port policy
        /// </summary>
        /// <param name="rootElement"></param>
        private static void DowngradeHDEncryption_(XmlNode rootElement)
        {
            XmlElement originalStorageConfig = (XmlElement)XmlUtils.GetNode(rootElement, "descendant::storageConfiguration", true);
            XmlNode originalHDEncryptionKeys = XmlUtils.GetNode(originalStorageConfig, "HDEncryptionKeys", true);
            // HDEncryptionKeys is a required child of the storage configuration.
            originalStorageConfig.RemoveChild(originalHDEncryptionKeys);
            XmlAttribute storageHdEncryptionMode = originalStorageConfig.Attributes["hdEncryptionMode"];
            originalStorageConfig.Attributes.Remove(storageHdEncryptionMode);

            string filter = @"securityConfiguration[@targetDriverId=""6""]/portDefinitions";
            XmlElement diegoPorts = (XmlElement)XmlUtils.GetNode(rootElement, filter, true);
            XmlElement encryptionPortChild =
                XmlUtils.GetFirstMatchingChildXmlElement(
                    diegoPorts, AgentPolicyXmlConsts.PORT_DEF_NODE,
                    AgentPolicyXmlConsts.NAME, AgentPolicyXmlConsts.ENCRYPTION, false);
            if (encryptionPortChild != null)
            {
                diegoPorts.RemoveChild(encryptionPortChild);
            }

            filter = @"securityConfiguration[@targetDriverId=""6""]/portPolicies";
            XmlElement diegoPortPolicies = (XmlElement)XmlUtils.GetNode(rootElement, filter, true);
            XmlElement encryptionPortPolicyChilld =
                XmlUtils.GetFirstMatchingChildXmlElement(
                    diegoPortPolicies, AgentPolicyXmlConsts.PORT_POLICY,
                    AgentPolicyXmlConsts.NAME, AgentPolicyXmlConsts.ENCRYPTION, false);
            if (encryptionPortPolicyChilld != null)
            {
                diegoPortPolicies.RemoveChild(encryptionPortPolicyChilld);
            }

            XmlElement originalHDEncryptionConfig = (XmlElement)XmlUtils.GetNode(rootElement, "descendant::hdEncryptionConfiguration", true);
            // hdEncryptionConfiguration must be a direct child of the root for RemoveChild to
            // accept it.
            rootElement.RemoveChild(originalHDEncryptionConfig);

            XmlElement originalClientEventsConfig = (XmlElement)XmlUtils.GetNode(rootElement, "descendant::trayIconConfiguration", true);
            // All notification events of type 8192 are removed from the tray icon configuration.
            string notificationEventPath = string.Format(@"notificationEvent[@type=""{0}""]", 8192);
            foreach (XmlNode notificationEvent in originalClientEventsConfig.SelectNodes(notificationEventPath))
            {
                originalClientEventsConfig.RemoveChild(notificationEvent);
            }
        }

        private static string GetFirstValue_(string values)
        {
            // Split returns at least one element, so an input with no ; comes back whole; a null
            // input throws.
            string[] valuesArr = values.Split(CLUSTER_SEPARATOR);
            if (0 != valuesArr.Length)
            {
                return valuesArr[0];
            }
            return values;
        }

        private static String ConcatIdAndInstances(String id, String instances)
        {
            // Joins with a double bar; the 3.4.9SP2HF5 downgrade cuts ids at the first bar to undo
            // this.
            return id + "||" + instances;
        }

        /// <summary>
        /// The one separator used for multi-value settings in GetFirstValue_.
        /// </summary>
        private static readonly char[] CLUSTER_SEPARATOR = new char[] { ';' };

        /// <summary>
        /// File names combined with the running assembly's folder in
        /// TranslateCloudStorageExecutables_.
        /// </summary>
        private static readonly string[] WHITELISTED_CLOUD_STORAGE_EXECUTABLES = { "SDPAgent.exe", "SDPExtractor.exe", "SimonPro.exe" };

        /// <summary>
        /// Shared tracer for translation progress and the cloud storage error.
        /// </summary>
        private static readonly Tracer TRACER = TracerFactory.GetTracer(typeof(TranslationSink));

        private const int COM_TRUE = 1;
        private const int COM_FALSE = 0;

        /// <summary>
        /// Set once in the constructor and read only by Translate_.
        /// </summary>
        private readonly bool translateSecurityAndLogging_;
    }
}
