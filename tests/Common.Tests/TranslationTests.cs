using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Utils;
using Caltavex.Utils.Config;
using Caltavex.Utils.Trace;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// TranslationSink: a protector policy (its uiPolicy) translated onto the base agent policy that
    /// the engine reads, through the PolicyFormatterLib codec.
    /// </summary>
    public class TranslationTests
    {
        private const string PROPERTIES =
            "<securityProperties><property name=\"InternalHardDiskEncryptionEnabled\" type=\"Boolean\">False</property>" +
            "<property name=\"DOKEncryptionType\" type=\"EncryptionTypes\">VirtualVolumeEncryption</property></securityProperties>";

        /// <summary>Takes the translated policy from the chain.</summary>
        private sealed class Capture : IPublishSink
        {
            public string PlainText;

            public string Name { get { return "Capture"; } }
            public bool IsMandatory { get { return true; } }

            public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, CultureInfo targetColture, IConfiguration persist)
            {
                PlainText = policies[PolicyTypes.Machine].PlainText;
            }

            public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist)
            {
            }

            public void Dispose()
            {
            }
        }

        private static string BaseAgentPolicy
        {
            get { return File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TranslationTests).Assembly.Location), "DefaultProtectorAgentPolicy.xml")); }
        }

        /// <summary>The translated agent policy, or null with the failed sinks' errors.</summary>
        private static XmlElement Translate_(string security, string baseAgentPolicy, out System.Collections.IDictionary errors)
        {
            SettingsPolicyBody settings = new SettingsPolicyBody();
            settings[SettingsPolicyProperties.PortsAndDevices.IgnorePS2KeyLoggers.ToString()] = false;
            settings[SettingsPolicyProperties.Logging.PublicRsaConfig.ToString()] = string.Empty;
            settings[SettingsPolicyProperties.ContentInspection.ContentInspectionEnabled.ToString()] = false;
            settings[SettingsPolicyProperties.FileShadowing.FileShadowingFileCacheFallbackAction.ToString()] =
                SettingsPolicyProperties.FileCacheFallbackAction.BlockFileTransfer;
            settings[SettingsPolicyProperties.FileShadowing.FileShadowingMaxFileSize.ToString()] = "10";
            settings[SettingsPolicyProperties.FileShadowing.FileShadowingMaxFileSizeUnits.ToString()] = SettingsPolicyProperties.SizeUnit.Mb;
            settings[SettingsPolicyProperties.FileShadowing.FileShadowingFileEncoding.ToString()] = SettingsPolicyProperties.FileShadowingFileEncoding.Plain;
            settings[SettingsPolicyBody.LoggingRestrictions] =
                new LoggingRestrictions(false, false, false, new ScheduleTime(0, 0), new ScheduleTime(0, 0), 0).ToString();
            settings[SettingsPolicyProperties.Password.AdminPassword.ToString()] = "s3cret";

            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration();
            config.AcquireModificationLock();
            config[TranslationSink.ConfigItems.BaseAgentPolicyBodyString] = baseAgentPolicy;
            config[PolicyPublisher.ConfigItems.SettingsPolicyBodyString] = settings.ToString();
            config[PolicyPublisher.ConfigItems.PolicyType] = PolicyTypes.Machine;
            config.ReleaseModificationLock();

            DlpPolicy policy = DlpPolicy.CreatePolicy(
                "<dlpPolicy version=\"4\"><metadata name=\"Ports\" revision=\"3\" isPublished=\"True\" source=\"Unknown\" description=\"\">" +
                "<customAttributes /></metadata><bodies><body feature=\"$$$protector\" version=\"11\"><uiPolicy version=\"16\"><security>" +
                security + PROPERTIES + "</security></uiPolicy></body></bodies></dlpPolicy>", 7u, false);
            Capture capture = new Capture();
            PublishChainProvider chains = new PublishChainProvider();
            chains.AddChain(PolicyPublishTypes.Agent, SecurityFeatures.PROTECTOR, new List<IPublishSink> { new TranslationSink(true), capture });
            IConfiguration persist;
            errors = new PolicyPublisher(TracerFactory.GetTracer(typeof(TranslationTests)), chains)
                .PublishPolicy(config, PolicyPublishTypes.Agent, policy, out persist);
            return capture.PlainText == null ? null : Caltavex.Utils.Xml.XmlUtils.LoadXml(capture.PlainText).DocumentElement;
        }

        private static string PortAction_(XmlElement agentPolicy, string port)
        {
            return ((XmlElement)agentPolicy.SelectSingleNode("securityConfiguration/portPolicies/portPolicy[@name='" + port + "']")).GetAttribute("action");
        }

        [Fact]
        public void ThePortsTheProtectorPolicyConfiguresTakeItsActionsInTheAgentPolicy()
        {
            System.Collections.IDictionary errors;
            XmlElement agentPolicy = Translate_(
                "<portControl><port name=\"USB\" security=\"Block\" activityLogging=\"Log\" /><port name=\"IrDA\" security=\"Allow\" /></portControl>",
                BaseAgentPolicy, out errors);

            Assert.Empty(errors);
            Assert.Equal(((int)ClientConstants.SecurityActions.Block).ToString(), PortAction_(agentPolicy, "Universal Serial Bus"));
            Assert.Equal(((int)ClientConstants.SecurityActions.Allow).ToString(), PortAction_(agentPolicy, "Infrared devices"));
            // the settings and the policy's own metadata come along
            Assert.Equal("s3cret", ((XmlElement)agentPolicy.SelectSingleNode("generalSettings")).GetAttribute("adminPassword"));
            XmlElement metadata = (XmlElement)agentPolicy.SelectSingleNode("metadata");
            Assert.Equal("Ports", metadata.GetAttribute("name"));
            Assert.Equal("3", metadata.GetAttribute("revision"));
        }

        [Fact]
        public void FileTypeGroupsAreFoundOnThePortOfTheirAccess()
        {
            // in this base policy the file write port lists no Unknown Devices before its file type groups
            string writePort = "<portPolicy name=\"File Write Operation\" action=\"1\"><deviceCategories>";
            PolicyFormatterLib.PolicyFormatterClass formatter = new PolicyFormatterLib.PolicyFormatterClass();
            string error;
            formatter.Decode(BaseAgentPolicy.Replace(writePort + "<deviceCategory name=\"Unknown Devices\" />", writePort), out error);

            PolicyFormatterInfo info = new PolicyFormatterInfo(formatter);
            Assert.Equal(0, info.GetSecurityBuiltinFileTypeCategoryIndex(true, RawBuiltinFileTypeGroups.MicrosoftOffice));
            Assert.Equal(1, info.GetSecurityBuiltinFileTypeCategoryIndex(false, RawBuiltinFileTypeGroups.MicrosoftOffice));
        }

        [Fact]
        public void ABaseAgentPolicyOfAnotherVersionIsNotTranslated()
        {
            System.Collections.IDictionary errors;
            XmlElement agentPolicy = Translate_(string.Empty, BaseAgentPolicy.Replace("<agentPolicy version=\"4\">", "<agentPolicy version=\"3\">"), out errors);

            Assert.Null(agentPolicy);
            Assert.True(errors.Contains("TranslationSink"));
        }
    }
}
