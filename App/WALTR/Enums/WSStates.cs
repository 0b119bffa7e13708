namespace WALTR.Enums
{
    /// <summary>
    /// Which video the main window shows over its content: none, the first-run welcome or the trial offer.
    /// </summary>
    public enum WSStates
    {
        None,
        WelcomeVideo,
        TrialVideo
    }
}
