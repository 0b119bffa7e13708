/*
 * Adds a flag for a failed delete-on-close to the inherited access-denied and enabled flags; it
 * starts false, as does access-denied.
 */
namespace App
{
    public sealed class DeleteOnCloseState : AccessGuardedBase
    {
        private bool deleteOnCloseFailed;
        public DeleteOnCloseState() : base()
        {
        }
        public bool DeleteOnCloseFailed
        {
            get
            {
                return deleteOnCloseFailed;
            }
            set
            {
                deleteOnCloseFailed = value;
            }
        }
    }
}
