/*
 * Lenient string conversions that return 0 instead of throwing on bad input, plus helpers that
 * turn ASCII and hex strings into byte arrays.
 */
using System;
using System.Linq;

namespace LanvaVo.Services
{
    public static class StringTools
    {
        public static int ToInt(this string a)
        {
            int ret = 0;
            int.TryParse(a, out ret);
            return ret;
        }

        public static double ToDouble(this string a)
        {
            // Both separators are mapped to the current culture's one, so "3.5" and "3,5" both
            // parse as 3.5 whether the culture uses a point or a comma.
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                a = a.Replace('.', ',');
            }
            else
            {
                a = a.Replace(',', '.');
            }

            double ret;
            double.TryParse(a, out ret);
            return ret;
        }

        public static decimal ToDecimal(this string a)
        {
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                a = a.Replace('.', ',');
            }
            else
            {
                a = a.Replace(',', '.');
            }

            decimal ret;
            decimal.TryParse(a, out ret);
            return ret;
        }

        public static byte[] ToByteArray(this string text)
        {

            return System.Text.Encoding.ASCII.GetBytes(text);
        }

        public static byte[] HexStringToByteArray(this string hex)
        {
            hex = hex.Replace(" ", "");

            // Spaces are removed first, then each pair of hex digits starting at an even index
            // becomes one byte, so "0A ff" gives 0x0A, 0xFF. An odd count of digits makes
            // Substring throw.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }
    }
}
