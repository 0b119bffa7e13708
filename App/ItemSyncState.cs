/*
 * Tracks skipped and complete flags next to the inherited access-denied and enabled flags; each is
 * its own field and is set on its own.
 */
namespace App
{
    public sealed class ItemSyncState : AccessGuardedBase
    {
        /// <summary>
        /// Both new flags start false.
        /// </summary>
        private bool isSkipped;
        private bool isComplete;
        public ItemSyncState() : base()
        {
        }
        public bool IsSkipped
        {
            get
            {
                return isSkipped;
            }
            set
            {
                isSkipped = value;
            }
        }
        public bool IsComplete
        {
            get
            {
                return isComplete;
            }
            set
            {
                isComplete = value;
            }
        }
    }
}
