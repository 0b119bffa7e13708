/*
 * Finds a running iTunes process by name and ends it, swallowing any failure from the kill so
 * callers only ever get true or false. KillITunes chains the two steps and kills only when the
 * lookup reports the process exists.
 */
using System;
using System.Diagnostics;
using Common.WinInterop.Helpers;

namespace App
{
    /// <summary>
    /// Helpers for iTunes process manipulation
    /// </summary>
    public static class ItunesHelper
    {
        public static bool TryGetITunesProcess(out Process process)
        {
            var exists = ProcessHelper.ProcessExists("iTunes");
            // The existence flag and the out process come from two separate lookups.
            process = ProcessHelper.GetProcessByName("iTunes");
            return exists;
        }

        public static bool KillProcess(Process process)
        {
            if (process != null)
            {
                try
                {
                    process.Kill();
                    return true;
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            return false;
        }

        public static void KillITunes()
        {
            Process process;
            if (TryGetITunesProcess(out process))
            {
                KillProcess(process);
            }
        }
    }
}
