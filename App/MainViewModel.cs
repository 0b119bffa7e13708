/*
 * Acts as the single main view model that ties device detection, activation, update checks,
 * first-run and trial states and file drops together. The constructor reads and saves run-count,
 * version and popup settings, starts an update check, then subscribes to DeviceConnectionMonitor
 * events and calls RefreshAvailability. Device events arrive off the UI thread, so list and
 * property changes are pushed through the application dispatcher. Dropped files are passed to the
 * current device view model only while it is marked trusted. If the monitor is unavailable, the
 * constructor launches a separate compatibility executable and the application shuts down instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Common.Core;
using Common.Core.Collections;
using Common.WinInterop.Helpers;
using GongSolutions.Wpf.DragDrop;
using WALTR.CommonTypes;
using WALTR.Enums;
using WALTR.Windows;
using Application = System.Windows.Application;
using DataObject = System.Windows.DataObject;

namespace App
{
    public sealed class MainViewModel : ViewModelBase, IDropTarget
    {
        /// <summary>
        /// Built by the static initializer. The constructor calls Application.Current.Dispatcher,
        /// so this type must not be touched before the WPF Application object exists.
        /// </summary>
        private static readonly MainViewModel instance = new MainViewModel();

        private readonly ActivationViewModel activationViewModel;
        private readonly UpdateViewModel updatingViewModel;

        private readonly ObservableList<DeviceSyncViewModel> deviceViewModels;
        private DeviceSyncViewModel currentDeviceViewModel;

        private bool devicesDetectionState;
        private WSStates wsState;
        private DelegateCommand<string> _hamburgerCommand;
        private DelegateCommand _learnMoreW2;
        private Visibility firstW2PopupVisibility;
        private Visibility secondW2PopupVisibility;
        private Visibility thirdW2PopupVisibility;
        private bool dontShowW2Popups;
        /// <summary>
        /// Cached once and reused by StartCompatibilityMode, so repeated calls hand the dispatcher
        /// the same shutdown delegate.
        /// </summary>
        private static Common.Core.Action _shutdownCallback;

        private MainViewModel()
        {
            updatingViewModel = new UpdateViewModel();

            activationViewModel = new ActivationViewModel();
            activationViewModel.UpdateActivationState();

            // Early exit: on this path deviceViewModels stays null and no device events are
            // subscribed, so anything reading DeviceViewModels must expect that.
            if (!DeviceConnectionMonitor.Instance.IsAvailable)
            {
                StartCompatibilityMode();
                return;
            }

            int programRunNumber = SettingsController.Instance.GetProgramRunNumber();

            // A stored run count of 0 marks the first launch, which starts the welcome video
            // state.
            if (programRunNumber == 0)
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() => WSState = WSStates.WelcomeVideo));

            if (DeviceConnectionMonitor.Instance.IsAvailable)
                SettingsController.Instance.SetProgramRunNumber(++programRunNumber);

            // Invoke is synchronous, so this runs after the welcome-video assignment. For example,
            // a first launch with a valid W2 trial sets WelcomeVideo, then TrialVideo overwrites
            // it.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
            {
                dontShowW2Popups = SettingsController.Instance.GetDontShowW2Popups();
                FirstW2PopupVisibility = Visibility.Collapsed;
                SecondW2PopupVisibility = Visibility.Collapsed;
                ThirdW2PopupVisibility = Visibility.Collapsed;
                if (Activation.CurrentActivationState.Equals(ActivationState.W2TrialIsValid))
                    WSState = WSStates.TrialVideo;
            }));

            Version programVersion;
            if (Version.TryParse(WaltrApplication.GetFileVersion(), out programVersion) &&
                programVersion != null)
            {
                SettingsController.Instance.SetProgramVersion(programVersion);
                SettingsController.Instance.Save();
            }

            SettingsController.Instance.Save();

            deviceViewModels = new ObservableList<DeviceSyncViewModel>();

            // Passes false here, while the "updates" menu entry passes true for the same command.
            UpdatingViewModel.CheckForUpdatesCommand.Execute(false);

            DeviceConnectionMonitor.Instance.DeviceAdded += OnDeviceConnected;
            DeviceConnectionMonitor.Instance.DeviceRemoved += OnDeviceDisconnected;
            DeviceConnectionMonitor.Instance.ListeningChanged += OnListeningChanged;
            DeviceConnectionMonitor.Instance.DeviceValidationCallback += DeviceValidationCallback;
            DeviceConnectionMonitor.Instance.DeviceTrusted += OnDeviceTrusted;

            // Subscribing before this call means handlers are already attached when the refresh
            // runs.
            DeviceConnectionMonitor.Instance.RefreshAvailability();
        }

        public ICommand HamburgerCommand
        {
            get
            {
                // Created lazily on first access and then reused, so bindings always see the same
                // command instance.
                return _hamburgerCommand ?? (_hamburgerCommand = new DelegateCommand<string>((e) => ExecuteHamburgerCommand(e)));
            }
        }
        public ICommand LearnMoreW2 {
            get
            {
                return _learnMoreW2 ?? (_learnMoreW2 = new DelegateCommand(OpenLearnMoreW2Page));
            }

         }

        /// <summary>
        /// Maps a menu key string to an action. A key that matches no case does nothing. The "ws"
        /// variants reset WSState to None before opening the same dialog as their plain
        /// counterparts. ShowDialog blocks until the window closes, while About uses Show and does
        /// not block.
        /// </summary>
        private void ExecuteHamburgerCommand(string command)
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
            {
                switch (command)
                {
                    case "faq":
                        ProcessHelper.SafeStartBrowserLink("http://www.vendor.example/waltr/faq");
                        break;
                    case "support":
                        ProcessHelper.SafeStartBrowserLink("http://vendor.example/support");
                        break;
                    case "quit":
                        Application.Current.Shutdown();
                        break;
                    case "register":
                        ActivationWindow.Current.ShowDialog();
                        break;
                    case "wsRegister":
                        WSState = WSStates.None;
                        ActivationWindow.Current.ShowDialog();
                        break;
                    case "trial":
                        RequestTrialWindow.Current.ShowDialog();
                        break;
                    case "wsTrial":
                        WSState = WSStates.None;
                        RequestTrialWindow.Current.ShowDialog();
                        break;
                    case "about":
                        AboutWindow.Current.Show();
                        break;
                    case "updates":
                        UpdatingViewModel.CheckForUpdatesCommand.Execute(true);
                        break;
                }
            }));
        }

        public static MainViewModel Current
        {
            get
            {
                return instance;
            }
        }

        public ActivationViewModel Activation
        {
            get
            {
                return activationViewModel;
            }
        }

        public UpdateViewModel UpdatingViewModel
        {
            get
            {
                return updatingViewModel;
            }
        }
        public ObservableList<DeviceSyncViewModel> DeviceViewModels
        {
            get
            {
                return deviceViewModels;
            }
        }

        public bool DontShowW2Popups
        {
            get
            {
                return dontShowW2Popups;
            }
            // Writes the flag to settings and saves at once, so the choice persists even if the
            // app exits before any later save. UpdatePopupState reads the field to decide whether
            // any popup is shown.
            set
            {
                dontShowW2Popups = value;
                NotifyPropertyChanged("DontShowW2Popups");
                SettingsController.Instance.SetDontShowW2Popups(dontShowW2Popups);
                SettingsController.Instance.Save();
            }
        }

        public Visibility ThirdW2PopupVisibility
        {
            get
            {
                return thirdW2PopupVisibility;
            }
            set
            {
                thirdW2PopupVisibility = value;
                NotifyPropertyChanged("ThirdW2PopupVisibility");
            }
        }

        public Visibility FirstW2PopupVisibility
        {
            get
            {
                return firstW2PopupVisibility;
            }
            set
            {
                firstW2PopupVisibility = value;
                NotifyPropertyChanged("FirstW2PopupVisibility");
            }
        }

        public Visibility SecondW2PopupVisibility
        {
            get
            {
                return secondW2PopupVisibility;
            }
            set
            {
                secondW2PopupVisibility = value;
                NotifyPropertyChanged("SecondW2PopupVisibility");
            }
        }
        /// <summary>
        /// Each assignment raises change notification, even when the value is unchanged.
        /// </summary>
        public WSStates WSState
        {
            get
            {
                return wsState;
            }
            set
            {
                wsState = value;
                NotifyPropertyChanged("WSState");
            }
        }

        public DeviceSyncViewModel CurrentDeviceViewModel
        {
            get
            {
                return currentDeviceViewModel;
            }
            set
            {
                currentDeviceViewModel = value;

                NotifyPropertyChanged("CurrentDeviceViewModel");
            }
        }

        /// <summary>
        /// Set from OnListeningChanged, mirroring whether the monitor is currently listening.
        /// </summary>
        public bool DevicesDetectionState
        {
            get
            {
                return devicesDetectionState;
            }
            set
            {

                devicesDetectionState = value;
                NotifyPropertyChanged("DevicesDetectionState");
            }
        }
        /// <summary>
        /// Advances through three popups using persisted flags. First call: first popup visible and
        /// its flag set. Next call: second popup. Every later call: third popup, with no flag.
        /// Visibility is set through the dispatcher, and settings are saved after each step. When
        /// the user has opted out, all three are collapsed.
        /// </summary>
        internal void UpdatePopupState()
        {
            if (!dontShowW2Popups)
            {
                // Only one of the three popups is made visible at a time; the other two are always
                // collapsed in the same dispatch.
                if (!SettingsController.Instance.GetFirstW2PopupShown())
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
                    {
                        FirstW2PopupVisibility = Visibility.Visible;
                        SecondW2PopupVisibility = Visibility.Collapsed;
                        ThirdW2PopupVisibility = Visibility.Collapsed;
                    }));
                    SettingsController.Instance.SetFirstW2PopupShown(true);
                }
                else if (!SettingsController.Instance.GetSecondW2PopupShown())
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
                    {
                        SecondW2PopupVisibility = Visibility.Visible;
                        FirstW2PopupVisibility = Visibility.Collapsed;
                        ThirdW2PopupVisibility = Visibility.Collapsed;
                    }));
                    SettingsController.Instance.SetSecondW2PopupShown(true);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
                    {
                        FirstW2PopupVisibility = Visibility.Collapsed;
                        SecondW2PopupVisibility = Visibility.Collapsed;
                        ThirdW2PopupVisibility = Visibility.Visible;
                    }));
                }
                SettingsController.Instance.Save();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
                {
                    ThirdW2PopupVisibility = Visibility.Collapsed;
                    FirstW2PopupVisibility = Visibility.Collapsed;
                    SecondW2PopupVisibility = Visibility.Collapsed;
                }));
            }
        }
        /// <summary>
        /// Finds the view model by exact Udid match. An unknown udid is ignored. Space is refreshed
        /// on the calling thread, while the TrustedDevice flag, which gates drag and drop, is set
        /// on the dispatcher.
        /// </summary>
        private void OnDeviceTrusted(string udid)
        {
            var device = DeviceViewModels.FirstOrDefault(x => x.Udid.Equals(udid));
            if (device == null)
                return;
            device.RefreshDeviceSpace();
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
            {
                device.TrustedDevice = true;
            }));
        }

        private void OnListeningChanged(bool isListening)
        {
            DevicesDetectionState = isListening;
        }

        /// <summary>
        /// Accepts every device handed in, so no device is rejected at this point.
        /// </summary>
        private bool DeviceValidationCallback(DeviceInfo mobileDevice)
        {
            return true;
        }

        /// <summary>
        /// Runs on the thread pool so the monitor's event thread is not blocked by the delay and
        /// device queries. If GetDevice returns null after the wait, the device is silently not
        /// added.
        /// </summary>
        private void OnDeviceConnected(String udid)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                if (MainWindow.Current != null && MainWindow.Current.NotConnectedView != null)
                    MainWindow.Current.NotConnectedView.AnimateDeviceConnected();

                // Waits half a second before querying the monitor for the device by udid.
                Thread.Sleep(500);
                var foundMobileDevice = DeviceConnectionMonitor.Instance.GetDevice(udid);

                if (foundMobileDevice != null)
                {
                    Common.Core.Action work = null;

                    Process itunesProcess;
                    // Only whether a process was found matters. The result is recorded on the
                    // error view model through the dispatcher.
                    ItunesHelper.TryGetITunesProcess(out itunesProcess);
                    bool itunesLoaded = itunesProcess != null;

                    var deviceViewModel = new DeviceSyncViewModel(udid)
                    {
                        DeviceName = foundMobileDevice.Device.MachineName
                    };

                    if (itunesLoaded)
                    {
                        work = () => deviceViewModel.ErrorViewModelInstanse.ItunesLoaded = true;

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, work);
                    }

                    long totalSpace;
                    long freeSpace;
                    // When reading space fails, TotalSpace and FreeSpace keep their defaults. The
                    // signed free-space value is cast to ulong.
                    if (foundMobileDevice.TryReadDeviceSpace(udid, out totalSpace, out freeSpace))
                    {
                        deviceViewModel.TotalSpace = totalSpace;
                        deviceViewModel.FreeSpace = (ulong)freeSpace;
                    }

                    // Pairing state and list insertion happen on the UI thread. The Count == 0
                    // check runs before Add, so the first device connected becomes the current
                    // one, and later devices do not replace it.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
                    {
                        deviceViewModel.TrustedDevice = foundMobileDevice.Device.IsPaired();

                        if (DeviceViewModels.Count == 0)
                            CurrentDeviceViewModel = deviceViewModel;

                        DeviceViewModels.Add(deviceViewModel);
                    }));
                }
            });
        }

        /// <summary>
        /// The lookup runs on the calling thread, but removal is queued to the dispatcher. The
        /// disconnect animation is played whether or not a matching view model was found.
        /// </summary>
        private void OnDeviceDisconnected(String udid)
        {
            var foundDevice = DeviceViewModels.FirstOrDefault(x => x.Udid == udid);

            if (foundDevice != null)
            {
                Common.Core.Action work = () =>
                {
                    DeviceViewModels.Remove(foundDevice);
                    // If the removed device was current, the first remaining device takes its
                    // place, or null when the list is now empty.
                    if (CurrentDeviceViewModel == foundDevice)
                        CurrentDeviceViewModel = DeviceViewModels.FirstOrDefault();
                };

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, work);
            }

            if (MainWindow.Current != null && MainWindow.Current.NotConnectedView != null)
                MainWindow.Current.NotConnectedView.AnimateDeviceDisconnected();
        }

        #region DragDrop

        /// <summary>
        /// Runs the drop-zone stretch animation on every drag-over, then allows Copy only when the
        /// drag carries at least one path and a trusted current device exists. Otherwise the drop
        /// is refused.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            MainWindow.Current.DropZoneView.StretchAnimation(dropInfo, null);
            // Casts the payload to the WPF DataObject. GetFileDropList returns the dragged paths
            // as strings.
            var fileList = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>();
            dropInfo.Effects = (fileList.Any() && CurrentDeviceViewModel != null && CurrentDeviceViewModel.TrustedDevice) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Repeats the trusted-device check, because Drop can be called regardless of the DragOver
        /// result. Plain files are added as they are. Directories are expanded through
        /// FileFilter.GetAllFiles and narrowed by FilterMediaFiles. Paths that are neither a file
        /// nor a directory are skipped.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (CurrentDeviceViewModel == null || !CurrentDeviceViewModel.TrustedDevice)
                return;

            var fileList = ((DataObject)dropInfo.Data).GetFileDropList().Cast<string>();

            if (CurrentDeviceViewModel != null)
            {
                var collectedFilesInfo = new List<FileInfo>();

                foreach (var item in fileList)
                {
                    if (File.Exists(item))
                        collectedFilesInfo.Add(new FileInfo(item));
                    else if (Directory.Exists(item))
                    {
                        var files = FileFilter.GetAllFiles(new DirectoryInfo(item)).FilterMediaFiles();

                        if (files.Any())
                            collectedFilesInfo.AddRange(files);
                    }
                }

                // Items are handed to the device view model only when at least one file was
                // collected. A drop of empty folders reports None and adds nothing.
                if (collectedFilesInfo.Any())
                {
                    dropInfo.Effects = DragDropEffects.Copy;
                    CurrentDeviceViewModel.AddItems(collectedFilesInfo);
                }
                else
                {
                    dropInfo.Effects = DragDropEffects.None;
                }
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        #endregion DragDrop

        /// <summary>
        /// Launches CompatibilityManager.exe from the executable paths. If the launch succeeds, it
        /// queues application shutdown and returns true. If SafeStartProcess reports failure, it
        /// returns false and the app keeps running.
        /// </summary>
        private static bool StartCompatibilityMode()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = ExecutablePaths.GetFullPath("CompatibilityManager.exe"),
                UseShellExecute = true
            };

            // Elevation is requested only when the current user is not already in the
            // Administrators role. An administrator launches without the verb.
            if (!WindowsUsersHelper.IsCurrentUserInRole(WindowsBuiltInRole.Administrator))
                startInfo.Verb = "runas";

            Process process = new Process
            {
                StartInfo = startInfo
            };



            if (ProcessHelper.SafeStartProcess(process))
            {
                // Shutdown is queued with BeginInvoke rather than run inline, because this method
                // is reached from the view model constructor.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, _shutdownCallback ?? (_shutdownCallback = () => Application.Current.Shutdown()));

                return true;
            }
            return false;
        }
        private void OpenLearnMoreW2Page()
        {
            ProcessHelper.SafeStartBrowserLink("https://www.vendor.example/w2");
        }
    }
}
