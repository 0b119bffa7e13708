/*
 * Loads media records from a database into a dictionary keyed by persistent id, and exposes each
 * record's columns through read-only properties. LoadAll runs one command built from a
 * string-table entry and resolves every column ordinal once. It then copies each row's values into
 * the private fields of a new MediaItem. Plain columns are unboxed directly as 64-bit integers,
 * while the five nullable fields go through ReadNullable so that a database NULL becomes null. The
 * Kind property turns the raw kind code into the nested ItemType enum and falls back to Unknown
 * for codes the enum does not define.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
    /// <summary>
    /// Only LoadAll writes the fields, and the class exposes getters alone, so outside code sees
    /// each item's values as fixed once it is loaded.
    /// </summary>
    internal sealed class MediaItem
    {
        #region Private Fields
        private long persistentId;
        private long kindCode;
        private long albumId;
        private long artistId;
        private long genreId;
        private long composerId;
        private long seasonNumber;
        private long episodeNumber;
        private long length;
        private long year;
        private long trackNumber;
        private long discNumber;
        private long rating;
        private long playCount;
        private long skipCount;
        private long size;
        private long bitrate;
        private long sampleRate;
        private long volume;
        private long startTime;
        private long stopTime;
        private long playPosition;
        private long sequence;
        /// <summary>
        /// The nullable fields start at 0 rather than null. Null appears only when ReadNullable
        /// meets a database NULL or a value that is not a long, and a field LoadAll never assigns
        /// reads as 0.
        /// </summary>
        private long? lastPlayed = 0L;
        private long? dateAdded = 0L;
        private long? dateModified = 0L;
        private long? releaseDate = 0L;
        private long? expiryDate = 0L;
        #endregion

        /// <summary>
        /// Leaves every field at its default; LoadAll fills in the values after construction.
        /// </summary>
        public MediaItem()
        {
        }

        #region Properties

        public ItemType Kind
        {
            get
            {
                ItemType returnValue;

                // Enum.IsDefined on the long kind code matches only exact members. A code of 8
                // yields Audio, while 3, or a sum such as 2 + 4 = 6 that names no member, yields
                // Unknown.
                if (Enum.IsDefined(typeof(ItemType), this.kindCode))
                {
                    returnValue = (ItemType)this.kindCode;
                }
                else
                {
                    returnValue = ItemType.Unknown;
                }

                return returnValue;
            }
        }

        internal long PersistentId
        {
            get { return this.persistentId; }
        }

        internal long KindCode
        {
            get { return this.kindCode; }
        }

        internal long AlbumId
        {
            get { return this.albumId; }
        }

        internal long ArtistId
        {
            get { return this.artistId; }
        }

        internal long GenreId
        {
            get { return this.genreId; }
        }

        internal long ComposerId
        {
            get { return this.composerId; }
        }

        internal long SeasonNumber
        {
            get { return this.seasonNumber; }
        }

        internal long EpisodeNumber
        {
            get { return this.episodeNumber; }
        }

        internal long Length
        {
            get { return this.length; }
        }

        internal long Year
        {
            get { return this.year; }
        }

        internal long TrackNumber
        {
            get { return this.trackNumber; }
        }

        internal long DiscNumber
        {
            get { return this.discNumber; }
        }

        internal long Rating
        {
            get { return this.rating; }
        }

        internal long PlayCount
        {
            get { return this.playCount; }
        }

        internal long SkipCount
        {
            get { return this.skipCount; }
        }

        internal long Size
        {
            get { return this.size; }
        }

        internal long Bitrate
        {
            get { return this.bitrate; }
        }

        internal long SampleRate
        {
            get { return this.sampleRate; }
        }

        internal long Volume
        {
            get { return this.volume; }
        }

        internal long StartTime
        {
            get { return this.startTime; }
        }

        internal long StopTime
        {
            get { return this.stopTime; }
        }

        internal long? LastPlayed
        {
            get { return this.lastPlayed; }
        }

        internal long? DateAdded
        {
            get { return this.dateAdded; }
        }

        internal long PlayPosition
        {
            get { return this.playPosition; }
        }

        internal long? DateModified
        {
            get { return this.dateModified; }
        }

        internal long Sequence
        {
            get { return this.sequence; }
        }

        internal long? ReleaseDate
        {
            get { return this.releaseDate; }
        }

        internal long? ExpiryDate
        {
            get { return this.expiryDate; }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Reads every row the command returns and keys each item by its persistent id; an empty
        /// result gives an empty dictionary. The connection and the optional transaction go
        /// straight to CreateCommand, and this method neither opens nor closes the connection.
        /// </summary>
        internal static Dictionary<long, MediaItem> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            Dictionary<long, MediaItem> items = new Dictionary<long, MediaItem>();

            // The command text comes from the string table. The reader's using declaration ends
            // with this block, so the reader is disposed before the command.
            using (DbCommand command = database.CreateCommand(StringTable.Get(11146), connection, transaction))
            {
                using DbDataReader reader = command.ExecuteReader();

                // Ordinals are looked up once, before the first Read, so the per-row loop reads
                // columns by position instead of searching by name for every row.
                int persistentIdOrdinal = reader.GetOrdinal(StringTable.Get(10310));
                int kindCodeOrdinal = reader.GetOrdinal(StringTable.Get(11183));
                int albumIdOrdinal = reader.GetOrdinal(StringTable.Get(11204));
                int artistIdOrdinal = reader.GetOrdinal(StringTable.Get(11227));
                int genreIdOrdinal = reader.GetOrdinal(StringTable.Get(10029));
                int composerIdOrdinal = reader.GetOrdinal(StringTable.Get(11266));
                int seasonNumberOrdinal = reader.GetOrdinal(StringTable.Get(11301));
                int episodeNumberOrdinal = reader.GetOrdinal(StringTable.Get(11352));
                int lengthOrdinal = reader.GetOrdinal(StringTable.Get(11387));
                int yearOrdinal = reader.GetOrdinal(StringTable.Get(10929));
                int trackNumberOrdinal = reader.GetOrdinal(StringTable.Get(11438));
                int discNumberOrdinal = reader.GetOrdinal(StringTable.Get(11461));
                int ratingOrdinal = reader.GetOrdinal(StringTable.Get(10980));
                int playCountOrdinal = reader.GetOrdinal(StringTable.Get(11500));
                int skipCountOrdinal = reader.GetOrdinal(StringTable.Get(11537));
                int sizeOrdinal = reader.GetOrdinal(StringTable.Get(10499));
                int bitrateOrdinal = reader.GetOrdinal(StringTable.Get(11590));
                int sampleRateOrdinal = reader.GetOrdinal(StringTable.Get(11619));
                int volumeOrdinal = reader.GetOrdinal(StringTable.Get(11664));
                int startTimeOrdinal = reader.GetOrdinal(StringTable.Get(11681));
                int stopTimeOrdinal = reader.GetOrdinal(StringTable.Get(11704));
                int lastPlayedOrdinal = reader.GetOrdinal(StringTable.Get(11743));
                int dateAddedOrdinal = reader.GetOrdinal(StringTable.Get(11766));
                int playPositionOrdinal = reader.GetOrdinal(StringTable.Get(10412));
                int dateModifiedOrdinal = reader.GetOrdinal(StringTable.Get(11791));
                int sequenceOrdinal = reader.GetOrdinal(StringTable.Get(11822));
                int releaseDateOrdinal = reader.GetOrdinal(StringTable.Get(11849));
                int expiryDateOrdinal = reader.GetOrdinal(StringTable.Get(11872));

                // Each row builds a fresh item, so no values carry over from one row to the next.
                while (reader.Read())
                {
                    MediaItem item = new MediaItem();

                    // A field is assigned only when its ordinal is non-negative; otherwise it
                    // keeps its default. The direct cast is an unboxing, so the column must hold a
                    // non-null 64-bit integer: a DBNull or an Int32 value throws
                    // InvalidCastException.
                    if (persistentIdOrdinal >= 0) item.persistentId = (long)reader.GetValue(persistentIdOrdinal);
                    if (kindCodeOrdinal >= 0) item.kindCode = (long)reader.GetValue(kindCodeOrdinal);
                    if (albumIdOrdinal >= 0) item.albumId = (long)reader.GetValue(albumIdOrdinal);
                    if (artistIdOrdinal >= 0) item.artistId = (long)reader.GetValue(artistIdOrdinal);
                    if (genreIdOrdinal >= 0) item.genreId = (long)reader.GetValue(genreIdOrdinal);
                    if (composerIdOrdinal >= 0) item.composerId = (long)reader.GetValue(composerIdOrdinal);
                    if (seasonNumberOrdinal >= 0) item.seasonNumber = (long)reader.GetValue(seasonNumberOrdinal);
                    if (episodeNumberOrdinal >= 0) item.episodeNumber = (long)reader.GetValue(episodeNumberOrdinal);
                    if (lengthOrdinal >= 0) item.length = (long)reader.GetValue(lengthOrdinal);
                    if (yearOrdinal >= 0) item.year = (long)reader.GetValue(yearOrdinal);
                    if (trackNumberOrdinal >= 0) item.trackNumber = (long)reader.GetValue(trackNumberOrdinal);
                    if (discNumberOrdinal >= 0) item.discNumber = (long)reader.GetValue(discNumberOrdinal);
                    if (ratingOrdinal >= 0) item.rating = (long)reader.GetValue(ratingOrdinal);
                    if (playCountOrdinal >= 0) item.playCount = (long)reader.GetValue(playCountOrdinal);
                    if (skipCountOrdinal >= 0) item.skipCount = (long)reader.GetValue(skipCountOrdinal);
                    if (sizeOrdinal >= 0) item.size = (long)reader.GetValue(sizeOrdinal);
                    if (bitrateOrdinal >= 0) item.bitrate = (long)reader.GetValue(bitrateOrdinal);
                    if (sampleRateOrdinal >= 0) item.sampleRate = (long)reader.GetValue(sampleRateOrdinal);
                    if (volumeOrdinal >= 0) item.volume = (long)reader.GetValue(volumeOrdinal);
                    if (startTimeOrdinal >= 0) item.startTime = (long)reader.GetValue(startTimeOrdinal);
                    if (stopTimeOrdinal >= 0) item.stopTime = (long)reader.GetValue(stopTimeOrdinal);
                    // Nullable columns go through ReadNullable instead of a cast, so a NULL here
                    // becomes null rather than an exception.
                    if (lastPlayedOrdinal >= 0) item.lastPlayed = ReadNullable(reader, lastPlayedOrdinal);
                    if (dateAddedOrdinal >= 0) item.dateAdded = ReadNullable(reader, dateAddedOrdinal);
                    if (playPositionOrdinal >= 0) item.playPosition = (long)reader.GetValue(playPositionOrdinal);
                    if (dateModifiedOrdinal >= 0) item.dateModified = ReadNullable(reader, dateModifiedOrdinal);
                    if (sequenceOrdinal >= 0) item.sequence = (long)reader.GetValue(sequenceOrdinal);
                    if (releaseDateOrdinal >= 0) item.releaseDate = ReadNullable(reader, releaseDateOrdinal);
                    if (expiryDateOrdinal >= 0) item.expiryDate = ReadNullable(reader, expiryDateOrdinal);

                    // The indexer overwrites existing entries. If two rows share a persistent id,
                    // the later row replaces the earlier one instead of throwing as Add would.
                    items[item.persistentId] = item;
                }
            }

            return items;
        }

        /// <summary>
        /// Returns null for a database NULL. Otherwise the as-conversion yields the value only when
        /// it is boxed as a long, so a value of any other type, such as an Int32, also comes back
        /// as null instead of throwing.
        /// </summary>
        private static long? ReadNullable(DbDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? default(long?) : reader.GetValue(ordinal) as long?;
        }

        #endregion

        /// <summary>
        /// Backed by long so that Kind can cast the stored kind code straight to it; Unknown is
        /// what Kind returns for any code not listed here.
        /// </summary>
        public enum ItemType : long
        {
            Unknown = -1L,
            Audiobook = 2L,
            Podcast = 4L,
            Audio = 8L,
            ItunesU = 32L,
            ItunesU2 = 36L,
            VideoPodcast = 256L,
            TVShow = 512L,
            MusicVideo = 1032L,
            Video = 2048L,
            ItunesUVideo2 = 4352L,
            ItunesUVideo = 6144L,
        }
    }
}
