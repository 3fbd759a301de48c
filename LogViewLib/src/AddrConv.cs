using System;

namespace LogViewLib
{
    /// <summary>
    /// Address parsing utilities
    /// </summary>
    public class AddrConv
    {
        /// <summary>
        /// Convert an IP address in string to uint format
        /// </summary>
        /// <param name="addrStr"></param>
        /// <returns></returns>
        public static uint StringToUInt(string addrStr)
        {
            uint temp;
            uint address = 0;
            uint mul = 1;
            uint mul2 = 1;
            for (int j = addrStr.Length - 1; j >= 0; j--)
            {
                // Each dot moves to the next octet to the left, shifting its weight by 8 bits and
                // restarting the decimal place value at that weight.
                if (addrStr[j] == '.')
                {
                    mul2 = mul2 << 8;
                    mul = mul2;
                }
                else
                {
                    // Every non-dot character is taken as a decimal digit with no range check;
                    // callers are expected to pass only digits and dots, see IsNumeric.
                    temp = (uint)(addrStr[j] - '0');
                    address += temp * mul;
                    mul *= 10;
                }
            }
            return address;
        }

        /// <summary>
        /// Quick test for numeric address
        /// </summary>
        /// <param name="addrStr"></param>
        /// <returns></returns>
        public static bool IsNumeric(string addrStr)
        {
            // Accepts any mix of digits and dots, so an empty string or "1..2" also returns true;
            // this is a cheap filter ahead of StringToUInt, not a full validation.
            for (int i = 0; i < addrStr.Length; i++)
            {
                if (!char.IsDigit(addrStr[i]) && addrStr[i] != '.')
                {
                    return false;
                }
            }
            return true;

        }


        /// <summary>
        /// Convert an uint format IP address back into string
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public static string UIntToString(uint addr)
        {
            return ((addr >> 24) & 255).ToString() + "."
                + ((addr >> 16) & 255).ToString() + "."
                + ((addr >> 8) & 255).ToString() + "."
                + (addr & 255).ToString();
        }

    }
}
