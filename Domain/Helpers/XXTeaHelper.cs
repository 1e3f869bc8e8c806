/*
 * Encrypt packs the text's UTF-8 bytes little-endian into 32-bit words, adds a length word, runs
 * XXTEA rounds and Base64-encodes the words. Decrypt undoes each step in reverse and checks the
 * length word. KeyOf pads or cuts the key to 16 bytes, and both directions share the round
 * function MX.
 */
using System;
using System.Text;

namespace TELNERIO.Domain.Helpers
{
    /// <summary>
    /// XXTEA of the push protocol: Base64 of XXTEA over the UTF-8 text, the text's length kept in
    /// the last word, under a 128-bit key from the key's UTF-8 bytes.
    /// </summary>
    public static class XXTeaHelper
    {
        private const uint Delta = 0x9E3779B9;

        public static string Encrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            uint[] v = ToUInt32Array(Encoding.UTF8.GetBytes(text), true);
            return Convert.ToBase64String(ToByteArray(Encrypt(v, KeyOf(key)), false));
        }

        /// <summary>
        /// The text, or "" for empty input or data that this key cannot decrypt.
        /// </summary>
        public static string Decrypt(string base64, string key)
        {
            try
            {
                byte[] data = Convert.FromBase64String(base64 ?? string.Empty);
                // Ciphertext is whole 32-bit words, so a byte count that is zero or not a multiple
                // of 4, such as 6, is refused before decrypting.
                if (data.Length == 0 || data.Length % 4 != 0)
                {
                    return string.Empty;
                }
                byte[] bytes = ToByteArray(Decrypt(ToUInt32Array(data, false), KeyOf(key)), true);
                return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        private static uint[] KeyOf(string key)
        {
            byte[] k = new byte[16];
            byte[] bytes = Encoding.UTF8.GetBytes(key ?? string.Empty);
            // A key under 16 bytes is followed by zero bytes, and bytes past the 16th are dropped,
            // so keys sharing their first 16 UTF-8 bytes act alike.
            Array.Copy(bytes, k, Math.Min(bytes.Length, 16));
            return ToUInt32Array(k, false);
        }

        private static uint MX(uint sum, uint y, uint z, int p, uint e, uint[] k)
        {
            return (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3) ^ e] ^ z));
        }

        private static uint[] Encrypt(uint[] v, uint[] k)
        {
            int n = v.Length - 1;
            uint z = v[n], y, sum = 0, e;
            // The round count is 6 + 52 / words: 2 words give 32 rounds and 14 words give 9.
            int p, q = 6 + 52 / (n + 1);
            while (q-- > 0)
            {
                sum += Delta;
                e = sum >> 2 & 3;
                for (p = 0; p < n; p++)
                {
                    y = v[p + 1];
                    z = v[p] += MX(sum, y, z, p, e, k);
                }
                y = v[0];
                // After the loop p equals n, so the last word's step picks its key word as
                // position n; Decrypt undoes that step first, also with p at n.
                z = v[n] += MX(sum, y, z, p, e, k);
            }
            return v;
        }

        private static uint[] Decrypt(uint[] v, uint[] k)
        {
            int n = v.Length - 1;
            if (n < 1)
            {
                return v;
            }
            uint z, y = v[0], sum, e;
            int p, q = 6 + 52 / (n + 1);
            // Starts from the sum Encrypt ends with, q times Delta wrapped to 32 bits, and steps
            // down to 0, running the same q rounds backwards.
            sum = unchecked((uint)(q * Delta));
            while (sum != 0)
            {
                e = sum >> 2 & 3;
                for (p = n; p > 0; p--)
                {
                    z = v[p - 1];
                    y = v[p] -= MX(sum, y, z, p, e, k);
                }
                z = v[n];
                y = v[0] -= MX(sum, y, z, p, e, k);
                sum -= Delta;
            }
            return v;
        }

        private static uint[] ToUInt32Array(byte[] data, bool includeLength)
        {
            // Byte i goes to word i / 4 at bit 8 * (i % 4). For example, 5 bytes fill 2 words and,
            // with includeLength, a third word holds 5.
            int n = (data.Length + 3) / 4;
            uint[] result = new uint[includeLength ? n + 1 : n];
            if (includeLength)
            {
                result[n] = (uint)data.Length;
            }
            for (int i = 0; i < data.Length; i++)
            {
                result[i >> 2] |= (uint)data[i] << ((i & 3) << 3);
            }
            return result;
        }

        /// <summary>
        /// With includeLength the last word gives the length, and null comes back when it does
        /// not fit the data.
        /// </summary>
        private static byte[] ToByteArray(uint[] data, bool includeLength)
        {
            long n = (long)data.Length << 2;
            if (includeLength)
            {
                long m = data[data.Length - 1];
                n -= 4;
                // Allows at most 3 padding bytes. With 4 words, 3 of them data (12 bytes), the
                // length must be 9 to 12, otherwise null.
                if (m < n - 3 || m > n)
                {
                    return null;
                }
                n = m;
            }
            byte[] result = new byte[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = (byte)(data[i >> 2] >> ((i & 3) << 3));
            }
            return result;
        }
    }
}
