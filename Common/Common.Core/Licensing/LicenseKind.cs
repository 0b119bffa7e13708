namespace App
{
    public enum LicenseKind
    {
        /// <summary>No licence.</summary>
        None2,
        Trial,
        Full
    }
}
