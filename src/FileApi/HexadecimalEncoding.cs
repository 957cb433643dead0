/*
 * Converts text to and from a hex string of its UTF-16 little-endian bytes, two uppercase digits
 * per byte, so "A" becomes "4100" and decodes back to "A".
 */
using System;
using System.Text;

namespace WelsaTro.FileApi
{
    internal class HexadecimalEncoding
    {
        public static string ToHexString(string str)
        {
            var sb = new StringBuilder();

            var bytes = Encoding.Unicode.GetBytes(str);
            foreach (var t in bytes)
            {
                sb.Append(t.ToString("X2"));
            }

            return sb.ToString();
        }

        public static string FromHexString(string hexString)
        {
            // Integer division drops an odd trailing digit, and a pair that is not hex makes
            // Convert.ToByte throw.
            var bytes = new byte[hexString.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return Encoding.Unicode.GetString(bytes);
        }
    }
}
