using System;
using System.Collections.Generic;
using System.IO;
using AMDeviceLib.Media;
using Common.Core.Synchronization;

namespace App.Data
{
    /// <summary>
    /// The phone's media library as the upload path fills it: the root of the section folders,
    /// holding every track linked under them until it is sent to the phone.
    /// </summary>
    public sealed class DeviceStorage : FolderNode
    {
        private static readonly TracksSectionType[] sectionTypes = {
            TracksSectionType.Audio, TracksSectionType.Video, TracksSectionType.AudioAndVideo,
            TracksSectionType.Podcast, TracksSectionType.VideoPodcast, TracksSectionType.TVShow,
            TracksSectionType.Book, TracksSectionType.Audiobook, TracksSectionType.Ringtone,
            TracksSectionType.ItunesU, TracksSectionType.VoiceMemo
        };

        private readonly List<TracksSectionType> excludedSectionTypes = new List<TracksSectionType>();
        private readonly Dictionary<string, TracksSection> folders = new Dictionary<string, TracksSection>();
        private readonly HashSet<MediaEntry> sentFiles = new HashSet<MediaEntry>();

        /// <summary>
        /// Each section is kept under its device folder name (TracksSection.GetSectionTypeName).
        /// </summary>
        internal DeviceStorage()
        {
            foreach (TracksSectionType type in sectionTypes)
            {
                TracksSection section = new TracksSection(type);
                section.Parent = this;
                folders[section.Name] = section;
            }
        }

        public List<TracksSectionType> ExcludedSectionTypes
        {
            get { return excludedSectionTypes; }
        }

        public IDictionary<string, TracksSection> Folders
        {
            get { return folders; }
        }

        public bool DoesSendFileAndReceiveFileDescriptorCallbacksCalled { get; set; }

        public event EventHandler TransportStreamChanged;

        public event Action<bool> TransferCompleted;

        public bool TryGetTracksSection(TracksSectionType type, ref TracksSection section)
        {
            string name = TracksSection.GetSectionTypeName(type, false);
            return name != null && folders.TryGetValue(name, out section);
        }

        /// <summary>
        /// A linked track is also filed in the section of its type.
        /// </summary>
        internal override void AddFile(MediaEntry entry)
        {
            base.AddFile(entry);
            TracksSection section = null;
            if (TryGetTracksSection(entry.SectionType, ref section))
                section.AddFile(entry);
        }

        internal override bool RemoveFile(MediaEntry entry)
        {
            TracksSection section = null;
            if (TryGetTracksSection(entry.SectionType, ref section))
                section.RemoveFile(entry);
            return base.RemoveFile(entry);
        }

        /// <summary>
        /// Each linked track not sent yet gets its file created on the phone and is then written by
        /// the routine (device path, name, file name), tried again up to retries times; its cover
        /// pictures go to the artwork callback. A track that is not sent is dropped as RemoveBundle
        /// drops one, so that a later send does not try it again. Stops at a cancelation.
        /// The phone lists the files in its library only once the library database is rewritten
        /// and signed with the hash and checksum functions (MediaLibraryHelper.AddTrackToLibrary,
        /// TryWriteHexPayload); that database class is not in the source, so this step is not done,
        /// and TransportStreamChanged (the phone refusing that signature) is not raised.
        /// </summary>
        public bool SendFileAndReceiveFileDescriptor(AfcClient bundle, Common.Core.Func<bool, string, string, string> routine,
            Common.Core.Func<byte[], byte[], byte[]> hash, Common.Core.Func<byte[], byte[], byte[]> checksum,
            Action<Stream> artwork, CancelationObject cancelation, int retries)
        {
            if (bundle == null)
                return false;
            bool succeeded = true;
            foreach (MediaEntry entry in new List<MediaEntry>(files))
            {
                if (cancelation.IsCancelationRequested)
                {
                    succeeded = false;
                    break;
                }
                if (sentFiles.Contains(entry))
                    continue;
                bundle.CreateDirectory(Path.GetDirectoryName(entry.FilePath).Replace('\\', '/'));
                AfcFile created = bundle.OpenFile(entry.FilePath, FileAccess.Write, FileShare.ReadWrite, FileMode.Create);
                bool sent = false;
                if (created != null)
                {
                    bundle.CloseFile(created);
                    for (int attempt = 0; attempt <= retries && !sent && !cancelation.IsCancelationRequested; attempt++)
                        sent = routine(entry.FilePath, entry.Name, entry.FileName);
                }
                if (sent)
                {
                    sentFiles.Add(entry);
                    if (entry.Record != null && artwork != null)
                    {
                        foreach (Stream picture in entry.Record.PictureStreams)
                            artwork(picture);
                    }
                }
                else
                    Drop(bundle, entry);
                succeeded &= sent;
            }
            TransferCompleted?.Invoke(succeeded);
            return succeeded;
        }

        /// <summary>
        /// Drops the tracks linked but not sent, with whatever part of their files reached the phone.
        /// </summary>
        public bool RemoveBundle(AfcClient bundle)
        {
            foreach (MediaEntry entry in new List<MediaEntry>(files))
            {
                if (!sentFiles.Contains(entry))
                    Drop(bundle, entry);
            }
            return bundle != null;
        }

        private void Drop(AfcClient bundle, MediaEntry entry)
        {
            if (bundle != null)
                bundle.DeleteEntry(entry.FilePath);
            entry.MarkDeleted();
            RemoveFile(entry);
        }
    }

    public sealed partial class DeviceInfo
    {
        private DeviceStorage storage;

        /// <summary>
        /// The device's media library, made on first use.
        /// </summary>
        public DeviceStorage GetStorage()
        {
            if (storage == null)
                storage = new DeviceStorage();
            return storage;
        }
    }
}
