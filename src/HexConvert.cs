using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LicenseManager
{
    public class HexConvert
    {
        /// <summary>
        /// Each char becomes at least two uppercase hex digits, so "AB" gives "4142"; a char above
        /// 0xFF yields four digits and no longer round-trips.
        /// </summary>
        public static string StringToHex(string input)
        {
            StringBuilder hexString = new(input.Length * 2);
            foreach (char c in input)
            {
                hexString.AppendFormat("{0:X2}", (int)c);
            }
            return hexString.ToString();
        }

        /// <summary>
        /// Consumes two digits per char, so an odd-length input throws from Substring.
        /// </summary>
        public static string HexToString(string hex)
        {
            StringBuilder sb = new();
            for (int i = 0; i < hex.Length; i += 2)
            {
                string hexChar = hex.Substring(i, 2);
                sb.Append((char)Convert.ToInt32(hexChar, 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Example: "AB" gives "4142", padded to 36 digits, then six groups of six:
        /// "414200-000000-000000-000000-000000-000000".
        /// </summary>
        public static string FormatHexString(string str)
        {
            // Convert the input string to hex
            string formattedString = Regex.Replace(StringToHex(str), @"\W", "");

            // Limit length to 36
            if (formattedString.Length > 36)
            {
                formattedString = formattedString.Substring(0, 36);
            }
            // Pad with '0' if the length is less than 36
            formattedString = formattedString.PadRight(36, '0');

            // Insert dashes after every six characters
            string result = System.Text.RegularExpressions.Regex.Replace(formattedString, ".{6}", "$0-");

            // Remove the last '-' if it exists
            return result.TrimEnd('-');
        }
    }
}
