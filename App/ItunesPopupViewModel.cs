/*
 * Backs a popup about iTunes with two commands. One only hides the popup; the other first ends
 * iTunes through ItunesHelper.KillITunes and then hides it. Hiding means queueing a dispatcher
 * call that sets ItunesLoaded to false, which raises PropertyChanged for the popup's bindings.
 */
namespace App
{
    using Common.UI;
    using System;
    using System.Windows.Automation.Peers;
    using System.Windows.Input;
    using WALTR.CommonTypes;
    using WALTR.Windows;

    public sealed class ItunesPopupViewModel : ViewModelBase
    {
        private bool _itunesLoaded;
        private WALTR.CommonTypes.DelegateCommand _closePopupCommand;
        private WALTR.CommonTypes.DelegateCommand _closeItunesCommand;

        public ItunesPopupViewModel()
        {
        }

        /// <summary>
        /// BeginInvoke only queues the reset, so ItunesLoaded still holds its old value when the
        /// command returns.
        /// </summary>
        private void ClosePopup()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(this.ResetItunesLoaded));
        }

        /// <summary>
        /// iTunes is ended synchronously before the popup reset is queued.
        /// </summary>
        private void CloseItunes()
        {
            ItunesHelper.KillITunes();
            this.ClosePopup();
        }

        private void ResetItunesLoaded()
        {
            this.ItunesLoaded = false;
        }

        public ICommand CloseItunesCommand
        {
            get
            {
                if (this._closeItunesCommand == null)
                {
                    this._closeItunesCommand = new WALTR.CommonTypes.DelegateCommand(new Common.Core.Action(this.CloseItunes));
                }
                return this._closeItunesCommand;
            }
        }

        public ICommand ClosePopupCommand
        {
            get
            {
                if (this._closePopupCommand == null)
                {
                    this._closePopupCommand = new WALTR.CommonTypes.DelegateCommand(new Common.Core.Action(this.ClosePopup));
                }
                return this._closePopupCommand;
            }
        }

        public bool ItunesLoaded
        {
            get
            {
                return this._itunesLoaded;
            }
            // Raises PropertyChanged even when the new value equals the old one.
            set
            {
                this._itunesLoaded = value;
                this.OnPropertyChanged("ItunesLoaded");
            }
        }
    }
}
