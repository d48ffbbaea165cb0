using System;
using System.Collections.Generic;
using System.IO;
using Caltavex.Common.Cluster;
using Caltavex.Utils.Broadcast;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.Trace;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>Server nodes register and keep alive in the cluster tables, and pass broadcasts to each other.</summary>
    public class ClusterTests : IDisposable
    {
        private readonly string dbPath_ = Path.Combine(Path.GetTempPath(), "cluster-" + Guid.NewGuid() + ".db");
        private readonly Tracer tracer_ = TracerFactory.GetTracer(typeof(ClusterTests));
        private readonly IDBManagerFactory factory_;

        public ClusterTests()
        {
            factory_ = PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer_, new DBInfo(null, dbPath_, DBProviders.SQLite)));
            factory_.ExecuteDBMethod((db, builder) =>
            {
                db.ExecuteNonQuery("CREATE TABLE clusternodes (ServerID INTEGER PRIMARY KEY AUTOINCREMENT, ServerName TEXT, NodeRole INTEGER, Timestamp DATETIME, BroadcastSequence INTEGER, Info TEXT)");
                db.ExecuteNonQuery("CREATE TABLE clusterbroadcast (SequenceID INTEGER PRIMARY KEY AUTOINCREMENT, ServerNode TEXT, NodeRole INTEGER, Message TEXT, Argument TEXT)");
            });
        }

        public void Dispose()
        {
            factory_.Dispose();
            File.Delete(dbPath_);
        }

        private sealed class LocalBroadcaster : IMessageBroadcaster
        {
            public readonly List<KeyValuePair<string, object>> Received = new List<KeyValuePair<string, object>>();

            public bool BroadcastMessage(string message, object argument)
            {
                Received.Add(new KeyValuePair<string, object>(message, argument));
                return true;
            }
        }

        private static ManagementClusterNode Node(string name)
        {
            return new ManagementClusterNode(name, 8443, 8080, 443, 80, "cert", "thumb", "/install", "console", "server", "127.0.0.1");
        }

        [Fact]
        public void ABroadcastReachesTheOtherNodesButNotItsSender()
        {
            ClusterNodeDataSource nodes = new ClusterNodeDataSource(tracer_, factory_, 5);
            nodes.InsertNode("alpha", ClusterNodeRole.Management, Node("alpha").GetInfo());
            nodes.InsertNode("beta", ClusterNodeRole.Management, Node("beta").GetInfo());
            ClusterBroadcastDataSource fromAlpha = new ClusterBroadcastDataSource(tracer_, factory_, "alpha", ClusterNodeRole.Management);
            ClusterBroadcastDataSource fromBeta = new ClusterBroadcastDataSource(tracer_, factory_, "beta", ClusterNodeRole.Management);
            LocalBroadcaster betaListeners = new LocalBroadcaster();
            ClusterBroadcastSamplerTask betaSampler = new ClusterBroadcastSamplerTask("sampler", tracer_, fromBeta, nodes, betaListeners, "beta", ClusterNodeRole.Management);

            fromAlpha.RegisterClusterBroadcast("dbConfigUpdated", new List<string> { "policyRsaConfig" });
            fromBeta.RegisterClusterBroadcast("policyPublished", null);
            object state;
            betaSampler.Execute(true, null, out state);

            KeyValuePair<string, object> received = Assert.Single(betaListeners.Received);
            Assert.Equal("dbConfigUpdated", received.Key);
            Assert.Equal(new List<string> { "policyRsaConfig" }, received.Value);
            Assert.Equal(2, nodes.GetActiveNodes(ClusterNodeRole.Management).Length);
            Assert.Equal(2L, nodes.GetNodeData("beta", ClusterNodeRole.Management).BroadcastSeqID);
            Assert.Equal(0UL, nodes.GetMinimumBroadcastID());

            // A second run sends nothing again.
            betaSampler.Execute(true, null, out state);
            Assert.Single(betaListeners.Received);
        }

        [Fact]
        public void ANodeThatStopsKeepingAliveIsInactiveAndDeleted()
        {
            ClusterNodeDataSource nodes = new ClusterNodeDataSource(tracer_, factory_, 5);
            nodes.InsertNode("alpha", ClusterNodeRole.Management, Node("alpha").GetInfo());
            nodes.InsertNode("beta", ClusterNodeRole.Management, Node("beta").GetInfo());
            factory_.ExecuteDBMethod((db, builder) => db.ExecuteNonQuery("UPDATE clusternodes SET Timestamp = DATETIME('now', 'localtime', '-6 minutes')"));
            nodes.UpdateTimeStamp("beta", ClusterNodeRole.Management);

            ClusterNode active = Assert.Single(nodes.GetActiveNodes());
            Assert.Equal("beta", active.Name);
            Assert.Equal(2, nodes.GetActiveNodes(10).Length);
            Assert.False(nodes.IsNodeActive("alpha", ClusterNodeRole.Management));
            Assert.Equal(1, nodes.DeleteInactiveNodes());
            Assert.Throws<NodeNotFoundException>(() => nodes.GetNodeData("alpha", ClusterNodeRole.Management));
            Assert.True(nodes.IsNodeActive("beta", ClusterNodeRole.Management));
        }

        [Fact]
        public void UsedBroadcastsAreDeletedUpToTheGivenId()
        {
            ClusterBroadcastDataSource broadcasts = new ClusterBroadcastDataSource(tracer_, factory_, "alpha", ClusterNodeRole.Management);
            broadcasts.RegisterClusterBroadcast("one", 1);
            broadcasts.RegisterClusterBroadcast("two", 2);
            broadcasts.RegisterClusterBroadcast("three", null);

            Assert.Equal(2, broadcasts.DeleteUsedMessages(2));
            ClusterBroadcast left = Assert.Single(broadcasts.GetUnsentBroadcasts(0));
            Assert.Equal("three", left.Message);
            Assert.Empty(left.Argument);
            Assert.Equal(3UL, broadcasts.GetMaxBroadcastID());
        }
    }
}
