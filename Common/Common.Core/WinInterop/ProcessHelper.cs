using System;
using System.Diagnostics;
using System.Linq;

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

        /// <summary>True if a process of that name (without ".exe") runs.</summary>
        public static bool ProcessExists(string processName)
        {
            return GetProcessByName(processName) != null;
        }

        /// <summary>A running process of that name (without ".exe"), or null.</summary>
        public static Process GetProcessByName(string processName)
        {
            return Process.GetProcessesByName(processName).FirstOrDefault();
        }
    }
}
