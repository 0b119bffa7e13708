/*
 * Holds two plain flags, access-denied and enabled, that the state classes inherit; the setters
 * store values with no checks or change notifications.
 */
namespace App
{
    public abstract class AccessGuardedBase
    {
        private bool isAccessDenied;
        /// <summary>
        /// Starts true, so a new instance counts as enabled until a caller clears it.
        /// </summary>
        private bool isEnabled = true;
        protected AccessGuardedBase()
        {
            IsAccessDenied = false;
        }
        public bool IsAccessDenied
        {
            get
            {
                return isAccessDenied;
            }
            set
            {
                isAccessDenied = value;
            }
        }
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }
    }
}
