using Caltavex.Common.Domain;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>The eDirectory provider over LDAP, against the OpenLDAP server of tests/db/start-slapd.sh.</summary>
    public class DirectoryTests
    {
        private static IDirectoryProvider Provider(string password)
        {
            return DirectoryProviderFactory.GetProvider(new DirectoryProviderConfig("<provider provider=\"eDirectory\" server=\"127.0.0.1:3890\" " +
                "baseDn=\"o=caltavex\" eDirUser=\"cn=admin,o=caltavex\" eDirPassword=\"" + password + "\" />", ServerDb.Tracer));
        }

        /// <summary>
        /// Binds and reads the base entry. (Under Mono, System.DirectoryServices returns every
        /// attribute as text and a refused bind as an LdapException, so the synchronisation, which
        /// reads the binary GUIDs, and the refusal's COMException path are not reached here.)
        /// </summary>
        [Fact]
        public void TheDirectoryServerIsReachedWithTheConfiguredUser()
        {
            Provider("caltavex").Validate();
        }
    }
}
