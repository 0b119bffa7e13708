using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using AMDeviceLib.Media;
using App.Data;
using Common.Core.ConverterPrimitives;
using Common.WinInterop.Helpers;
using WALTR.CommonTypes;
using WALTR.Localization;

namespace App
{
    /// <summary>
    /// Device sync view model.
    /// </summary>
    public sealed class DeviceSyncViewModel : ViewModelBase
    {
        private readonly IDialogService _dialogService;
        private readonly Func<IOpenFileDialogSettings> _dialogFactory;
        private readonly UploadStatistics _successViewModel;
        private readonly ItunesPopupViewModel _errorViewModel;

        /// <summary>
        /// The udid.
        /// </summary>
        private readonly string _udid;

        /// <summary>
        /// The device name.
        /// </summary>
        private string _deviceName;

        /// <summary>
        /// The trusted device flag.
        /// </summary>
        private bool _trustedDevice;

        /// <summary>
        /// The total space.
        /// </summary>
        private long _totalSpace;

        /// <summary>
        /// The free space.
        /// </summary>
        private ulong _freeSpace;

        /// <summary>
        /// The current item name.
        /// </summary>
        private string _currentItemName;

        /// <summary>
        /// The total uploads count per session.
        /// </summary>
        private uint _totalUploadsCountPerSession;

        /// <summary>
        /// The finished upload count per session.
        /// </summary>
        private uint _finishedUploadCountPerSession;

        /// <summary>
        /// The state.
        /// </summary>
        private SyncState _state;

        /// <summary>
        /// The progress percent.
        /// </summary>
        private double _progressPercent;

        /// <summary>
        /// The _add items command.
        /// </summary>
        private DelegateCommand _addItemsCommand;

        /// <summary>
        /// The _cancel sync command.
        /// </summary>
        private DelegateCommand _cancelSyncCommand;

        /// <summary>
        /// The _tweet command.
        /// </summary>
        private DelegateCommand _tweetCommand;

        /// <summary>
        /// The synced data types.
        /// </summary>
        private SyncDataKinds _syncedDataTypes;

        /// <summary>
        /// The syncing flag.
        /// </summary>
        private bool _isSyncing;

        /// <summary>
        /// The not enough space flag.
        /// </summary>
        private bool _notEnoughtSpace;

#region CONSTRUCTORS
        public DeviceSyncViewModel(string udid) : this(TypeRegistry.Resolve<IDialogService>(), TypeRegistry.Resolve<IOpenFileDialogSettings>)
        {
            _udid = udid;
            _successViewModel = new UploadStatistics();
            _errorViewModel = new ItunesPopupViewModel();
        }

        /// <summary>The _tweets</summary>
        private readonly List<string> _tweets = new List<string>
        {
            "Check out WALTR for Windows. It lets you sync MKV, AVI, FLAC, MP3 to iPhone w/out iTunes or conversion. Free dl at media-sync.example/waltr",
            "WALTR is a perfect tool to get music %26 video on your iPhone quickly %26 no longer worry about unsupported formats. media-sync.example/waltr",
            "Download WALTR For Windows To Copy Music, Videos To iOS Without iTunes Or Jailbreak!  media-sync.example/waltr"
        };

        public DeviceSyncViewModel(IDialogService dialogService, Func<IOpenFileDialogSettings> dialogFactory)
        {
            _dialogService = dialogService;
            _dialogFactory = dialogFactory;
        }
#endregion

#region PUBLIC_METHODS
#region COMMANDS
        /// <summary>
        ///     Gets the tweet command.
        /// </summary>
        public ICommand TweetCommand
        {
            get
            {
                return _tweetCommand ?? (_tweetCommand = new DelegateCommand(PostTweet));
            }
        }

        /// <summary>
        ///     Gets the add items command.
        /// </summary>
        public ICommand AddItemsCommand
        {
            get
            {
                return _addItemsCommand ?? (_addItemsCommand = new DelegateCommand(ExecuteAddItems,
                    CanExecuteAddItems));
            }
        }

