namespace WALTR.Windows
{
    /// <summary>
    /// The credits that the About box shows, as RTF. The shipped credits text is not in this source; this
    /// holds only its heading.
    /// </summary>
    public static class CreditsText
    {
        public const string Credits = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Segoe UI;}}\f0\fs18 Credits\par}";
    }
}
