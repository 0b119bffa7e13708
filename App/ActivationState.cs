namespace App
{
    /// <summary>
    /// The licence state that the windows and views show.
    /// </summary>
    public enum ActivationState
    {
        NotActivated,
        Activated,
        NotVerified,
        Trial,
        TrialExpired,
        TrialRunLimitReached,
        W2TrialIsValid,
        LicenseIncompatible
    }
}
