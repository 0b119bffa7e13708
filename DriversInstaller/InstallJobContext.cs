using System;
using System.Collections.Generic;

namespace DriversInstaller
{
    /// <summary>
    /// What the download and install steps of one driver job share: names, folders, files and errors.
    /// </summary>
    internal sealed class InstallJobContext
    {
        public ErrorCollection ErrorsHolder { get; set; }

        public string CompanyName { get; set; }

        public string ProductName { get; set; }

        public string DriversInstallCacheDir { get; set; }

        /// <summary>Full path of the package while it downloads.</summary>
        public string TempDriverName { get; set; }

        /// <summary>Full path of the downloaded package.</summary>
        public string LoadedDriverName { get; set; }

        /// <summary>Taskbar progress exists from Windows Vista (6.0) on.</summary>
        public readonly bool _vistaOrLater = OperatingSystem.IsWindowsVersionAtLeast(6);

        public bool IsDebugMode { get; set; }

        /// <summary>Patterns of the application support installers in the extracted package.</summary>
        public IEnumerable<string> ApplicationSupportNames { get; set; } = new[] { @"AppleApplicationSupport\.msi$", @"AppleApplicationSupport64\.msi$" };

        /// <summary>Patterns of the mobile device support installer in the extracted package.</summary>
        public IEnumerable<string> MobileDeviceSupportNames { get; set; } = new[] { @"AppleMobileDeviceSupport(64)?\.msi$" };
    }
}
