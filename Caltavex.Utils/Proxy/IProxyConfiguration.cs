using System.Net;

namespace Caltavex.Utils.Proxy
{
    /// <summary>The credentials the agent gives its web proxy.</summary>
    public interface IProxyConfiguration
    {
        NetworkCredential GetCredential();

        /// <summary>The credentials for a request to the resource (a URL or host).</summary>
        NetworkCredential GetCredential(string resource);
    }
}
