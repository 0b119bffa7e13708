/*
 * Gathers the FileStream open parameters, an open stream, a result file name, and flags and
 * numbers for audio, transcoding and TV-show episode data, on top of the inherited original name.
 * Every property is a plain field with no checks, so callers must keep related values consistent,
 * such as the episode fields against IsTvShow.
 */
using System.IO;
namespace App
{
    public sealed class MediaConversionSettings : NamedItemBase
    {
        /// <summary>
        /// Access and mode start at 0, which matches no named FileAccess or FileMode member, so
        /// callers must set both before the values reach a FileStream constructor, which rejects
        /// out-of-range enum values.
        /// </summary>
        private FileAccess access;
        /// <summary>
        /// Share and options start at FileShare.None and FileOptions.None, which both equal 0.
        /// </summary>
        private FileShare share;
        private FileMode mode;
        private FileOptions options;
        /// <summary>
        /// Holds only a reference; this class never opens or disposes the stream, so its owner must
        /// do both.
        /// </summary>
        private FileStream namedStream;
        private string resultFileName;
        private bool isAudio;
        private bool needTranscode;
        /// <summary>
        /// The title and the season and serie numbers are stored whatever IsTvShow says; the
        /// numbers default to 0 and the title to null.
        /// </summary>
        private bool isTvShow;
        private string tvShowTitle;
        private int seasonNumber;
        private int serieNumber;
        public MediaConversionSettings() : base()
        {
        }
        public System.IO.FileAccess Access
        {
            get
            {
                return access;
            }
            set
            {
                access = value;
            }
        }
        public System.IO.FileShare Share
        {
            get
            {
                return share;
            }
            set
            {
                share = value;
            }
        }
        public System.IO.FileMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }
        public System.IO.FileOptions Options
        {
            get
            {
                return options;
            }
            set
            {
                options = value;
            }
        }
        public System.IO.FileStream NamedStream
        {
            get
            {
                return namedStream;
            }
            set
            {
                namedStream = value;
            }
        }
        public string ResultFileName
        {
            get
            {
                return resultFileName;
            }
            set
            {
                resultFileName = value;
            }
        }
        public bool IsAudio
        {
            get
            {
                return isAudio;
            }
            set
            {
                isAudio = value;
            }
        }
        public bool NeedTranscode
        {
            get
            {
                return needTranscode;
            }
            set
            {
                needTranscode = value;
            }
        }
        public bool IsTvShow
        {
            get
            {
                return isTvShow;
            }
            set
            {
                isTvShow = value;
            }
        }
        public string TvShowTitle
        {
            get
            {
                return tvShowTitle;
            }
            set
            {
                tvShowTitle = value;
            }
        }
        public int SeasonNumber
        {
            get
            {
                return seasonNumber;
            }
            set
            {
                seasonNumber = value;
            }
        }
        public int SerieNumber
        {
            get
            {
                return serieNumber;
            }
            set
            {
                serieNumber = value;
            }
        }
    }
}
