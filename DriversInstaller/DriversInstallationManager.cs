/*
 * Runs a driver job with two workers, a downloader and an install job, which share one
 * InstallJobContext. The constructor builds that context, subscribes this class to the workers'
 * events and relays them, and then prepares a cache folder for the driver files.
 * StartDriverInstallationProcess takes one of two paths. If a loaded driver file is already
 * cached, it installs at once. Otherwise it starts a download, and the download's Completed event
 * starts the install. The current phase is kept under a reader-writer lock and decides what
 * NeedShowAsterisk returns and what ForceCancel does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Downloads;

namespace DriversInstaller
{
    /// <summary>
    /// Tracks one driver job through the phases Idle, Downloading, Installing and Ended
    /// (finished or failed), and relays the downloader's and install job's
    /// events to subscribers.
    /// </summary>
    public sealed class DriversInstallationManager : IDriverManager
    {
        /// <summary>
        /// The one context passed to both workers. It carries the product and company names, the
        /// cache paths and the error collection.
        /// </summary>
        private readonly InstallJobContext _driversInstallationData;
        private readonly DriverDownloader _downloadProcessingExecutor;
        private readonly DriverInstallJob _driversProcessingExecutor;
        /// <summary>
        /// Starts as Idle, the enum's default. ChangeProcessState writes it under the lock, and the
        /// exception handler writes it directly.
        /// </summary>
        private DriverJobPhase _driversInstallationProcessState;
        /// <summary>
        /// Guards the phase. Even the read-only checks take the write lock rather than a read lock.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _classOperationLock = new System.Threading.ReaderWriterLockSlim();
        // Why the cache folder could not be set up; reported when the process starts, as nothing listens yet.
        private Exception _cacheFolderException;

        #region Events
        /// <summary>
        /// Passes on the error list, the exception and two flags exactly as the workers raised
        /// them.
        /// </summary>
        public event Action<List<Error>, Exception, bool, bool> ExceptionOccurs;
        public event Action<UInt64, UInt64> DownloadProgressChanged;
        public event EventHandler DownloadCanceled;
        public event Action<String> MsiInstallStarted;
        public event Action<String> MsiInstallFinished;
        public event Action<Boolean> DriversInstallationProcessFinished;
        public event Action<Boolean> DriversExtractingFinished;
        public event EventHandler DriversExtractingStarted;
        #endregion

        public DriversInstallationManager(string productName, string companyName = "Dratedex") 
        {
            // A null or empty product name returns here, before the context, the downloader or the
            // install job is created.
            if (string.IsNullOrEmpty(productName))
            {
                return;
            }

            _driversInstallationData = new InstallJobContext
                                           {
                                               ErrorsHolder = new ErrorCollection(),
                                               CompanyName = companyName,
                                               ProductName = productName,
                                           };

            // The cache paths are assigned further down, after the workers are built. The workers
            // still see them because they hold this same context object.
            _downloadProcessingExecutor = new DriverDownloader(_driversInstallationData);
            _downloadProcessingExecutor.ProgressChanged += _downloadProcessingExecutor_ProgressChanged;
            // Download errors go to the same handler as install errors, so an error from either
            // worker moves the phase to Ended.
            _downloadProcessingExecutor.ExceptionOccurs += _driversProcessingExecutor_ExceptionOccurs;
            _downloadProcessingExecutor.Completed += _downloadProcessingExecutor_Completed;
            _downloadProcessingExecutor.DownloadCanceled += (sender, args) => DownloadCanceled?.Invoke(sender, args);
            _driversProcessingExecutor = new DriverInstallJob(_driversInstallationData);
            _driversProcessingExecutor.ExceptionOccurs += _driversProcessingExecutor_ExceptionOccurs;
            // The file names of the job's non-driver installers are relayed unchanged as the
            // started and finished notifications.
            _driversProcessingExecutor.NonDriverInstallerStarting += fileName => MsiInstallStarted?.Invoke(fileName);
            _driversProcessingExecutor.NonDriverInstallerCompleted += fileName => MsiInstallFinished?.Invoke(fileName);
            _driversProcessingExecutor.InstallationCompleted += _driversProcessingExecutor_DriversInstallationProcessFinished;
            _driversProcessingExecutor.DriversInstallerCompleted += b => DriversExtractingFinished?.Invoke(b);
            _driversProcessingExecutor.DriversInstallerStarting += (sender, args) => DriversExtractingStarted?.Invoke(sender, args);
            

            try
            {
                // Builds the path CommonApplicationData, then company name, then product name,
                // then the cache folder name, nested in that order.
                _driversInstallationData.DriversInstallCacheDir = Path.Combine(
                                               Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                               Path.Combine(Path.Combine(_driversInstallationData.CompanyName,
                                                                         _driversInstallationData.ProductName),
                                                                         ConstStrings.DriversCacheDataDirName));
                // The folder is created only if it is missing, so an existing cache and its files
                // are kept.
                if (!Directory.Exists(_driversInstallationData.DriversInstallCacheDir))
                {
                    Directory.CreateDirectory(_driversInstallationData.DriversInstallCacheDir);
                }

                // Both file names sit inside the cache folder. If an earlier step in this try
                // block throws, they are left unset.
                _driversInstallationData.TempDriverName = Path.Combine(_driversInstallationData.DriversInstallCacheDir,
                                                                       ConstStrings.DriversTempFileName);
                _driversInstallationData.LoadedDriverName = Path.Combine(_driversInstallationData.DriversInstallCacheDir,
                                                                       ConstStrings.LoadedDriverName);
            }
            catch (Exception exception)
            {
                // StartDriverInstallationProcess checks this field first and stops before it uses
                // any cache path.
                _cacheFolderException = exception;
            }
        }

        #region properties realization
        /// <summary>
        /// Reads the flag straight from the shared context.
        /// </summary>
        public bool VistaOrLater => _driversInstallationData._vistaOrLater;
        #endregion

        #region methods realization
        /// <summary>
        /// Returns true only while the job is downloading or installing. Idle, Ended and any other
        /// value give false.
        /// </summary>
        public bool NeedShowAsterisk()
        {
            // The wait for the lock is capped at one second, and the switch runs whatever the
            // result. The finally block releases the lock only if it is held.
            _classOperationLock.TryEnterWriteLock(1000);
            try
            {
                switch (_driversInstallationProcessState)
                {
                    case DriverJobPhase.Idle:
                        return false;
                    case DriverJobPhase.Downloading:
                        return true;
                    case DriverJobPhase.Installing:
                        return true;
                    case DriverJobPhase.Ended:
                        return false;    
                    default:
                        return false;
                }
            }
            finally
            {
                if (_classOperationLock.IsWriteLockHeld)
                {
                    _classOperationLock.ExitWriteLock();
                }
            }
            
        }
        /// <summary>
        /// Only the Downloading phase has an effect, and there it stops the download. Every other
        /// phase returns without doing anything.
        /// </summary>
        public void ForceCancel()
        {
            // Uses the same one-second lock attempt as NeedShowAsterisk.
            _classOperationLock.TryEnterWriteLock(1000);
            try 
            {
                switch (_driversInstallationProcessState)
                {
                    case DriverJobPhase.Idle:
                        
                        return;
                    case DriverJobPhase.Downloading:
                        _downloadProcessingExecutor.StopDownload();
                        return;
                    case DriverJobPhase.Installing:
                        return;
                    case DriverJobPhase.Ended:
                        return;
                    default:
                        return;
                }
            }
            finally
            {
                if (_classOperationLock.IsWriteLockHeld)
                {
                    _classOperationLock.ExitWriteLock();
                }
            }
        }

        void ChangeProcessState(DriverJobPhase driversInstallationProcessState)
        {
            // Unlike the two public checks, this waits for the lock with no timeout.
            _classOperationLock.EnterWriteLock();
            try
            {
                _driversInstallationProcessState = driversInstallationProcessState;
            }
            finally
            {
                if (_classOperationLock.IsWriteLockHeld)
                {
                    _classOperationLock.ExitWriteLock();
                }
            }
        }
        public void StartDriverInstallationProcess(Uri uri)
        {
            if (_cacheFolderException != null)
            {
                // Reports the stored setup exception together with the ErrorsHolder entry at index
                // 1, with the flags true and false. It then returns, so no download or install
                // starts.
                _driversProcessingExecutor_ExceptionOccurs(new List<Error> { _driversInstallationData.ErrorsHolder[1] }, _cacheFolderException, true, false);
                return;
            }

            _downloadProcessingExecutor.DownloadUri = uri;
            // Lists the files in the cache folder. More than one file triggers CleanDriversFolder,
            // while zero or one file is left as it is.
            var dirInf = new DirectoryInfo(_driversInstallationData.DriversInstallCacheDir);
            FileInfo[] files = dirInf.GetFiles();
            if (files.Length > 1)
            {
                _downloadProcessingExecutor.CleanDriversFolder();
            }

            // An already-loaded driver file skips the download and goes straight to installing.
            if (File.Exists(_driversInstallationData.LoadedDriverName))
            {
                ChangeProcessState(DriverJobPhase.Installing);
                _driversProcessingExecutor.InstallAll();
                return;
            }

            // If the URI is not valid, nothing starts and the phase stays as it was.
            if (_downloadProcessingExecutor.IsDownloadUriValid())
            {
                ChangeProcessState(DriverJobPhase.Downloading);
                _downloadProcessingExecutor.StartDownload();
            }
        }

        private void _downloadProcessingExecutor_Completed(object sender, EventArgs e)
        {
            // Follows the same steps as the cached-file branch: the phase becomes Installing, then
            // InstallAll runs.
            ChangeProcessState(DriverJobPhase.Installing);
            _driversProcessingExecutor.InstallAll();
        }

        private void _driversProcessingExecutor_ExceptionOccurs(List<Error> errors, Exception exception, bool showSendReport, bool showTryAgain)
        {
            // The phase is set before subscribers are told, so a later ForceCancel does nothing
            // and NeedShowAsterisk returns false.
            _driversInstallationProcessState = DriverJobPhase.Ended;
            ExceptionOccurs?.Invoke(errors, exception, showSendReport, showTryAgain);
        }

        private void _downloadProcessingExecutor_ProgressChanged(ulong received, ulong total)
        {
            // Passes the received and total values through unchanged.
            DownloadProgressChanged?.Invoke(received, total);
        }

        /// <summary>
        /// Every InstallationCompleted from the install job ends the process, whatever the flag's value.
        /// </summary>
        private void _driversProcessingExecutor_DriversInstallationProcessFinished(bool success)
        {
            // The phase changes before the event is raised, so a subscriber that queries this
            // manager already sees Ended.
            ChangeProcessState(DriverJobPhase.Ended);
            DriversInstallationProcessFinished?.Invoke(success);
        }

        #endregion

    }
}
