using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Caltavex.Common.Agent.Interfaces;
using Caltavex.Common.Cluster;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Remoting;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>
    /// SDPAgent.exe -debug in gateway mode (WorkMode External), in a folder of its own with its own
    /// Mono registry, on the server database of bin/dbinfo.xml once PolicyServerDemo has written the
    /// server's configuration and a policy; a remoting client then reads its state as the tray does.
    /// </summary>
    public class GatewayTests : IDisposable
    {
        private readonly string folder_ = Path.Combine(Path.GetTempPath(), "gateway-" + Guid.NewGuid().ToString("N"));
        private Process agent_;

        public GatewayTests()
        {
            string bin = Path.GetDirectoryName(typeof(GatewayTests).Assembly.Location);
            Directory.CreateDirectory(folder_);
            foreach (string pattern in new[] { "*.dll", "*.exe*", "*.xml", "AgentLocalization.config" })
            {
                foreach (string file in Directory.GetFiles(bin, pattern))
                {
                    File.Copy(file, Path.Combine(folder_, Path.GetFileName(file)), true);
                }
            }
            File.Copy(Path.Combine(bin, "gateway", "AgentConfig.xml"), Path.Combine(folder_, "AgentConfig.xml"), true);
        }

        public void Dispose()
        {
            if (agent_ != null && !agent_.HasExited)
            {
                agent_.Kill();
            }
            Directory.Delete(folder_, true);
        }

        private Process Run_(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", arguments);
            start.WorkingDirectory = folder_;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder_, "registry");
            return Process.Start(start);
        }

        [Fact]
        public void TheGatewayServesThePoliciesOfTheServerDatabaseAndTheirChanges()
        {
            Match created = Regex.Match(Run_("PolicyServerDemo.exe").StandardOutput.ReadToEnd(), "Policy ([0-9]+) '([^']+)' created");
            Assert.True(created.Success);
            Caltavex.Stubs.SccMaker.Make(Path.Combine(folder_, "policy", "ClientConfig.scc"), "http://localhost:8080");
            agent_ = Run_("SDPAgent.exe -debug");
            Assert.Contains("SDPAgent running", agent_.StandardOutput.ReadLine() + agent_.StandardOutput.ReadLine());
            string log = Path.Combine(folder_, "SDPAgent.log");
            Eventually_(() => File.Exists(log) && ReadShared_(log).Contains("IPC Channel was registered"));

            ISecurityAgentFactory factory = (ISecurityAgentFactory)RemotingUtils.GetMarshaledRemoteObject(
                typeof(ISecurityAgentFactory), SecurityAgentConsts.IPCFullServicePath);
            ISecurityAgent gateway = (ISecurityAgent)RemotingUtils.GetMarshaledRemoteObject(typeof(ISecurityAgent), factory.GetSecurityAgentPipe(0, "test"));
            // The demo's policy applies to the machines in Not In Domain, as the gateway's host is.
            Func<uint> revision = () => gateway.GetConfiguration(0).ClientStates[SecurityFeatures.SETTINGS].EffectivePolicies
                .Single(p => p.Name == created.Groups[2].Value).Revision;
            Assert.Equal(1u, revision());

            // The server commits a new revision and tells the cluster; the gateway reads it from the database.
            DBPolicyDataSource policies = new DBPolicyDataSource(ServerDb.Tracer, ServerDb.Factory, "<exportImportPlugIns/>");
            DlpPolicy policy = policies.GetPolicy(uint.Parse(created.Groups[1].Value), true, false);
            int version;
            ((SettingsPolicyBody)policy.GetBody(SecurityFeatures.SETTINGS, out version))["RefreshInterval"] = 90;
            policies.CommitPolicy(policy, true, false);
            new ClusterBroadcastDataSource(ServerDb.Tracer, ServerDb.Factory, "server", ClusterNodeRole.Management)
                .RegisterClusterBroadcast("policyChanged", uint.Parse(created.Groups[1].Value));
            Eventually_(() => revision() == 2);

            agent_.StandardInput.WriteLine();
            Assert.True(agent_.WaitForExit(30000));
        }

        private static string ReadShared_(string path)
        {
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Waits up to a minute for the condition to hold.</summary>
        private static void Eventually_(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddMinutes(1);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "The condition did not hold within a minute");
                Thread.Sleep(500);
            }
        }
    }
}
