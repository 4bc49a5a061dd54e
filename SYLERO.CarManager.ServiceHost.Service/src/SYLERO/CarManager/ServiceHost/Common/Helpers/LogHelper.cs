/*
 * Appends timestamped lines to files in App_Data/Logs: WriteLog writes to one file per day, and
 * other callers, such as the operation log, write to a named file. A single static lock serialises
 * directory creation and appends across threads in the process.
 */
using System;
using System.IO;

namespace SYLERO.CarManager.ServiceHost.Common.Helpers
{
    public enum LogLevelEnum
    {
        Info,
        Error,
        Fatal,
        ERROR = Error
    }

    /// <summary>
    /// 运行日志，写入 App_Data/Logs 下按日期命名的文件
    /// </summary>
    public static class LogHelper
    {
        private static readonly object locker = new object();

        public static void WriteLog(LogLevelEnum level, string message, Exception ex = null, object data = null)
        {
            // When an exception is given, its ToString text starts on a new line after the
            // message.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level, message, ex == null ? "" : Environment.NewLine + ex);
            Append(string.Format("{0:yyyyMMdd}.log", DateTime.Now), line);
        }

        internal static void Append(string fileName, string line)
        {
            string dir = Path.Combine(CommonHelper.DataDirectory, "Logs");
            lock (locker)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, fileName), line + Environment.NewLine);
            }
        }
    }
}
