using System;
using System.IO;
using Common.Core;

namespace App
{
    /// <summary>
    /// The program's data folder (<see cref="Workspace.WorkDirectoryPath"/>) and the files and folders in it.
    /// </summary>
    public static class UpdateFolders
    {
        /// <summary>True if the folder exists; with <paramref name="create"/> it is created when missing.</summary>
        public static bool EnsureExists(bool create)
        {
            if (Directory.Exists(Workspace.WorkDirectoryPath))
                return true;
            if (!create)
                return false;
            try
            {
                Directory.CreateDirectory(Workspace.WorkDirectoryPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetFullPath(string relativePath)
        {
            return Path.Combine(Workspace.WorkDirectoryPath, relativePath);
        }

        /// <summary>Creates the sub-folder (and, with <paramref name="create"/>, the data folder); null if it cannot.</summary>
        public static DirectoryInfo CreateSubDirectory(string name, bool create)
        {
            if (!EnsureExists(create))
                return null;
            try
            {
                return Directory.CreateDirectory(GetFullPath(name));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
