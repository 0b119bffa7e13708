using System;
using System.IO;

namespace Common.WinInterop.Helpers
{
    /// <summary>
    /// Writes a crash or error report into a folder for the crash reporter to show and send.
    /// </summary>
    public static class CrashReportWriter
    {
        /// <summary>Writes the text into a new file in the folder; returns its path, or null if it could not be written.</summary>
        public static string WriteReport(string directoryPath, string text)
        {
            try
            {
                Directory.CreateDirectory(directoryPath);
                string path = Path.Combine(directoryPath, string.Format("report_{0:yyyyMMdd_HHmmss_fff}.txt", DateTime.Now));
                File.WriteAllText(path, text ?? string.Empty);
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
