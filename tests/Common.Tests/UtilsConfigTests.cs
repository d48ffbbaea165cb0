using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Caltavex.Common.Cluster;
using Caltavex.Common.Login;
using Caltavex.Common.Mail;
using Caltavex.Utils.Config;
using Caltavex.Utils.DB;
using Caltavex.Utils.DB.SQLite;
using Caltavex.Utils.DependencyInjection;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.Trace;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>Configurations kept in XML, the component container, and the licence seat counter.</summary>
    public class UtilsConfigTests
    {
        [Fact]
        public void ConfigurationItemsKeepTheirTypesThroughXml()
        {
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration();
            config.AcquireModificationLock();
            config["RefreshInterval"] = 30000L;
            config["Retries"] = 3;
            config["UseBITS"] = true;
            config["Role"] = ClusterNodeRole.Mobile;
            config["Server"] = "policy <server>";
            config["Proxy"] = null;
            config.ReleaseModificationLock();

            ReadWriteMemoryConfiguration read = ConfigurationUtils.CreateFromString(ConfigurationUtils.WriteToString(config));

            Assert.Equal(6, read.ItemCount);
            Assert.Equal(30000L, read["RefreshInterval"]);
            Assert.Equal(3, read["Retries"]);
            Assert.Equal(true, read["UseBITS"]);
            Assert.Equal(ClusterNodeRole.Mobile, (ClusterNodeRole)read["Role"]);
            Assert.Equal("policy <server>", read["Server"]);
            Assert.True(read.HasItem("Proxy"));
            Assert.Null(read["Proxy"]);
        }

        [Fact]
        public void ItemsAreReadFromTheAddElementsOnly()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<Controller name='c' dll='d.dll'><add key='Interval' value='5' type='System.Int32'/><note/><add key='Name' value='x'/></Controller>");
            IDictionary items = new Hashtable();

            ConfigurationUtils.FillItemsFromXml(items, document.DocumentElement);

            Assert.Equal(2, items.Count);
            Assert.Equal(5, items["Interval"]);
            Assert.Equal("x", items["Name"]);
        }

        [Fact]
        public void ItemsAreWrittenOnlyUnderTheModificationLock()
        {
            ReadWriteMemoryConfiguration config = new ReadWriteMemoryConfiguration();

            Assert.Throws<InvalidOperationException>(() => config["a"] = 1);
            Assert.Throws<InvalidOperationException>(() => config.RemoveItem("a"));
            Assert.Throws<KeyNotFoundException>(() => config["a"]);
        }

        [Fact]
        public void ALayeredConfigurationReadsTheFirstLayerThatHasTheItem()
        {
            ReadWriteMemoryConfiguration merged = new ReadWriteMemoryConfiguration(new Hashtable { { "globalPolicyBody", "merged" } });
            ReadWriteMemoryConfiguration publish = new ReadWriteMemoryConfiguration(new Hashtable { { "globalPolicyBody", "original" }, { "policySymKey", "k" } });
            IConfiguration layered = new ReadOnlyLayeredConfiguration(new IConfiguration[] { merged, publish });

            Assert.Equal("merged", layered["globalPolicyBody"]);
            Assert.Equal("k", layered["policySymKey"]);
            Assert.Equal(2, layered.ItemCount);
            Assert.Throws<NotSupportedException>(() => layered["policySymKey"] = "other");
        }

        public interface IRepository { }
        public interface IReadWriteRepository { }
        public interface IManager { IRepository Repository { get; } IConfiguration Config { get; } }
        public sealed class Repository : IRepository, IReadWriteRepository { }
        public sealed class Manager : IManager
        {
            public Manager(IRepository repository, IConfiguration config) { Repository = repository; Config = config; }
            public IRepository Repository { get; private set; }
            public IConfiguration Config { get; private set; }
        }

        [Fact]
        public void ComponentsAreBuiltWithTheirDependenciesAndForwardedInterfacesShareOne()
        {
            IConfiguration serviceConfig = new ReadWriteMemoryConfiguration();
            DIUtils.InitializeContainer();
            try
            {
                DIUtils.AddDependencyInstance<IConfiguration>("ServiceConfig", serviceConfig);
                DIUtils.AddComponent<Repository>(typeof(IRepository).Name, ComponentLifestyle.Singleton);
                DIUtils.AddComponentInterface(typeof(IRepository), typeof(IReadWriteRepository));
                DIUtils.AddComponent<Manager>(typeof(IManager).Name, ComponentLifestyle.Transient);

                IManager manager = DIUtils.GetComponent<IManager>();

                Assert.Same(serviceConfig, manager.Config);
                Assert.Same(DIUtils.GetComponent<IRepository>(), manager.Repository);
                Assert.Same(manager.Repository, DIUtils.GetComponent<IReadWriteRepository>());
                Assert.NotSame(manager, DIUtils.GetComponent<IManager>());
                Assert.Same(serviceConfig, DIUtils.GetComponent<IConfiguration>("ServiceConfig"));
                Assert.Throws<KeyNotFoundException>(() => DIUtils.GetComponent("PerformanceCountersFactory"));
            }
            finally
            {
                DIUtils.CloseContainer();
            }
        }

        [Fact]
        public void LicenceSeatsAreRefusedOnceTheLimitIsReached()
        {
            string dbPath = Path.Combine(Path.GetTempPath(), "seats-" + Guid.NewGuid() + ".db");
            Tracer tracer = TracerFactory.GetTracer(typeof(UtilsConfigTests));
            using (IDBManagerFactory factory = PooledDBManagerFactory.Instance(new SQLiteDBProvider(tracer, new DBInfo(null, dbPath, DBProviders.SQLite))))
            {
                factory.ExecuteDBMethod((db, builder) => db.ExecuteNonQuery("CREATE TABLE licenseusage (ClientId TEXT, HardwareType INTEGER, Features INTEGER)"));
                Func<IList<string>, ulong> bits = names => { ulong mask = 0; foreach (string name in names) mask |= name == "Protector" ? 1UL : 2UL; return mask; };
                ILicenseUsageTracker seats = new LicenseUsageDBTracker(bits, factory);

                Assert.True(seats.ServeSeat("Protector", 1, "pc1", 2));
                Assert.True(seats.ServeSeat("Protector", 1, "pc2", 2));
                Assert.False(seats.ServeSeat("Protector", 1, "pc3", 2));
                Assert.True(seats.ServeSeat("Protector", 1, "pc1", 2));
                Assert.True(seats.ServeSeat("Inspector", 1, "pc1", 1));
                Assert.Equal(2, seats.GetServedSeatCount());
                Assert.Equal(1, seats.GetServedSeatCount(new[] { "Inspector" }));

                Assert.Equal(1, seats.UnserveSeats(new[] { "Protector" }, 1, new[] { "pc1", "pc3" }));
                Assert.False(seats.IsSeatServed("pc1", 1, new[] { "Protector" }));
                Assert.True(seats.IsSeatServed("pc1", 1, null));
                Assert.True(seats.ServeSeat("Protector", 1, "pc3", 2));

                seats.RenameSeat(1, "pc3", "pc3-new");
                Assert.True(seats.IsSeatServed("pc3-new", 1, new[] { "Protector" }));
                Assert.False(seats.ServeSeat("Protector", 1, "pc4", 2));
            }
            File.Delete(dbPath);
        }

        [Fact]
        public void AMailSenderInUseKeepsItsCountAndCannotBeRemoved()
        {
            MailManager mail = new MailManager("<mailSenders/>");
            mail.AddSender(MailSender.GetSender("alerts@corp", "smtp", "25", false));
            mail.SenderSelected("alerts@corp");
            mail.SetSender(MailSender.GetSender("alerts@corp", "smtp2", "25", false));

            Assert.Equal(1, mail.GetSenderRefCount("alerts@corp"));
            Assert.Throws<SOperationAbortedException>(() => mail.RemoveSender("alerts@corp"));
            mail.SenderUnselected("alerts@corp");
            mail.RemoveSender("alerts@corp");
            Assert.False(mail.IsSenderExist("alerts@corp"));
        }

        [Fact]
        public void RightsHoldOnlyWhenAllTheRequestedOnesAreGranted()
        {
            AccessRights rights = new AccessRights("<accessRights><accessRight resource='policies' right='Read'/></accessRights>");

            Assert.True(rights.HasRights(ServerResourceNames.Policies, AccessRights.Rights.Read));
            Assert.False(rights.HasRights(ServerResourceNames.Policies, AccessRights.Rights.Read | AccessRights.Rights.Write));
            Assert.False(rights.HasRights(ServerResourceNames.Logs, AccessRights.Rights.Read));
        }
    }
}
