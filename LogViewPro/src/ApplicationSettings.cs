/*
 * Holds the program's configurable lists as public fields: whois server host names, user-agent
 * patterns for known bots, and named IP networks. The fields and the parameterless constructor are
 * the shape that System.Xml.Serialization needs. A new instance starts with every list null, and
 * SetDefaultValues fills all three with a starter set.
 */
using System;
using System.Xml.Serialization;
using LogViewLib;

namespace LogViewPro
{
    [Serializable]
    public class ApplicationSettings
    {
        public string[] WhoisServers;
        public string[] KnownBots;

        public LogViewLib.Network[] Networks;

        /// <summary>
        /// Sets no field, so all three lists stay null until deserialization or SetDefaultValues
        /// assigns them.
        /// </summary>
        public ApplicationSettings() { }

        public void SetDefaultValues()
        {
            WhoisServers = new[] { "whois.ripe.net", "whois.arin.net", "whois.apnic.net", "whois.lacnic.net", "whois.afrinic.net" };
 
            // Builds one network with three ranges covering the private IPv4 blocks. Each range's
            // first and last addresses are converted to unsigned integers by AddrConv.
            Networks = new[] { new Network("Private Networks", new[] {
                new NetworkRange(AddrConv.StringToUInt("10.0.0.0"), AddrConv.StringToUInt("10.255.255.255")),
                new NetworkRange(AddrConv.StringToUInt("172.16.0.0"), AddrConv.StringToUInt("172.31.255.255")),
                new NetworkRange(AddrConv.StringToUInt("192.168.0.0"), AddrConv.StringToUInt("192.168.255.255"))
            })};

            // Patterns put an asterisk at the start, the end or both, and some carry none, such as
            // ia_archiver.
            KnownBots = new[]
            {
                "*Googlebot*",
                "Mediapartners-Google",
                "AdsBot-Google*",
                "AppEngine-Google*",
                "facebookexternalhit/*",
                "ia_archiver",
                "rogerbot*",
                "ADmantX*",
                "*bingbot*",
                "Mozilla/5.0 (compatible; GrapeshotCrawler*",
                "Mozilla/5.0 (compatible; AhrefsBot*",
                "Mozilla/5.0 (compatible; Baiduspider*",
                "Mozilla/5.0 (compatible; YandexBot*",
                "Mozilla/5.0 (compatible; Yahoo*",
                "Mozilla/5.0 (compatible; MJ12bot*",
                "Mozilla/5.0 (compatible; proximic*",
                "Mozilla/5.0 (compatible; DotBot*",
                "Mozilla/5.0 (compatible; BLEXBot*",
                "NimBus*",
                "F5*",
                "Mozilla/5.0 (compatible; SEOkicks*",
                "Sogou*",
                "Mozilla/5.0 (compatible; SemrushBot*",
                "Mozilla/5.0 (compatible; Qwantify*",
                "Website Monitor",
                "Mozilla/5.0 (compatible; PRTG Network Monitor*",
                "Linguee*"
            };

        }
    }
}
