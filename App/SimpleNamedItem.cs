namespace App
{
    /// <summary>
    /// Adds nothing to the inherited name; instances carry only OriginalName.
    /// </summary>
    public sealed class SimpleNamedItem : NamedItemBase
    {
        public SimpleNamedItem() : base()
        {
        }
    }
}
