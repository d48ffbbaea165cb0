using System.IO;
using System.Net;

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

        /// <summary>
        /// Posts the body to the URL as the session and gives the response body. A server that
        /// cannot be reached, or answers with an error status, throws a WebException.
        /// </summary>
        public byte[] Post(string url, string sessionId, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = DataTunnelWireFormat.ContentType;
            request.Timeout = RequestTimeoutMilliseconds;
            request.ReadWriteTimeout = RequestTimeoutMilliseconds;
            request.Headers[DataTunnelWireFormat.SessionIdHeader] = sessionId;
            request.ContentLength = body.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (MemoryStream content = new MemoryStream())
            {
                responseStream.CopyTo(content);
                return content.ToArray();
            }
        }
    }
}
