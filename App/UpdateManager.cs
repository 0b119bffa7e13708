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

        public event EventHandler<DownloadProgressEventArgs> UpdateFound;

        public event EventHandler<DownloadStartedEventArgs> Progress;

        public event EventHandler<EventArgs> Available;

        public event Action<Exception, ErrorSource> ErrorOccurred;

        public event Action<bool> BusyChanged;

        private static long _procesingIni = 0;

        private string _tempUpdatePath;

        private readonly UpdateHost _waltrUpdateBridge;

        private readonly UpdateCore _updateProxy;

        /// <summary>
        /// Ensures thread-safe access to the update core
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

#endregion // Fields


#region Constructor

        public UpdateManager()
        {
            _waltrUpdateBridge = new UpdateHost();
            var remoteProxy = new AppcastSource();
            _updateProxy = new UpdateCore(remoteProxy, _waltrUpdateBridge, ProgramBase.Current.CurrentLogger);
            _updateProxy.Progress += (s, e) => Progress?.Invoke(s, e);
            _updateProxy.DownloadCompleted += OnUpdateProxyDownloadCompleted;
            _updateProxy.UpdateFound += OnUpdateProxyUpdateFound;
            _updateProxy.CheckCompleted += OnUpdateProxyCheckCompleted;
            _updateProxy.Available += (s, e) => Available?.Invoke(s, e);
            _updateProxy.BusyChanged += OnUpdateProxyBusyChanged;
        }

#endregion // Constructor

#region Public Methods
        /// <summary>
        /// Removes a previously downloaded installer and checks for an update
        /// </summary>
        public void CheckForUpdates()
        {
            if (Interlocked.CompareExchange(ref _procesingIni, 1, 0) != 0) return;
            CleanOldClientFiles();
            _updateProxy.Check(false, false);
        }
        
        public void Pause()
        {
            _lock.EnterWriteLock();
            try
            {
                _updateProxy.Pause();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Resume()
        {
            _lock.EnterWriteLock();
            try
            {
                _updateProxy.Continue();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
#endregion

        private void TryAutoupdateClient()
        {
            if (string.IsNullOrEmpty(_tempUpdatePath)) return;
            if (!File.Exists(_tempUpdatePath)) return;

            _waltrUpdateBridge.LaunchInstaller(_tempUpdatePath);
        }

        private void OnUpdateProxyCheckCompleted(EventSource sender, UpdateCheckArgs e)
        {
            try
            {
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
                        Forward(e.Error, ErrorSource.ServerUnreachable);
                        break;
                }
            }
            finally
            {
                long result = Interlocked.Exchange(ref _procesingIni, 0);
            }
        }

        private void OnUpdateProxyBusyChanged(object sender, UpdateAvailableArgs e)
        {
            OnBusyChanged(e.IsAvailable);
            if (!e.IsAvailable) return;

            try
            {
                DirectoryInfo dir = UpdateFolders.CreateSubDirectory("Update", true);

                if (dir != null)
                {
                    string npath = Path.Combine(dir.FullName, UpdateFileName);
                    if (File.Exists(npath))
                        File.Delete(npath);

                    File.Move(Path.Combine(_waltrUpdateBridge.TempDirectory, _waltrUpdateBridge.TempExecutableName), npath);
                    _tempUpdatePath = npath;
                    TryAutoupdateClient();
                    Application.Current.Shutdown(0);
                }
            }
            catch (Exception refEx)
            {
                Forward(refEx, ErrorSource.InstallFailed);
            }
        }

        private void OnUpdateProxyDownloadCompleted(object sender, DownloadCompletedArgs e)
        {
            Exception error = null;
            try
            {
                string tempPath = Path.Combine(_waltrUpdateBridge.TempDirectory, _waltrUpdateBridge.TempExecutableName);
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
                    Forward(error, ErrorSource.DownloadFailed);
            }
        }

        private void CleanOldClientFiles()
        {
            var dir = UpdateFolders.CreateSubDirectory("Update", true);
            if (dir == null) return;

            string npath;
            if (!File.Exists(npath = Path.Combine(dir.FullName, UpdateFileName))) return;

            try
            {
                File.Delete(npath);
            }
            catch
            {
                return;
            }

        }

        #region Event Trigger
        private void OnStarted()
        {
            var eh = Started;
            eh?.Invoke(this, EventArgs.Empty);
        }

        private void OnCompleted()
        {
            var eh = Completed;
            eh?.Invoke(this, EventArgs.Empty);
        }

        private void OnFailed()
        {
            var eh = Failed;
            eh?.Invoke(this, EventArgs.Empty);
        }

        private void Forward(Exception err, ErrorSource errType)
        {
            var eh = ErrorOccurred;
            eh?.Invoke(err, errType);
        }

        private void OnBusyChanged(bool e)
        {
            var eh = BusyChanged;
            eh?.Invoke(e);
        }

        private void OnUpdateProxyUpdateFound(object sender, DownloadProgressEventArgs e)
        {
            var eh = UpdateFound;
            eh?.Invoke(sender, e);
        }

#endregion
    }
}
