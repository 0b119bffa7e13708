using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace App
{
    /// <summary>
    /// Helpers for playable file types
    /// </summary>
    internal static class FileFilter
    {
        /// <summary>
        /// Supported extensions for a given file type
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private static readonly List<string> SupportedExtensions =
            new List<string> {
                ".mp3", ".aac", ".m4a", ".wav", ".flac", ".ape", ".aif", ".aiff", ".wma", ".ogg", ".oga", ".dff",
            ".mp4", ".m4v", ".mov", ".avi", ".mkv",".m4b", ".wmv", ".dv", ".m2v", ".webm", ".mpeg",".mpg", ".flv",
                ".3gp", ".m2ts", ".ts",".tta",".wv",".mpe",  ".m4r"
            };

        /// <summary>
        /// Helper to recursively go through all the files
        /// </summary>
        /// <param name="directory">Directory to go through</param>
        // ReSharper disable once InconsistentNaming
        internal static List<FileInfo> GetAllFiles(DirectoryInfo directory)
        {
            // This walks every subdirectory. An exception from an unreadable directory ends the
            // whole walk and returns no list.
            var files = directory.GetFiles().ToList();
            foreach (var subDirectory in directory.GetDirectories())
            {
                files.AddRange(GetAllFiles(subDirectory));
            }
            return files;
        }

        /// <summary>
        /// Checks the list of files for format support and returns filtered list
        /// </summary>
        internal static List<FileInfo> FilterMediaFiles(this List<FileInfo> files)
        {
            // Input order is kept. A file is added only if it still exists and its extension is in
            // the list.
            var result = new List<FileInfo>();
            foreach (var file in files)
            {
                var exists = file.Exists;
                var hasExtension = !string.IsNullOrEmpty(file.Extension);
                // Extension includes the dot and the match ignores case, so "song.MP3" gives
                // ".MP3", which matches ".mp3". A file with no extension gives an empty string,
                // which never matches.
                var isSupported = SupportedExtensions.Contains(
                    file.Extension.ToLower(), System.StringComparer.InvariantCultureIgnoreCase);
                if (exists && hasExtension && isSupported)
                {
                    result.Add(file);
                }
            }
            return result;
        }

    }
}
