using System;
using System.IO;
using System.Linq;
using System.Xml;
using Caltavex.Common.Agent;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Device;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>The agent's state as the tray reads it: the summary XML built from the clients' states.</summary>
    public class AgentTests
    {
        [Fact]
        public void SummaryListsEveryClientsPoliciesAndTheProtectorsAuthentication()
        {
            ProtectorControllerState protector = new ProtectorControllerState("$$$protector", ProtectionStatus.Protected);
            protector.AuthenticationStatus = AuthenticationStatus.Pending;
            protector.EffectivePolicies.Add(new EffectivePolicyInfo("$$$protector", "Default protector", 7, PolicyTypes.Machine));
            DefaultContollerState inspector = new DefaultContollerState("$$$inspector", ProtectionStatus.Protected);
            inspector.EffectivePolicies.Add(new EffectivePolicyInfo("$$$inspector", "Finance", 3, PolicyTypes.User));
            AgentState state = new AgentState { ProtectionStatus = ProtectionStatus.Suspended, LastPolicyUpdate = new DateTime(2024, 5, 1, 10, 30, 0) };
            state.ClientStates[protector.ClientType] = protector;
            state.ClientStates[inspector.ClientType] = inspector;

            XmlDocument summary = new XmlDocument();
            summary.LoadXml(new ConfigurationSummary(state).ToString());

            XmlElement root = summary.DocumentElement;
            Assert.Equal("Configuration", root.Name);
            Assert.Equal("Suspended", ((XmlElement)root.SelectSingleNode("ProtectionStatus")).GetAttribute("value"));
            Assert.Equal("Pending", ((XmlElement)root.SelectSingleNode("AuthenticationStatus")).GetAttribute("value"));
            Assert.Equal(state.LastPolicyUpdate.ToString(), ((XmlElement)root.SelectSingleNode("LastPolicyUpdate")).GetAttribute("value"));
            XmlNodeList policies = root.SelectNodes("PolicyList/Policy");
            Assert.Equal(2, policies.Count);
            Assert.Equal("Finance", ((XmlElement)root.SelectSingleNode("PolicyList/Policy[@feature='$$$inspector']")).GetAttribute("name"));
            Assert.Equal("7", ((XmlElement)root.SelectSingleNode("PolicyList/Policy[@feature='$$$protector']")).GetAttribute("revision"));
        }

        [Fact]
        public void WithoutAProtectorTheSummaryReportsAuthenticatedAndNoUpdateTime()
        {
            AgentState state = new AgentState { ProtectionStatus = ProtectionStatus.Protected };
            state.ClientStates["$$$inspector"] = new DefaultContollerState("$$$inspector", ProtectionStatus.Protected);

            XmlDocument summary = new XmlDocument();
            summary.LoadXml(new ConfigurationSummary(state).ToString());

            Assert.Equal("Authenticated", ((XmlElement)summary.SelectSingleNode("/Configuration/AuthenticationStatus")).GetAttribute("value"));
            Assert.Equal(string.Empty, ((XmlElement)summary.SelectSingleNode("/Configuration/LastPolicyUpdate")).GetAttribute("value"));
            Assert.Empty(summary.SelectNodes("/Configuration/PolicyList/Policy"));
        }

        [Fact]
        public void TheServiceIsReachedAtItsIpcPath()
        {
            Assert.Equal("ipc://" + SecurityAgentConsts.IPCRemotingServicePort + "/" + SecurityAgentConsts.IPCRemotingServiceURI, SecurityAgentConsts.IPCFullServicePath);
            Assert.Equal("SDPAgentService", SecurityAgentConsts.IPCRemotingServicePort);
            Assert.Equal("App_3p1", SecurityAgentConsts.GetSpecificSessionName("App", 3, "p1"));
        }

        [Fact]
        public void AnOldReportsDeviceWithoutASetupClassIsReadWithAnEmptyClassGuid()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<NetworkInfo><Computer Name='a'><DeviceInfo><VID>0781</VID><SetupClass>__NOSuchProp__</SetupClass></DeviceInfo></Computer></NetworkInfo>");

            Computer computer = new Reader(path, false).Cast<Computer>().Single();
            File.Delete(path);

            Device device = Assert.Single(computer.Devices.Cast<Device>());
            Assert.Equal("0781", device.VID);
            Assert.Equal(Guid.Empty, device.ClassGuid);
        }
    }
}
