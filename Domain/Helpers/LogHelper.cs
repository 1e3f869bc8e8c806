/*
 * Appends one line per call to TELNERIO.log in the app's base folder: local time to the
 * millisecond, the level in brackets, then the message. The lock stops lines written by different
 * threads from interleaving.
 */
using System;
using System.IO;

namespace TELNERIO.Domain.Helpers
{
    public enum LogType
    {
        INFO,
        WARN,
        ERROR
    }

    /// <summary>
    /// 日志：每条带时间的日志追加到程序目录下的日志文件
    /// </summary>
    public static class LogHelper
    {
        private static readonly object m_lock = new object();

        public static void WriteLog(string msg, LogType type)
        {
            lock (m_lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TELNERIO.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {msg}{Environment.NewLine}");
            }
        }
    }
}
