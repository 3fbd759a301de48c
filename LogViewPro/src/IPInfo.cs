/*
 * An address range held as two uint values, with a country and four counts that IPComparer sorts
 * by.
 */
namespace LogViewPro
{
    public class IPInfo
    {
        public uint IPAddressFrom;
        public uint IPAddressTo;
        public int Sessions = 0;
        public int Pages = 0;
        public int Hits = 0;
        public int Counter = 0;
        public string Country;
    }
}
