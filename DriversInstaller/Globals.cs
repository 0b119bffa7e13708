using System;
using System.Collections.Generic;
using System.IO;
using Common.Core.Helpers;

namespace DriversInstaller
{
    /// <summary>
    /// The installer's texts by key, and the names and folders it works with.
    /// </summary>
    internal static class Globals
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "InstallerTitle", "Drivers Installer - {0}" },
            { "InstallingStatus", "Installing drivers, {0}" },
            { "TakeSomeMinutes", "this may take a few minutes" },
            { "DownloadingStatus", "Downloading drivers: {0}%" },
            { "DownloadCanceled", "The download was canceled." },
            { "ExtractingDrivers", "Extracting the drivers..." },
            { "ExtractDriversTitle", "Extracting drivers" },
            { "PleaseWaitMessage", "Please wait..." },
            { "InstallingProduct", "Installing {0}..." },
            { "ProductInstalled", "{0} is installed." },
            { "QuickTimeProductName", "QuickTime" },
            { "PleaseRestartMessage", "The drivers are installed. The program will now restart." },
            { "PleaseRestartTitle", "Drivers installed" },
            { "UnknownErrorOccursMessage", "An unknown error occurred." },
            { "UnknownErrorOccursTitle", "Error" },
            { "DownloadFailedMessage", "The drivers could not be downloaded. Check the Internet connection and try again." },
            { "DownloadFailedTitle", "Download failed" },
            { "InstallFailedMessage", "The drivers could not be installed. Please send a report." },
            { "InstallFailedTitle", "Installation failed" },
        };

        public static string GetString(string key)
        {
            return _strings[key];
        }

        /// <summary>The product whose drivers are installed: the program restarted at the end.</summary>
        public static string ProgramDataProductName
        {
            get { return Path.GetFileNameWithoutExtension(ConfigurationHelper.GetValue("RestartAppName")); }
        }

        /// <summary>Where the installer keeps its error reports.</summary>
        public static string WorkDirectoryPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProgramDataProductName); }
        }

        /// <summary>The crash reporter, relative to the install folder.</summary>
        public static string ReportExecutablePath
        {
            get { return ConfigurationHelper.GetValue("ReportExecutablePath"); }
        }
    }
}
