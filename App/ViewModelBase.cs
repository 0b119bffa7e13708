using System.ComponentModel;

namespace App
{
    /// <summary>
    /// Base class for binding objects
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected ViewModelBase()
        {
        }

        /// <summary>
        /// Implementation of <see cref="T:System.ComponentModel.INotifyPropertyChanged"/>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes changes notification
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first. The null check and the call then use the
            // same delegate even if a handler is removed on another thread in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Invokes changes notification (the other name of <see cref="OnPropertyChanged"/>)
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
