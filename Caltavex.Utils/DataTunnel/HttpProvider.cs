namespace Caltavex.Utils.DataTunnel
{
    /// <summary>The HTTP transport of the DataTunnel client; a request that takes longer than the timeout fails.</summary>
    public class HttpProvider
    {
        public HttpProvider(int requestTimeoutMilliseconds)
        {
            RequestTimeoutMilliseconds = requestTimeoutMilliseconds;
        }

        public int RequestTimeoutMilliseconds { get; private set; }
    }
}
