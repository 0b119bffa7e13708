/*
 * Queues media files for upload to one connected device and runs the uploads one batch at a time
 * on a single-threaded task scheduler. Adding items to ItemsQueue raises a change notification
 * that, on a thread-pool thread, adds the batch to the shared UploadSessionState and picks its
 * data kind. It then either empties the queue when the state says the session cannot continue, or
 * schedules UploadQueuedFiles. That method, under the write lock, prepares each queued file on the
 * bundle transfer session, sends the bundle through TransferFile, removes the processed items and
 * rereads device space. Session events update the same state, and each change is passed to the
 * registered callback.
 */
using System;
using App.Data;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Common.Core.Collections;
using Common.Core;

namespace App
{
    /// <summary>
    /// Holds one device's upload queue and session state; a caller registers a listener with
    /// SetStateChangedCallback, adds MediaFileItem objects to ItemsQueue to start uploads and calls
    /// CancelUploads to stop them.
    /// </summary>
    internal sealed class DeviceUploader
    {
        #region Fields

        #region Public

        #endregion

        #region Private
        /// <summary>
        /// Receives the session state after each change; while it is null, NotifyStateChanged does
        /// nothing.
        /// </summary>
        private Action<UploadSessionState> stateChangedCallback;

        // State of the current upload session.
        private UploadSessionState sessionState;

        /// <summary>
        /// Transfer session created by OpenService and reused by GetService; UploadQueuedFiles,
        /// TransferFile and CancelUploads all work through it.
        /// </summary>
        private BundleTransferSession bundleSession;

        // holds amount of free space on the Device.
        private ulong freeDeviceBytes;

        // list of queue processing tasks.
        private readonly List<Task> queueTasks;

        // task factory to run the queue processing.
        // Count of the queue tasks run at once is one, so we get the sequence of processing.
        private readonly TaskFactory queueTaskFactory;

        // token source to startup the cancellation of the current queue processing.
        private CancellationTokenSource cancellationSource;

        private string udid;

        private DeviceInfo device;

        // items processing queue, where are placed all items needed to be copied to the Device.
        private Common.Core.Collections.ObservableList<MediaFileItem> itemsQueue;
        /// <summary>
        /// Write lock taken by both TryReadDeviceSpace and UploadQueuedFiles; recursion support
        /// lets UploadQueuedFiles call TryReadDeviceSpace while already holding it, which would
        /// otherwise throw.
        /// </summary>
        private readonly ReaderWriterLockSlim queueLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        #endregion

        #endregion

        #region Constructors

        #region Public

        internal DeviceUploader(DeviceInfo mobileDevice)
        {
            this.Device = mobileDevice;
            this.Udid = this.Device.Udid;

            var scheduler = new LimitedTaskScheduler(1);

            this.queueTasks = new List<Task>();
            this.queueTaskFactory = new TaskFactory(scheduler);
            this.cancellationSource = new CancellationTokenSource();
            this.ItemsQueue = new ObservableList<MediaFileItem>();
            // From here on, every Add to the queue schedules work through OnItemsQueueChanged.
            this.ItemsQueue.CollectionChanged += this.OnItemsQueueChanged;
            long deviceFreeSpaceSize;
            long totalSpaceSize;

            // The result is ignored: on a failed read both sizes come back as 0, so the first
            // state starts with zero total and free bytes.
            this.TryReadDeviceSpace(this.Udid, out totalSpaceSize, out deviceFreeSpaceSize);
            this.sessionState = new UploadSessionState((ulong)totalSpaceSize)
            { FreeDeviceByteSize = (ulong)deviceFreeSpaceSize };
        }
        #endregion

        #endregion

        #region Properties

        // IOS device Unique Device Identifier
        internal string Udid
        {
            get { return udid; }
            set { udid = value; }
        }

        // Device instance to perform direct device connections.
        internal DeviceInfo Device
        {
            get { return device; }
            set { device = value; }
        }

        // Queue of items.
        // Files added to this queue are planned to be copied to the device.
        internal ObservableList<MediaFileItem> ItemsQueue
        {
            get { return itemsQueue; }
            private set { itemsQueue = value; }
        }
        #endregion

        #region Events

