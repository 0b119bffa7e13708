using System;
using System.Diagnostics;

namespace Common.WinInterop.Helpers
{
    /// <summary>
    /// Starts processes without throwing.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>Starts the process; true if it started.</summary>
        public static bool SafeStartProcess(Process process)
        {
            try
            {
                return process.Start();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Opens the link in the user's browser.</summary>
        public static bool SafeStartBrowserLink(string url)
        {
            return SafeStartProcess(new Process { StartInfo = new ProcessStartInfo(url) { UseShellExecute = true } });
        }

        /// <summary>True if a process of that name runs.</summary>
        public static bool ProcessExists(string name)
        {
            return GetProcessByName(name) != null;
        }

        /// <summary>The first process of that name, or null.</summary>
        public static Process GetProcessByName(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);
            return processes.Length > 0 ? processes[0] : null;
        }
    }
}
