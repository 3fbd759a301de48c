/*
 * Groups addresses, given as unsigned numbers, into 256-aligned blocks with hit counts, then joins
 * blocks that touch into larger ranges sorted by start.
 */
using System;
using System.Collections.Generic;

namespace LogViewLib
{
    public static class NetworkFinder
    {
        public static List<NetworkFinderRange> FindNetworks(List<uint> ips)
        {
            // Example: addresses 5, 300 and 600 fall in blocks starting at 0, 256 and 512; these
            // touch, so the result is one range from 0 of size 768 with Count 3.
            List<NetworkFinderRange> ranges = MergeNetworks(ips, 0x100);
            ranges.Sort((a, b) => { return a.IPFrom.CompareTo(b.IPFrom); });
            // The index advances only when no merge happened, so one range can absorb a whole run
            // of neighbours; the first range's IP is kept.
            for (int i = 0; i < ranges.Count - 1; )
            {
                if (ranges[i].IPFrom + ranges[i].Size == ranges[i + 1].IPFrom)
                {
                    ranges[i].Size = ranges[i].Size + ranges[i + 1].Size;
                    ranges[i].Count = ranges[i].Count + ranges[i + 1].Count;
                    ranges.RemoveAt(i + 1);
                }
                else
                {
                    i++;
                }
            }
            return ranges;

        }

        private static List<NetworkFinderRange> MergeNetworks(List<uint> ips, uint size)
        {
            Dictionary<uint, NetworkFinderRange> ranges = new Dictionary<uint, NetworkFinderRange>();
            foreach (uint ip in ips)
            {
                // Rounds down to a multiple of size, e.g. 300 / 256 * 256 = 256.
                uint cIp = (ip / size) * size;
                if (ranges.ContainsKey(cIp))
                {
                    NetworkFinderRange r = ranges[cIp];
                    // IP holds the first address only while its block has one hit; from the second
                    // hit on, it holds the block start.
                    r.IP = cIp;
                    r.Count++;
                }
                else
                {
                    ranges.Add(cIp, new NetworkFinderRange(ip, cIp, size, 1));
                }
            }
            return new List<NetworkFinderRange>(ranges.Values);
        }
    }

    public class NetworkFinderRange
    {
        public uint IP;
        public uint IPFrom;
        public uint Size;
        public int Count;
        public NetworkFinderRange(uint ip, uint ipfrom, uint size, int count)
        {
            IP = ip;
            IPFrom = ipfrom;
            Size = size;
            Count = count;
        }
    }
}
