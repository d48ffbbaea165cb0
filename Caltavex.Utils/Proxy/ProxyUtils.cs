using System;
using System.Collections.Generic;
using System.Net;

namespace Caltavex.Utils.Proxy
{
    /// <summary>
    /// Reads the proxy configuration setting: "name=value" pairs separated by ';', with the
    /// names User, Password and Domain, e.g. "User=jo;Password=secret;Domain=CORP".
    /// </summary>
    public static class ProxyUtils
    {
        private sealed class ProxyConfiguration : IProxyConfiguration
        {
            private readonly NetworkCredential credential_;

            public ProxyConfiguration(NetworkCredential credential)
            {
                credential_ = credential;
            }

            public NetworkCredential GetCredential()
            {
                return credential_;
            }

            public NetworkCredential GetCredential(string resource)
            {
                return credential_;
            }
        }

        /// <returns>The configuration, or null when the setting names no user.</returns>
        public static IProxyConfiguration ParseConfiguration(string configuration)
        {
            if (string.IsNullOrEmpty(configuration))
            {
                return null;
            }
            Dictionary<string, string> items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in configuration.Split(';'))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0)
                {
                    items[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1);
                }
            }
            string user, password, domain;
            if (!items.TryGetValue("User", out user) || string.IsNullOrEmpty(user))
            {
                return null;
            }
            items.TryGetValue("Password", out password);
            items.TryGetValue("Domain", out domain);
            return new ProxyConfiguration(new NetworkCredential(user, password ?? string.Empty, domain ?? string.Empty));
        }
    }
}
