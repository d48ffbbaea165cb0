using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Caltavex.Common;
using Caltavex.Common.Device;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Exceptions;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>Policies as XML and bodies, policy publish buffers, definitions and the objects stored in their items.</summary>
    public class PolicyTests
    {
        private const string SettingsBody =
            "<configuration><add key=\"RefreshInterval\" value=\"30\" type=\"System.Int32\" /><add key=\"ServerName\" value=\"policy-server\" /></configuration>";

        // a definition of the policy and an inline security-rules definition whose one new item is a rule
        private const string InspectorBody =
            "<definition id=\"12\" builtin=\"False\" name=\"$7-^$SecRules-A\" revision=\"3\" />" +
            "<inlinedefs><definition id=\"1073741843\" builtin=\"True\" name=\"DataSecurityRules\" revision=\"5\">" +
            "<modifications revision=\"6\"><added><item id=\"40\" builtin=\"False\" name=\"Block &amp;amp; log\" desc=\"\" compare=\"Equals\">" +
            "<value>&lt;sr version=\"1\" action=\"3\" monitorAction=\"2\" monitorLevel=\"0\" policy=\"P1\" weight=\"4\" /&gt;</value><public /><private /></item></added><edited /><removed /></modifications>" +
            "</definition></inlinedefs>";

        private static string PolicyXml(string bodies)
        {
            return "<dlpPolicy version=\"4\"><metadata name=\"P1\" revision=\"2\" isPublished=\"False\" source=\"Unknown\" description=\"\">" +
                   "<customAttributes owner=\"qa\" /></metadata><bodies>" + bodies + "</bodies></dlpPolicy>";
        }

        private static string Bodies()
        {
            return "<body feature=\"$$$settings\" version=\"7\">" + SettingsBody + "</body>" +
                   "<body feature=\"$$$inspector\" version=\"10\">" + InspectorBody + "</body>";
        }

        private static void AssertBodies(DlpPolicy policy, int refreshInterval = 30)
        {
            int version;
            SettingsPolicyBody settings = (SettingsPolicyBody)policy.GetBody(SecurityFeatures.SETTINGS, out version);
            Assert.Equal(7, version);
            Assert.Equal(refreshInterval, settings["RefreshInterval"]);
            Assert.Equal("policy-server", settings["ServerName"]);

            InspectorPolicyBody inspector = (InspectorPolicyBody)policy.GetBody(SecurityFeatures.INSPECTOR, out version);
            Assert.Equal(10, version);
            Assert.Equal("12", inspector.Definitions["$7-^$SecRules-A"].Id);
            PolicyDefinition rules = Assert.Single(inspector.InlineDefinitions);
            Assert.Equal("1073741843", rules.Id);
            DefItem item = Assert.Single(rules.ModificationsDescriptor.AddedItems);
            Assert.Equal("40", item.Id);
            Assert.Equal("Block & log", item.Name);
            Assert.Same(rules, item.Definition);
            Assert.Equal("<sr version=\"1\" action=\"3\" monitorAction=\"2\" monitorLevel=\"0\" policy=\"P1\" weight=\"4\" />", item.Value);

            Assert.Null(policy.GetBody(SecurityFeatures.PROTECTOR));
            Assert.Equal("qa", policy.GetCustomAttribute("owner"));
        }

        [Fact]
        public void PolicyWithSettingsAndInspectorBodiesGoesThroughXmlAndBack()
        {
            DlpPolicy policy = DlpPolicy.CreatePolicy(PolicyXml(Bodies()), 1, false);
            Assert.Equal("P1", policy.Name);
            Assert.Equal(2, policy.BodiesCount);
            AssertBodies(policy);

            // a changed body is written back by ToXml
            SettingsPolicyBody settings = (SettingsPolicyBody)policy.GetBody(SecurityFeatures.SETTINGS);
            settings["RefreshInterval"] = 45;
            string xml = policy.ToXml(true).OuterXml;

            DlpPolicy read = DlpPolicy.CreatePolicy(xml, 1, false);
            Assert.Equal("1", DlpPolicy.ParsePolicyId(xml));
            AssertBodies(read, 45);

            // and so is a body set afterwards
            read.SetBody(new InspectorPolicyBody(InspectorBody), InspectorPolicyBody.Version);
            AssertBodies(DlpPolicy.CreatePolicy(read.ToString(false), 1, false), 45);
        }

        [Fact]
        public void PolicyXmlWithoutItsPartsIsRejected()
        {
            Assert.Throws<ArgumentException>(() => DlpPolicy.CreatePolicy("<policy version=\"4\" />", 1, false));
            Assert.Throws<XmlException>(() => DlpPolicy.CreatePolicy("<dlpPolicy version=\"4\"><metadata><customAttributes /></metadata></dlpPolicy>", 1, false));
            Assert.Throws<XmlException>(() => DlpPolicy.CreatePolicy("<dlpPolicy><metadata><customAttributes /></metadata><bodies /></dlpPolicy>", 1, false));
            Assert.Throws<ArgumentException>(() => DlpPolicy.CreatePolicy(PolicyXml("<body feature=\"$$$unknown\" />"), 1, false));

            // a missing body reads as none, with the default version
            int version;
            DlpPolicy empty = DlpPolicy.CreatePolicy(PolicyXml(string.Empty), 1, false);
            Assert.Null(empty.GetBody(SecurityFeatures.INSPECTOR, out version));
            Assert.Equal(1, version);
        }

        [Fact]
        public void ABodyChangedInPlaceReachesThePolicysCopies()
        {
            Func<DlpPolicy> changed = () =>
            {
                DlpPolicy policy = DlpPolicy.CreatePolicy(PolicyXml(Bodies()), 1, false);
                ((SettingsPolicyBody)policy.GetBody(SecurityFeatures.SETTINGS))["RefreshInterval"] = 45;
                return policy;
            };
            AssertBodies(DlpPolicy.CreatePublishedPolicy(changed(), 3), 45);
            AssertBodies(changed().Copy(2), 45);
        }

        [Fact]
        public void SentenceWindowsRoundedToParagraphsHoldTheConfiguredSentences()
        {
            FingerPrinter printer = new FingerPrinter(new FingerPrintsConfig("<FingerPrints><Units name=\"Sentence\" windowSize=\"3\" />" +
                "<RoundToUnits name=\"Paragraph\" stepSize=\"1\" /><HashAlgorithm /><WordsToIgnore /><ElementsSizeInWords />" +
                "<RegularExceptions sentence=\"[.] \" word=\" \" /><UI /><Enforcement /></FingerPrints>"));
            int signatures = 0;
            printer.NewFingerprint += (sender, signature) => signatures++;
            // paragraphs of two sentences: windows of paragraphs 1-2 and 2-3, none of one paragraph alone
            printer.InspectText("One two. Three four.\r\n\r\nFive six. Seven eight.\r\n\r\nNine ten. Eleven twelve.");
            Assert.Equal(2, signatures);
        }

        private static byte[] Encode(string policyText)
        {
            return PolicyUtils.DeflatePolicy(Encoding.Unicode.GetBytes(policyText));
        }

        private static string Decode(byte[] deflated)
        {
            int length;
            byte[] inflated = PolicyUtils.InflatePolicy(deflated, out length);
            return Encoding.Unicode.GetString(inflated, 0, length);
        }

        [Fact]
        public void TwoPoliciesGoThroughThePublishBufferDeflatedAndBack()
        {
            DlpPolicy first = DlpPolicy.CreatePolicy(PolicyXml(Bodies()), 1, false);
            DlpPolicy second = DlpPolicy.CreatePolicy(PolicyXml(string.Empty), 2, false);
            second.Name = "P2";
            byte[][] signatures = { new byte[] { 1, 2, 3 }, new byte[0] };

            byte[] buffer = PolicyUtils.CreatePoliciesPublishBuffer(signatures,
                new List<byte[]> { Encode(first.ToString(false)), Encode(second.ToString(false)) });

            IList readSignatures, encodings;
            PolicyUtils.ParsePoliciesPublishBuffer(buffer, out readSignatures, out encodings);
            Assert.Equal(2, encodings.Count);
            Assert.Equal(signatures[0], (byte[])readSignatures[0]);
            Assert.Empty((byte[])readSignatures[1]);
            AssertBodies(DlpPolicy.CreatePolicy(Decode((byte[])encodings[0]), 1, false));
            DlpPolicy readSecond = DlpPolicy.CreatePolicy(Decode((byte[])encodings[1]), 2, false);
            Assert.Equal("P2", readSecond.Name);
            Assert.Equal(0, readSecond.BodiesCount);

            // no lists give a buffer of no policies
            PolicyUtils.ParsePoliciesPublishBuffer(PolicyUtils.CreatePoliciesPublishBuffer(null, null), out readSignatures, out encodings);
            Assert.Empty(encodings);
        }

        [Fact]
        public void LargeAndIncompressiblePoliciesAreDeflatedWhole()
        {
            byte[] noise = new byte[300000];
            new Random(4).NextBytes(noise);
            int length;
            byte[] inflated = PolicyUtils.InflatePolicy(PolicyUtils.DeflatePolicy(noise), out length);
            Assert.Equal(noise.Length, length);
            Assert.Equal(noise, new ArraySegment<byte>(inflated, 0, length));

            string text = new string('x', 200000);
            Assert.Equal(text, Decode(Encode(text)));
        }

        [Fact]
        public void BadPublishBuffersAreRejected()
        {
            byte[] buffer = PolicyUtils.CreatePoliciesPublishBuffer(new[] { new byte[] { 9 } }, new[] { Encode("<dlpPolicy />") });
            IList signatures, encodings;

            byte[] wrongVersion = (byte[])buffer.Clone();
            wrongVersion[0] = 2;
            Assert.Throws<NotImplementedException>(() => PolicyUtils.ParsePoliciesPublishBuffer(wrongVersion, out signatures, out encodings));

            // lengths that run past the end, and a buffer cut inside a length field
            byte[] truncated = new byte[buffer.Length - 1];
            Array.Copy(buffer, truncated, truncated.Length);
            Assert.Throws<ArgumentException>(() => PolicyUtils.ParsePoliciesPublishBuffer(truncated, out signatures, out encodings));
            byte[] longSignature = (byte[])buffer.Clone();
            longSignature[4] = 200;
            Assert.Throws<ArgumentException>(() => PolicyUtils.ParsePoliciesPublishBuffer(longSignature, out signatures, out encodings));
            Assert.Throws<ArgumentException>(() => PolicyUtils.ParsePoliciesPublishBuffer(new byte[] { 1, 0, 1, 0, 5 }, out signatures, out encodings));

            // a deflated policy cut short
            byte[] deflated = Encode(new string('y', 5000) + Guid.NewGuid());
            byte[] cut = new byte[deflated.Length / 2];
            Array.Copy(deflated, cut, cut.Length);
            int length;
            Assert.Throws<ArgumentException>(() => PolicyUtils.InflatePolicy(cut, out length));
        }

        private static PolicyDefinition NewDefinition(ReservedDefinitions id)
        {
            return PolicyDefinition.CreateDefinition("<definition name=\"" + id + "\" revision=\"0\" />", (ulong)id, true);
        }

        [Fact]
        public void RulesAndPredicatesAreStoredInTheirItems()
        {
            PolicyDefinition rules = NewDefinition(ReservedDefinitions.DataSecurityRules);
            PolicyDefinition complex = NewDefinition(ReservedDefinitions.ComplexPredicates);
            PolicyDefinition refs = NewDefinition(ReservedDefinitions.Settings);

            ComplexPredicate inner = new ComplexPredicate(complex);
            inner.Operator = PredicateOps.OR;
            ComplexPredicate predicate = new ComplexPredicate(complex);
            predicate.Children.Add(inner);
            predicate.AtLeast = 1;
            DataSecurityRule rule = new DataSecurityRule(rules);
            rule.Predicate = predicate;
            rule.Action = SecurityActions.Encrypt;
            rule.PolicyName = "R&D <lab>";
            rule.Name = "Encrypt on USB";

            DataSecurityRule read = new DataSecurityRule(rule.ToDefItem());
            Assert.Equal(SecurityActions.Encrypt, read.Action);
            Assert.Equal("R&D <lab>", read.PolicyName);
            Assert.Equal("Encrypt on USB", read.Name);
            Assert.Equal(1, read.Predicate.AtLeast);
            ComplexPredicate readInner = (ComplexPredicate)Assert.Single(read.Predicate.Children);
            Assert.Equal(PredicateOps.OR, readInner.Operator);
            Assert.Contains("version=\"1\"", rule.ToDefItem().Value);
            Assert.Throws<ArgumentException>(() => new ComplexPredicate(rule.ToDefItem()));

            // a copy has its own item; the rule's item belongs to the definition's new items
            DataSecurityRule copy = (DataSecurityRule)rule.Clone(false);
            copy.Action = SecurityActions.Block;
            Assert.Equal(SecurityActions.Encrypt, new DataSecurityRule(rule.ToDefItem()).Action);
            Assert.Contains(rule.ToDefItem(), rules.ModificationsDescriptor.AddedItems);

            // a reference points at the rule's item; creating it records it in its definition
            new DefItemRef(refs).TargetItem = rule.ToDefItem();
            DefItemRef reference = new DefItemRef(Assert.Single(refs.ModificationsDescriptor.AddedItems));
            Assert.Same(rule.ToDefItem(), reference.TargetItem);
            reference.TargetItem = null;
            Assert.Null(new DefItemRef(reference.ToDefItem()).TargetItem);
        }

        [Fact]
        public void ACopyOfATokenizationRuleWithANewIdSearchesByPattern()
        {
            PolicyDefinition dictionaries = NewDefinition(ReservedDefinitions.Tags);
            TokenizationRule rule = new TokenizationRule(NewDefinition(ReservedDefinitions.TokenizationRules));
            rule.AddDictionary(dictionaries);
            // a new rule has no search provider yet
            Assert.Equal(string.Empty, ((TokenizationRule)rule.Clone(false)).SearchProviderId);

            rule.SearchType = TokenizationRule.SearchTypes.NumericPattern;
            rule.SearchProviderId = 5;
            TokenizationRule copy = (TokenizationRule)rule.Clone(false);
            Assert.Equal(TokenizationRule.SearchTypes.Pattern, copy.SearchType);
            Assert.Equal(2, copy.SearchProviderId);
        }

        [Fact]
        public void DefinitionChangesFollowTheItemsLife()
        {
            PolicyDefinition definition = NewDefinition(ReservedDefinitions.Tags);
            DefModifications changes = definition.ModificationsDescriptor;
            DefItem added = definition.GenerateDefItem("new", "", "");
            added.Value = "new, edited";
            Assert.Same(added, Assert.Single(changes.AddedItems));
            Assert.Empty(changes.EditedItems);
            added.RemoveFromDefinition();
            Assert.True(changes.IsEmpty);

            DefItem stored = DefItem.CreateDefItem(7, "stored", "", "", definition, false);
            stored.Value = "stored, edited";
            stored.Value = "stored, edited twice";
            Assert.Same(stored, Assert.Single(changes.EditedItems));
            stored.RemoveFromDefinition();
            Assert.Empty(changes.EditedItems);
            Assert.Same(stored, Assert.Single(changes.RemovedItems));
            Assert.Throws<SOperationAbortedException>(() => DefItem.CreateDefItem(8, "x", "", "", definition, true).RemoveFromDefinition());

            // the definition's exported XML keeps the changes and the items' ids
            definition.GenerateDefItem("third", "pub", "");
            PolicyDefinition imported = PolicyDefinition.ImportDefinition(definition.ExportDefinition());
            DefItem removed = Assert.Single(imported.ModificationsDescriptor.RemovedItems);
            Assert.Equal("7", removed.Id);
            Assert.Equal("stored, edited twice", removed.Value);
            Assert.Same(imported, removed.Definition);
            Assert.Equal("pub", Assert.Single(imported.ModificationsDescriptor.AddedItems).PublicInfo);
        }

        private static DlpPolicy ProtectorPolicy(string uiPolicy)
        {
            DlpPolicy policy = DlpPolicy.CreatePolicy(PolicyXml(string.Empty), 3, false);
            policy.SetBody(new ProtectorPolicyBody(uiPolicy), ProtectorPolicyBody.Version);
            return policy;
        }

        [Fact]
        public void ProtectorSettingsImplyTheFeaturesAPolicyNeeds()
        {
            DlpPolicy plain = ProtectorPolicy(string.Empty);
            Assert.Equal(ApplicationFeatures.Protector, DlpPolicyUtils.GetFeaturesImpliedByPublishedPolicy(plain));

            DlpPolicyUtils.SetProtectorHdeSecurityAction(SecurityActions.Encrypt, plain);
            Assert.Equal(ApplicationFeatures.Protector | ApplicationFeatures.MediaEncryption,
                DlpPolicyUtils.GetFeaturesImpliedByPublishedPolicy(DlpPolicy.CreatePolicy(plain.ToString(), 3, false)));

            DlpPolicy shadowing = ProtectorPolicy(
                "<uiPolicy version=\"16\"><security><fileTypes><fileType name=\"MicrosoftOffice\" access=\"Write\" security=\"AllowAndShadow\" /></fileTypes>" +
                "<restrictedPorts><storageApproval><detailedPolicy><storageTypes><storageType name=\"Redirected\" security=\"Allow\" activityLogging=\"Log\" /></storageTypes>" +
                "<customGroups><customGroup name=\"Approved keys\" type=\"DistinctDevices\" security=\"Encrypt\" fileTypeControl=\"Read\"><members /></customGroup></customGroups>" +
                "</detailedPolicy></storageApproval></restrictedPorts></security></uiPolicy>");
            Assert.Equal(ApplicationFeatures.Protector | ApplicationFeatures.MediaEncryption | ApplicationFeatures.ProtectorFileShadowing | ApplicationFeatures.RedirectedStorage,
                DlpPolicyUtils.GetFeaturesImpliedByPublishedPolicy(shadowing));

            Caltavex.Common.Policy.Publishing.FilePortsManager ports = DlpPolicyUtils.GetFilePortsData(new[] { shadowing, plain });
            Assert.Equal(new[] { "Approved keys" }, ports.GetPortWhitelistsForGenericPort(Caltavex.Common.Policy.Publishing.FileStoragePorts.FTC, true));
            Assert.Equal(new[] { "Approved keys" }, ports.GetPortWhitelistsForGenericPort(Caltavex.Common.Policy.Publishing.FileStoragePorts.Allow, false));

            Assert.Throws<ArgumentException>(() => new SecurityPolicyFormatter("<securityPolicy />"));
        }

        [Fact]
        public void AProtectorPolicyDowngradedToVersion11KeepsTheOldSecurityLists()
        {
            string downgraded = SecurityPolicyLegacyUtils.DowngradePolicy(
                "<uiPolicy version=\"12\"><security><portControl><port name=\"USB\" security=\"NotDefined\" smart=\"Allow\" /></portControl></security></uiPolicy>", 11);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(downgraded);
            XmlElement port = (XmlElement)doc.SelectSingleNode("//port");
            Assert.Equal(ProtectorSecurityActions.NotConfigured | ProtectorSecurityActions.AllowSmart,
                (ProtectorSecurityActions)Enum.Parse(typeof(ProtectorSecurityActions), port.GetAttribute("security")));
            Assert.False(port.HasAttribute("smart"));
        }

        [Fact]
        public void EachComputerOfADeviceReportKeepsItsOwnDevices()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<NetworkInfo><Computer Name='a'/><Computer Name='b'>" +
                "<DeviceInfo><PID>1</PID><VID/></DeviceInfo><DeviceInfo><VID>2</VID></DeviceInfo></Computer></NetworkInfo>");

            Computer[] computers = new Reader(path, false).Cast<Computer>().ToArray();
            File.Delete(path);

            Assert.Equal(new[] { "a", "b" }, computers.Select(c => c.Name));
            Assert.Empty(computers[0].Devices);
            Assert.Equal(new[] { "", "2" }, computers[1].Devices.Cast<Device>().Select(d => d.VID));
        }
    }
}
