using System;

namespace Support
{
    /// <summary>
    /// The system's description as the crash report sends it.
    /// </summary>
    public sealed class SystemInfoData
    {
        private static readonly SystemInfoData _current = new SystemInfoData();

        public static SystemInfoData Current
        {
            get { return _current; }
        }

        /// <summary>The system's name and version, e.g. "Microsoft Windows NT 10.0.19045.0".</summary>
        public string OsVersion
        {
            get { return Environment.OSVersion.VersionString; }
        }
    }
}
