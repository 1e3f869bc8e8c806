using System;
using System.Security.Cryptography;
using System.Text;

namespace TELNERIO.Domain.Helpers
{
    public static class HmacSHAHelper
    {
        /// <summary>
        /// Lowercase hex of the HMAC-SHA1 of the UTF-8 text under the UTF-8 key.
        /// </summary>
        public static string HMACSHA1TextToString(string text, string key)
        {
            return Convert.ToHexStringLower(HMACSHA1.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(text)));
        }
    }
}
