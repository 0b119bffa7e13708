namespace App
{
    /// <summary>
    /// What an upload session carries: one kind of media, or several.
    /// </summary>
    public enum SyncDataKinds
    {
        Mixed,
        Music,
        Podcasts,
        Photos
    }
}
