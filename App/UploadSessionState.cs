/*
 * Holds the mutable state of one upload session: file and byte counters, device capacity, per-kind
 * upload counts and status flags. The constructor seeds the per-kind dictionary with zero for ten
 * track section types, sets ProcessedFileNumber to 1 and sets PreparingToUpload to true.
 * CountUploaded classifies a file by its extension and increments the count for that kind.
 * UpdateCanContinue derives CanContinue from free space and TotalBytesToUpload. CanContinue is not
 * recomputed when those values change, so callers must set both before calling UpdateCanContinue.
 * There is no locking.
 */
using System.Collections.Generic;
using AMDeviceLib.Media;
using System.IO;
namespace App
{
    internal sealed class UploadSessionState
    {
        private bool assetManifestReceived;
        private uint finishedCount;
        private uint processedFileNumber;
        private uint totalCount;
        private string currentProcessedFileName;
        private ulong wrotenBytesCount;
        private ulong totalBytesToUpload;
        private ulong totalDeviceByteSize;
        private ulong freeDeviceByteSize;
        private bool canContinue;
        /// <summary>
        /// Only keys present in this dictionary are ever counted, so replacing it through the
        /// setter changes which kinds CountUploaded records.
        /// </summary>
        private System.Collections.Generic.Dictionary<AMDeviceLib.Media.TracksSectionType, uint> uploadedItemsData;
        private bool sessionFinished;
        private bool preparingToUpload;
        private SyncDataKinds syncedDataTypes;
        /// <summary>
        /// Held only as a reference; this class never disposes the stream.
        /// </summary>
        private System.IO.Stream itemArtwork;
        private bool syncTerminatedByWrongHash;
        internal bool AssetManifestReceived
        {
            get
            {
                return assetManifestReceived;
            }
            set
            {
                assetManifestReceived = value;
            }
        }
        internal uint FinishedCount
        {
            get
            {
                return finishedCount;
            }
            set
            {
                finishedCount = value;
            }
        }
        internal uint ProcessedFileNumber
        {
            get
            {
                return processedFileNumber;
            }
            set
            {
                processedFileNumber = value;
            }
        }
        internal uint TotalCount
        {
            get
            {
                return totalCount;
            }
            set
            {
                totalCount = value;
            }
        }
        internal string CurrentProcessedFileName
        {
            get
            {
                return currentProcessedFileName;
            }
            set
            {
                currentProcessedFileName = value;
            }
        }
        internal ulong WrotenBytesCount
        {
            get
            {
                return wrotenBytesCount;
            }
            set
            {
                wrotenBytesCount = value;
            }
        }
        internal ulong TotalBytesToUpload
        {
            get
            {
                return totalBytesToUpload;
            }
            set
            {
                totalBytesToUpload = value;
            }
        }
        internal ulong TotalDeviceByteSize
        {
            get
            {
                return totalDeviceByteSize;
            }
            set
            {
                totalDeviceByteSize = value;
            }
        }
        internal ulong FreeDeviceByteSize
        {
            get
            {
                return freeDeviceByteSize;
            }
            set
            {
                freeDeviceByteSize = value;
            }
        }
        internal bool CanContinue
        {
            get
            {
                return canContinue;
            }
            set
            {
                canContinue = value;
            }
        }
        internal System.Collections.Generic.Dictionary<AMDeviceLib.Media.TracksSectionType, uint> UploadedItemsData
        {
            get
            {
                return uploadedItemsData;
            }
            set
            {
                uploadedItemsData = value;
            }
        }
        internal bool SessionFinished
        {
            get
            {
                return sessionFinished;
            }
            set
            {
                sessionFinished = value;
            }
        }
        internal bool PreparingToUpload
        {
            get
            {
                return preparingToUpload;
            }
            set
            {
                preparingToUpload = value;
            }
        }
        internal SyncDataKinds SyncedDataTypes
        {
            get
            {
                return syncedDataTypes;
            }
            set
            {
                syncedDataTypes = value;
            }
        }
        internal System.IO.Stream ItemArtwork
        {
            get
            {
                return itemArtwork;
            }
            set
            {
                itemArtwork = value;
            }
        }
        internal bool SyncTerminatedByWrongHash
        {
            get
            {
                return syncTerminatedByWrongHash;
            }
            set
            {
                syncTerminatedByWrongHash = value;
            }
        }
        internal UploadSessionState(ulong totalDeviceByteSize)
        {
            AssetManifestReceived = false;
            // Any TracksSectionType missing from this list is silently skipped by CountUploaded,
            // because it checks ContainsKey before incrementing.
            UploadedItemsData = new System.Collections.Generic.Dictionary<TracksSectionType, uint> { { TracksSectionType.Audio, 0 }, { TracksSectionType.Ringtone, 0 }, { TracksSectionType.Podcast, 0 }, { TracksSectionType.Audiobook, 0 }, { TracksSectionType.VoiceMemo, 0 }, { TracksSectionType.VideoPodcast, 0 }, { TracksSectionType.ItunesU, 0 }, { TracksSectionType.Book, 0 }, { TracksSectionType.Video, 0 }, { TracksSectionType.TVShow, 0 }, };
            // FreeDeviceByteSize is not set here and stays 0 until assigned. Calling
            // UpdateCanContinue before that yields false.
            TotalDeviceByteSize = totalDeviceByteSize;
            SessionFinished = false;
            // Starts at 1, not 0, so the first file is numbered 1.
            ProcessedFileNumber = 1;
            PreparingToUpload = true;
            SyncTerminatedByWrongHash = false;
        }
        /// <summary>
        /// Counts an uploaded file under its kind; kinds without a count are not counted.
        /// </summary>
        internal void CountUploaded(string fileName)
        {
            bool needTranscode;
            bool isAudio;
            // Path.GetExtension keeps the leading dot, so "song.mp3" gives ".mp3", and a name
            // without an extension gives an empty string. The needTranscode and isAudio outputs
            // are discarded.
            AMDeviceLib.Media.TracksSectionType sectionType = App.Data.MediaClassifier.GetSectionType(System.IO.Path.GetExtension(fileName), out needTranscode, out isAudio);
            // Without this guard, an unseeded kind would throw KeyNotFoundException on the read
            // half of the += below.
            if (this.UploadedItemsData.ContainsKey(sectionType))
            {
                this.UploadedItemsData[sectionType] += 1u;
            }
        }

        /// <summary>
        /// Must run after both FreeDeviceByteSize and TotalBytesToUpload are set, or the result
        /// reflects stale values.
        /// </summary>
        internal void UpdateCanContinue()
        {
            // The comparison is strict: with 500 bytes free and 500 to upload the result is false,
            // and with 501 free it is true. On a fresh state both values are 0, so the result is
            // false.
            CanContinue = FreeDeviceByteSize > TotalBytesToUpload;
        }
    }
}
