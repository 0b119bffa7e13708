/*
 * Reads a device's media library into an IDevice lookup and edits its track database in memory.
 * LoadArtwork builds the lookup from an optional library database file and an optional track
 * database stream, and combines them when both load. AddTrackToLibrary, TryRemoveTrack and
 * UpdateTrackMetadata each take the first database from a lookup through FirstResult, locate its
 * Tracks list block, and change records and playlist entries in place. TryWriteHexPayload then
 * serializes that same database with a signed header built from the connection's hex string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AMDeviceLib.Media;

namespace App.Data
{
    /// <summary>
    /// Provides methods for reading and updating the media library database of a device
    /// </summary>
    public sealed partial class MediaLibraryHelper
    {
        #region Variables
        
        //Consts
        internal const string TempFolderPath = "/AirlockTemp";

        #endregion

        #region Methods

        #region Utilities
        /// <summary>
        /// Wraps whichever of the two databases could be loaded in an ArtworkResult, or returns
        /// null when neither could. Load failures are swallowed and treated as absent, so a caller
        /// can't tell a missing input from a corrupt one.
        /// </summary>
        internal static ArtworkResult LoadArtwork(AfcFile libraryStream, string mediaHeadPath, string deviceUniqueID)
        {
            LibraryDatabase libraryDatabase;
            // A null path skips the library database, and any exception from Open also leaves it
            // null, so the track database alone can still produce a result.
            if (null != mediaHeadPath)
            {
                try
                {
                    libraryDatabase = LibraryDatabase.Open(mediaHeadPath);
                }
                catch
                {
                    libraryDatabase = null;
                }
            }
            else
            {
                libraryDatabase = null;
            }

            TrackDatabase trackDatabase = null;
            if (null != libraryStream)
            {
                try
                {
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        // The track database is parsed only when CopyFrom returns true; otherwise
                        // trackDatabase stays null.
                        if (libraryStream.CopyFrom(memoryStream, 102400, false))
                        {
                            // The position is rewound so the reader starts at the first byte
                            // rather than where the copy left it.
                            memoryStream.Position = 0;

                            using (var reader = new System.IO.BinaryReader(memoryStream))
                            {
                                // The second argument is true only for a stream whose path ends in
                                // "db.adb.xml", which selects how ReadBlock reads the block.
                                trackDatabase = TrackDatabase.ReadBlock(reader,
                                    libraryStream.Path.EndsWith("db.adb.xml"));
                            }
                        }
                    }
                }
                catch
                {
                    trackDatabase = null;
                }
            }

            IDevice device;
            // Both loaded gives a CompositeLookup with the track database first; only the track
            // database gives it alone; otherwise libraryDatabase is used, which may itself be
            // null.
            if (null != trackDatabase &&
                null != libraryDatabase)
            {
                device = new CompositeLookup(new IDevice[2] { trackDatabase, libraryDatabase });
            }
            else if (null != trackDatabase)
            {
                device = trackDatabase;
            }
            else
            {
                device = libraryDatabase;
            }

            if (null != device)
            {
                return new ArtworkResult(deviceUniqueID, device);
            }

            return null;
        }



        /// <summary>
        /// Adds a track to the track database of the library, together with its entry in the primary playlist
        /// </summary>
        /// <param name="library">Library of the device</param>
        /// <param name="item">Item to add</param>
        internal static LibraryTrackItem AddTrackToLibrary(IDevice library, SyncItem item)
        {
            // Returns null when the lookup has no database or the Tracks container is not a
            // TrackListRecord. Otherwise it returns the lookup's LibraryTrackItem for the new
            // record.
            var trackId = item.Id;

            var metadata = item.Metadata;

            var pathInLibrary = item.PathInLibrary;
            var hasArtwork = item.Artwork != null;
            var tertiaryFlag = item.Track.TertiaryFlag;

            var database = library.FirstResult();
            if (database == null)
                return null;

            var tracksBlock = database.Children.Find(bl => bl.BlockType == ListBlock.ListBlockType.Tracks).Container as TrackListRecord;
            if (tracksBlock != null)
            {
                TrackRecord record = new TrackRecord();

                //Copy properties
                record.Year = metadata.Year;
                record.TrackNumber = metadata.TrackNumber;
                record.TrackCount = metadata.TrackCount;
                record.DiscNumber = metadata.DiscNumber;
                record.DiscCount = metadata.DiscCount;
                record.DurationMilliseconds = (uint)metadata.Duration.TotalMilliseconds;
                record.SampleRate = (uint)metadata.AudioSampleRate;
                // A null IsVideo counts as not video.
                record.IsVideo = (byte)(metadata.IsVideo.HasValue ? (metadata.IsVideo.Value ? 1 : 0) : 0);                    
                record.HasArtwork = (ushort)(hasArtwork ? 1 : 0);
                // Attribute17 is 1 when the item has artwork and 2 when it has none.
                record.Attribute17 = (byte)(hasArtwork ? 1 : 2);
                record.IsPodcast = (byte)(
                    metadata.SectionType == TracksSectionType.Podcast || metadata.SectionType == TracksSectionType.VideoPodcast
                    ? 1
                    : 0);
                record.TertiaryFlag = (byte)(tertiaryFlag ? 1 : 0);
                // The first character of Extension is dropped and the rest is upper-cased, so
                // ".mp3" becomes "MP3".
                record.FourCharCode = metadata.Extension.Substring(1).ToUpper();
                record.FileSize = (uint)metadata.ByteSize;
                record.UniqueId = trackId;

                //Uniqueids

                var maxSequence = 1;
                for (var i = 0; i < tracksBlock.Tracks.Count; i += 1)
                {
                    if (tracksBlock.Tracks[i].Sequence > maxSequence)
                        maxSequence = tracksBlock.Tracks[i].Sequence;
                }

                record.Sequence = maxSequence + 1;
                // Created and Modified both get the import time.
                record.Modified = record.Created = metadata.ImportTime;

                // SectionType maps one-to-one to a track kind, with two refinements. Book becomes
                // PdfBook for a ".pdf" extension in any case and EpubBook otherwise. ItunesU
                // becomes ITunesUVideo only when IsVideo is true. Any other section type falls
                // back to Audio.
                record.Kind = (metadata.SectionType == TracksSectionType.Audio)
                    ? TrackRecord.TrackType.Audio
                    : (metadata.SectionType == TracksSectionType.Video)
                    ? TrackRecord.TrackType.Video
                    : (metadata.SectionType == TracksSectionType.AudioAndVideo)
                    ? TrackRecord.TrackType.MusicVideo
                    : (metadata.SectionType == TracksSectionType.Podcast)
                    ? TrackRecord.TrackType.Podcast
                    : (metadata.SectionType == TracksSectionType.VideoPodcast)
                    ? TrackRecord.TrackType.VideoPodcast
                    : (metadata.SectionType == TracksSectionType.TVShow)
                    ? TrackRecord.TrackType.TVShow
                    : (metadata.SectionType == TracksSectionType.Book)
                    ? (String.Equals(metadata.Extension, ".pdf", StringComparison.OrdinalIgnoreCase)
                    ? TrackRecord.TrackType.PdfBook
                    : TrackRecord.TrackType.EpubBook)
                    : (metadata.SectionType == TracksSectionType.Audiobook)
                    ? TrackRecord.TrackType.Audiobook
                    : (metadata.SectionType == TracksSectionType.Ringtone)
                    ? TrackRecord.TrackType.Ringtone
                    : (metadata.SectionType == TracksSectionType.ItunesU)
                    ? (metadata.IsVideo.GetValueOrDefault() && (bool)metadata.IsVideo)
                    ? TrackRecord.TrackType.ITunesUVideo
                    : TrackRecord.TrackType.ITunesU
                    : (metadata.SectionType == TracksSectionType.VoiceMemo)
                    ? TrackRecord.TrackType.VoiceMemo
                    : TrackRecord.TrackType.Audio;

                //DataObjects
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.Title, metadata.Title);
                // Sort entries use the overload that adds nothing when the sort value equals the
                // plain value, so a TitleSort identical to Title is not stored.
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.TitleSort, metadata.TitleSort, metadata.Title);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.Album, metadata.Album);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.AlbumSort, metadata.AlbumSort, metadata.Album);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.Artist, metadata.Performer);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.ArtistSort, metadata.PerformerSort, metadata.Performer);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.AlbumArtist, metadata.AlbumArtist);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.AlbumArtistSort, metadata.AlbumArtistSort, metadata.AlbumArtist);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.Composer, metadata.Composer);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.ComposerSort, metadata.ComposerSort, metadata.Composer);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.Genre, metadata.Genre);
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.Comment, metadata.Comment);
                // The library path is stored with ':' separators and a leading ':', so
                // "Music/F01/ABCD.mp3" becomes ":Music:F01:ABCD.mp3".
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.Location, ":" + pathInLibrary.Replace('/', ':'));
                CreateADBTrackDataObject(record.Entries, DataAtom.DataObjectType.Filetype, metadata.MimeType);

                //Add track to playlist
                var playlist = database.FindPrimaryPlaylistItem();
                // Without a primary playlist the track is still added to the track list, just with
                // no playlist entry.
                if (null != playlist)
                {
                    var playlistEntry = new ContainerChunk();
                    // The entry refers to the track by both Sequence and UniqueId.
                    // RemoveTrackFromPlaylists matches on either, so both must be set to the
                    // record's values.
                    playlistEntry.TrackSequence = record.Sequence;
                    playlistEntry.TrackUniqueId = record.UniqueId;
                    playlistEntry.Timestamp = record.Modified;
                    var position = 0;
                    // The new entry's position is one past the highest existing
                    // PlaylistItemPosition. Items without a position atom are ignored, so
                    // positions 1, 2 and 5 give 6, and an empty playlist gives 1.
                    for (var i = 0; i < playlist.ItemAtoms.Count; i += 1)
                    {
                        var positionAtom = playlist.ItemAtoms[i].Children.Find(d => d.DataType == DataAtom.DataObjectType.PlaylistItemPosition);
                        if (positionAtom != null)
                        {
                            var positionChunk = positionAtom.Payload as PlaylistPositionChunk;
                            if (positionChunk != null && positionChunk.Position > position)
                                position = positionChunk.Position;
                        }
                    }

                    CreateADBTrackDataObject(playlistEntry.Children, position + 1);

                    playlist.ItemAtoms.Add(playlistEntry);
                }

                // The record joins the track list only after the playlist entry is built, and the
                // result is looked up again through the library by UniqueId.
                tracksBlock.Tracks.Add(record);
                return library.Find(record.UniqueId);
            }

            return null;
        }

        /// <summary>
        /// A null value adds nothing, so absent metadata leaves no empty entry.
        /// </summary>
        private static void CreateADBTrackDataObject(List<DataAtom> dataObjects, DataAtom.DataObjectType type, string value)
        {
            if (value == null) return;
            dataObjects.Add(new DataAtom
            {
                DataType = type,
                Payload = new TextPayload { Text = value }
            });
        }

        /// <summary>
        /// The string == operator compares content, so equal values, or both null, add nothing. A
        /// differing sortValue is passed on to the overload above, which still skips it when it is
        /// null.
        /// </summary>
        private static void CreateADBTrackDataObject(List<DataAtom> dataObjects, DataAtom.DataObjectType type, string sortValue, string value)
        {
            if (sortValue == value) return;
            CreateADBTrackDataObject(dataObjects, type, sortValue);
        }

        /// <summary>
        /// Builds a playlist item position entry carrying the given number.
        /// </summary>
        private static void CreateADBTrackDataObject(List<DataAtom> dataObjects, int position)
        {
            dataObjects.Add(new DataAtom
            {
                DataType = DataAtom.DataObjectType.PlaylistItemPosition,
                Payload = new PlaylistPositionChunk { Position = position }
            });
        }

        /// <summary>
        /// Removes every entry of the type, including duplicates, not just the first.
        /// </summary>
        private static void RemoveADBTrackDataObject(List<DataAtom> dataObjects, DataAtom.DataObjectType type)
        {
            dataObjects.RemoveAll(t => t.DataType == type);
        }

        /// <summary>
        /// Writes the signed header built from the connection's hex data to the stream
        /// </summary>
        /// <param name="stream">Stream to write to</param>
        /// <param name="library">Library of the device</param>
        /// <param name="fixChecksumFunc"></param>
        internal static bool TryWriteHexPayload(AfcFile stream, IDevice library, Common.Core.Func<byte[], byte[], byte[]> fixChecksumFunc, out bool didEncryption)
        {
            // didEncryption is assigned on every path because it is an out parameter. Each failure
            // path sets it to false, and the method returns false when there is no database or any
            // step throws.
            bool res;
            var database = library.FirstResult();
            if (null != database)
            {
                try
                {
                    String hexString = stream.Connection.Header.HexPayload;
                    // Each pair of hex characters becomes one byte, so "0AFF" gives {0x0A, 0xFF}.
                    // With an odd length the last character is ignored, and a non-hex pair throws,
                    // which the catch turns into false.
                    byte[] data = new byte[hexString.Length / 2];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = Convert.ToByte(hexString.Substring(2 * i, 2), 16);
                    }

                    using (var memoryStream = new MemoryStream())
                    using (var writer = new System.IO.BinaryWriter(memoryStream))
                    {
                        // The database is written into memoryStream signed with the decoded header
                        // bytes and the checksum function. CopyTo then runs with that buffer while
                        // both using blocks still hold it open, because they dispose it on exit.
                        database.WriteSigned(writer, data, fixChecksumFunc, out didEncryption);
                        stream.CopyTo(memoryStream, 4096, true);
                    }

                    res = true;
                }
                catch
                {
                    res = false;
                    didEncryption = false;
                }
            }
            else
            {
                res = false;
                didEncryption = false;
            }

            return res;
        }

        internal static bool TryRemoveTrack(IDevice library, long trackIdentifier)
        {
            // Returns false when there is no database, the Tracks container is not a
            // TrackListRecord, or no track has the given UniqueId. Only the first matching track
            // is removed.
            bool res;
            var database = library.FirstResult();
            if (null != database)
            {
                var tracksBlock = database.Children.Find(bl => bl.BlockType == ListBlock.ListBlockType.Tracks).Container as TrackListRecord;
                if (null != tracksBlock)
                {
                    var track = tracksBlock.Tracks.Find(t => t.UniqueId == trackIdentifier);

                    if (null != track)
                    {
                        // The track is removed from the track list before its playlist entries are
                        // cleared. The removed record is still passed on so its UniqueId and
                        // Sequence can be matched.
                        tracksBlock.Tracks.Remove(track);

                        //Remove track from playlists
                        RemoveTrackFromPlaylists(track, database.Children.Find(bl => bl.BlockType == ListBlock.ListBlockType.Playlists));
                        RemoveTrackFromPlaylists(track, database.Children.Find(bl => bl.BlockType == ListBlock.ListBlockType.Playlists2));

                        res = true;
                    }
                    else
                    {
                        res = false;
                    }
                }
                else
                {
                    res = false;
                }
            }
            else
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Removes every entry in every list of the block whose UniqueId or Sequence matches the
        /// track. Because either match is enough, an entry sharing only the Sequence is removed
        /// too.
        /// </summary>
        private static void RemoveTrackFromPlaylists(TrackRecord track, ListBlock playlistsBlock)
        {
            if (null == playlistsBlock)
                return;

            var itemListBlock = playlistsBlock.Container as ItemListBlock;
            if (null == itemListBlock)
                return;

            for (var j = 0; j < itemListBlock.ItemList.Count; j += 1)
            {
                var list = itemListBlock.ItemList[j];
                // The loop runs backwards so RemoveAt does not shift entries that are still to be
                // checked.
                for (var i = list.ItemAtoms.Count - 1; i >= 0; i -= 1)
                {
                    var playlistEntry = list.ItemAtoms[i];
                    if (playlistEntry.TrackUniqueId == track.UniqueId ||
                        playlistEntry.TrackSequence == track.Sequence)
                    {
                        list.ItemAtoms.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the title entries of a track based on new metadata
        /// </summary>
        internal static LibraryTrackItem UpdateTrackMetadata(IDevice library, SyncItem trackInfo)
        {
            // Only the Title and TitleSort entries are rewritten; the other metadata entries and
            // numeric fields keep their old values. Returns null when there is no database, the
            // Tracks container is not a TrackListRecord, or no track has the item's Id.
            var database = library.FirstResult();
            if (database == null)
                return null;

            var tracksBlock = database.Children.Find(bl => bl.BlockType == ListBlock.ListBlockType.Tracks).Container as TrackListRecord;
            if (tracksBlock == null)
                return null;

            var modelTrack = tracksBlock.Tracks.Find(t => t.UniqueId == trackInfo.Id);
            if (modelTrack != null)
            {
                // The old entries are removed before new ones are added, so an update doesn't
                // leave duplicates. A new TitleSort equal to the new Title is not stored, which
                // also drops a sort value that was previously kept.
                RemoveADBTrackDataObject(modelTrack.Entries, DataAtom.DataObjectType.Title);
                RemoveADBTrackDataObject(modelTrack.Entries, DataAtom.DataObjectType.TitleSort);
                CreateADBTrackDataObject(modelTrack.Entries, DataAtom.DataObjectType.Title, trackInfo.Metadata.Title);
                CreateADBTrackDataObject(modelTrack.Entries, DataAtom.DataObjectType.TitleSort, trackInfo.Metadata.TitleSort, trackInfo.Metadata.Title);

                // The updated track is returned through the library lookup rather than as the raw
                // record.
                return library.Find(modelTrack.UniqueId);
            }
            else
            {
                return null;
            }
        }

        #endregion

        #endregion
    }
}
