namespace DriversInstaller
{
    /// <summary>
    /// The phase of a driver job: Unknown (idle), Folder (downloading), File (installing), Link (finished or failed).
    /// </summary>
    internal enum ShellItemKind
    {
        Unknown,
        Folder,
        File,
        Link
    }
}
