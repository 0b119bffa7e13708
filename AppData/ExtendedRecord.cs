using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
namespace App.Data
{
    /// <summary>
    /// One row of the DataplanAM_AM_Playlist_Track table. Property names do not follow the column
    /// names. LoadAll alone decides which column feeds each field, so change the mapping there.
    /// Fields are set only while loading and are read-only afterwards.
    /// </summary>
    internal sealed class ExtendedRecord
    {
        #region Field Members
        private long id;
        private System.Nullable<long> parentId = null;
        private System.Nullable<long> ownerId = null;
        private System.Nullable<long> groupId = null;
        private System.Nullable<long> statusId = null;
        private System.Nullable<long> versionId = null;
        private System.Nullable<long> sourceId = null;
        private System.Nullable<long> targetId = null;
        private System.Nullable<long> createdBy = null;
        private System.Nullable<long> updatedBy = null;
        private System.Nullable<long> deletedBy = null;
        private System.Nullable<long> archivedBy = null;
        private System.Nullable<double> weight = null;
        private System.Nullable<double> height = null;
        private System.Nullable<double> price = null;
        private string name;
        private string code;
        private string category;
        private string remarks;
        private byte[] payload;
        private byte[] thumbnail;
        private byte[] signature;
        private byte[] content;
        private byte[] checksum;
        #endregion
        #region Properties
        internal long Id { get { return id; } }
        internal
#region Type Safe Property
System.Nullable<long> ParentId
#endregion
 { get { return parentId ; } }
        internal
#region Type Safe Property
System.Nullable<long> OwnerId
#endregion
 { get { return ownerId ; } }
        internal
#region Type Safe Property
System.Nullable<long> GroupId
#endregion
 { get { return groupId ; } }
        internal
#region Type Safe Property
System.Nullable<long> StatusId
#endregion
 { get { return statusId ; } }
        internal
#region Type Safe Property
System.Nullable<long> VersionId
#endregion
 { get { return versionId ; } }
        internal
#region Type Safe Property
System.Nullable<long> SourceId
#endregion
 { get { return sourceId ; } }
        internal
#region Type Safe Property
System.Nullable<long> TargetId
#endregion
 { get { return targetId ; } }
        internal
#region Type Safe Property
System.Nullable<long> CreatedBy
#endregion
 { get { return createdBy ; } }
        internal
#region Type Safe Property
System.Nullable<long> UpdatedBy
#endregion
 { get { return updatedBy ; } }
        internal
#region Type Safe Property
System.Nullable<long> DeletedBy
#endregion
 { get { return deletedBy ; } }
        internal
#region Type Safe Property
System.Nullable<long> ArchivedBy
#endregion
 { get { return archivedBy ; } }
        internal
#region Type Safe Property
System.Nullable<double> Weight
#endregion
 { get { return weight ; } }
        internal
#region Type Safe Property
System.Nullable<double> Height
#endregion
 { get { return height ; } }
        internal
#region Type Safe Property
System.Nullable<double> Price
#endregion
 { get { return price ; } }
        internal
string Name { get { return name; } }
        internal
string Code { get { return code; } }
        internal
string Category { get { return category; } }
        internal
string Remarks { get { return remarks; } }
        internal
byte[] Payload { get { return payload; } }
        internal
byte[] Thumbnail { get { return thumbnail; } }
        internal
byte[] Signature { get { return signature; } }
        internal
byte[] Content { get { return content; } }
        internal
byte[] Checksum { get { return checksum; } }
        #endregion
        #region Methods
        /// <summary>
        /// Reads every row into a dictionary keyed by Handle. An empty table gives an empty
        /// dictionary, never null. The optional transaction is passed to CreateCommand together
        /// with the connection.
        /// </summary>
        internal static Dictionary<long, ExtendedRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null ) {
            Dictionary<long, ExtendedRecord> objects = new Dictionary<long, ExtendedRecord>();
            using (IDbCommand com = database.CreateCommand("SELECT * FROM [DataplanAM_AM_Playlist_Track]", connection, transaction))
            {
                IDataReader r = com.ExecuteReader();
                // Ordinals are resolved once, before the loop, so each row reads by index. When an
                // ordinal is negative, the matching field is set to null, and id keeps its default
                // of 0.
                int idOrdinal = r.GetOrdinal("Handle");
                int parentIdOrdinal = r.GetOrdinal("Artwork_PID");
                int ownerIdOrdinal = r.GetOrdinal("Asset_Flavor_ID");
                int groupIdOrdinal = r.GetOrdinal("Management_Flags");
                int statusIdOrdinal = r.GetOrdinal("Location_Kind_ID");
                int versionIdOrdinal = r.GetOrdinal("Location_Type");
                int sourceIdOrdinal = r.GetOrdinal("PID");
                int targetIdOrdinal = r.GetOrdinal("Playlist_Persistent_ID");
                int createdByOrdinal = r.GetOrdinal("Host_Playlist_Persistent_ID");
                int updatedByOrdinal = r.GetOrdinal("Child_Persistent_ID");
                int deletedByOrdinal = r.GetOrdinal("Track_ID");
                int archivedByOrdinal = r.GetOrdinal("Track_ID2");
                int weightOrdinal = r.GetOrdinal("Host_Track_ID");
                int heightOrdinal = r.GetOrdinal("Host_Track_ID2");
                int priceOrdinal = r.GetOrdinal("Persistent_ID");
                int nameOrdinal = r.GetOrdinal("Title");
                int codeOrdinal = r.GetOrdinal("Title_Sort_Order");
                int categoryOrdinal = r.GetOrdinal("xAll_Titles_Sort_Order");
                int remarksOrdinal = r.GetOrdinal("Album_Title");
                int payloadOrdinal = r.GetOrdinal("Artwork_Cache_ID");
                int thumbnailOrdinal = r.GetOrdinal("Preferred_Artwork_Token");
                int signatureOrdinal = r.GetOrdinal("Preferred_Artwork_Source_Type");
                int contentOrdinal = r.GetOrdinal("Has_Artwork");
                int checksumOrdinal = r.GetOrdinal("Chapter_Data");
                while (r.Read())
                {
                    ExtendedRecord record = new ExtendedRecord();
                    // This is an unboxing cast. Handle must be non-NULL and boxed as a 64-bit
                    // integer, or this throws InvalidCastException and the whole load fails.
                    if (idOrdinal >= 0) record.id = (long)r.GetValue(idOrdinal);
                    // The `as` operator turns DBNull into null without throwing. It also gives
                    // null when the value is boxed as any type other than long, for example an
                    // Int32. Every nullable long below follows the same rule.
                    if (parentIdOrdinal >= 0) { record.parentId = r.GetValue(parentIdOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.parentId = noLong; }
                    if (ownerIdOrdinal >= 0) { record.ownerId = r.GetValue(ownerIdOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.ownerId = noLong; }
                    if (groupIdOrdinal >= 0) { record.groupId = r.GetValue(groupIdOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.groupId = noLong; }
                    if (statusIdOrdinal >= 0) { record.statusId = r.GetValue(statusIdOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.statusId = noLong; }
                    if (versionIdOrdinal >= 0) { record.versionId = r.GetValue(versionIdOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.versionId = noLong; }
                    if (sourceIdOrdinal >= 0) { record.sourceId = r.GetValue(sourceIdOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.sourceId = noLong; }
                    if (targetIdOrdinal >= 0) { record.targetId = r.GetValue(targetIdOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.targetId = noLong; }
                    if (createdByOrdinal >= 0) { record.createdBy = r.GetValue(createdByOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.createdBy = noLong; }
                    if (updatedByOrdinal >= 0) { record.updatedBy = r.GetValue(updatedByOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.updatedBy = noLong; }
                    if (deletedByOrdinal >= 0) { record.deletedBy = r.GetValue(deletedByOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.deletedBy = noLong; }
                    if (archivedByOrdinal >= 0) { record.archivedBy = r.GetValue(archivedByOrdinal) as System.Nullable<long>; }
                    else { System.Nullable<long> noLong = null; record.archivedBy = noLong; }
                    // NULL is tested first because GetDouble cannot return null. A non-NULL value
                    // goes through the provider's GetDouble conversion.
                    if (weightOrdinal >= 0) { record.weight = r.IsDBNull(weightOrdinal) ? (System.Nullable<double>)null : r.GetDouble(weightOrdinal); }
                    else { System.Nullable<double> noDouble = null; record.weight = noDouble; }
                    if (heightOrdinal >= 0) { record.height = r.IsDBNull(heightOrdinal) ? (System.Nullable<double>)null : r.GetDouble(heightOrdinal); }
                    else { System.Nullable<double> noDouble = null; record.height = noDouble; }
                    // Unlike Weight and Height, Price uses `as`. It is non-null only when the
                    // value is boxed as double, so an integer-stored value reads as null.
                    if (priceOrdinal >= 0) { record.price = r.GetValue(priceOrdinal) as System.Nullable<double>; }
                    else { System.Nullable<double> noDouble = null; record.price = noDouble; }
                    // NULL and any non-text value read as null, never as an empty string. The same
                    // applies to the other string fields.
                    if (nameOrdinal >= 0) { record.name = r.GetValue(nameOrdinal) as string; }
                    else { record.name = null; }
                    if (codeOrdinal >= 0) { record.code = r.GetValue(codeOrdinal) as string; }
                    else { record.code = null; }
                    if (categoryOrdinal >= 0) { record.category = r.GetValue(categoryOrdinal) as string; }
                    else { record.category = null; }
                    if (remarksOrdinal >= 0) { record.remarks = r.GetValue(remarksOrdinal) as string; }
                    else { record.remarks = null; }
                    // The blob fields follow the same rule. Only values boxed as byte[] are kept,
                    // and NULL or a value of another type reads as null.
                    if (payloadOrdinal >= 0) { record.payload = r.GetValue(payloadOrdinal) as byte[]; }
                    else { record.payload = null; }
                    if (thumbnailOrdinal >= 0) { record.thumbnail = r.GetValue(thumbnailOrdinal) as byte[]; }
                    else { record.thumbnail = null; }
                    if (signatureOrdinal >= 0) { record.signature = r.GetValue(signatureOrdinal) as byte[]; }
                    else { record.signature = null; }
                    if (contentOrdinal >= 0) { record.content = r.GetValue(contentOrdinal) as byte[]; }
                    else { record.content = null; }
                    if (checksumOrdinal >= 0) { record.checksum = r.GetValue(checksumOrdinal) as byte[]; }
                    else { record.checksum = null; }
                    // This uses the indexer, not Add. A repeated Handle overwrites the earlier
                    // entry instead of throwing, so the last row read wins.
                    objects[record.id] = record;
                }
            }
            return objects;
        }
        #endregion
    }
}
