/*
 * Shows licence state in the activation and trial-request windows and turns user commands into
 * licence operations. The constructor subscribes to three LicenseManager.Instance events.
 * Activation and trial requests are started on thread-pool threads, and their results come back
 * through those events. The handlers change the UI through Application.Current.Dispatcher, using
 * small context classes that hold the values each dispatcher callback needs. Window changes go
 * through the static Current instances of ActivationWindow and RequestTrialWindow, so those
 * instances must exist when results arrive.
 */
namespace App
{
    using Common.Core;
    using Common.WinInterop.Helpers;
    using GoogleAnalytics.MeasurementProtocol.Measurements;
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using WALTR;
    using WALTR.CommonTypes;
    using WALTR.Enums;
    using WALTR.Windows;

    public sealed class ActivationViewModel : ViewModelBase
    {
        private int _trialDaysLeft;
        private int _trialErrorCode;
        /// <summary>
        /// Holds -1 until an error is reported, either by ActivationErrorContext.ShowErrorCode or
        /// by ActivateLicenseContext when a key is entered again.
        /// </summary>
        private int _errorCode = -1;
        private ActivationState _currentActivationState;
        private WALTR.CommonTypes.DelegateCommand _buyCommand;
        private WALTR.CommonTypes.DelegateCommand<string> _activateCommand;
        private WALTR.CommonTypes.DelegateCommand<string> _requstTrialCommand;
        private WALTR.CommonTypes.DelegateCommand _showActivationCommand;

        /// <summary>
        /// Each handler wired here changes the UI through the dispatcher rather than directly.
        /// </summary>
        public ActivationViewModel()
        {
            LicenseManager.Instance.ActivationCompleted += new Common.Core.Action<ActivationKeyFormatter, ActivationResult>(this.OnActivationCompleted);
            LicenseManager.Instance.TrialRequestCompleted += new Common.Core.Action<bool, int>(this.OnTrialRequestCompleted);
            LicenseManager.Instance.StatusChanged += new System.Action<bool>(this.OnStatusChanged);
        }

        public event Common.Core.Action ActivationChanged;

        /// <summary>
        /// Returns null when GetLicense(false) yields no licence; otherwise returns that licence's
        /// ExpirationData.
        /// </summary>
        public DateTime? ExpirationDate
        {
            get
            {
                LicenseInfo license = LicenseManager.Instance.GetLicense(false);
                if (license == null)
                {
                    return null;
                }
                return license.ExpirationData;
            }
        }

        public int TrialDaysLeft
        {
            get
            {
                return this._trialDaysLeft;
            }
            set
            {
                this._trialDaysLeft = value;
                this.OnPropertyChanged("TrialDaysLeft");
            }
        }

        public int TrialErrorCode
        {
            get
            {
                return this._trialErrorCode;
            }
            set
            {
                this._trialErrorCode = value;
                this.OnPropertyChanged("TrialErrorCode");
            }
        }

        public int ErrorCode
        {
            get
            {
                return this._errorCode;
            }
            set
            {
                this._errorCode = value;
                this.OnPropertyChanged("ErrorCode");
            }
        }

        public ActivationState CurrentActivationState
        {
            get
            {
                return this._currentActivationState;
            }
            set
            {
                this._currentActivationState = value;
                this.OnPropertyChanged("CurrentActivationState");
            }
        }

        /// <summary>
        /// Each command is created on first access and cached, so every binding that reads the
        /// property gets the same instance.
        /// </summary>
        public ICommand BuyCommand
        {
            get
            {
                if (this._buyCommand == null)
                {
                    this._buyCommand = new WALTR.CommonTypes.DelegateCommand(new Common.Core.Action(this.OpenStore));
                }
                return this._buyCommand;
            }
        }

        public ICommand ActivateCommand
        {
            get
            {
                if (this._activateCommand == null)
                {
                    this._activateCommand = new WALTR.CommonTypes.DelegateCommand<string>(new System.Action<string>(this.Activate));
                }
                return this._activateCommand;
            }
        }

