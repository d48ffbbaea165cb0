using System;
using System.Diagnostics;
using System.IO;
using Caltavex.Common.Events;
using Caltavex.Common.InspectorEntities;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.SimonMessageProtocol;
using Caltavex.Utils;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Trace;
using Microsoft.Win32;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// The protector controller as the agent loads it: it publishes the protector policy through the
    /// publish chain into the registry, starts the engine (the stand-in bin/SimonPro.exe), which
    /// reads it, and reports the engine's state; suspending and resuming republish the policy.
    /// </summary>
    public class ProtectorTests
    {
        private const string UI_POLICY =
            "<uiPolicy version=\"16\"><security><portControl><port name=\"USB\" security=\"Block\" activityLogging=\"Log\" /></portControl>" +
            "<restrictedPorts><storageApproval antiVirusScan=\"Block\" authorizedAppAccess=\"Block\" autorun=\"Allow\" /></restrictedPorts>" +
            "<securityProperties><property name=\"InternalHardDiskEncryptionEnabled\" type=\"Boolean\">False</property>" +
            "<property name=\"DOKEncryptionType\" type=\"EncryptionTypes\">VirtualVolumeEncryption</property></securityProperties>" +
            "</security></uiPolicy>";

        private static string MachineKey
        {
            get { return SimonController.PoliciesKey + "\\Machine"; }
        }

        [Fact]
        public void APublishedPolicyReachesTheEngineWhichReportsProtectedUntilSuspended()
        {
            using (AgentServices services = new AgentServices())
            {
                IAgentController controller = LoadProtector_(services);
                try
                {
                    using (RegistryKey machine = Registry.LocalMachine.OpenSubKey(MachineKey))
                    {
                        Assert.NotNull(machine);
                        Assert.NotEqual(string.Empty, machine.GetValue(PublishConstants.PoliciesHash));
                        using (RegistryKey policy = machine.OpenSubKey(Assert.Single(machine.GetSubKeyNames())))
                        {
                            Assert.True((int)policy.GetValue(PublishConstants.PolicySizeValueName) > 0);
                            Assert.NotNull(policy.GetValue(PublishConstants.PolicyValueName + 1));
                        }
                    }
                    Assert.Equal(ProtectionStatus.Protected, controller.GetState().ClientState);

                    controller.Suspend();
                    Assert.Equal(ProtectionStatus.Suspended, controller.GetState().ClientState);

                    controller.Resume();
                    Assert.Equal(ProtectionStatus.Protected, controller.GetState().ClientState);
                }
                finally
                {
                    controller.Stop();
                    Registry.LocalMachine.DeleteSubKeyTree(SimonController.PoliciesKey, false);
                }
            }
        }

        [Fact]
        public void AnUnchangedPolicySetIsNotPublishedAgainUnlessForced()
        {
            using (AgentServices services = new AgentServices())
            {
                IAgentController controller = LoadProtector_(services);
                try
                {
                    string published = PublishedPolicyKey_();
                    services.Repository.RaisePolicyUpdated();
                    Assert.Equal(published, PublishedPolicyKey_());

                    // Suspending forces the publish, which writes the set anew.
                    controller.Suspend();
                    Assert.NotEqual(published, PublishedPolicyKey_());
                }
                finally
                {
                    controller.Stop();
                    Registry.LocalMachine.DeleteSubKeyTree(SimonController.PoliciesKey, false);
                }
            }
        }

        [Fact]
        public void AnEngineThatExitsUnaskedIsReportedAsTampering()
        {
            using (AgentServices services = new AgentServices())
            {
                IAgentController controller = LoadProtector_(services);
                try
                {
                    Engine_().Kill();

                    Event tampering = services.WaitForEvent(e => e.Id == Event.Ids.ClientTampering);
                    Assert.Equal(Event.SubIds.ProcessKilled.ToString(), tampering[Event.Attributes.TamperingCode]);
                }
                finally
                {
                    controller.Stop();
                    Registry.LocalMachine.DeleteSubKeyTree(SimonController.PoliciesKey, false);
                }
            }
        }

        /// <summary>The name of the one policy published under the machine's key.</summary>
        private static string PublishedPolicyKey_()
        {
            using (RegistryKey machine = Registry.LocalMachine.OpenSubKey(MachineKey))
            {
                return Assert.Single(machine.GetSubKeyNames());
            }
        }

        /// <summary>The engine process this test process started (found in /proc: Mono names it after mono).</summary>
        private static Process Engine_()
        {
            string parent = Process.GetCurrentProcess().Id.ToString();
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                int id;
                try
                {
                    if (int.TryParse(Path.GetFileName(folder), out id) &&
                        File.ReadAllText(folder + "/cmdline").Contains(SimonController.SIMON_EXECUTABLE) &&
                        // stat: "pid (name) state ppid ..."
                        File.ReadAllText(folder + "/stat").Split(')')[1].Trim().Split(' ')[1] == parent)
                    {
                        return Process.GetProcessById(id);
                    }
                }
                catch (IOException)
                {
                    // the process has gone meanwhile
                }
            }
            throw new InvalidOperationException("The engine is not running");
        }

        /// <summary>The controller, with a machine protector policy, the base agent policy and the policy keys in place.</summary>
        private static IAgentController LoadProtector_(AgentServices services)
        {
            // The agent's first start makes the keys the publish chain encrypts and signs with.
            SecuredPolicyCryptoService crypto = new SecuredPolicyCryptoService(TracerFactory.GetTracer(typeof(ProtectorTests)));
            crypto.SetEncryptionKey(null);
            crypto.SetSignatureKey(null);
            DIUtils.GetComponent<IDataRepository>().StoreData("defaultProtectorAgentPolicy",
                File.ReadAllText(Path.Combine(AgentServices.Bin, "DefaultProtectorAgentPolicy.xml")), false);
            DIUtils.AddDependencyInstance<ILegacyAgentInitializer>(typeof(ILegacyAgentInitializer).Name, Fake<ILegacyAgentInitializer>.Of());
            services.Set("ComputerName", "pc1");
            // The global settings the publish chain reads, which the agent merges from its $$$settings policies.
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
            services.Set("globalPolicyBody", settings.ToString());
            services.Repository.Policies.Add(DlpPolicy.CreatePolicy(
                "<dlpPolicy version=\"4\"><metadata name=\"Ports\" revision=\"3\" isPublished=\"True\" source=\"Unknown\" description=\"\" " +
                "policyVisibility=\"true\"><customAttributes /></metadata><bodies><body feature=\"$$$protector\" version=\"11\">" + UI_POLICY +
                "</body></bodies></dlpPolicy>", 7u, false));
            Registry.LocalMachine.DeleteSubKeyTree(SimonController.PoliciesKey, false);
            return services.Load("Caltavex.ProtectorController");
        }
    }
}
