/*
 * Supplies one settable name string, null by default, that the chunk, placeholder, simple-item and
 * media-settings classes inherit.
 */
namespace App
{
    public abstract class NamedItemBase
    {
        private string originalName;
        protected NamedItemBase() : base()
        {
        }
        public string OriginalName
        {
            get
            {
                return originalName;
            }
            set
            {
                originalName = value;
            }
        }
    }
}
