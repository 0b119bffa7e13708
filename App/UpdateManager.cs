/*
 * Connects an update core to the application's own events. A check first deletes a leftover
 * installer, and results become Started, Completed or ErrorOccurred. When the core reports an
 * available installer, the temporary executable is moved into the update folder, launched, and the
 * application shuts down. A static flag lets only one check run at a time across all instances.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using Common.WinInterop.ManagedProgram;

namespace App
{
    public sealed class UpdateManager
    {

#region Fields

        private const string UpdateFileName = "WALTRUpdate.exe";

        public event EventHandler Started;

        public event EventHandler Completed;

        public event EventHandler Failed;

        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;

        public event EventHandler<EventArgs> Available;

        public event Action<Exception, ErrorSource> ErrorOccurred;

        public event Action<bool> InstallerChecked;

        /// <summary>
        /// Holds 1 while a check runs and 0 otherwise. It is changed only through Interlocked and
        /// shared by every instance.
        /// </summary>
        private static long _checkInProgress = 0;

        /// <summary>
        /// Set only after the installer has been moved into the update folder.
        /// </summary>
        private string _tempUpdatePath;

        private readonly UpdateHost _updateHost;

        private readonly UpdateCore _updateCore;

        /// <summary>
        /// Ensures thread-safe access to the update core
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

#endregion // Fields


#region Constructor

        public UpdateManager()
        {
            _updateHost = new UpdateHost();
            var appcastSource = new AppcastSource();
            _updateCore = new UpdateCore(appcastSource, _updateHost, ProgramBase.Current.CurrentLogger);
            // The core's Progress event is forwarded as DownloadStarted with the same sender and
            // arguments.
            _updateCore.Progress += (s, e) => DownloadStarted?.Invoke(s, e);
            _updateCore.DownloadCompleted += OnUpdateCoreDownloadCompleted;
            // UpdateFound is routed to the handler that raises DownloadProgressChanged.
            _updateCore.UpdateFound += OnUpdateCoreDownloadProgressChanged;
            _updateCore.CheckCompleted += OnUpdateCoreCheckCompleted;
            _updateCore.Available += (s, e) => Available?.Invoke(s, e);
            // BusyChanged drives the installer move, launch and shutdown in
            // OnUpdateCoreInstallerChecked.
            _updateCore.BusyChanged += OnUpdateCoreInstallerChecked;
        }

#endregion // Constructor

#region Public Methods
        /// <summary>
        /// Removes a previously downloaded installer and checks for an update
        /// </summary>
        public void CheckForUpdates()
        {
            // Sets the flag to 1 only if it was 0. Any other call returns at once until
            // OnUpdateCoreCheckCompleted clears it.
            if (Interlocked.CompareExchange(ref _checkInProgress, 1, 0) != 0) return;
            CleanOldClientFiles();
            _updateCore.Check(false, false);
        }
        
        public void InstallUpdate()
        {
            // The write lock serializes this core call with DismissUpdate.
            _lock.EnterWriteLock();
            try
            {
                _updateCore.Pause();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void DismissUpdate()
        {
            _lock.EnterWriteLock();
            try
            {
                _updateCore.Continue();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
#endregion

        private void TryAutoupdateClient()
        {
            // Launches only when a path was recorded and the file still exists.
            if (string.IsNullOrEmpty(_tempUpdatePath)) return;
            if (!File.Exists(_tempUpdatePath)) return;

            _updateHost.LaunchInstaller(_tempUpdatePath);
        }

        private void OnUpdateCoreCheckCompleted(EventSource sender, UpdateCheckArgs e)
        {
            try
            {
                // RemoteInfoReceived raises Started only when FinalUpdateRss is present, and
                // DataUpdated raises Completed. Any other reason is reported as ServerUnreachable
                // with e.Error.
                switch (e.Reason)
                {
                    case UpdateCheckArgs.Result.RemoteInfoReceived:
                        if (e.FinalUpdateRss != null)
                        OnStarted();
                        break;
                    case UpdateCheckArgs.Result.DataUpdated:
                        OnCompleted();
                        break;
                    default:
                        OnErrorOccurred(e.Error, ErrorSource.ServerUnreachable);
                        break;
                }
            }
            finally
            {
                // Cleared in finally, so the next check can start even if a subscriber throws.
                Interlocked.Exchange(ref _checkInProgress, 0);
            }
        }

        private void OnUpdateCoreInstallerChecked(object sender, UpdateAvailableArgs e)
        {
            // Subscribers hear the result first, even when no installer is available.
            OnInstallerChecked(e.IsAvailable);
            if (!e.IsAvailable) return;

            try
            {
                // A null directory means nothing is moved or launched and the application keeps
                // running.
                DirectoryInfo dir = UpdateFolders.CreateSubDirectory("Update", true);

                if (dir != null)
                {
                    string installerPath = Path.Combine(dir.FullName, UpdateFileName);
                    // An existing file is removed first because File.Move throws when the
                    // destination exists.
                    if (File.Exists(installerPath))
                        File.Delete(installerPath);

                    File.Move(Path.Combine(_updateHost.TempDirectory, _updateHost.TempExecutableName), installerPath);
                    _tempUpdatePath = installerPath;
                    TryAutoupdateClient();
                    // Exits with code 0 right after starting the installer.
                    Application.Current.Shutdown(0);
                }
            }
            catch (Exception refEx)
            {
                // A failure while deleting, moving, launching or shutting down is reported as
                // InstallFailed.
                OnErrorOccurred(refEx, ErrorSource.InstallFailed);
            }
        }

        private void OnUpdateCoreDownloadCompleted(object sender, DownloadCompletedArgs e)
        {
            Exception error = null;
            try
            {
                // The temporary executable is deleted whenever a download completes. A deletion
                // exception takes the place of e.Error, and either is reported as DownloadFailed.
                // With neither, nothing is raised.
                string tempPath = Path.Combine(_updateHost.TempDirectory, _updateHost.TempExecutableName);
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
                error = e.Error;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                if (error != null)
                    OnErrorOccurred(error, ErrorSource.DownloadFailed);
            }
        }

        private void CleanOldClientFiles()
        {
            var dir = UpdateFolders.CreateSubDirectory("Update", true);
            if (dir == null) return;

            string installerPath;
            // Assigns the path inside the condition and stops when no old installer exists.
            if (!File.Exists(installerPath = Path.Combine(dir.FullName, UpdateFileName))) return;

            try
            {
                File.Delete(installerPath);
            }
            catch
            {
                // Deletion failures are ignored, and the next check retries the delete.
                return;
            }

        }

        #region Event Trigger
        private void OnStarted()
        {
            Started?.Invoke(this, EventArgs.Empty);
        }

        private void OnCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }

        private void OnFailed()
        {
            Failed?.Invoke(this, EventArgs.Empty);
        }

        private void OnErrorOccurred(Exception err, ErrorSource errType)
        {
            // Handlers receive the exception together with the category chosen by the caller.
            ErrorOccurred?.Invoke(err, errType);
        }

        private void OnInstallerChecked(bool verified)
        {
            InstallerChecked?.Invoke(verified);
        }

        private void OnUpdateCoreDownloadProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            DownloadProgressChanged?.Invoke(sender, e);
        }

#endregion
    }
}
