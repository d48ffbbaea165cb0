/*
 * Chooses a file encryptor for an incident: when the context carries WindowsSessionIdInt32, the
 * encryptor gets that session id converted to UInt32; otherwise it uses the parameterless
 * constructor.
 */
using System;
using System.Linq;

using Caltavex.Utils.Crypto;

namespace Caltavex
{
    public class UserSessionFileEncryptorFactory : IFileEncryptorFactory
    {
        public IFileEncryptor GetFileEncryptor(Common.Policy.Inspector.Context incidentContext)
        {
            if (incidentContext != null && incidentContext.Contains("WindowsSessionIdInt32"))
            {
                return new UserSessionFileEncryptor(Convert.ToUInt32(incidentContext.GetNonString("WindowsSessionIdInt32")));
            }
            else
            {
                return new UserSessionFileEncryptor();
            }
        }
    }
}