        public ICommand RequestTrialCommand
        {
            get
            {
                if (this._requstTrialCommand == null)
                {
                    this._requstTrialCommand = new WALTR.CommonTypes.DelegateCommand<string>(new System.Action<string>(this.RequestTrial));
                }
                return this._requstTrialCommand;
            }
        }

        public ICommand ShowActivationCommand
        {
            get
            {
                if (this._showActivationCommand == null)
                {
                    this._showActivationCommand = new WALTR.CommonTypes.DelegateCommand(new Common.Core.Action(this.ShowActivation));
                }
                return this._showActivationCommand;
            }
        }

        /// <summary>
        /// Returns without touching any property when there is no licence. Otherwise it uses Invoke
        /// rather than BeginInvoke, so the caller waits until ApplyLicenseState has run on the UI
        /// thread. Because of that, OnActivationCompleted's next lines run after
        /// CurrentActivationState has been updated.
        /// </summary>
        public void UpdateActivationState()
        {
            ActivationViewModel.LicenseStateUpdate update = new ActivationViewModel.LicenseStateUpdate {
                ViewModel = this,
                Status = LicenseManager.Instance.GetLicense(false)
            };
            if (update.Status == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(update.ApplyLicenseState));
        }

        /// <summary>
        /// The e-mail is checked on the calling thread first, and the background work is queued
        /// only when the window accepts it. The result arrives later through TrialRequestCompleted,
        /// which OnTrialRequestCompleted handles.
        /// </summary>
        private void RequestTrial(string email)
        {
            WaitCallback callBack = null;
            ActivationViewModel.EmailValidationContext context = new ActivationViewModel.EmailValidationContext {
                Email = email
            };
            if (RequestTrialWindow.Current.ValidateEmail(context.Email) && (callBack == null))
            {
                callBack = new WaitCallback(context.ValidateEmailAsync);
                ThreadPool.QueueUserWorkItem(callBack);
            }
        }

