using Common.Core.Logging;

namespace Support
{
    /// <summary>
    /// Where the main program keeps its logs, so that the reporter reads and cleans what the main program's
    /// <see cref="Logger"/> writes.
    /// </summary>
    public static class PathBuilder
    {
        private const string LogsName = "logs";

        /// <summary>
        /// "logs": the log file the main program writes; a program's name: the folder of its logs.
        /// </summary>
        public static string GetPath(string name)
        {
            return name == LogsName ? Logger.LogFilePath : Logger.LogDirectory;
        }
    }
}
