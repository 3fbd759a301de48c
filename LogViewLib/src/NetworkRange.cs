/*
 * Inclusive start and end of an address range as unsigned numbers, as checked by
 * Network.IsInNetwork.
 */
namespace LogViewLib
{
    public struct NetworkRange
    {
        public uint IPStart;
        public uint IPEnd;

        public NetworkRange(uint ipStart, uint ipEnd)
        {
            this.IPStart = ipStart;
            this.IPEnd = ipEnd;
        }
    }
}
