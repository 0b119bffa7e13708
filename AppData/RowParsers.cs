/*
 * Loads whole query results from a SQLite database into in-memory dictionaries of read-only row
 * objects, with one class per result shape. Each class's static LoadAll builds a command from a
 * string-table entry on the caller's connection and optional transaction. It looks up every
 * column's ordinal once, then reads the rows in order and copies each present column into a fresh
 * object's private fields. Rows are keyed by their id field. The objects expose those fields only
 * through getters, so LoadAll is the only code shown that sets them.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace App.Data
{
    /// <summary>
    /// Read-only row with an id, a label and two optional ids; only LoadAll fills an instance,
    /// because the fields have no setters.
    /// </summary>
    internal sealed class RecordSummary
    {
       long recordId;
       string label;
       /// <summary>
       /// Null here means the column held SQL NULL, held a value that was not a boxed 64-bit
       /// integer, or was not read at all.
       /// </summary>
       long? parentId = null;
       long? ownerId = null;
       
       
       /// <summary>
       /// Leaves every field at its default: the id at 0 and the label and optional ids at null.
       /// </summary>
       public RecordSummary(){}

    
       internal long RecordId
       {
          get
          {
             return this.recordId;
          }
       }
       
       internal long? ParentId
       {
          get
          {
             return this.parentId;
          }
       }
       
       internal long? OwnerId
       {
          get
          {
             return this.ownerId;
          }
       }
       
       internal string Label
       {
          get
          {
             return this.label;
          }
       }
        
       /// <summary>
       /// Runs the query for this shape and returns every row keyed by record id. An empty result
       /// gives an empty dictionary, not null. The caller keeps ownership of the connection and
       /// transaction; only the command and reader are disposed here.
       /// </summary>
       internal static System.Collections.Generic.Dictionary<long, RecordSummary> LoadAll(SqliteDatabase db, DbConnection connection, DbTransaction transaction = null) 
       {
          var ret = new System.Collections.Generic.Dictionary<long, RecordSummary>();
          // The reader is disposed with the command, also when a row throws.
          using (var cmd = db.CreateCommand(StringTable.Get(19725), connection, transaction))
          {
             using var reader = cmd.ExecuteReader();
             // The ordinals are looked up once, before the loop, so each row reads its columns by
             // index rather than by name.
             var ordinalRecordId = reader.GetOrdinal(StringTable.Get(17864));
             var ordinalParentId = reader.GetOrdinal(StringTable.Get(17873));
             var ordinalOwnerId = reader.GetOrdinal(StringTable.Get(17884));
             var ordinalLabel = reader.GetOrdinal(StringTable.Get(19166));
             while (reader.Read())
             {
                var newRow = new RecordSummary();
                // A negative ordinal leaves the field at its default. For the id that default is
                // 0, so every such row would land on key 0 and only the last one read would
                // remain.
                if(ordinalRecordId >= 0)
                {
                   // The direct unboxing cast needs a non-null boxed long. A SQL NULL or a boxed
                   // int throws InvalidCastException, which ends the whole load so no dictionary
                   // is returned.
                   newRow.recordId = (long)reader.GetValue(ordinalRecordId);
                }
                if(ordinalParentId >= 0)
                {
                   // The as long? conversion does not widen. A boxed int 7 yields null rather than
                   // 7, so only values that come back as long are kept.
                   newRow.parentId = reader.IsDBNull(ordinalParentId) ? (long?)null : reader.GetValue(ordinalParentId) as long?;
                }
                if(ordinalOwnerId >= 0)
                {
                   newRow.ownerId = reader.IsDBNull(ordinalOwnerId) ? (long?)null : reader.GetValue(ordinalOwnerId) as long?;
                }
                if(ordinalLabel >= 0)
                {
                   // A non-string value, such as a byte array, becomes null through the as
                   // conversion instead of throwing.
                   newRow.label = reader.IsDBNull(ordinalLabel) ? null : (reader.GetValue(ordinalLabel) as string);
                }
                // Indexer assignment rather than Add, so a duplicate id overwrites the earlier row
                // instead of throwing. The dictionary can therefore hold fewer entries than the
                // query returned rows.
                ret[newRow.recordId] = newRow;
             }
          }
          return ret;
       }
    }
    /// <summary>
    /// Fuller row shape with the same id and two optional ids as RecordSummary, plus six optional
    /// integer measures and three text fields, loaded the same way.
    /// </summary>
    internal sealed class RecordDetail2
    {
       long recordId;
       string title;
       string description;
       string notes;
       long? parentId = null;
       long? ownerId = null;
       long? measure1 = null;
       long? measure2 = null;
       long? measure3 = null;
       long? measure4 = null;
       long? measure5 = null;
       long? measure6 = null;
       
       
       public RecordDetail2(){}

    
       internal long RecordId
       {
          get
          {
             return this.recordId;
          }
       }
       
       internal long? ParentId
       {
          get
          {
             return this.parentId;
          }
       }
       
       internal long? OwnerId
       {
          get
          {
             return this.ownerId;
          }
       }
       
       internal long? Measure1
       {
          get
          {
             return this.measure1;
          }
       }
       
       internal long? Measure2
       {
          get
          {
             return this.measure2;
          }
       }
       
       internal long? Measure3
       {
          get
          {
             return this.measure3;
          }
       }
       
       internal long? Measure4
       {
          get
          {
             return this.measure4;
          }
       }
       
       internal long? Measure5
       {
          get
          {
             return this.measure5;
          }
       }
       
       internal long? Measure6
       {
          get
          {
             return this.measure6;
          }
       }
       
       internal string Title
       {
          get
          {
             return this.title;
          }
       }
       
       internal string Description
       {
          get
          {
             return this.description;
          }
       }
       
       internal string Notes
       {
          get
          {
             return this.notes;
          }
       }
        
       internal static System.Collections.Generic.Dictionary<long, RecordDetail2> LoadAll(SqliteDatabase db, DbConnection connection, DbTransaction transaction = null) 
       {
          var ret = new System.Collections.Generic.Dictionary<long, RecordDetail2>();
          // This uses its own query entry but the same string-table entries as RecordSummary for
          // the id, parent and owner column names, so changing one of those entries renames the
          // column for both shapes.
          using (var cmd = db.CreateCommand(StringTable.Get(19958), connection, transaction))
          {
             // The reader's using declaration ends with this block, so the reader is closed before
             // the command is disposed.
             using var reader = cmd.ExecuteReader();
             var ordinalRecordId = reader.GetOrdinal(StringTable.Get(17864));
             var ordinalParentId = reader.GetOrdinal(StringTable.Get(17873));
             var ordinalOwnerId = reader.GetOrdinal(StringTable.Get(17884));
             var ordinalMeasure1 = reader.GetOrdinal(StringTable.Get(20011));
             var ordinalMeasure2 = reader.GetOrdinal(StringTable.Get(20042));
             var ordinalMeasure3 = reader.GetOrdinal(StringTable.Get(18268));
             var ordinalMeasure4 = reader.GetOrdinal(StringTable.Get(18281));
             var ordinalMeasure5 = reader.GetOrdinal(StringTable.Get(20055));
             var ordinalMeasure6 = reader.GetOrdinal(StringTable.Get(19464));
             var ordinalTitle = reader.GetOrdinal(StringTable.Get(19541));
             var ordinalDescription = reader.GetOrdinal(StringTable.Get(18352));
             var ordinalNotes = reader.GetOrdinal(StringTable.Get(19560));
             // Each row gets a new object, so a skipped column never carries a value over from the
             // previous row.
             while (reader.Read())
             {
                var newRow = new RecordDetail2();
                if(ordinalRecordId >= 0)
                {
                   // As in RecordSummary, a NULL or non-long id throws here and aborts the load.
                   newRow.recordId = (long)reader.GetValue(ordinalRecordId);
                }
                if(ordinalParentId >= 0)
                {
                   newRow.parentId = reader.IsDBNull(ordinalParentId) ? (long?)null : reader.GetValue(ordinalParentId) as long?;
                }
                if(ordinalOwnerId >= 0)
                {
                   newRow.ownerId = reader.IsDBNull(ordinalOwnerId) ? (long?)null : reader.GetValue(ordinalOwnerId) as long?;
                }
                // The measures follow the same rule as the optional ids: null for SQL NULL and for
                // any value that is not a boxed long.
                if(ordinalMeasure1 >= 0)
                {
                   newRow.measure1 = reader.IsDBNull(ordinalMeasure1) ? (long?)null : reader.GetValue(ordinalMeasure1) as long?;
                }
                if(ordinalMeasure2 >= 0)
                {
                   newRow.measure2 = reader.IsDBNull(ordinalMeasure2) ? (long?)null : reader.GetValue(ordinalMeasure2) as long?;
                }
                if(ordinalMeasure3 >= 0)
                {
                   newRow.measure3 = reader.IsDBNull(ordinalMeasure3) ? (long?)null : reader.GetValue(ordinalMeasure3) as long?;
                }
                if(ordinalMeasure4 >= 0)
                {
                   newRow.measure4 = reader.IsDBNull(ordinalMeasure4) ? (long?)null : reader.GetValue(ordinalMeasure4) as long?;
                }
                if(ordinalMeasure5 >= 0)
                {
                   newRow.measure5 = reader.IsDBNull(ordinalMeasure5) ? (long?)null : reader.GetValue(ordinalMeasure5) as long?;
                }
                if(ordinalMeasure6 >= 0)
                {
                   newRow.measure6 = reader.IsDBNull(ordinalMeasure6) ? (long?)null : reader.GetValue(ordinalMeasure6) as long?;
                }
                // The three text fields become null for SQL NULL or for any non-string value.
                if(ordinalTitle >= 0)
                {
                   newRow.title = reader.IsDBNull(ordinalTitle) ? null : (reader.GetValue(ordinalTitle) as string);
                }
                if(ordinalDescription >= 0)
                {
                   newRow.description = reader.IsDBNull(ordinalDescription) ? null : (reader.GetValue(ordinalDescription) as string);
                }
                if(ordinalNotes >= 0)
                {
                   newRow.notes = reader.IsDBNull(ordinalNotes) ? null : (reader.GetValue(ordinalNotes) as string);
                }
                // A later row with the same record id replaces the earlier one.
                ret[newRow.recordId] = newRow;
             }
          }
          return ret;
       }
    }
    /// <summary>
    /// Row keyed by link id, with a text target and two optional integer values.
    /// </summary>
    internal sealed class RecordLink
    {
       long linkId;
       string target;
       long? score = null;
       long? rank = null;
       
       
       public RecordLink(){}

    
       internal long LinkId
       {
          get
          {
             return this.linkId;
          }
       }
       
       internal string Target
       {
          get
          {
             return this.target;
          }
       }
       
       internal long? Score
       {
          get
          {
             return this.score;
          }
       }
       
       internal long? Rank
       {
          get
          {
             return this.rank;
          }
       }
        
       internal static System.Collections.Generic.Dictionary<long, RecordLink> LoadAll(SqliteDatabase db, DbConnection connection, DbTransaction transaction = null) 
       {
          var ret = new System.Collections.Generic.Dictionary<long, RecordLink>();
          using (var cmd = db.CreateCommand(StringTable.Get(19866), connection, transaction))
          {
             using var reader = cmd.ExecuteReader();
             // The key column name comes from entry 17873, the same entry the other two loaders
             // use for their parent id column. Changing that entry changes the column read in all
             // three places.
             var ordinalLinkId = reader.GetOrdinal(StringTable.Get(17873));
             var ordinalTarget = reader.GetOrdinal(StringTable.Get(19919));
             var ordinalScore = reader.GetOrdinal(StringTable.Get(19932));
             var ordinalRank = reader.GetOrdinal(StringTable.Get(19947));
             while (reader.Read())
             {
                var newRow = new RecordLink();
                if(ordinalLinkId >= 0)
                {
                   // Unboxing cast, so the link id must be a non-null boxed long on every row.
                   newRow.linkId = (long)reader.GetValue(ordinalLinkId);
                }
                if(ordinalTarget >= 0)
                {
                   newRow.target = reader.IsDBNull(ordinalTarget) ? null : (reader.GetValue(ordinalTarget) as string);
                }
                if(ordinalScore >= 0)
                {
                   // A score or rank that is not stored as a long, such as a boxed int or a
                   // double, reads as null.
                   newRow.score = reader.IsDBNull(ordinalScore) ? (long?)null : reader.GetValue(ordinalScore) as long?;
                }
                if(ordinalRank >= 0)
                {
                   newRow.rank = reader.IsDBNull(ordinalRank) ? (long?)null : reader.GetValue(ordinalRank) as long?;
                }
                // Rows with the same link id collapse to the last one read.
                ret[newRow.linkId] = newRow;
             }
          }
          return ret;
       }
    }
    /// <summary>
    /// Row keyed by blob id that holds a name and raw bytes.
    /// </summary>
    internal sealed class RecordBlob
    {
       long blobId;
       string name;
       /// <summary>
       /// The Content getter hands out this same array reference, so a caller writing into it
       /// changes the stored row's bytes.
       /// </summary>
       byte[] content;
       
       
       public RecordBlob(){}

    
       internal long BlobId
       {
          get
          {
             return this.blobId;
          }
       }
       
       internal string Name
       {
          get
          {
             return this.name;
          }
       }
       
       internal byte[] Content
       {
          get
          {
             return this.content;
          }
       }
        
       /// <summary>
       /// Same pattern as the other loaders, with its own query and column-name entries.
       /// </summary>
       internal static System.Collections.Generic.Dictionary<long, RecordBlob> LoadAll(SqliteDatabase db, DbConnection connection, DbTransaction transaction = null) 
       {
          var ret = new System.Collections.Generic.Dictionary<long, RecordBlob>();
          using (var cmd = db.CreateCommand(StringTable.Get(19770), connection, transaction))
          {
             using var reader = cmd.ExecuteReader();
             var ordinalBlobId = reader.GetOrdinal(StringTable.Get(19819));
             var ordinalName = reader.GetOrdinal(StringTable.Get(19838));
             var ordinalContent = reader.GetOrdinal(StringTable.Get(19851));
             while (reader.Read())
             {
                var newRow = new RecordBlob();
                if(ordinalBlobId >= 0)
                {
                   // The blob id needs a non-null boxed long, or the load throws.
                   newRow.blobId = (long)reader.GetValue(ordinalBlobId);
                }
                if(ordinalName >= 0)
                {
                   newRow.name = reader.IsDBNull(ordinalName) ? null : (reader.GetValue(ordinalName) as string);
                }
                if(ordinalContent >= 0)
                {
                   // A value that is not a byte array, such as a string, becomes null through the
                   // as conversion, so that row reads as having no content instead of failing.
                   newRow.content = reader.IsDBNull(ordinalContent) ? null : (reader.GetValue(ordinalContent) as byte[]);
                }
                // A duplicate blob id keeps only the last row's name and content.
                ret[newRow.blobId] = newRow;
             }
          }
          return ret;
       }
    }
}
