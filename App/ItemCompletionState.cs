/*
 * Adds a completion flag, starting false, to the inherited access-denied and enabled flags;
 * setting one never changes the others.
 */
namespace App
{
    public sealed class ItemCompletionState : AccessGuardedBase
    {
        private bool isComplete;
        public ItemCompletionState() : base()
        {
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
