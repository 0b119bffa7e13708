/*
 * Tracks queued and complete flags next to the inherited access-denied and enabled flags; setters
 * store values directly, so moving an item from queued to complete is up to callers.
 */
namespace App
{
    public sealed class ItemTransferState : AccessGuardedBase
    {
        private bool isQueued;
        private bool isComplete;
        public ItemTransferState() : base()
        {
        }
        public bool IsQueued
        {
            get
            {
                return isQueued;
            }
            set
            {
                isQueued = value;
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
