/*
 * Packs a number, product, major version and expiry date into a 10-byte record and converts it to
 * and from a 16-character key in four dash-separated groups, at five bits per character. GetRegKey
 * and SetRegKey are inverses for values inside the ranges SetRegKey accepts.
 */
using System;
using System.Text;

namespace LogViewLib
{
    [Serializable]
    public class RegData
    {
        public int Number;
        public short Product;
        public short MajorVersion;
        public DateTime Expires;

        public string GetRegKey()
        {
            // Layout: bytes 0-3 hold Number as BitConverter produces it, 4 the low byte of
            // MajorVersion, 5-6 Product, 7 the day, 8 the month and 9 the year modulo 100.
            byte[] data = new byte[10];
            byte[] bnumber = BitConverter.GetBytes(Number);
            for (int i = 0; i < 4; i++)
            {
                data[i] = bnumber[i];
            }
            data[4] = (byte)MajorVersion;
            byte[] bproduct = BitConverter.GetBytes(Product);
            for (int i = 0; i < 2; i++)
            {
                data[5 + i] = bproduct[i];
            }
            data[7] = (byte)Expires.Day;
            data[8] = (byte)Expires.Month;
            data[9] = (byte)(Expires.Year % 100);

            // Bytes 1-9 are XORed with byte 0, which itself stays unchanged, so applying the same
            // step again restores them.
            for (int i = 1; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ data[0]);
            }
                        string key = BytesToString(data);
            // 80 bits at 5 per character give exactly 16 characters, split into groups of 4.
            return key.Substring(0, 4) + "-" + key.Substring(4, 4) + "-" + key.Substring(8, 4) + "-" + key.Substring(12);
        }

        public bool SetRegKey(string key)
        {
            // Dashes and spaces are dropped, so the key is accepted with or without grouping.
            key = key.Replace("-", "").Replace(" ", "");
            byte[] data = StringToByte(key);
            for (int i = 1; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ data[0]);
            }
            // Fields are assigned before the range check, so a false result still leaves Number,
            // MajorVersion and Product changed; Expires changes only on success.
            Number = BitConverter.ToInt32(data, 0);
            MajorVersion = (short)data[4];
            Product = BitConverter.ToInt16(data, 5);
            int day = data[7];
            int month = data[8];
            // Two-digit years map to 2000-2099, and the year check then rejects a stored year of
            // 0.
            int year = data[9] + 2000;
            if (day > 0 && day < 32 && month > 0 && month < 13 && year > 2000 && year < 2100 && MajorVersion > 0 && MajorVersion < 4 && Product >= 0 && Product < 100)
            {
                Expires = new DateTime(year, month, day);
                return true;
            }
            return false;
        }

        private string BytesToString(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            // Walks the 80 bits in 5-bit steps, least significant bits first. A group that crosses
            // a byte boundary (bmod above 3) takes its upper bits from the next byte; at pos 5,
            // for example, three bits come from byte 0 and two from byte 1. Values 0-9 become
            // digits and 10-31 the letters A to V.
            for (int pos = 0; pos < data.Length * 8; pos += 5)
            {

                int bPos = pos / 8;
                int bmod = pos % 8;
                int val = (data[bPos] >> bmod) & 0x1f;
                if (bmod > 3)
                {
                    val += (data[bPos + 1] << (8 - bmod)) & 0x1f;
                }
                int num;
                if (val < 10)
                {
                    num = val + '0';
                }
                else
                {
                    num = val - 10 + 'A';
                }
                sb.Append(Encoding.Default.GetChars(new byte[] { (byte)num })[0]);
            }
            return sb.ToString();
        }

        private byte[] StringToByte(string text)
        {
            // Eight characters carry 40 bits, i.e. five bytes, so a 16-character key yields 10
            // bytes.
            byte[] data = new byte[text.Length / 8 * 5];
            for (int pos = 0; pos < text.Length; pos++)
            {
                byte[] bnum = Encoding.Default.GetBytes(new char[] { text[pos] });
                int num;
                // Characters at or above 'A' count from 10 and others from '0', reversing
                // BytesToString; each 5-bit value is ORed in at bit pos*5 and spills into the next
                // byte when it crosses a boundary.
                if (bnum[0] >= 'A')
                {
                    num = bnum[0] - 'A' + 10;
                }
                else
                {
                    num = bnum[0] - '0';
                }
                int bpos = pos * 5 / 8;
                int bmod = (pos * 5) % 8;
                data[bpos] = (byte)(data[bpos] | (num << bmod));
                if (bmod > 3)
                {
                    data[bpos + 1] = (byte)(data[bpos + 1] | (num >> (8 - bmod)));
                }
            }
            return data;
        }
    }
}