        /// <summary>
        ///     Gets the cancel sync command.
        /// </summary>
        public ICommand CancelSyncCommand
        {
            get
            {
                return _cancelSyncCommand ?? (_cancelSyncCommand = new DelegateCommand(ExecuteCancelSync));
            }
        }
#endregion //COMMANDS
#endregion //PUBLIC_METHODS

#region PROPERTIES
        /// <summary>
        ///     Gets or sets the synced data types.
        /// </summary>
        /// <value>The synced data types.</value>
        public SyncDataKinds SyncedDataTypes
        {
            get
            {
                return _syncedDataTypes;
            }

            set
            {
                _syncedDataTypes = value;
                OnPropertyChanged("SyncedDataTypes");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the device lacks space.
        /// </summary>
        /// <value>The not enough space flag.</value>
        public bool NotEnoughtSpace
        {
            get
            {
                return _notEnoughtSpace;
            }

            set
            {
                _notEnoughtSpace = value;
                OnPropertyChanged("NotEnoughtSpace");
            }
        }

        /// <summary>
        ///     Gets or sets the current item name.
        /// </summary>
        /// <value>The current item name.</value>
        public string CurrentItemName
        {
            get
            {
                return _currentItemName;
            }

            set
            {
                _currentItemName = value;
                OnPropertyChanged("CurrentItemName");
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the device is trusted.
        /// </summary>
        public bool TrustedDevice
        {
            get
            {
                return _trustedDevice;
            }

            set
            {
                if (_trustedDevice == value)
                {
                    return;
                }

                _trustedDevice = value;
                OnPropertyChanged("TrustedDevice");
            }
        }

        /// <summary>
        ///     Gets the success view model.
        /// </summary>
        /// <value>The success view model.</value>
        public UploadStatistics SuccessViewModel
        {
            get
            {
                return _successViewModel;
            }
        }

        /// <summary>
        ///     Gets or sets the progress percent.
        /// </summary>
        public double ProgressPercent
        {
            get
            {
                return _progressPercent;
            }

            set
            {
                _progressPercent = value;
                OnPropertyChanged("ProgressPercent");
            }
        }

        /// <summary>
        ///     Gets or sets the state.
        /// </summary>
        public SyncState State
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        ///     Gets or sets the total uploads count per session.
        /// </summary>
        /// <value>The total uploads count per session.</value>
        public uint TotalUploadsCountPerSession
        {
            get
            {
                return _totalUploadsCountPerSession;
            }

            set
            {
                _totalUploadsCountPerSession = value;
                OnPropertyChanged("TotalUploadsCountPerSession");
            }
        }

        /// <summary>
        ///     Gets or sets the finished upload count per session.
        /// </summary>
        /// <value>The finished upload count per session.</value>
        public uint FinishedUploadCountPerSession
        {
            get
            {
                return _finishedUploadCountPerSession;
            }

            set
            {
                _finishedUploadCountPerSession = value;
                OnPropertyChanged("FinishedUploadCountPerSession");
            }
        }

        /// <summary>
        ///     Gets the udid.
        /// </summary>
        /// <value>The udid.</value>
        public string Udid
        {
            get
            {
                return _udid;
            }
        }

        /// <summary>
        ///     Gets or sets the total space.
        /// </summary>
        /// <value>The total space.</value>
        public long TotalSpace
        {
            get
            {
                return _totalSpace;
            }

            set
            {
                _totalSpace = value;
                OnPropertyChanged("TotalSpace");
            }
        }

        /// <summary>
        ///     Gets or sets the free space.
        /// </summary>
        /// <value>The free space.</value>
        public ulong FreeSpace
        {
            get
            {
                return _freeSpace;
            }

            set
            {
                _freeSpace = value;
                OnPropertyChanged("FreeSpace");
                OnPropertyChanged("FormatedFreeSpace");
            }
        }
       
        /// <summary>
        ///     Gets the formatted free space.
        /// </summary>
        /// <value>The formatted free space.</value>
        public string FormatedFreeSpace
        {
            get
            {
                return
                    BytesCountToStringConverterPrimitive.SafeConvert(
                        (long)FreeSpace,
                        WALTRLocalizedResources.Current,
                        true,
                        false);
            }
        }

        /// <summary>
        ///     Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        ///     Gets the error view model.
        /// </summary>
        /// <value>The error view model.</value>
        public ItunesPopupViewModel ErrorViewModelInstanse
        {
            get
            {
                return _errorViewModel;
            }
        }
#endregion

#region PRIVATE_METHODS
        /// <summary>
        ///     Posts the tweet.
        /// </summary>
        public void PostTweet()
        {
            var random = new Random();
            var tweetIndex = random.Next(0, 3);
            ProcessHelper.SafeStartBrowserLink(string.Format("https://twitter.com/intent/tweet?text={0}",
                _tweets[tweetIndex]));
        }

        /// <summary>
        ///     Refreshes the device space.
        /// </summary>
        public void RefreshDeviceSpace()
        {
            var device = DeviceConnectionMonitor.Instance.
                GetDevice(Udid);
            if (device == null)
            {
                return;
            }

            long freeSpace, totalSpace;
            if (!device.TryReadDeviceSpace(device.Udid, out totalSpace, out freeSpace))
            {
                return;
            }

            FreeSpace = (ulong)freeSpace;
            TotalSpace = totalSpace;
        }

        /// <summary>
        ///     Adds the items.
        /// </summary>
        /// <param name="files">The files.</param>
        public void AddItems(List<FileInfo> files)
        {
            var device = DeviceConnectionMonitor.Instance.
                GetDevice(Udid);
            if (device == null)
            {
                return;
            }

            device.SetStateChangedCallback(OnUploadProgress);
            var supportedFiles = files.FilterMediaFiles();
            var mediaItems = MediaFileItem.CreateMediaItems(supportedFiles);
            WriteItemsToDevice(device, mediaItems);
        }

        /// <summary>
        ///     Determines whether items can be added.
        /// </summary>
        /// <returns>The bool.</returns>
        private bool CanExecuteAddItems()
        {
            return TrustedDevice;
        }

        /// <summary>
        ///     Executes the cancel sync.
        /// </summary>
        private void ExecuteCancelSync()
        {
            var device = DeviceConnectionMonitor.Instance.
                GetDevice(Udid);
            if (device == null)
            {
                return;
            }

            device.CancelUploads();
        }

        /// <summary>
        ///     Executes the add items.
        /// </summary>
        private void ExecuteAddItems()
        {
            var dialog = _dialogFactory();
            dialog.Filter = "All Files (*.*)|*.*";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.Title = "WALTR";
            dialog.Multiselect = true;

            var dialogResult = _dialogService.ShowDialog(this, dialog);
            if (dialogResult != DialogResult.OK)
            {
                return;
            }

            var fileNames = dialog.FileNames;
            AddItems(fileNames.Select(ToFileInfo).ToList());
        }

        /// <summary>
        ///     Writes the items to the device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="itemsToWrite">The items.</param>
        private void WriteItemsToDevice(DeviceUploader device, IEnumerable<MediaFileItem> itemsToWrite)
        {
            var items = itemsToWrite as IList<MediaFileItem>
                                 ?? itemsToWrite.ToList();

            if (itemsToWrite != null && items.Any() && TrustedDevice)
            {
                if (!_isSyncing)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, (Action)(ShowPreparingState));
                }

                device.ItemsQueue.AddRange(items);
            }
        }

        /// <summary>
        ///     Updates the sync data.
        /// </summary>
        /// <param name="progress">The progress.</param>
        private void OnUploadProgress(UploadSessionState progress)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    if (progress.CanContinue)
                    {
                        NotEnoughtSpace = false;
                        if (progress.SyncTerminatedByWrongHash)
                        {
                            State = SyncState.Stopped;
                        }
                        else if (progress.PreparingToUpload)
                        {
                            if (!_isSyncing)
                            {
                                State = SyncState.Preparing;
                            }

                            SyncedDataTypes = progress.SyncedDataTypes;
                        }
                        else
                        {
                            if (progress.SessionFinished)
                            {
                                State = SyncState.Stopped;
                                _isSyncing = false;
                            }
                            else
                            {
                                State = SyncState.Started;
                                _isSyncing = true;
                            }

                            State = progress.SessionFinished
                            ? SyncState.Completed : SyncState.Syncing;
                        }

                        FreeSpace = progress.FreeDeviceByteSize;
                        CurrentItemName = progress.CurrentProcessedFileName;
                        TotalUploadsCountPerSession = progress.TotalCount;
                        FinishedUploadCountPerSession = progress.ProcessedFileNumber;

                        ProgressPercent = progress.TotalBytesToUpload == 0 ? 0 : Convert.ToDouble(progress.WrotenBytesCount) / progress.TotalBytesToUpload * 100;
                        var uploadedItemsData = progress.UploadedItemsData;
                        var uploadedCounts = uploadedItemsData.ToDictionary(pair => pair.Key, pair => pair.Value);
                        UpdateUploadedItemsData(uploadedCounts);
                    }
                    else
                    {
                        NotEnoughtSpace = true;
                        State = SyncState.NotEnoughSpace;
                    }
                }));
            }

        /// <summary>
        ///     Updates the uploaded items data.
        /// </summary>
        /// <param name="uploadedCounts">The uploaded counts.</param>
        private void UpdateUploadedItemsData(Dictionary<TracksSectionType, uint> uploadedCounts)
        {
            if (uploadedCounts == null)
            {
                return;
            }

            foreach (var sectionType in uploadedCounts.Keys)
            {
                switch (sectionType)
                {
                    case TracksSectionType.TunesAUDIO:
                    case TracksSectionType.TunesMUSIC:
                    case TracksSectionType.TunesVOICEMEMO:
                    case TracksSectionType.TunesAUDIOBOOK:
                        SuccessViewModel.AudioItemsUploaded = uploadedCounts[TracksSectionType.TunesAUDIO] +
                                                            uploadedCounts[TracksSectionType.TunesMUSIC] +
                                                            uploadedCounts[TracksSectionType.TunesAUDIOBOOK] +
                                                            uploadedCounts[TracksSectionType.TunesVOICEMEMO];
                        break;
                    case TracksSectionType.TunesVIDEO:
                    case TracksSectionType.TunesTVSHOW:
                    case TracksSectionType.TunesMUSICVIDEO:
                    case TracksSectionType.TunesMOVIE:
                        SuccessViewModel.VideoItemsUploaded = uploadedCounts[TracksSectionType.TunesTVSHOW] +
                                                            uploadedCounts[TracksSectionType.TunesMOVIE] +
                                                            uploadedCounts[TracksSectionType.TunesVIDEO] +
                                                            uploadedCounts[TracksSectionType.TunesMUSICVIDEO];
                        break;
                    case TracksSectionType.TunesTONE:
                        SuccessViewModel.RingtoneItemsUploaded = uploadedCounts[TracksSectionType.TunesTONE];
                        break;
                }
            }
        }
#endregion

#region INTERCEPTORS
        private static FileInfo ToFileInfo(string fileName)
        {
            return new FileInfo(fileName);
        }

        private void ShowPreparingState()
        {
            State = SyncState.Preparing;
            MainViewModel.Current.UpdatePopupState();
        }
#endregion
    }
}
