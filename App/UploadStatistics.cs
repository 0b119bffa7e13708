/*
 * Holds bindable counts of uploaded audio, video, ringtone and book items. Callers assign the
 * totals, and nothing here computes them.
 */
namespace App
{
    public sealed class UploadStatistics : ViewModelBase
    {
        /// <summary>
        /// The counts are uint, so they start at 0 and cannot be negative.
        /// </summary>
        private uint _audioItemsUploaded;
        private uint _videoItemsUploaded;
        private uint _ringtoneItemsUploaded;
        private uint _booksItemsUploaded;

        public UploadStatistics()
        {
        }

        /// <summary>
        /// Every setter passes its property name as a string literal to OnPropertyChanged, so
        /// renaming a property also requires changing that literal or bindings stop updating.
        /// </summary>
        public uint AudioItemsUploaded
        {
            get
            {
                return this._audioItemsUploaded;
            }
            set
            {
                this._audioItemsUploaded = value;
                this.OnPropertyChanged("AudioItemsUploaded");
            }
        }

        public uint VideoItemsUploaded
        {
            get
            {
                return this._videoItemsUploaded;
            }
            set
            {
                this._videoItemsUploaded = value;
                this.OnPropertyChanged("VideoItemsUploaded");
            }
        }

        public uint RingtoneItemsUploaded
        {
            get
            {
                return this._ringtoneItemsUploaded;
            }
            set
            {
                this._ringtoneItemsUploaded = value;
                this.OnPropertyChanged("RingtoneItemsUploaded");
            }
        }

        public uint BooksItemsUploaded
        {
            get
            {
                return this._booksItemsUploaded;
            }
            set
            {
                this._booksItemsUploaded = value;
                this.OnPropertyChanged("BooksItemsUploaded");
            }
        }
    }
}
