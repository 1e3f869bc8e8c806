using System;

namespace TELNERIO.Domain.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Unix time in milliseconds.
        /// </summary>
        public static long GetMillitSecTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
