using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Common.Core.Helpers;
using DriversInstaller;

namespace Downloads
{
    internal sealed class DriverDownloader : InstallJobBase
    {
        #region Fields

        private readonly InternetHelper _helper;
        #endregion

        #region Events

        public event EventHandler Completed;
        public event EventHandler DownloadCanceled;
        public event Action<ulong, ulong> ProgressChanged;

        #endregion

        #region Constructors

        internal DriverDownloader(InstallJobContext context) : base(context)
        {
            _helper = new InternetHelper();
        }

        #endregion

        #region Events's methods

        private void OnCompleted()
        {
            // Raise an event
            var handler = Completed;
            if (handler != null) handler(this,EventArgs.Empty);
        }

        private void OnDownloadCanceled(object sender, EventArgs e)
        {
            // Raise an event
            var handler = DownloadCanceled;
            if (handler != null) handler(sender, e);
        }

        private void OnDownloadProgressChanged(ulong downloadedSize, ulong totalSize)
        {
            // Raise an event
            var handler = ProgressChanged;
            if (handler != null) handler(downloadedSize, totalSize);
        }

        private void CompleteHelper(object sender, RequestCompletedEventArgs e)
        {
            // Flush and close FileStream
            if (e.Data != null)
            {
                e.Data.Flush();
                e.Data.Close(); // Closes the underlying stream as well               
            }

            // Notify error handling routine if something went wrong
            // and switch to the ERROR state
            try
            {
                if ((e.Error != null ) || !e.Successful)
                {
                    var errors = new List<Error> { InstallerSettings.ErrorsHolder[0] };
                    // This method switch the state to the ERROR
                    HandleException(errors, null, false, true); 
                }
                else
                {
                    // This might happen if download was canceled. In this case 
                    // just stop further processing
                    var helper = (InternetHelper)sender;
                    if (helper.IsDownloadCanceled)
                    {
                        OnDownloadCanceled(this, new DownloadCanceledEventArgs());
                        return;
                    }

                    // Move loaded file to its new destination
                    File.Move(InstallerSettings.TempDriverName, InstallerSettings.LoadedDriverName);

                    // Raise notification of success
                    OnCompleted();
                }
            }
            catch (Exception exc)
            {
                var errors = new List<Error> { InstallerSettings.ErrorsHolder[1] };
                // This method switch the state to the ERROR                
                HandleException(errors, exc, true, false); // Restart
            }
        }

        #endregion

        #region API

        internal Uri DownloadUri { set; get; } 

        internal void StartDownload()
        {
            // Just queue work for our worker to do
            ThreadPool.QueueUserWorkItem(state => { DownloadToFile(); });
        }

        #endregion

        #region Download

        internal void DownloadToFile()
        {
            // We must lock every operation because some of them can be performed within different 
            // threads
            LockSlim.EnterWriteLock();
            _helper.DownloadCanceled += (sender, e) =>
            {
                OnDownloadCanceled(sender, e);
            };
            _helper.DownloadProgressChanged += (sender, e) =>
            {
                OnDownloadProgressChanged((ulong)e.DownloadedSize, (ulong)e.TotalSize);
            };            
            _helper.RequestCompleted += (sender, e) =>
            {
                CompleteHelper(sender, e);
            };

            FileStream fileStream = null;

            try
            {
                // Create file stream from the specified directory
                // Note that we need here FileMode.Create because some other 
                // older file can exist at this path
                fileStream = new FileStream(
                    Path.Combine(InstallerSettings.DriversInstallCacheDir, InstallerSettings.TempDriverName), 
                    FileMode.Create, 
                    FileAccess.Write,
                    FileShare.ReadWrite
                    );

                // Fire and forget the helper's worker 
                _helper.SendGETRequestWithResponseAsync(DownloadUri.AbsoluteUri, fileStream, true);
            }           
            catch (Exception exc)
            {
                // Close stream is something happened to complete
                if (fileStream != null) fileStream.Close();

                var errors = new List<Error> { InstallerSettings.ErrorsHolder[0] };
                // This method switch the state to the ERROR                
                HandleException(errors, exc, false, true); // Don't restart, but run;
            }
            finally
            {                
                if (LockSlim.IsWriteLockHeld) LockSlim.ExitWriteLock();
            }
        }

        #endregion

        #region API

        /// <summary>
        /// This method checks whether the specified URI is well formed
        /// </summary>
        internal bool IsDownloadUriValid()
        {
            try
            {
                new Uri(DownloadUri.AbsoluteUri);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cancel downloading
        /// </summary>
        internal void StopDownload()
        {
            LockSlim.EnterWriteLock();
            try
            {
                // When cancel method is called the download is already active
                if (_helper != null && !_helper.IsDownloadCanceled)
                    _helper.CancelDownload();
            }
            finally
            {
                if (LockSlim.IsWriteLockHeld) LockSlim.ExitWriteLock();
            }
        }
        #endregion
    }
}
