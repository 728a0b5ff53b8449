/*
 * Appends each message as one line, prefixed with a local millisecond timestamp, to
 * ToolsLibrary.log in the base directory. The lock keeps concurrent callers in this process from
 * interleaving writes.
 */
using System;
using System.IO;

namespace ToolsLibrary.IO
{
    /// <summary>
    /// 写日志：每条信息加上时间追加到程序目录下的日志文件
    /// </summary>
    public static class WriteLog
    {
        public static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolsLibrary.log");

        private static readonly object locker = new object();

        public static void WriteMsg(string msg)
        {
            lock (locker)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
        }
    }
}
