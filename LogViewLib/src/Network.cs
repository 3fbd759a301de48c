/*
 * Names a set of address ranges held as unsigned 32-bit numbers and tests whether an address falls
 * inside one of them.
 */
using System.Collections.Generic;
using System.Linq;

namespace LogViewLib
{
    public struct Network
    {
        public string Name;
        public NetworkRange[] Ranges;

        public Network(string name, IEnumerable<NetworkRange> ranges)
        {
            Name = name;
            Ranges = ranges.ToArray();
        }

        public bool IsInNetwork(uint ip)
        {
            // Linear scan; both ends of each range are inclusive.
            for (int i = 0; i < Ranges.Length; i++)
            {
                if (ip >= Ranges[i].IPStart && ip <= Ranges[i].IPEnd)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
