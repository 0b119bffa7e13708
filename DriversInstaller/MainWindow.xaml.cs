/*
 * Runs a download, extract and install process on a pool thread and mirrors its progress in a
 * status text, a progress bar, the window title and, on Vista or later, the taskbar button. The
 * constructor queues InitializeItunesInstaller, which creates a manager in a static field,
 * attaches handlers to its events and then starts the process. Each handler sends its UI changes
 * through the application dispatcher, so they run on the UI thread whichever thread raises the
 * event. An error turns the display red and may show Send Report and Try Again buttons. Try Again
 * resets the styling and repeats the whole initialization, and closing mid-run asks for
 * confirmation first.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Core.Helpers;
using Common.UI.Controls;
using Common.UI.Helpers;
using Common.WinInterop.Helpers;
using Downloads;

namespace DriversInstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : AdvancedWindow
    {
        /// <summary>
        /// The default title is the localized installer title, filled with the installing status,
        /// which is itself filled with the "take some minutes" text, so the window shows this
        /// before any event arrives.
        /// </summary>
        public static readonly DependencyProperty WndwTitleProperty = DependencyProperty.Register("WndwTitle", typeof(string), typeof(FrameworkElement), new FrameworkPropertyMetadata(string.Format(Globals.GetString("InstallerTitle"), string.Format(Globals.GetString("InstallingStatus"), Globals.GetString("TakeSomeMinutes")))));

        /// <summary>
        /// Starts collapsed and becomes visible only when the error handler is told to show the
        /// Send Report button.
        /// </summary>
        public static readonly DependencyProperty SendReportVisibilityProperty = DependencyProperty.Register("SendReportVisibility", typeof(Visibility), typeof(FrameworkElement), new FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Starts collapsed, is shown by the error handler on request and is collapsed again when
        /// Try Again is clicked.
        /// </summary>
        public static readonly DependencyProperty TryAgainVisibilityProperty = DependencyProperty.Register("TryAgainVisibility", typeof(Visibility), typeof(FrameworkElement), new FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Holds the bar's original brush so Try Again can undo the red brush set by the error
        /// handler.
        /// </summary>
        private readonly Brush _progressBarDefaultForeground;

        /// <summary>
        /// Static so the static OnClosing handler can reach it through ItunesInstallationManager;
        /// every initialization run replaces it.
        /// </summary>
        private static DriversInstallationManager _itunesInstallationManager;

        /// <summary>
        /// Set by the error handler and read by the Send Report click to build the crash report.
        /// </summary>
        private Exception _lastException;

        public MainWindow()
        {
            // Makes the XAML bindings resolve against this window's own dependency properties.
            DataContext = this;

            InitializeComponent();

            Activate();

            // Must follow InitializeComponent, because that call creates the ProgressBar element
            // whose brush is captured here.
            _progressBarDefaultForeground = ProgressBar.Foreground;

            Closing += OnClosing;

            // The whole setup, including the download, runs on a pool thread so the window stays
            // responsive.
            ThreadPool.QueueUserWorkItem(delegate
            {
                InitializeItunesInstaller();
            }); ;
        }

        public Visibility TryAgainVisibility
        {
            get
            {
                return (Visibility)GetValue(TryAgainVisibilityProperty);
            }
            set
            {
                SetValue(TryAgainVisibilityProperty, value);
            }
        }

        public Visibility SendReportVisibility
        {
            get
            {
                return (Visibility)GetValue(SendReportVisibilityProperty);
            }
            set
            {
                SetValue(SendReportVisibilityProperty, value);
            }
        }

        public string WndwTitle
        {
            get
            {
                return (string)GetValue(WndwTitleProperty);
            }
            set
            {
                SetValue(WndwTitleProperty, value);
            }
        }

        /// <summary>
        /// Stays null until the pool thread has created the manager, which is why OnClosing checks
        /// for null.
        /// </summary>
        public static DriversInstallationManager ItunesInstallationManager
        {
            get { return _itunesInstallationManager; }
        }

        /// <summary>
        /// The order matters: the manager is created, handlers are attached and only then is the
        /// process started, so handlers are in place before any event can be raised. Each run
        /// builds a new manager, so a retry attaches its handlers to the new instance.
        /// </summary>
        private void InitializeItunesInstaller()
        {
            InitializeItunesInstaller(Globals.ProgramDataProductName);

            SubscribeOnEvents();

            // Chooses one of two URL segments depending on whether the OS platform is X64.
            var platform = SystemInfo.OsPlatform == Platform.X64 ? "1603" : "1604";
            InstallItunes(string.Format("http://bddc.updatestar.com/iTunes/itune{0}.asp?oslang=1033", platform));

            // Runs only after InstallItunes has returned, and then sets the taskbar progress state
            // to Normal.
            if (ItunesInstallationManager.VistaOrLater)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => WPFExtensions.SetTaskbarProgressState(Application.Current.MainWindow, Windows7Taskbar.ThumbnailProgressState.Normal)));
            }
        }

        /// <summary>
        /// Uses the synchronous Invoke, so the restart message and title are on screen before the
        /// restart program is launched and the application shuts down.
        /// </summary>
        private void iTunesInstallationManagerDriversInstallationProcessFinished(bool success)
        {
            // Set Title to Restart Message
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                StatusText.Text = string.Format(Globals.GetString("PleaseRestartMessage"));
                WndwTitle = Globals.GetString("PleaseRestartTitle");

                if (ItunesInstallationManager.VistaOrLater)
                {
                    WPFExtensions.SetTaskbarProgressState(Application.Current.MainWindow,
                                                          Windows7Taskbar.ThumbnailProgressState.NoProgress);
                }
            }));

            // The executable name comes from the RestartAppName configuration value and is
            // resolved to a full path before starting.
            var pi = new ProcessStartInfo { FileName = ExecutablePaths.GetFullPath(ConfigurationHelper.GetValue("RestartAppName")) };
            var process = new Process { StartInfo = pi };
            ProcessHelper.SafeStartProcess(process);

            Application.Current.Shutdown();
        }

        private void SubscribeOnEvents()
        {
            // Unlike the other handlers, this one queues its UI update with BeginInvoke and does
            // not wait for it to finish.
            ItunesInstallationManager.DownloadCanceled += (s, e) => Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                StatusText.Text = string.Format(Globals.GetString("DownloadCanceled"));
                WndwTitle = StatusText.Text;
                ProgressBar.IsIndeterminate = true;

                if (ItunesInstallationManager.VistaOrLater)
                {
                    WPFExtensions.SetTaskbarProgressState(Application.Current.MainWindow,
                                                          Windows7Taskbar.ThumbnailProgressState.NoProgress);
                }

            }));

            // Both values are passed by the manager as each chunk arrives.
            ItunesInstallationManager.DownloadProgressChanged +=
                (downloadedSize, totalSize) =>
                {
                    // On chunk downloaded Event has been raised
                    // an unknown length (0) shows no percentage
                    if (totalSize == 0) return;
                    // Casting before dividing keeps the fraction; for example, 512 of 2048 gives
                    // 0.25 * 100 = 25.0.
                    var percentage = (float)downloadedSize / totalSize * 100;

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (ProgressBar.IsIndeterminate)
                            {
                                ProgressBar.IsIndeterminate = false;
                            }

                            // The byte cast truncates, so 37.9 is shown as 37 in the status text
                            // and title.
                            StatusText.Text = string.Format(Globals.GetString("DownloadingStatus"), (byte)percentage);
                            WndwTitle =
                                string.Format(Globals.GetString("InstallerTitle"),
                                              string.Format(Globals.GetString("DownloadingStatus"),
                                                            (byte)percentage));

                            // The bar receives the untruncated percentage, so it moves more
                            // smoothly than the shown number.
                            ProgressBar.Value = percentage;

                            if (ItunesInstallationManager.VistaOrLater)
                            {
                                WPFExtensions.SetTaskbarProgress(Application.Current.MainWindow,
                                                                 percentage);
                            }
                        }
                        ));

                };

            // After extraction the status becomes a wait message and the bar spins again. The
            // extraction title set when extraction started is left in place.
            ItunesInstallationManager.DriversExtractingFinished +=
                success => Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                                 new Action(
                                                                     () =>
                                                                     {
                                                                         StatusText.Text =
                                                                             string.Format(
                                                                                 Globals.GetString(
                                                                                     "PleaseWaitMessage"));
                                                                         ProgressBar.IsIndeterminate = true;
                                                                     }));


            // Extraction has no measurable progress, so both the bar and the taskbar switch to
            // indeterminate.
            ItunesInstallationManager.DriversExtractingStarted += (s, e) => Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    StatusText.Text = string.Format(Globals.GetString("ExtractingDrivers"));
                    WndwTitle = string.Format(Globals.GetString("ExtractDriversTitle"));

                    if (ItunesInstallationManager.VistaOrLater)
                    {
                        WPFExtensions.SetTaskbarProgressState(Application.Current.MainWindow,
                                                              Windows7Taskbar.ThumbnailProgressState.Indeterminate);
                    }

                    ProgressBar.IsIndeterminate = true;
                }));

            ItunesInstallationManager.DriversInstallationProcessFinished += iTunesInstallationManagerDriversInstallationProcessFinished;

            ItunesInstallationManager.ExceptionOccurs +=
                (errors, exception, showSendReportBtn, showTryAgainBtn) =>
                {
                    // Stored before the dispatch so it is already available if the Send Report
                    // button is clicked.
                    _lastException = exception;

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            StatusText.Foreground = new SolidColorBrush(Colors.Red);
                            // Only the first entry of the error list is shown. A null or empty
                            // list falls back to the generic unknown-error texts.
                            if (errors != null && errors.Count > 0)
                            {
                                StatusText.Text = string.Format(errors[0].Discription);
                                WndwTitle = string.Format(errors[0].Title);
                            }
                            else
                            {
                                StatusText.Text = Globals.GetString("UnknownErrorOccursMessage");
                                WndwTitle = Globals.GetString("UnknownErrorOccursTitle");
                            }

                            ProgressBar.IsIndeterminate = false;
                            // A fixed value of 5 combined with the red brush leaves a short red
                            // stub on the bar as the error marker.
                            ProgressBar.Value = 5;
                            ProgressBar.Foreground = new SolidColorBrush(Colors.Red);
                            SendReportVisibility = showSendReportBtn ? Visibility.Visible : Visibility.Collapsed;
                            TryAgainVisibility = showTryAgainBtn ? Visibility.Visible : Visibility.Collapsed;

                            if (ItunesInstallationManager.VistaOrLater)
                            {
                                WPFExtensions.SetTaskbarProgressState(Application.Current.MainWindow, Windows7Taskbar.ThumbnailProgressState.Error);
                            }
                        })
                        );
                };

            // If the reported name contains the given substring, a localized product name is shown
            // instead of the raw name.
            ItunesInstallationManager.MsiInstallStarted += name => Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        StatusText.Text = string.Format(Globals.GetString("InstallingProduct"), name.Contains("QuickTime") ? Globals.GetString("QuickTimeProductName") : name);

                    }));

            ItunesInstallationManager.MsiInstallFinished += name => Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                StatusText.Text = string.Format(Globals.GetString("ProductInstalled"), name.Contains("QuickTime") ? Globals.GetString("QuickTimeProductName") : name);
            }));
        }

        /// <summary>
        /// Replaces the static manager; handlers attached to an earlier instance are not removed
        /// here.
        /// </summary>
        public void InitializeItunesInstaller(string programDataProductName)
        {
            _itunesInstallationManager = new DriversInstallationManager(programDataProductName);
        }

        public void InstallItunes(string uriStr)
        {
            // new Uri throws UriFormatException when the string is not a well-formed absolute URI.
            _itunesInstallationManager.StartDriverInstallationProcess(new Uri(uriStr));
        }

        /// <summary>
        /// A report is written only when an exception was stored, and the report tool is started
        /// only if WriteReport returned a path. The tool receives that path as a quoted --path
        /// argument.
        /// </summary>
        private void SendReportBtn_OnClick(object sender, RoutedEventArgs e)
        {
            if (_lastException != null)
            {
                var reportFolder = Path.Combine(Globals.WorkDirectoryPath, "ErrorReports");

                if (!Directory.Exists(reportFolder))
                {
                    // The report folder under the work directory is created on first use.
                    Directory.CreateDirectory(reportFolder);
                }

                var filePath = CrashReportWriter.WriteReport(reportFolder, _lastException.ToString());

                if (filePath != null)
                {
                    var reportProccess = new Process
                    {
                        StartInfo = new ProcessStartInfo(ExecutablePaths.GetFullPath(Globals.ReportExecutablePath),
                            string.Format("--path \"{0}\"", filePath))
                    };

                    ProcessHelper.SafeStartProcess(reportProccess);
                }
            }

            // The application exits with code 1 whether or not a report was written.
            Application.Current.Shutdown(1);
        }

        /// <summary>
        /// SendReportVisibility is not reset here, so a visible Send Report button stays visible
        /// during the retry.
        /// </summary>
        private void TryAgainBtn_OnClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                TryAgainVisibility = Visibility.Collapsed;

                // The status text goes back to black rather than to a stored original brush, while
                // the bar gets back its saved default brush.
                StatusText.Foreground = new SolidColorBrush(Colors.Black);
                ProgressBar.Foreground = _progressBarDefaultForeground;
            }));

            // Repeats the full initialization on a pool thread, which creates a new manager and
            // starts the process again.
            ThreadPool.QueueUserWorkItem(delegate
            {
                InitializeItunesInstaller();
            });

        }

        private static void OnClosing(object s, CancelEventArgs e)
        {
            // The prompt appears only when a manager exists and NeedShowAsterisk returns true;
            // otherwise the window closes without asking.
            if (ItunesInstallationManager != null && ItunesInstallationManager.NeedShowAsterisk())
            {
                if (MessageBox.Show("Setup is not complete. If you close now, the program will not be installed. You may run Setup again later to complete the installation. Exit Setup?",
                    string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Choosing Yes force-cancels the run and lets the close go on.
                    ItunesInstallationManager.ForceCancel();
                }
                else
                {
                    // Choosing No cancels the close and keeps the window open.
                    e.Cancel = true;
                }
            }
        }
    }
}