        internal event Action<bool> SessionCompleted;

        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// Reads total and free disk bytes from the device under the write lock and returns true
        /// only when both are non-negative; otherwise, and on any exception, both out values are 0
        /// and the result is false.
        /// </summary>
        internal bool TryReadDeviceSpace(string deviceUdid, out long totalSpace, out long freeSpace)
        {
            bool result = false;
            bool lockTaken = false;

            try
            {
                this.queueLock.EnterWriteLock();
                lockTaken = true;
                var dictionary = this.Device.GetDiskUsage();
                totalSpace = DeviceInfo.GetTotalDiskCapacity(dictionary);
                freeSpace = DeviceInfo.GetFreeDiskSpace(dictionary);
                // An unread size (-1) counts as none, so that an upload is not let through blind.
                result = totalSpace >= 0 && freeSpace >= 0;
                if (!result)
                {
                    totalSpace = 0L;
                    freeSpace = 0L;
                }
                // Refreshes the counter that OnWriteProgressed counts down; after a failed read it
                // becomes 0, while an exception skips this line and keeps the old value.
                this.freeDeviceBytes = (ulong)freeSpace;
            }
            catch
            {
                totalSpace = 0L;
                freeSpace = 0L;
                result = false;
            }
            finally
            {
                if (lockTaken)
                {
                    this.queueLock.ExitWriteLock();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns at once and does its work on a thread-pool thread under a lock on the queue
        /// object; Remove notifications are ignored, so removing items never schedules an upload
        /// and only Add starts a batch.
        /// </summary>
        private void OnItemsQueueChanged(object sender, NotifyCollectionChangedEventArgs changeArgs)
        {
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                lock (this.ItemsQueue)
                {
                    if (changeArgs.Action == NotifyCollectionChangedAction.Remove)
                    {
                        return;
                    }
                    if (changeArgs.Action == NotifyCollectionChangedAction.Add)
                    {
                        // A fresh token source for each added batch, so a cancellation from an
                        // earlier batch does not stop newly scheduled work.
                        this.cancellationSource = new CancellationTokenSource();
                        if (changeArgs.NewItems != null)
                        {
                            this.sessionState.SessionFinished = false;
                            HashSet<AMDeviceLib.Media.TracksSectionType> sectionTypes = new HashSet<AMDeviceLib.Media.TracksSectionType>();
                            foreach (object current in changeArgs.NewItems)
                            {
                                // TotalCount counts every new entry, null or not, while bytes and
                                // section types come only from real MediaFileItem entries.
                                this.sessionState.TotalCount += 1u;
                                MediaFileItem item = current as MediaFileItem;
                                if (item != null)
                                {
                                    bool needTranscode;
                                    bool isAudio;
                                    // Only the section type is used here; the transcode and audio
                                    // flags are discarded.
                                    AMDeviceLib.Media.TracksSectionType sectionType = MediaClassifier.GetSectionType(item.FileInfo.Extension, out needTranscode, out isAudio);
                                    sectionTypes.Add(sectionType);
                                    this.sessionState.TotalBytesToUpload += (ulong)item.FileInfo.Length;
                                }
                            }
                            // Mixed is the default and stays for zero types or a single type
                            // outside the switch. Example: items all classified as eTracks give
                            // Music, while eTracks plus ePhotos give two types and Mixed.
                            this.sessionState.SyncedDataTypes = SyncDataKinds.Mixed;
                            if (sectionTypes.Count == 1)
                            {
                                AMDeviceLib.Media.TracksSectionType singleType = sectionTypes.First<AMDeviceLib.Media.TracksSectionType>();
                                switch (singleType)
                                {
                                    case AMDeviceLib.Media.TracksSectionType.ePlaylists:
                                    case AMDeviceLib.Media.TracksSectionType.eTracks:
                                    case AMDeviceLib.Media.TracksSectionType.eAlbums:
                                    case AMDeviceLib.Media.TracksSectionType.eMusicVideos:
                                        this.sessionState.SyncedDataTypes = SyncDataKinds.Music;
                                        break;
                                    case AMDeviceLib.Media.TracksSectionType.eChapters:
                                    case AMDeviceLib.Media.TracksSectionType.ePlaylist2s:
                                    case AMDeviceLib.Media.TracksSectionType.ePodcasts:
                                    case AMDeviceLib.Media.TracksSectionType.ePodcastChapters:
                                        this.sessionState.SyncedDataTypes = SyncDataKinds.Podcasts;
                                        break;
                                    case AMDeviceLib.Media.TracksSectionType.ePhotos:
                                        this.sessionState.SyncedDataTypes = SyncDataKinds.Photos;
                                        break;
                                }
                            }
                            else
                            {
                                if (sectionTypes.Count > 1)
                                {
                                    this.sessionState.SyncedDataTypes = SyncDataKinds.Mixed;
                                }
                            }
                        }
                        // When the state reports it cannot continue, every non-null queued item is
                        // removed and the counters are zeroed before the state is reported, so
                        // nothing is scheduled for this batch.
                        this.sessionState.UpdateCanContinue();
                        if (!this.sessionState.CanContinue)
                        {
                            this.ItemsQueue.RemoveAll((MediaFileItem queuedItem) => queuedItem != null);
                            this.sessionState.TotalBytesToUpload = 0uL;
                            this.sessionState.TotalCount = 0u;
                            this.NotifyStateChanged(this.sessionState);
                        }
                        else
                        {
                            // One UploadQueuedFiles run is queued per added batch; the
                            // single-thread scheduler runs them in turn, and a run that finds the
                            // queue already empty returns early.
                            this.queueTasks.Add(this.queueTaskFactory.StartNew(new System.Action(this.UploadQueuedFiles), this.cancellationSource.Token));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Copies the delegate to a local so a callback cleared on another thread between the check
        /// and the call is not invoked as null.
        /// </summary>
        private void NotifyStateChanged(UploadSessionState state)
        {
            var callback = this.stateChangedCallback;
            if (callback != null)
            {
                callback(state);
            }
        }

        /// <summary>
        /// Keeps a single listener: a different callback replaces the earlier one.
        /// </summary>
        internal void SetStateChangedCallback(Action<UploadSessionState> callback)
        {
            if (this.stateChangedCallback == null || this.stateChangedCallback != callback)
            {
                this.stateChangedCallback = callback;
            }
        }

        /// <summary>
        /// Returns the cached session whenever one exists, whatever name is passed, and otherwise
        /// opens one; a null or empty name yields null.
        /// </summary>
        internal BundleTransferSession GetService(string serviceName)
        {
            BundleTransferSession result;
            if (!string.IsNullOrEmpty(serviceName))
            {
                if (this.bundleSession == null)
                {
                    result = this.OpenService(serviceName);
                }
                else
                {
                    result = this.bundleSession;
                }
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Creates a new session on each call, replacing the cached one, and attaches this
        /// uploader's device to it.
        /// </summary>
        internal BundleTransferSession OpenService(string serviceName)
        {
            BundleTransferSession result;
            if (!string.IsNullOrEmpty(serviceName))
            {
                this.bundleSession = new BundleTransferSession(serviceName);
                this.bundleSession.AttachDevice(this.Device);
                result = this.bundleSession;
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// On a thread-pool thread, cancels the current token once, marks the session finished so
        /// TransferFile refuses further files, waits 200 ms, removes the bundle, drops the task
        /// references and removes every non-null queued item; a call while the token is already
        /// cancelled does nothing.
        /// </summary>
        internal void CancelUploads()
        {
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                if (!this.cancellationSource.IsCancellationRequested)
                {
                    this.cancellationSource.Cancel(false);
                    this.sessionState.SessionFinished = true;
                    Thread.Sleep(200);
                    if (this.bundleSession != null)
                    {
                        this.bundleSession.RemoveBundle();
                    }
                    this.queueTasks.Clear();
                    this.ItemsQueue.RemoveAll((MediaFileItem queuedItem) => queuedItem != null);
                }
            });
        }

        /// <summary>
        /// Called by SendBundle for each file; once the session is finished it returns false
        /// without sending, otherwise it marks the manifest received and returns the bundle
        /// session's result.
        /// </summary>
        public bool TransferFile(string sourcePath, string displayName, string remotePath)
        {
            bool result = false;

            if (!this.sessionState.SessionFinished)
            {
                this.sessionState.AssetManifestReceived = true;
                if (this.bundleSession.TransferFile(sourcePath, displayName, remotePath))
                {
                    result = true;
                }
            }
            return result;
        }
        #endregion

        #region Private
        /// <summary>
        /// Runs on the single-thread scheduler; does nothing if the current token is already
        /// cancelled, and holds the write lock for the whole batch.
        /// </summary>
        internal void UploadQueuedFiles()
        {
            if (!this.cancellationSource.IsCancellationRequested)
            {
                bool lockTaken = false;
                try
                {
                    this.queueLock.EnterWriteLock();
                    lockTaken = true;
                    // Snapshot taken under the queue lock; only these items are removed at the
                    // end, so items added during the run stay queued for their own scheduled run.
                    List<MediaFileItem> queuedItems = new List<MediaFileItem>();
                    lock (this.ItemsQueue)
                    {
                        queuedItems.AddRange(this.ItemsQueue);
                    }
                    int count = this.ItemsQueue.Count<MediaFileItem>();
                    if (count == 0)
                    {
                        return;
                    }
                    // Opens or reuses the transfer session; the events subscribed next are removed
                    // again in OnSyncEnded.
                    BundleTransferSession connection = this.GetService("com.apple.afc");
                    this.bundleSession.ResetCancelation();
                    this.SubscribeSessionEvents();
                    this.sessionState.SyncTerminatedByWrongHash = false;
                    this.NotifyStateChanged(this.sessionState);
                    bool hasFilesToSend = false;
                    bool bundleSent = false;
                    // Walks the live queue by index, not the snapshot.
                    for (int i = 0; i < this.ItemsQueue.Count; i++)
                    {
                        MediaFileItem item = this.ItemsQueue[i];
                        if (item != null)
                        {
                            // Each file gets its own settings: the session keeps them with the file's track.
                            this.bundleSession.CurrentFileCreateFileParams = new MediaConversionSettings()
                            {
                                Access = System.IO.FileAccess.Write,
                                Mode = System.IO.FileMode.Create,
                                Share = System.IO.FileShare.ReadWrite,
                                OriginalName = item.FileInfo.FullName
                            };
                            // hasFilesToSend becomes true as soon as any one file's status is
                            // enabled.
                            SyncStatusFlags status = this.bundleSession.PrepareFile(this.bundleSession.CurrentFileCreateFileParams);
                            if (status.IsEnabled)
                            {
                                hasFilesToSend = true;
                            }
                            // A file whose status already shows written, rejected, denied,
                            // cancelled or finished counts as done: it goes through the same
                            // handlers as a real transfer, but with countUploaded false, and its
                            // full length is added to the written bytes. Any other status marks
                            // the session as still preparing.
                            if (status.HasWrittenData || status.IsRejected || status.IsAccessDenied || status.IsCancelled || status.IsFinished)
                            {
                                this.sessionState.PreparingToUpload = false;
                                this.OnFileProcessing(this, item.FileInfo.Name);
                                this.OnFileTransferred(this, item.FileInfo.Name, false);
                                this.sessionState.WrotenBytesCount += (ulong)item.FileInfo.Length;
                            }
                            else
                            {
                                this.sessionState.PreparingToUpload = true;
                            }
                        }
                    }
                    // The bundle is sent only when some file was enabled; SendBundle calls
                    // TransferFile for each file, and OnTransferCompleted is attached only for
                    // this one call.
                    if (hasFilesToSend)
                    {
                        this.NotifyStateChanged(this.sessionState);
                        connection.TransferCompleted += this.OnTransferCompleted;
                        bundleSent = connection.SendBundle((string sourcePath, string displayName, string remotePath) => this.TransferFile(sourcePath, displayName, remotePath), 0);
                        this.sessionState.PreparingToUpload = false;
                        connection.TransferCompleted -= this.OnTransferCompleted;
                    }
                    // These removals raise Remove notifications, which OnItemsQueueChanged
                    // ignores.
                    foreach (MediaFileItem current in queuedItems)
                    {
                        this.ItemsQueue.Remove(current);
                    }
                    queuedItems.Clear();
                    // A session already marked finished, as after a cancel, stays finished;
                    // otherwise it finishes when every counted item has finished. Example:
                    // TotalCount 5 and FinishedCount 3 leave it open.
                    if (!this.sessionState.SessionFinished)
                    {
                        this.sessionState.SessionFinished = (this.sessionState.TotalCount == this.sessionState.FinishedCount);
                    }
                    this.NotifyStateChanged(this.sessionState);
                    // After a finished session or a sent bundle the device space is reread; with
                    // an empty queue the state is replaced by a fresh one, which zeroes the
                    // counters for the next batch, otherwise only the free size is updated so the
                    // pending counts survive.
                    if (this.sessionState.SessionFinished || bundleSent)
                    {
                        long totalSpaceSize;
                        long freeSpaceSize;
                        this.TryReadDeviceSpace(this.Udid, out totalSpaceSize, out freeSpaceSize);
                        if (this.ItemsQueue.Count == 0)
                        {
                            this.sessionState = new UploadSessionState((ulong)totalSpaceSize)
                            {
                                FreeDeviceByteSize = (ulong)freeSpaceSize
                            };
                        }
                        else
                        {
                            this.sessionState.FreeDeviceByteSize = (ulong)freeSpaceSize;
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        this.queueLock.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Paired with UnsubscribeSessionEvents, which OnSyncEnded calls when the session reports
        /// the end of a sync.
        /// </summary>
        private void SubscribeSessionEvents()
        {
            this.bundleSession.StreamReady += this.OnStreamReady;
            this.bundleSession.SyncEnded += this.OnSyncEnded;
            this.bundleSession.WriteProgressed += this.OnWriteProgressed;
            this.bundleSession.FileProcessing += this.OnFileProcessing;
            this.bundleSession.FileTransferred += this.OnFileTransferred;
        }

        private void UnsubscribeSessionEvents()
        {
            this.bundleSession.StreamReady -= this.OnStreamReady;
            this.bundleSession.SyncEnded -= this.OnSyncEnded;
            this.bundleSession.WriteProgressed -= this.OnWriteProgressed;
            this.bundleSession.FileProcessing -= this.OnFileProcessing;
            this.bundleSession.FileTransferred -= this.OnFileTransferred;
        }

        // Stores the artwork stream of the item being uploaded.
        private void OnStreamReady(System.IO.Stream artworkStream)
        {
            this.sessionState.ItemArtwork = artworkStream;
        }

        // Wrote bytes counter changed handler
        private void OnWriteProgressed(object sender, UploadProgressEventArgs progressArgs)
        {
            // freeDeviceBytes counts down from the last device read. Example: 1,000,000 free bytes
            // and a 4,096-byte portion leave 995,904.
            this.sessionState.WrotenBytesCount += progressArgs.WritedBytesPortion;
            this.freeDeviceBytes -= progressArgs.WritedBytesPortion;
            this.sessionState.FreeDeviceByteSize = this.freeDeviceBytes;
            this.NotifyStateChanged(this.sessionState);
        }

        // Stops listening to the session events and reports whether the sync was terminated by a wrong hash.
        private void OnSyncEnded(object sender, bool terminatedByWrongHash)
        {
            this.UnsubscribeSessionEvents();
            this.sessionState.SyncTerminatedByWrongHash = terminatedByWrongHash;
            this.NotifyStateChanged(this.sessionState);
        }

        // Single file copy operation has been finished handler.
        private void OnFileTransferred(object sender, string fileName, bool countUploaded = true)
        {
            // FinishedCount grows on each call, while ProcessedFileNumber stops at TotalCount;
            // files counted as done during preparation pass false, so CountUploaded is skipped for
            // them.
            this.sessionState.FinishedCount += 1u;
            if (this.sessionState.ProcessedFileNumber < this.sessionState.TotalCount)
            {
                this.sessionState.ProcessedFileNumber += 1u;
            }
            if (countUploaded)
            {
                this.sessionState.CountUploaded(fileName);
            }
            this.NotifyStateChanged(this.sessionState);
        }

        // Handler reports what file is going to be processed.
        private void OnFileProcessing(object sender, string fileName)
        {
            this.sessionState.CurrentProcessedFileName = fileName;
        }

        private void OnTransferCompleted(bool completed)
        {
            // Ends the preparing phase when the transfer reports completion, whether or not it
            // succeeded.
            this.sessionState.PreparingToUpload = false;
        }
        #endregion

        #endregion
    }
}
