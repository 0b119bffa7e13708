using System;

namespace App
{
    /// <summary>
    /// Where the appcast feed is and which version is installed.
    /// </summary>
    public abstract class AppcastSettingsBase
    {
        public abstract string FeedUrl { get; }

        public abstract string TestFeedUrl { get; }

        public abstract Version GetInstalledVersion();
    }

    /// <summary>
    /// Where the installer is downloaded, the key its signature must verify with, and how it is launched.
    /// </summary>
    public abstract class UpdaterEnvironmentBase
    {
        public abstract string TempDirectory { get; }

        public abstract string TempExecutableName { get; }

        public abstract void LaunchInstaller(string temporaryPath);

        public abstract KeyProviderBase KeyProvider { get; }
    }
}
