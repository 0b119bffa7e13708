/*
 * Resolves paths against the folder of the executing assembly; the folder is read once in the
 * static constructor, and GetFullPath joins any relative path onto it.
 */
using System;
using System.IO;
using System.Reflection;

namespace Common.WinInterop.Helpers
{
    public sealed class ExecutablePaths
    {
        static ExecutablePaths()
        {
            InstallDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static String InstallDirectoryPath { get; private set; }

        public static String GetFullPath(String relativePath)
        {
            return Path.Combine(InstallDirectoryPath, relativePath);
        }

    }
}
