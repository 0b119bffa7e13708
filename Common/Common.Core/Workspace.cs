using System;
using System.IO;

namespace Common.Core
{
    /// <summary>
    /// The folder the programs keep their own files in (settings, licence, logs, crash reports, downloads).
    /// It is the same for every program of the maker, so one program finds what another wrote.
    /// </summary>
    public static class Workspace
    {
        public static string WorkDirectoryPath { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Dratedex");
    }
}
