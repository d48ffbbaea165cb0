/*
 * Integer codes for the client, gateway and reverse proxy products.
 */
namespace Caltavex.Common
{
    public enum Products : int
    {
        Client = 0,
        Gateway = 1,
        ReverseProxy = 2,
    }
}
