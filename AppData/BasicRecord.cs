/*
 * Reads every row of the DataplanAM_AM_Playlist_Track_Large_Override table into read-only objects
 * keyed by the Handle column. LoadAll builds the command through the given SqliteDatabase,
 * resolves each column's ordinal once, then fills one object per row; the properties only expose
 * what it stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
namespace App.Data
{
    /// <summary>
    /// Fields are written only by LoadAll, which can reach them because it is a member of this
    /// class.
    /// </summary>
    internal sealed class BasicRecord
    {
        #region Field Members
        private long id;
        private System.Nullable<long> artworkPid = null;
        private System.Nullable<long> assetFlavorId = null;
        private string persistentId;
        #endregion
        #region Properties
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
string PersistentId { get { return persistentId; } }
        #endregion
        #region Methods
        internal static Dictionary<long, BasicRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null ) {
            Dictionary<long, BasicRecord> objects = new Dictionary<long, BasicRecord>();
            using (IDbCommand com = database.CreateCommand("SELECT * FROM [DataplanAM_AM_Playlist_Track_Large_Override]", connection, transaction))
            {
                using IDataReader r = com.ExecuteReader();
                int idOrdinal = r.GetOrdinal("Handle");
                int artworkPidOrdinal = r.GetOrdinal("Artwork_PID");
                int assetFlavorIdOrdinal = r.GetOrdinal("Asset_Flavor_ID");
                int persistentIdOrdinal = r.GetOrdinal("Persistent_ID");
                while (r.Read())
                {
                    BasicRecord record = new BasicRecord();
                    // Unboxing cast: Handle must arrive as a boxed long, or the cast throws; an
                    // int or DBNull value is not converted.
                    if (idOrdinal >= 0) record.id = (long)r.GetValue(idOrdinal);
                    // `as` turns DBNull, or any value not boxed as long such as a boxed int, into
                    // null instead of throwing.
                    if (artworkPidOrdinal >= 0) { record.artworkPid = r.GetValue(artworkPidOrdinal) as System.Nullable<long>; }
                    else { record.artworkPid = null; }
                    if (assetFlavorIdOrdinal >= 0) { record.assetFlavorId = r.GetValue(assetFlavorIdOrdinal) as System.Nullable<long>; }
                    else { record.assetFlavorId = null; }
                    if (persistentIdOrdinal >= 0) { record.persistentId = r.GetValue(persistentIdOrdinal) as string; }
                    else { record.persistentId = null; }
                    // A repeated Handle overwrites the earlier row, so the last row read wins.
                    objects[record.id] = record;
                }
            }
            return objects;
        }
        #endregion
    }
}
