/*
 * Serializable record mapping a numeric IP address range, start to end, to a country code.
 */
using System.Runtime.Serialization;

namespace LogViewLib
    {
    [ System.Serializable ]
    [ DataContract ]
    public class IPRange
        {
        [ DataMember ]
        public uint IPStart;
        [ DataMember ]
        public uint IPEnd;

        [ DataMember ]
        public string Country;
        }
    }
