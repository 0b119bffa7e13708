/*
 * Holds five boolean flags describing a sync run's progress and outcome. Each flag is a plain
 * get/set over its own field, with no validation and no link between them, so for example
 * IsSyncing and IsFinished can both be true at once.
 */
namespace App
{
    public sealed class SyncStatusFlags : AccessGuardedBase
    {
        private bool isCancelled;
        private bool isRejected;
        private bool hasWrittenData;
        private bool isSyncing;
        private bool isFinished;
        /// <summary>
        /// Only calls the base constructor, so every flag starts as false.
        /// </summary>
        public SyncStatusFlags() : base()
        {
        }
        public bool IsFinished
        {
            get
            {
                return isFinished;
            }
            set
            {
                isFinished = value;
            }
        }
        public bool IsRejected
        {
            get
            {
                return isRejected;
            }
            set
            {
                isRejected = value;
            }
        }
        public bool IsSyncing
        {
            get
            {
                return isSyncing;
            }
            set
            {
                isSyncing = value;
            }
        }
        public bool HasWrittenData
        {
            get
            {
                return hasWrittenData;
            }
            set
            {
                hasWrittenData = value;
            }
        }
        public bool IsCancelled
        {
            get
            {
                return isCancelled;
            }
            set
            {
                isCancelled = value;
            }
        }
    }
}
