/*
 * Appends a timestamped message to error.log, adding the exception's message and stack trace when
 * one is given and a dashed separator after each entry; any failure while writing is swallowed so
 * logging never throws.
 */
using System;
using System.IO;

namespace seltalor.Util
{
    public class Logger
    {
        /// <summary>
        /// A relative path, so the file is created in the process's current working directory.
        /// </summary>
        private static readonly string logFilePath = "error.log";
        public static void Log(string message, Exception? ex = null)
        {
            try
            {
                string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";

                if (ex != null)
                {
                    logMessage += Environment.NewLine + "Exception: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace;
                }

                logMessage += Environment.NewLine + "--------------------------------------" + Environment.NewLine;

                File.AppendAllText(logFilePath, logMessage);
            }
            catch
            {
                // 如果 log 本身「爛掉」，也別讓主程式炸掉
            }
        }
    }
}
