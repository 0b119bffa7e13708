namespace App
{
    /// <summary>
    /// The state of the uploads to one device.
    /// </summary>
    public enum SyncState
    {
        Stopped,
        Preparing,
        Started,
        Syncing,
        Completed,
        NotEnoughSpace
    }
}
