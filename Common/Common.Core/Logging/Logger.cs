using System;
using System.IO;

namespace Common.Core.Logging
{
    /// <summary>
    /// Writes the program's log: one line a message, appended to <see cref="LogFilePath"/>.
    /// </summary>
    public static class Logger
    {
        #region Fields
        private static readonly object _syncRoot = new object();
        #endregion

        /// <summary>
        /// The folder the log files are written into; fixed, so that the crash reporter finds them.
        /// </summary>
        public static string LogDirectory { get; } = Path.Combine(Workspace.WorkDirectoryPath, "Logs");

        public static string LogFilePath
        {
            get { return Path.Combine(LogDirectory, "log.txt"); }
        }

        public static void Log(string message)
        {
            Log(message, LogMessageLevel.Info);
        }

        public static void Log(string message, LogMessageLevel level)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine);
            try
            {
                lock (_syncRoot)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(LogFilePath, line);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public static void DebugLog(string message)
        {
            Log(message, LogMessageLevel.Debug);
        }
    }
}
