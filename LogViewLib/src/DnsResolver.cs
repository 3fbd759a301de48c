using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace LogViewLib
{
    /// <summary>
    /// Perform DNS resolve operations centralized with a cache since requests often repeates for the same set of IP addresses
    /// </summary>
    public class DnsResolver
    {
        /// <summary>
        /// Static, so every DnsResolver instance shares one cache for the process and entries never
        /// expire.
        /// </summary>
        static Dictionary<string, string> dnsCache = new Dictionary<string, string>() ;

        /// <summary>
        /// Resolve a name
        /// </summary>
        /// <param name="ip">ip address</param>
        /// <param name="timeout">timeout</param>
        /// <returns></returns>
        public string Resolve(string ip, int timeout)
        {
            // Lookups that failed or timed out are cached with the IP as name, so they are not
            // retried.
            if (dnsCache.ContainsKey(ip))
            {
                return dnsCache[ip];
            }
            else
            {
                // Passed to the worker thread via the fields of an instance of its own, so a
                // lookup that outlives its timeout cannot overwrite the name of a later one.
                DnsResolver lookup = new DnsResolver();
                lookup.ip = ip;
                lookup.name = ip;

                Thread t = new Thread(lookup.Start);
                t.Start();
                // Waits at most timeout milliseconds; if the lookup is still running, the IP
                // itself is returned and cached while the thread keeps going.
                t.Join(timeout);
                // Swallows an Add that fails when another call stored the same IP first.
                try
                {
                    if (!dnsCache.ContainsKey(ip))
                    {
                        dnsCache.Add(ip, lookup.name);
                    }
                }
                catch
                {
                }
                return lookup.name;
            }
        }


        private void Start()
        {
            // Any resolve failure leaves name as the IP.
            try
            {
                var iphost = Dns.GetHostEntry(ip);
                this.name = iphost.HostName;
            }
            catch
            {
            }
        }

        string ip;
        string name;
    }
}
