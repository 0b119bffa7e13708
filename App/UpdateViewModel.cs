/*
 * Drives the update window from events raised by an UpdateManager that this view model creates and
 * subscribes to. CheckForUpdates runs a check on the thread pool, which records who triggered it,
 * makes sure a window exists, calls the manager and then saves the check time. Each handler posts
 * its work to the WPF dispatcher, where it moves the shared CheckForUpdatesWindow.Current between
 * states and sets the bound ErrorText, HintVisibility and DownloadProgress. The _userTriggered
 * flag, written by the worker, decides whether a "no update" result or an error brings the window
 * up.
 */
namespace App;

using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using WALTR.CommonTypes;
using WALTR.Windows;

public sealed class UpdateViewModel : ViewModelBase
{
    #region  Fields

    private DelegateCommand<bool> _checkForUpdatesCommand;
    private DelegateCommand _installUpdatesCommand;
    private DelegateCommand _cancelationCommand;

    private string _lastUpdateCheckTime;
    private bool _userTriggered;
    private string _errorText;
    private string _hintText;
    private Visibility _hintVisibility;
    private byte _downloadProgress;

    private readonly UpdateManager _updateManager;

    /// <summary>
    /// The messages are picked by index: 0 for an installer that fails verification, 1 for an
    /// unreachable server, 2 for a failed download, 3 for any other error source, so their order
    /// must stay as it is.
    /// </summary>
    private readonly string[] _errorMessages = new[]
    {
        "Error occurred: The latest update certificate could not be verified.",
        "The WALTR software update server could not be contacted.",
        "The download encountered an unexpected error.",
        "The update can’t be completed because an unexpected error occurred."
    };

    #endregion

    #region  Properties

    /// <summary>
    /// Each setter raises change notification with a literal name, so renaming a property means
    /// updating that string too.
    /// </summary>
    public Visibility HintVisibility
    {
        get => _hintVisibility;
        set
        {
            _hintVisibility = value;
            NotifyPropertyChanged("HintVisibility");
        }
    }

    public string HintText
    {
        get => _hintText;
        set
        {
            _hintText = value;
            NotifyPropertyChanged("HintText");
        }
    }

    public byte DownloadProgress
    {
        get => _downloadProgress;
        set
        {
            _downloadProgress = value;
            NotifyPropertyChanged("DownloadProgress");
        }
    }

    public string ErrorText
    {
        get => _errorText;
        set
        {
            _errorText = value;
            NotifyPropertyChanged("ErrorText");
        }
    }

    public string LastUpdateCheckTime
    {
        get => _lastUpdateCheckTime;
        set
        {
            _lastUpdateCheckTime = value;
            NotifyPropertyChanged("LastUpdateCheckTime");
        }
    }

    /// <summary>
    /// Each command is created on first access and cached, so every binding gets the same instance.
    /// </summary>
    public ICommand CancelationCommand
    {
        get
        {
            if (_cancelationCommand == null)
                _cancelationCommand = new DelegateCommand(CancelationExecuted);

            return _cancelationCommand;
        }
    }

    /// <summary>
    /// The command's bool parameter is passed on as userTriggered.
    /// </summary>
    public ICommand CheckForUpdatesCommand
    {
        get
        {
            if (_checkForUpdatesCommand == null)
                _checkForUpdatesCommand = new DelegateCommand<bool>(CheckForUpdates);

            return _checkForUpdatesCommand;
        }
    }

    public ICommand InstallUpdatesCommand
    {
        get
        {
            if (_installUpdatesCommand == null)
                _installUpdatesCommand = new DelegateCommand(InstallUpdatesExecuted);

            return _installUpdatesCommand;
        }
    }

    #endregion

    /// <summary>
    /// The hint starts hidden and only the error paths show it; handlers are attached once, to a
    /// manager this instance owns.
    /// </summary>
    public UpdateViewModel()
    {
        HintText = "Hint: We highly recommend doing a manual update by downloading the latest version of WALTR from ";
        HintVisibility = Visibility.Collapsed;

        _updateManager = new UpdateManager();
        _updateManager.InstallerChecked += OnInstallerChecked;
        _updateManager.Started += OnStarted;
        _updateManager.Completed += OnCompleted;
        _updateManager.DownloadProgressChanged += OnDownloadProgressChanged;
        _updateManager.DownloadStarted += OnDownloadStarted;
        _updateManager.ErrorOccurred += OnErrorOccurred;
    }

