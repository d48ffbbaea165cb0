using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Caltavex.Common.Cluster;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Tools.Troubleshooting.SDT.Core.Tasks;
using Caltavex.Utils.Broadcast;
using Caltavex.Utils.DB;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>Server nodes broadcasting through the database, and SDT's export of its tables.</summary>
    public class ClusterAndExportTests
    {
        private sealed class LocalBroadcaster : IMessageBroadcaster
        {
            public readonly List<string> Received = new List<string>();

            public bool BroadcastMessage(string message, object argument)
            {
                Received.Add(message);
                return true;
            }
        }

        [Fact]
        public void ABroadcastOfOneNodeReachesTheOthersThroughTheDatabase()
        {
            string alpha = ServerDb.Unique("alpha"), beta = ServerDb.Unique("beta"), message = ServerDb.Unique("dbConfigUpdated");
            ClusterNodeDataSource nodes = new ClusterNodeDataSource(ServerDb.Tracer, ServerDb.Factory, 5);
            foreach (string node in new[] { alpha, beta })
                nodes.InsertNode(node, ClusterNodeRole.Management,
                    new ManagementClusterNode(node, 8443, 8080, 443, 80, "cert", "thumb", "/install", "console", "server", "127.0.0.1").GetInfo());
            ClusterBroadcastDataSource fromBeta = new ClusterBroadcastDataSource(ServerDb.Tracer, ServerDb.Factory, beta, ClusterNodeRole.Management);
            LocalBroadcaster listeners = new LocalBroadcaster();
            ClusterBroadcastSamplerTask sampler = new ClusterBroadcastSamplerTask("sampler", ServerDb.Tracer, fromBeta, nodes, listeners, beta, ClusterNodeRole.Management);

            new ClusterBroadcastDataSource(ServerDb.Tracer, ServerDb.Factory, alpha, ClusterNodeRole.Management)
                .RegisterClusterBroadcast(message, new List<string> { "policyRsaConfig" });
            fromBeta.RegisterClusterBroadcast(message + "-own", null);
            object state;
            sampler.Execute(true, null, out state);

            Assert.Contains(message, listeners.Received);
            Assert.DoesNotContain(message + "-own", listeners.Received);
            Assert.True(nodes.IsNodeActive(beta, ClusterNodeRole.Management));
        }

        [Fact]
        public void SdtExportsTheTablesOfTheDatabaseThatDbinfoNames()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), ServerDb.Unique("tables"))).FullName;
            string name = ServerDb.Unique("export");
            ServerDb.Factory.ExecuteDBMethod((db, b) => db.Insert(b.InsertFromValues("licenseusage",
                new[] { b.ColumnName("ClientId"), b.ColumnName("HardwareType"), b.ColumnName("Features") }, new[] { b.Value(name), b.Value(1), b.Value(2L) })));
            File.WriteAllText(Path.Combine(dir, "trace.xml"), "<log4net/>");
            XmlDocument config = new XmlDocument();
            config.LoadXml("<Config><Context><Param Key='TraceConfig' Value='" + dir + "/trace.xml'/><Param Key='TempDir' Value='" + dir + "/Out'/></Context>" +
                           "<ExportTables Name='Tables'><Param Key='OutputDirectory' Value='" + dir + "'/><Param Key='Tables' Value='licenseusage,policies'/></ExportTables></Config>");
            TaskContext context = TaskContext.Create((XmlElement)config.DocumentElement.FirstChild);

            Assert.True(TaskFactory.Create(config.DocumentElement, (XmlElement)config.DocumentElement.LastChild, context).Execute());

            DataSet exported = new DataSet();
            exported.ReadXml(Path.Combine(dir, "licenseusage.xml"));
            Assert.Contains(exported.Tables["licenseusage"].Rows.Cast<DataRow>(), row => (string)row["clientid"] == name && (long)row["features"] == 2);
            Assert.True(File.Exists(Path.Combine(dir, "policies.xml")));
        }

        [Fact]
        public void AnApplicationExportedInTwoGroupsIsImportedIntoBoth()
        {
            DBPolicyDataSource policies = new DBPolicyDataSource(ServerDb.Tracer, ServerDb.Factory, "<exportImportPlugIns/>");
            PolicyDefinition repository = policies.GetDefsMetadata(new object[] { ReservedDefinitions.ApplicationGroupsRepository })[0];
            int first = new Random().Next(1000000, 1000000000);
            string[] groupValues = { first.ToString(), (first + 1).ToString() };
            foreach (string value in groupValues)
                repository.GenerateDefItem(value, ServerDb.Unique("group"), "");
            policies.CommitDef(repository, true, true);
            bool more;
            uint revision;
            IList<DefItem> groups = policies.GetAllDefItems(repository.Id, 65535, 0, null, false, false, false, null, out more, out revision);

            // the exporter's file of each group (AppInfoChannel__<old group item>.xml) holds the same application
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), ServerDb.Unique("appcontrol"))).FullName;
            string product = ServerDb.Unique("product");
            Dictionary<string, string> oldEntriesToNew = new Dictionary<string, string>();
            for (int oldGroup = 0; oldGroup < 2; oldGroup++)
            {
                DataTable apps = new DataTable("applicationinfo");
                foreach (string column in new[] { "pk", "installername", "type", "productname", "productcode", "productversion", "manufacturer", "contactinfo", "website" })
                    apps.Columns.Add(column, column == "pk" || column == "type" ? typeof(long) : typeof(string));
                apps.Rows.Add(7L, "setup.msi", 1L, product, "{0}", "1.0", "maker", "", "");
                apps.WriteXml(Path.Combine(dir, "AppInfoChannel__" + oldGroup + ".xml"), XmlWriteMode.WriteSchema);
                object newGroup = groups.Single(item => item.Value == groupValues[oldGroup]).Id;
                oldEntriesToNew[new DefinitionEntry((ulong)ReservedDefinitions.ApplicationGroupsRepository, oldGroup, 0).ToString()] =
                    new DefinitionEntry((ulong)ReservedDefinitions.ApplicationGroupsRepository, newGroup, 0).ToString();
            }

            AppControlExportImportPlugin plugin = new AppControlExportImportPlugin("appControl");
            plugin.Init(policies, dir, null);
            ServerDb.Factory.ExecuteDBMethod((db, b) =>
            {
                db.StartTransaction(IsolationLevel.Serializable);
                plugin.ImportingDefItem(null, null, db);
                plugin.ImportedDefItem(oldEntriesToNew, db);
                db.Commit();
            });

            DataTable memberships = ServerDb.Factory.ExecuteDBMethod((db, b) => db.Select(b.Select(new IExpression[] { b.ColumnName("groupid") },
                new[] { b.FromClause("applicationgroups"), b.FromClause("applicationinfo") },
                PredicateUtils.CombinePredicates(b, new List<IPredicate> { PredicateUtils.CreateEqualsPredicate(b, "productname", product),
                    PredicateUtils.CreateEqualsPredicate(b, "applicationgroups.type", 1), b.BinaryPred(BinOperators.Eq, b.ColumnName("id"), b.ColumnName("pk")) }, BinOperators.And), null, null)));
            Assert.Equal(groupValues, memberships.Rows.Cast<DataRow>().Select(row => row[0].ToString()).OrderBy(value => value));
        }
    }
}
