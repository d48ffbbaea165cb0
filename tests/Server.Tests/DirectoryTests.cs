using System;
using System.Data;
using Caltavex.Common.Domain;
using Caltavex.Utils.DB;
using Caltavex.Utils.Exceptions;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>The eDirectory provider over LDAP, against the OpenLDAP server of tests/db/start-slapd.sh.</summary>
    public class DirectoryTests
    {
        /// <summary>
        /// The searches bind anonymously (the test server lets anyone read): Mono's LDAP library, when
        /// it closes a connection bound with a password, sends the unbind, closes the socket and then
        /// aborts its reader thread, which may have ended meanwhile, so a loaded machine fails a
        /// search now and then with a NullReferenceException inside the library.
        /// </summary>
        private static DirectoryProviderConfig Config(string user, string password)
        {
            return new DirectoryProviderConfig("<provider provider=\"eDirectory\" server=\"127.0.0.1:3890\" " +
                "baseDn=\"o=caltavex\" eDirUser=\"" + user + "\" eDirPassword=\"" + password + "\" />", ServerDb.Tracer);
        }

        /// <summary>
        /// A synchronisation as the server runs it: the OUs, groups and users go into the domain
        /// tables, and the resolver then finds a user with its OU and its group.
        /// </summary>
        [Fact]
        public void UsersAndGroupsAreSynchronisedFromTheDirectory()
        {
            DirectoryProviderFactory.SetDirectoryProviderConfig(Config("", ""));
            IDirectoryProvider provider = DirectoryProviderFactory.Provider;
            DBDomainManagerDataSource domain = new DBDomainManagerDataSource(ServerDb.Factory, (Caltavex.Common.Events.SubmitServerEventDelegate)null, null);
            provider.Validate();
            string dcPath;
            bool incremental = provider.BeginSynchronization(true, null, out dcPath);
            using (ILock syncLock = domain.SynchronizationLock)
            {
                Assert.True(domain.UpdateContainers(provider.GetAllDomainsAndOUs(), syncLock, !incremental, true));
                DataTable containers = domain.GetAllContainers(syncLock);
                Assert.True(domain.UpdateGroups(provider.GetAllGroups(), containers, syncLock, !incremental));
                int users;
                Assert.True(domain.UpdateUsers(provider.GetAllUsers(), containers, syncLock, !incremental, out users));
                Assert.Equal(2, users);
            }
            provider.EndSynchronization(null);

            uint[] paths, types, groups;
            Assert.NotEqual(0u, new CachingDomainObjectResolver(domain).GetDomainInfoForUser("alice.sales.caltavex", out paths, out types, out groups));
            Assert.Contains((uint)DirectoryObject.ObjectType.OU, types);
            Assert.Equal("Staff.Sales.caltavex", domain.GetDirectoryObjects(new[] { DirectoryObject.ObjectType.Group }, groups, new[] { "" })[0].Name);
        }

        /// <summary>A DN with an escaped comma or parentheses still gives a valid member filter.</summary>
        [Fact]
        public void GroupsOfADnWithSpecialCharactersAreLookedUp()
        {
            DirectoryProviderFactory.SetDirectoryProviderConfig(Config("", ""));
            Assert.Empty(DirectoryProviderFactory.Provider.GetGroupsMemberships(@"cn=Jones\, Bob (temp),ou=Sales,o=caltavex"));
        }

        [Fact]
        public void UnservingByHostNamesReachesTheClientsNamedAndThoseOfTheConflictingDns()
        {
            string single = ServerDb.Unique("pc"), twin = ServerDb.Unique("twin");
            uint dn = (uint)new Random().Next(1000000, int.MaxValue);
            ServerDb.Factory.ExecuteDBMethod((db, b) =>
            {
                foreach (object[] row in new[] { new object[] { single, 1L }, new object[] { twin, (long)dn } })
                    db.Insert(b.InsertFromValues("computers", new[] { b.ColumnName("Name"), b.ColumnName("DN"), b.ColumnName("ClientId"), b.ColumnName("EndpointStatus") },
                        new[] { b.Value(row[0]), b.Value(row[1]), b.Value(row[0]), b.Value(1) }));
            });
            DBDomainManagerDataSource domain = new DBDomainManagerDataSource(ServerDb.Factory, (Caltavex.Common.Events.SubmitServerEventDelegate)null, null);

            Assert.Equal(2, domain.UnserveClientsByHostNames(new[] { single }, new[] { dn }));
        }

        [Fact]
        public void ARefusedLoginIsAFailureToConnect()
        {
            SOperationAbortedException e = Assert.Throws<SOperationAbortedException>(() => DirectoryProviderFactory.GetProvider(Config("cn=admin,o=caltavex", "wrong")).Validate());
            Assert.Equal(Errors.Communication_DirectoryConnectFailed, e.Error);
        }
    }
}
