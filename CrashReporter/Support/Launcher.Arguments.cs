using System.Collections.Generic;

namespace Support
{
    public partial class Launcher
    {
        /// <summary>
        /// Reads the arguments the crash handlers start the reporter with: <c>--silent</c>, and
        /// <c>--path "&lt;report file&gt;"</c>. Returns the report file's path, or null.
        /// </summary>
        internal static string ReadArguments(string[] args, out bool silentMode)
        {
            var startupArgs = new List<string>(args);

            silentMode = false;

            string crashLogPath = null;
            if (startupArgs != null)
            {
                if (startupArgs.Contains(@"--silent"))
                    silentMode = true;

                int pathIndex = startupArgs.IndexOf(@"--path");

                if (pathIndex >= 0)
                {
                    if (startupArgs.Count >= pathIndex + 2)
                        crashLogPath = startupArgs[pathIndex + 1];
                }
            }

            return crashLogPath;
        }
    }
}
