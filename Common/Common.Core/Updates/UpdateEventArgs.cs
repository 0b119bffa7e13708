using System;
using System.Xml.Linq;

namespace App
{
    /// <summary>
    /// What went wrong, as the update window tells it.
    /// </summary>
    public enum ErrorSource
    {
        ServerUnreachable,
        DownloadFailed,
        InstallFailed
    }

    public sealed class UpdateCheckArgs : EventArgs
    {
        public enum Result
        {
            /// <summary>The feed names a newer version: <see cref="FinalUpdateRss"/> is its item.</summary>
            RemoteInfoReceived,
            /// <summary>The installed version is the newest.</summary>
            DataUpdated,
            /// <summary>The feed could not be read: see <see cref="Error"/>.</summary>
            Failed
        }

        public Result Reason { get; set; }

        /// <summary>The feed's &lt;item&gt; of the update found, or null.</summary>
        public XElement FinalUpdateRss { get; set; }

        public Exception Error { get; set; }
    }

    public sealed class DownloadStartedEventArgs : EventArgs
    {
    }

    public sealed class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(double progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        /// <summary>The part downloaded, from 0 to 1.</summary>
        public double ProgressPercentage { get; private set; }
    }

    public sealed class DownloadCompletedArgs : EventArgs
    {
        public DownloadCompletedArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }

    public sealed class UpdateAvailableArgs : EventArgs
    {
        public UpdateAvailableArgs(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        /// <summary>True when the downloaded installer's signature verified and it may run.</summary>
        public bool IsAvailable { get; private set; }
    }
}
