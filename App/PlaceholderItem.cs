/*
 * Adds nothing to the inherited name; instances carry only OriginalName.
 */
namespace App
{
    public sealed class PlaceholderItem : NamedItemBase
    {
        public PlaceholderItem() : base()
        {
        }
    }
}