        /// <summary>
        /// BeginInvoke only queues the close, so the HamburgerCommand call with "register" runs
        /// before the trial window is closed when this runs on the UI thread.
        /// </summary>
        private void ShowActivation()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(ActivationViewModel.CloseTrialWindow));
            MainViewModel.Current.HamburgerCommand.Execute("register");
        }

        /// <summary>
        /// Copies the event arguments into a context object so the dispatcher callback can apply
        /// them on the UI thread.
        /// </summary>
        private void OnTrialRequestCompleted(bool hasFailed, int errorCode)
        {
            ActivationViewModel.TrialResultContext context = new ActivationViewModel.TrialResultContext {
                HasFailed = hasFailed,
                ErrorCode3 = errorCode,
                ViewModel = this
            };
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(context.ApplyTrialResult));
        }

        /// <summary>
        /// WSState is reset for every outcome before the result is examined. Success means
        /// IsActivated or IsAlreadyActivated. After the state refresh, the licence is read again,
        /// and a kind of None2 is treated as a failure.
        /// </summary>
        private void OnActivationCompleted(ActivationKeyFormatter formatter, ActivationResult result)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(ActivationViewModel.ResetWsState));
            bool activated = result.IsActivated || result.IsAlreadyActivated;
            if (activated)
            {
                this.UpdateActivationState();
                LicenseInfo license = LicenseManager.Instance.GetLicense(false);
                if (!license.LicenseType.Equals(LicenseKind.None2))
                {
                    // Saving the key lets ActivateLicenseAsync refuse the same key if it is
                    // entered again later.
                    SettingsController.Instance.SetLastActivatedKey(result.ActivationKey);
                    SettingsController.Instance.Save();
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(ActivationViewModel.ShowActivationSuccess));
                    // The analytics label comes from GetLicenseLabel(false). The version text is
                    // null when GetProgramVersion returns null.
                    EventMeasurement measurement = new EventMeasurement("WALTR", "Registration", LicenseManager.Instance.GetLicenseLabel(false), string.Empty, SettingsController.Instance.GetProgramVersion()?.ToString(3), 0u);
                    WaltrApplication.CurrentApp.TrackMeasurement(measurement);
                    return;
                }
                // This is the activated-but-None2 case. It and the plain failure below both report
                // the code produced by EncodeActivationResult.
                this.ShowActivationError(LicenseManager.Instance.EncodeActivationResult(result));
                return;
            }
            this.ShowActivationError(LicenseManager.Instance.EncodeActivationResult(result));
        }

        private void ShowActivationError(int errorCode)
        {
            ActivationViewModel.ActivationErrorContext context = new ActivationViewModel.ActivationErrorContext {
                ErrorCode2 = errorCode,
                ViewModel = this
            };
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(context.ShowErrorCode));
        }

        /// <summary>
        /// Opens the store page in the default browser through ProcessHelper.SafeStartBrowserLink.
        /// </summary>
        private void OpenStore()
        {
            ProcessHelper.SafeStartBrowserLink("http://www.vendor-store.example/store/");
        }

        /// <summary>
        /// Formatting the key and calling LicenseManager.Activate both happen on a thread-pool
        /// thread. The outcome returns through ActivationCompleted to OnActivationCompleted.
        /// </summary>
        private void Activate(string activationKey)
        {
            ActivationViewModel.ActivateLicenseContext context = new ActivationViewModel.ActivateLicenseContext {
                ActivationKey = activationKey,
                ViewModel = this
            };
            ThreadPool.QueueUserWorkItem(new WaitCallback(context.ActivateLicenseAsync));
        }

        /// <summary>
        /// A value of false is ignored; only true triggers a refresh.
        /// </summary>
        private void OnStatusChanged(bool changed)
        {
            if (changed.Equals(true))
            {
                this.UpdateActivationState();
            }
        }

        /// <summary>
        /// Skips Close when the window is already closed.
        /// </summary>
        private static void CloseTrialWindow()
        {
            if (!RequestTrialWindow.Current.IsClosed)
            {
                RequestTrialWindow.Current.Close();
            }
        }

        private static void ResetWsState()
        {
            MainViewModel.Current.WSState = WSStates.None;
        }

        private static void ShowActivationSuccess()
        {
            ActivationWindow.Current.CurrentState = ActivationWindow.ActivationWindowState.SuccessCode;
        }

        private sealed class LicenseStateUpdate
        {
            public LicenseInfo Status;
            public ActivationViewModel ViewModel;

            public LicenseStateUpdate()
            {
            }

            /// <summary>
            /// Maps the licence kind to a state. None2 and any kind not listed give NotActivated,
            /// and Full gives Activated. For Trial, the result depends on the run limit and expiry.
            /// Example: a Trial licence with DaysLeft 3, run limit not reached and not expired by
            /// time sets TrialDaysLeft to 3 and the state to Trial.
            /// </summary>
            public void ApplyLicenseState()
            {
                switch (this.Status.LicenseType)
                {
                    case LicenseKind.None2:
                        this.ViewModel.CurrentActivationState = ActivationState.NotActivated;
                        return;

                    case LicenseKind.Trial:
                        // When the run limit has been reached, TrialDaysLeft is left at its
                        // previous value.
                        if (!this.Status.MaxRunCountWithoutConnectionReached)
                        {
                            // Days are set before the state, so anything reacting to the state
                            // change already sees the new day count.
                            this.ViewModel.TrialDaysLeft = this.Status.DaysLeft;
                            this.ViewModel.CurrentActivationState = this.Status.HasAlreadyExpiredByTime ? ActivationState.TrialExpired : ActivationState.Trial;
                            return;
                        }
                        this.ViewModel.CurrentActivationState = ActivationState.TrialRunLimitReached;
                        return;

                    case LicenseKind.Full:
                        this.ViewModel.CurrentActivationState = ActivationState.Activated;
                        return;
                }
                this.ViewModel.CurrentActivationState = ActivationState.NotActivated;
            }
        }

        private sealed class ActivationErrorContext
        {
            public ActivationViewModel ViewModel;
            public int ErrorCode2;

            public ActivationErrorContext()
            {
            }

            /// <summary>
            /// ErrorCode is set before the window switches, so the error view shows the new code as
            /// soon as it appears.
            /// </summary>
            public void ShowErrorCode()
            {
                this.ViewModel.ErrorCode = this.ErrorCode2;
                ActivationWindow.Current.CurrentState = ActivationWindow.ActivationWindowState.ErrorCode;
            }
        }

        private sealed class TrialResultContext
        {
            public ActivationViewModel ViewModel;
            public bool HasFailed;
            public int ErrorCode3;

            public TrialResultContext()
            {
            }

            /// <summary>
            /// TrialErrorCode is assigned on success as well as failure, carrying whatever code the
            /// event supplied.
            /// </summary>
            public void ApplyTrialResult()
            {
                RequestTrialWindow.Current.CurrentState = this.HasFailed ? RequestTrialWindow.TrialWindowState.ErrorCode : RequestTrialWindow.TrialWindowState.SuccessCode;
                this.ViewModel.TrialErrorCode = this.ErrorCode3;
            }
        }

        private sealed class EmailValidationContext
        {
            public string Email;

            public EmailValidationContext()
            {
            }

            /// <summary>
            /// Runs on a thread-pool thread. Invoke blocks this worker until the window shows
            /// Processing, and only then is the trial request sent.
            /// </summary>
            public void ValidateEmailAsync(object state)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(this.ApplyProcessingState));
                LicenseManager.Instance.RequestTrial(this.Email);
            }

            public void ApplyProcessingState()
            {
                // The e-mail is checked again on the UI thread before the Processing state is
                // shown. The request on the worker thread is sent whatever this check returns.
                if (RequestTrialWindow.Current.ValidateEmail(this.Email))
                {
                    RequestTrialWindow.Current.CurrentState = RequestTrialWindow.TrialWindowState.Processing;
                }
            }
        }

        private sealed class ActivateLicenseContext
        {
            public ActivationViewModel ViewModel;
            public string ActivationKey;

            public ActivateLicenseContext()
            {
            }

            private static void ShowActivating()
            {
                ActivationWindow.Current.CurrentState = ActivationWindow.ActivationWindowState.Activating;
            }

            private static void ShowError()
            {
                ActivationWindow.Current.CurrentState = ActivationWindow.ActivationWindowState.ErrorCode;
            }

            private static void ShowEnteringNumber()
            {
                ActivationWindow.Current.CurrentState = ActivationWindow.ActivationWindowState.EnteringNumber;
            }

            /// <summary>
            /// A null or empty key only returns the window to EnteringNumber. No licence call is
            /// made.
            /// </summary>
            public void ActivateLicenseAsync(object state)
            {
                if (string.IsNullOrEmpty(this.ActivationKey))
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(ActivateLicenseContext.ShowEnteringNumber));
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(ActivateLicenseContext.ShowActivating));
                // The key as typed, before formatting, is compared with the stored last activated
                // key. On a match, a fixed error code is shown and LicenseManager is not called.
                if (this.ActivationKey == SettingsController.Instance.GetLastActivatedKey())
                {
                    this.ViewModel.ErrorCode = 0x14000000;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(ActivateLicenseContext.ShowError));
                }
                else
                {
                    // The formatted key replaces the field before it is passed to Activate.
                    this.ActivationKey = ActivationKeyFormatter.Format(this.ActivationKey, false);
                    LicenseManager.Instance.Activate(this.ActivationKey, null);
                }
            }
        }
    }
}
