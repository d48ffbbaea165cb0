/*
 * Classifies a user name by the prefix it starts with and removes that prefix. The two prefix
 * fields come from ClientConstants. IsLocalUsersName and IsCertificateAuthenticationRequest are
 * the two prefix tests. CleanPrefixes and GetUserAuthenticationType both run these tests in the
 * same order: local first, then certificate.
 */
using System;

namespace Caltavex
{
    namespace Common
    {
        namespace Authentication
        {
            /// <summary>
            /// Common user authentication utility methods
            /// </summary>
            public static class AuthenticationUtils
            {
                /// <summary>
                /// Read from ClientConstants once, when the class is first initialized; every
                /// prefix test and substring length in this class uses these two fields.
                /// </summary>
                public static readonly string LocalUsersPrefix = ClientConstants.LocalUsersPrefix;
                public static readonly string CertificateAuthenticationPrefix = ClientConstants.CertificateAuthenticationPrefix;

                /// <summary>
                /// Determines whether a given named is for a local user
                /// </summary>
                /// <param name="userName">a potentially full username (e.g. "xyx\usera")</param>
                /// <returns></returns>
                public static bool IsLocalUsersName(string userName)
                {
                    // Null or empty names are never treated as local, so callers can pass either
                    // without checking first.
                    if (String.IsNullOrEmpty(userName))
                    {
                        return false;
                    }

                    return userName.StartsWith(LocalUsersPrefix);
                }

                /// <summary>
                /// Clean authentication prefixes from a user name
                /// </summary>
                /// <param name="userName"></param>
                /// <returns></returns>
                public static string CleanPrefixes(string userName)
                {
                    // Only one prefix is ever removed: once the local prefix matches, the
                    // certificate test is not run, even if the rest of the name starts with the
                    // certificate prefix. A name made of LocalUsersPrefix followed by usera comes
                    // back as usera.
                    if (IsLocalUsersName(userName))
                    {
                        return userName.Substring(LocalUsersPrefix.Length);
                    }

                    if (IsCertificateAuthenticationRequest(userName))
                    {
                        return userName.Substring(CertificateAuthenticationPrefix.Length);
                    }

                    return userName;
                }

                public static bool IsCertificateAuthenticationRequest(string userName)
                {
                    if (String.IsNullOrEmpty(userName))
                    {
                        return false;
                    }

                    return userName.StartsWith(CertificateAuthenticationPrefix);
                }

                /// <summary>
                /// Null, empty or unprefixed names fail both tests and fall through to Domain; the
                /// local test wins when both prefixes could apply.
                /// </summary>
                public static UserAuthenticationType GetUserAuthenticationType(string username)
                {
                    if (IsLocalUsersName(username))
                    {
                        return UserAuthenticationType.Local;
                    }

                    if (IsCertificateAuthenticationRequest(username))
                    {
                        return UserAuthenticationType.Pki;
                    }

                    return UserAuthenticationType.Domain;

                }
                
            }
        }
    }
}
