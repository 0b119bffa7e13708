/*
 * Loads every row of the DataplanAM_AM_Playlist_Track table into a dictionary of read-only records
 * keyed by the Handle column. LoadAll creates the command through the supplied SqliteDatabase with
 * the given connection and optional transaction. It looks up all 24 column ordinals once before
 * reading, then builds one record per row by copying each column into its private field. Integer,
 * string and blob columns are read with GetValue and an `as` test, while the two Host_Track
 * columns use IsDBNull and GetDouble. Callers see the results only through getter properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
namespace App.Data
{
    /// <summary>
    /// One row of the DataplanAM_AM_Playlist_Track table. LoadAll alone decides which column feeds
    /// each field, so change the mapping there. Fields are set only while loading and are
    /// read-only afterwards.
    /// </summary>
    internal sealed class ExtendedRecord
    {
        #region Field Members
        /// <summary>
        /// Value of the Handle column and the dictionary key in LoadAll; unlike the other fields it
        /// is not nullable and stays 0 if its column is skipped.
        /// </summary>
        private long id;
        /// <summary>
        /// Nullable long fields stay null when the column is skipped, holds NULL, or holds a value
        /// not boxed as long.
        /// </summary>
        private System.Nullable<long> artworkPid = null;
        private System.Nullable<long> assetFlavorId = null;
        private System.Nullable<long> managementFlags = null;
        private System.Nullable<long> locationKindId = null;
        private System.Nullable<long> locationType = null;
        private System.Nullable<long> pid = null;
        private System.Nullable<long> playlistPersistentId = null;
        private System.Nullable<long> hostPlaylistPersistentId = null;
        private System.Nullable<long> childPersistentId = null;
        private System.Nullable<long> trackId = null;
        private System.Nullable<long> trackId2 = null;
        /// <summary>
        /// These three are doubles although their neighbours are longs; HostTrackId and
        /// HostTrackId2 are filled through GetDouble, PersistentId through an `as` test in LoadAll.
        /// </summary>
        private System.Nullable<double> hostTrackId = null;
        private System.Nullable<double> hostTrackId2 = null;
        private System.Nullable<double> persistentId = null;
        /// <summary>
        /// String fields are null for a skipped column, a NULL cell, or any value that is not a
        /// string.
        /// </summary>
        private string title;
        private string titleSortOrder;
        private string allTitlesSortOrder;
        private string albumTitle;
        /// <summary>
        /// Byte-array fields hold the blob object returned by GetValue and are null unless that
        /// value is a byte[]; HasArtwork is stored this way too, not as a boolean.
        /// </summary>
        private byte[] artworkCacheId;
        private byte[] preferredArtworkToken;
        private byte[] preferredArtworkSourceType;
        private byte[] hasArtwork;
        private byte[] chapterData;
        #endregion
        #region Properties
        /// <summary>
        /// Read-only view of the Handle value; there is no setter, so it reflects only what LoadAll
        /// stored.
        /// </summary>
        internal long Id { get { return id; } }
        internal
#region Type Safe Property
System.Nullable<long> ArtworkPid
#endregion
 { get { return artworkPid ; } }
        internal
#region Type Safe Property
System.Nullable<long> AssetFlavorId
#endregion
 { get { return assetFlavorId ; } }
        internal
#region Type Safe Property
System.Nullable<long> ManagementFlags
#endregion
 { get { return managementFlags ; } }
        internal
#region Type Safe Property
System.Nullable<long> LocationKindId
#endregion
 { get { return locationKindId ; } }
        internal
#region Type Safe Property
System.Nullable<long> LocationType
#endregion
 { get { return locationType ; } }
        internal
#region Type Safe Property
System.Nullable<long> Pid
#endregion
 { get { return pid ; } }
        internal
#region Type Safe Property
System.Nullable<long> PlaylistPersistentId
#endregion
 { get { return playlistPersistentId ; } }
        internal
#region Type Safe Property
System.Nullable<long> HostPlaylistPersistentId
#endregion
 { get { return hostPlaylistPersistentId ; } }
        internal
#region Type Safe Property
System.Nullable<long> ChildPersistentId
#endregion
 { get { return childPersistentId ; } }
        internal
#region Type Safe Property
System.Nullable<long> TrackId
#endregion
 { get { return trackId ; } }
        internal
#region Type Safe Property
System.Nullable<long> TrackId2
#endregion
 { get { return trackId2 ; } }
        internal
#region Type Safe Property
System.Nullable<double> HostTrackId
#endregion
 { get { return hostTrackId ; } }
        internal
#region Type Safe Property
System.Nullable<double> HostTrackId2
#endregion
 { get { return hostTrackId2 ; } }
        internal
#region Type Safe Property
System.Nullable<double> PersistentId
#endregion
 { get { return persistentId ; } }
        internal
string Title { get { return title; } }
        internal
string TitleSortOrder { get { return titleSortOrder; } }
        internal
string AllTitlesSortOrder { get { return allTitlesSortOrder; } }
        internal
string AlbumTitle { get { return albumTitle; } }
        /// <summary>
        /// Returns the array stored by LoadAll itself, so changes a caller makes to its elements
        /// are seen by every later reader of this record.
        /// </summary>
        internal
byte[] ArtworkCacheId { get { return artworkCacheId; } }
        internal
byte[] PreferredArtworkToken { get { return preferredArtworkToken; } }
        internal
byte[] PreferredArtworkSourceType { get { return preferredArtworkSourceType; } }
        internal
byte[] HasArtwork { get { return hasArtwork; } }
        internal
byte[] ChapterData { get { return chapterData; } }
        #endregion
        #region Methods
        /// <summary>
        /// Runs SELECT * on the table and returns records keyed by Handle; an empty table gives an
        /// empty dictionary. The connection and transaction are handed to CreateCommand unchanged,
        /// with the transaction null by default.
        /// </summary>
        internal static Dictionary<long, ExtendedRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null ) {
            Dictionary<long, ExtendedRecord> objects = new Dictionary<long, ExtendedRecord>();
            using (IDbCommand com = database.CreateCommand("SELECT * FROM [DataplanAM_AM_Playlist_Track]", connection, transaction))
            {
                IDataReader r = com.ExecuteReader();
                // Ordinals are resolved once, before the first Read, so the loop indexes columns
                // by position instead of by name on every row. Each field's assignment below is
                // skipped only when its ordinal is negative.
                int idOrdinal = r.GetOrdinal("Handle");
                int artworkPidOrdinal = r.GetOrdinal("Artwork_PID");
                int assetFlavorIdOrdinal = r.GetOrdinal("Asset_Flavor_ID");
                int managementFlagsOrdinal = r.GetOrdinal("Management_Flags");
                int locationKindIdOrdinal = r.GetOrdinal("Location_Kind_ID");
                int locationTypeOrdinal = r.GetOrdinal("Location_Type");
                int pidOrdinal = r.GetOrdinal("PID");
                int playlistPersistentIdOrdinal = r.GetOrdinal("Playlist_Persistent_ID");
                int hostPlaylistPersistentIdOrdinal = r.GetOrdinal("Host_Playlist_Persistent_ID");
                int childPersistentIdOrdinal = r.GetOrdinal("Child_Persistent_ID");
                int trackIdOrdinal = r.GetOrdinal("Track_ID");
                int trackId2Ordinal = r.GetOrdinal("Track_ID2");
                int hostTrackIdOrdinal = r.GetOrdinal("Host_Track_ID");
                int hostTrackId2Ordinal = r.GetOrdinal("Host_Track_ID2");
                int persistentIdOrdinal = r.GetOrdinal("Persistent_ID");
                int titleOrdinal = r.GetOrdinal("Title");
                int titleSortOrderOrdinal = r.GetOrdinal("Title_Sort_Order");
                int allTitlesSortOrderOrdinal = r.GetOrdinal("xAll_Titles_Sort_Order");
                int albumTitleOrdinal = r.GetOrdinal("Album_Title");
                int artworkCacheIdOrdinal = r.GetOrdinal("Artwork_Cache_ID");
                int preferredArtworkTokenOrdinal = r.GetOrdinal("Preferred_Artwork_Token");
                int preferredArtworkSourceTypeOrdinal = r.GetOrdinal("Preferred_Artwork_Source_Type");
                int hasArtworkOrdinal = r.GetOrdinal("Has_Artwork");
                int chapterDataOrdinal = r.GetOrdinal("Chapter_Data");
                // Each iteration builds a fresh record; nothing is shared between rows.
                while (r.Read())
                {
                    ExtendedRecord record = new ExtendedRecord();
                    // Unboxing cast: the Handle value must be a boxed long, or this throws
                    // InvalidCastException (a NULL arrives as DBNull and also throws), so the
                    // whole load fails and no dictionary is returned.
                    if (idOrdinal >= 0) record.id = (long)r.GetValue(idOrdinal);
                    // `as` never throws here: a boxed long 42 yields 42, DBNull yields null, and a
                    // boxed int 42 also yields null because a boxed int is not a boxed long.
                    if (artworkPidOrdinal >= 0) { record.artworkPid = r.GetValue(artworkPidOrdinal) as System.Nullable<long>; }
                    else { record.artworkPid = null; }
                    if (assetFlavorIdOrdinal >= 0) { record.assetFlavorId = r.GetValue(assetFlavorIdOrdinal) as System.Nullable<long>; }
                    else { record.assetFlavorId = null; }
                    if (managementFlagsOrdinal >= 0) { record.managementFlags = r.GetValue(managementFlagsOrdinal) as System.Nullable<long>; }
                    else { record.managementFlags = null; }
                    if (locationKindIdOrdinal >= 0) { record.locationKindId = r.GetValue(locationKindIdOrdinal) as System.Nullable<long>; }
                    else { record.locationKindId = null; }
                    if (locationTypeOrdinal >= 0) { record.locationType = r.GetValue(locationTypeOrdinal) as System.Nullable<long>; }
                    else { record.locationType = null; }
                    if (pidOrdinal >= 0) { record.pid = r.GetValue(pidOrdinal) as System.Nullable<long>; }
                    else { record.pid = null; }
                    if (playlistPersistentIdOrdinal >= 0) { record.playlistPersistentId = r.GetValue(playlistPersistentIdOrdinal) as System.Nullable<long>; }
                    else { record.playlistPersistentId = null; }
                    if (hostPlaylistPersistentIdOrdinal >= 0) { record.hostPlaylistPersistentId = r.GetValue(hostPlaylistPersistentIdOrdinal) as System.Nullable<long>; }
                    else { record.hostPlaylistPersistentId = null; }
                    if (childPersistentIdOrdinal >= 0) { record.childPersistentId = r.GetValue(childPersistentIdOrdinal) as System.Nullable<long>; }
                    else { record.childPersistentId = null; }
                    if (trackIdOrdinal >= 0) { record.trackId = r.GetValue(trackIdOrdinal) as System.Nullable<long>; }
                    else { record.trackId = null; }
                    if (trackId2Ordinal >= 0) { record.trackId2 = r.GetValue(trackId2Ordinal) as System.Nullable<long>; }
                    else { record.trackId2 = null; }
                    // IsDBNull is tested first so a NULL cell becomes null rather than being
                    // passed to GetDouble; any non-NULL value goes through GetDouble, so its
                    // conversion is left to the reader rather than to an `as` test.
                    if (hostTrackIdOrdinal >= 0) { record.hostTrackId = r.IsDBNull(hostTrackIdOrdinal) ? (System.Nullable<double>)null : r.GetDouble(hostTrackIdOrdinal); }
                    else { record.hostTrackId = null; }
                    if (hostTrackId2Ordinal >= 0) { record.hostTrackId2 = r.IsDBNull(hostTrackId2Ordinal) ? (System.Nullable<double>)null : r.GetDouble(hostTrackId2Ordinal); }
                    else { record.hostTrackId2 = null; }
                    // Unlike HostTrackId and HostTrackId2, PersistentId uses `as`. It is non-null only when the
                    // value is boxed as double, so an integer-stored value reads as null.
                    if (persistentIdOrdinal >= 0) { record.persistentId = r.GetValue(persistentIdOrdinal) as System.Nullable<double>; }
                    else { record.persistentId = null; }
                    // Text columns use `as string`, so DBNull becomes null instead of throwing.
                    if (titleOrdinal >= 0) { record.title = r.GetValue(titleOrdinal) as string; }
                    else { record.title = null; }
                    if (titleSortOrderOrdinal >= 0) { record.titleSortOrder = r.GetValue(titleSortOrderOrdinal) as string; }
                    else { record.titleSortOrder = null; }
                    if (allTitlesSortOrderOrdinal >= 0) { record.allTitlesSortOrder = r.GetValue(allTitlesSortOrderOrdinal) as string; }
                    else { record.allTitlesSortOrder = null; }
                    if (albumTitleOrdinal >= 0) { record.albumTitle = r.GetValue(albumTitleOrdinal) as string; }
                    else { record.albumTitle = null; }
                    // Blob columns use `as byte[]`; a NULL cell, or a value the reader returns as
                    // anything other than byte[], leaves the field null.
                    if (artworkCacheIdOrdinal >= 0) { record.artworkCacheId = r.GetValue(artworkCacheIdOrdinal) as byte[]; }
                    else { record.artworkCacheId = null; }
                    if (preferredArtworkTokenOrdinal >= 0) { record.preferredArtworkToken = r.GetValue(preferredArtworkTokenOrdinal) as byte[]; }
                    else { record.preferredArtworkToken = null; }
                    if (preferredArtworkSourceTypeOrdinal >= 0) { record.preferredArtworkSourceType = r.GetValue(preferredArtworkSourceTypeOrdinal) as byte[]; }
                    else { record.preferredArtworkSourceType = null; }
                    if (hasArtworkOrdinal >= 0) { record.hasArtwork = r.GetValue(hasArtworkOrdinal) as byte[]; }
                    else { record.hasArtwork = null; }
                    if (chapterDataOrdinal >= 0) { record.chapterData = r.GetValue(chapterDataOrdinal) as byte[]; }
                    else { record.chapterData = null; }
                    // Keyed by id, so a later row with the same Handle replaces the earlier one in
                    // the result.
                    objects[record.id] = record;
                }
            }
            // Returns a new dictionary on every call; records are not cached, so each call reads
            // the table again.
            return objects;
        }
        #endregion
    }
}
