using System.IO;

namespace Common.WinInterop.Helpers
{
    public static class TempDirHelper
    {
        /// <summary>
        /// The programs' own folder under the user's temp folder.
        /// </summary>
        public static string TempDirectoryPath
        {
            get { return Path.Combine(Path.GetTempPath(), "Dratedex"); }
        }
    }
}
