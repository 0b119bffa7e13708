using System;
using System.IO;
using System.Reflection;

namespace DriversInstaller
{
    public sealed class InstallDirHelper
    {
        static InstallDirHelper()
        {
            // Computed once per application domain, from the location of the assembly holding this
            // class.
            InstallDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static String InstallDirectoryPath { get; private set; }

        public static String GetFullPath(String relativePath)
        {
            // Path.Combine returns a rooted relativePath unchanged.
            return Path.Combine(InstallDirectoryPath, relativePath);
        }

    }
}
