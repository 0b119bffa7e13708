using System;

namespace Common.WinInterop.Helpers
{
    public enum Platform
    {
        X86,
        X64
    }

    /// <summary>
    /// Windows releases in order, so that they can be compared with &gt;=.
    /// </summary>
    public enum OsVersion
    {
        Unknown,
        WindowsXp,
        Vista,
        Seven,
        Windows8,
        Windows81,
        Windows10
    }

    /// <summary>
    /// Facts about the machine the program runs on.
    /// </summary>
    public static class SystemInfo
    {
        public static Platform OsPlatform
        {
            get { return Environment.Is64BitOperatingSystem ? Platform.X64 : Platform.X86; }
        }

        /// <summary>The Windows release; Unknown on another system.</summary>
        public static OsVersion OsVersion
        {
            get
            {
                if (!OperatingSystem.IsWindows())
                    return OsVersion.Unknown;
                Version v = Environment.OSVersion.Version;
                if (v.Major >= 10) return OsVersion.Windows10;
                if (v.Major == 6 && v.Minor >= 3) return OsVersion.Windows81;
                if (v.Major == 6 && v.Minor == 2) return OsVersion.Windows8;
                if (v.Major == 6 && v.Minor == 1) return OsVersion.Seven;
                if (v.Major == 6) return OsVersion.Vista;
                return v.Major == 5 && v.Minor >= 1 ? OsVersion.WindowsXp : OsVersion.Unknown;
            }
        }
    }
}