    /// <summary>
    /// A verified installer closes the open window; a failed one shows message 0 with the hint. In
    /// the failing branch, IsClosed is checked before the work is posted; in the verified branch,
    /// it is checked inside the posted action.
    /// </summary>
    void OnInstallerChecked(bool verified)
    {
        if (verified)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    if (CheckForUpdatesWindow.Current != null && !CheckForUpdatesWindow.Current.IsClosed)
                        CheckForUpdatesWindow.Current.Close();
                }));
        }
        else if (CheckForUpdatesWindow.Current != null)
        {
            if (!CheckForUpdatesWindow.Current.IsClosed)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        ErrorText = _errorMessages[0];
                        HintVisibility = Visibility.Visible;
                        CheckForUpdatesWindow.Current.CurrentState = CheckingWindowsStates.ErrorOccurred;
                    }));
            }
        }
    }

    /// <summary>
    /// Opens or reuses the window in the NeedUpdate state whether or not the user started the
    /// check.
    /// </summary>
    void OnStarted(object sender, EventArgs e)
    {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(() =>
            {
                if (CheckForUpdatesWindow.Current == null || CheckForUpdatesWindow.Current.IsClosed)
                    CheckForUpdatesWindow.Current = new CheckForUpdatesWindow();

                CheckForUpdatesWindow.Current.CurrentState = CheckingWindowsStates.NeedUpdate;
                CheckForUpdatesWindow.Current.Show();
            }));
    }

    /// <summary>
    /// A check that finds no update shows the NoUpdate window only when the user asked for it, so
    /// automatic checks stay silent.
    /// </summary>
    void OnCompleted(object sender, EventArgs e)
    {
        if (_userTriggered)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    if (CheckForUpdatesWindow.Current == null || CheckForUpdatesWindow.Current.IsClosed)
                        CheckForUpdatesWindow.Current = new CheckForUpdatesWindow();
                    CheckForUpdatesWindow.Current.CurrentState = CheckingWindowsStates.NoUpdate;
                    CheckForUpdatesWindow.Current.Show();
                }));
        }
    }

    /// <summary>
    /// Progress only changes while the window is open, and each tick also forces the Downloading
    /// state.
    /// </summary>
    void OnDownloadProgressChanged(object sender, DownloadProgressEventArgs e)
    {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        if(CheckForUpdatesWindow.Current != null && !CheckForUpdatesWindow.Current.IsClosed)
                        {
                            CheckForUpdatesWindow.Current.CurrentState = CheckingWindowsStates.Downloading;

                            // ProgressPercentage is treated as a fraction of one, so 0.42 becomes
                            // 42; Convert.ToByte throws OverflowException for results above 255.
                            DownloadProgress = Convert.ToByte(e.ProgressPercentage * 100);
                        }
                    }));
    }

    /// <summary>
    /// Once a download begins, the window's DownloadingUpdates element is disabled.
    /// </summary>
    void OnDownloadStarted(object sender, DownloadStartedEventArgs e)
    {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(() =>
            {
                if (CheckForUpdatesWindow.Current != null && !CheckForUpdatesWindow.Current.IsClosed)
                    CheckForUpdatesWindow.Current.DownloadingUpdates.IsEnabled = false;
            }));
    }

    void OnErrorOccurred(Exception exception, ErrorSource errorSource)
    {
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(() =>
            {
                if (CheckForUpdatesWindow.Current != null && !CheckForUpdatesWindow.Current.IsClosed)
                {
                    // ServerUnreachable hides the hint; every other source shows it.
                    switch (errorSource)
                    {
                        case ErrorSource.ServerUnreachable:
                            ErrorText = _errorMessages[1];
                            HintVisibility = Visibility.Collapsed;
                            break;
                        case ErrorSource.DownloadFailed:
                            ErrorText = _errorMessages[2];
                            HintVisibility = Visibility.Visible;
                            break;
                        default:
                            ErrorText = _errorMessages[3];
                            HintVisibility = Visibility.Visible;
                            break;
                    }

                    CheckForUpdatesWindow.Current.CurrentState = CheckingWindowsStates.ErrorOccurred;
                    // The error state is always set on an open window, but the window is only
                    // shown when it is not active and the user started the check.
                    if(!CheckForUpdatesWindow.Current.IsActive && _userTriggered)
                        CheckForUpdatesWindow.Current.Show();
                }
            }));
    }

    #region  Commands

    /// <summary>
    /// The check runs on a pool thread so the caller, usually the UI thread, is not blocked while
    /// the manager works.
    /// </summary>
    public void CheckForUpdates(bool userTriggered)
    {
            UpdateCheckContext context = new UpdateCheckContext();
            context.userTriggered = userTriggered;
            context.owner = this;

            ThreadPool.QueueUserWorkItem(new WaitCallback(context.RunUpdateCheck));
    }

    private void InstallUpdatesExecuted()
    {
        _updateManager.InstallUpdate();
    }

    /// <summary>
    /// The manager is told to dismiss the update before the window closes.
    /// </summary>
    private void CancelationExecuted()
    {
        _updateManager.DismissUpdate();
        if (CheckForUpdatesWindow.Current != null && !CheckForUpdatesWindow.Current.IsClosed)
            CheckForUpdatesWindow.Current.Close();
    }

    #endregion

    /// <summary>
    /// Carries the arguments to the pool thread, because a WaitCallback receives only one object
    /// state.
    /// </summary>
    private sealed class UpdateCheckContext
    {
        public UpdateViewModel owner;
        public bool userTriggered;

        public void RunUpdateCheck(object state)
        {
            // The flag is set before the check starts, so handlers raised during this check read
            // the right value; a later check overwrites it.
            owner._userTriggered = userTriggered;

            // Invoke is synchronous, so the window exists before CheckForUpdates runs and before
            // handlers that only act on an existing window can fire.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (CheckForUpdatesWindow.Current == null || CheckForUpdatesWindow.Current.IsClosed)
                    CheckForUpdatesWindow.Current = new CheckForUpdatesWindow();
            }));
            owner._updateManager.CheckForUpdates();

            // The time is recorded after CheckForUpdates returns, whatever the outcome.
            SettingsController.Instance.SetLastUpdateCheckDate(DateTime.Now);
            // The display time is written through MainViewModel.Current.UpdatingViewModel, not
            // through owner, and DateTime.Now is read again here.
            MainViewModel.Current.UpdatingViewModel.LastUpdateCheckTime = DateTime.Now.ToString();
            // Save runs after the date is set, so the new check date is persisted.
            SettingsController.Instance.Save();
        }
    }
}
