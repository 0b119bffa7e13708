using System;
using System.Net.NetworkInformation;
using System.Threading;

namespace App
{
    public enum LicenseCheckMode
    {
        /// <summary>The check succeeds once the computer is online, so that the licence can be checked there.</summary>
        Online
    }

    /// <summary>
    /// Repeats its check at an interval from <see cref="Start"/> until <see cref="Stop"/>, and reports each result.
    /// </summary>
    public sealed class LicenseChecker
    {
        #region Fields
        private readonly LicenseCheckMode _mode;
        private readonly object _syncRoot = new object();
        private Timer _timer;
        #endregion

        public LicenseChecker(LicenseCheckMode mode)
        {
            _mode = mode;
        }

        public event Action<bool> CheckCompleted;

        public void Start(TimeSpan interval)
        {
            lock (_syncRoot)
            {
                _timer?.Dispose();
                _timer = new Timer(OnTimerElapsed, null, interval, interval);
            }
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void OnTimerElapsed(object state)
        {
            CheckCompleted?.Invoke(NetworkInterface.GetIsNetworkAvailable());
        }
    }
}
