using System;
using System.Net;
using System.Web;

namespace TELVINIA.Utils.Net
{
    internal static class Utils
    {
        public static bool IsLocalIpAddress(string host)
        {
            try
            { // get host IP addresses
                // Throws for an unknown or malformed host; the catch below turns any failure into
                // false.
                System.Net.IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get local IP addresses
                System.Net.IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (System.Net.IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP))
                        return true;
                    // is local address
                    foreach (System.Net.IPAddress localIP in localIPs)
                    {
                        // IPAddress.Equals compares family and bytes, and for IPv6 the scope id
                        // too, so the same address with a different scope does not match.
                        if (hostIP.Equals(localIP))
                            return true;
                    }
                }
            }
            catch
            {
                // nop
            }
            // Reached when nothing matched or resolution failed.
            return false;
        }
    }
}
