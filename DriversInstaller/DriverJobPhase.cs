namespace DriversInstaller
{
    /// <summary>
    /// The phase of a driver job: Idle, Downloading, Installing, Ended (finished or failed).
    /// </summary>
    internal enum DriverJobPhase
    {
        Idle,
        Downloading,
        Installing,
        Ended
    }
}
