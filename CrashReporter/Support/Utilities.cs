using System;
using System.IO;
using System.Linq;
using System.Text;
using Common.WinInterop.Helpers;

namespace Support
{
    /// <summary>
    /// Reads, sizes and cleans the main program's logs, and describes the system, for the crash report.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The size of the files in the folder, in megabytes; 0 if there is none.
        /// </summary>
        public static double GetFileSizeInMBytesApprox(string path)
        {
            if (!Directory.Exists(path))
                return 0;

            return new DirectoryInfo(path).GetFiles().Sum(f => f.Length) / (1024.0 * 1024.0);
        }

        /// <summary>
        /// The text of the file, read even while its writer still has it open; null if it cannot be read.
        /// </summary>
        public static string LoadTextFromFile(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The text of the log file, or an empty text if there is none.
        /// </summary>
        public static string ReadLogFile(string path)
        {
            return LoadTextFromFile(path) ?? string.Empty;
        }

        /// <summary>
        /// Every log file of the folder, each under its name.
        /// </summary>
        public static string GetAllLogs(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
                return string.Empty;

            var logs = new StringBuilder();
            foreach (string file in Directory.GetFiles(directoryPath).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                logs.Append("\r\n\r\n==").Append(Path.GetFileName(file)).Append("==\r\n");
                logs.Append(ReadLogFile(file));
            }

            return logs.ToString();
        }

        /// <summary>
        /// Deletes the log files of the folder; a file still in use stays.
        /// </summary>
        public static void CleanLog(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
                return;

            foreach (string file in Directory.GetFiles(directoryPath))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
        }

        public static string GetSystemInfoText()
        {
            return string.Format("OS: {0}\r\nWindows release: {1}\r\nPlatform: {2}\r\n.NET: {3}\r\nProcessors: {4}",
                                 SystemInfoData.Current.OsVersion, SystemInfo.OsVersion, SystemInfo.OsPlatform,
                                 Environment.Version, Environment.ProcessorCount);
        }
    }
}
