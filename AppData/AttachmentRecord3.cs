/*
 * Reads every row of one fixed query into attachment records keyed by id. LoadById looks up each
 * column's ordinal once, then walks the rows. For each row it copies five nullable link ids and
 * two byte arrays into a new instance and stores that instance in a dictionary. Fields are
 * assigned only inside LoadById and are exposed through getters alone.
 */
using System.Data;

namespace App.Data { using System; 
    /// <summary>
    /// Holds one row; with no setters, no field is reassigned after LoadById returns.
    /// </summary>
    internal sealed class AttachmentRecord3 { 
        private long id;
        private System.Nullable<long> parentId =   default(System.Nullable<long>);
        private System.Nullable<long> previousId =   default(System.Nullable<long>);
        private System.Nullable<long> nextId =   default(System.Nullable<long>);
        private System.Nullable<long> sourceId =   default(System.Nullable<long>);
        private System.Nullable<long> targetId =   default(System.Nullable<long>);
        private byte[] content;
        private byte[] preview;

        internal long Id {
            get { return id; }
        }

        internal System.Nullable<long> ParentId {
            get { return parentId; }
        }

        internal System.Nullable<long> PreviousId {
            get { return previousId; }
        }

        internal System.Nullable<long> NextId {
            get { return nextId; }
        }

        internal System.Nullable<long> SourceId {
            get { return sourceId; }
        }

        internal System.Nullable<long> TargetId {
            get { return targetId; }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so writing into it changes what every later
        /// reader of this record sees.
        /// </summary>
        internal byte[] Content {
            get { return content; }
        }

        internal byte[] Preview {
            get { return preview; }
        }
    
        /// <summary>
        /// The caller owns the connection and the optional transaction: this method neither opens,
        /// commits nor disposes them, and it passes the transaction to CreateCommand even when it
        /// is null.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, AttachmentRecord3> LoadById(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, AttachmentRecord3> ret = new System.Collections.Generic.Dictionary<long, AttachmentRecord3>();

            using (System.Data.Common.DbCommand cmd = database.CreateCommand(StringTable.Get(18723), connection, transaction)) {
                System.Data.Common.DbDataReader reader = cmd.ExecuteReader();
                // Ordinals are resolved once before the loop, so each row is read by index rather
                // than by name.
                int id = reader.GetOrdinal(StringTable.Get(17864));
                int parentId = reader.GetOrdinal(StringTable.Get(17873));
                int previousId = reader.GetOrdinal(StringTable.Get(17884));
                int nextId = reader.GetOrdinal(StringTable.Get(18537));
                int sourceId = reader.GetOrdinal(StringTable.Get(18268));
                int targetId = reader.GetOrdinal(StringTable.Get(20534));
                int content = reader.GetOrdinal(StringTable.Get(18762));
                int preview = reader.GetOrdinal(StringTable.Get(18783));

                while (reader.Read()) {
                    AttachmentRecord3 item = new AttachmentRecord3();
                    // The direct unbox needs a boxed long; a DBNull or differently typed id throws
                    // InvalidCastException instead of producing 0.
                    if (id >= 0)
                        item.id = (long)reader.GetValue(id);
                    if (parentId >= 0)
                        item.parentId = reader.IsDBNull(parentId) ? null : reader.GetValue(parentId) as System.Nullable<long>;
                    if (previousId >= 0)
                        item.previousId = reader.IsDBNull(previousId) ? null : reader.GetValue(previousId) as System.Nullable<long>;
                    if (nextId >= 0)
                        item.nextId = reader.IsDBNull(nextId) ? null : reader.GetValue(nextId) as System.Nullable<long>;
                    if (sourceId >= 0)
                        item.sourceId = reader.IsDBNull(sourceId) ? null : reader.GetValue(sourceId) as System.Nullable<long>;
                    if (targetId >= 0)
                        item.targetId = reader.IsDBNull(targetId) ? null : reader.GetValue(targetId) as System.Nullable<long>;
                    if (content >= 0)
                        item.content = reader.IsDBNull(content) ? null : reader.GetValue(content) as byte[];
                    if (preview >= 0)
                        item.preview = reader.IsDBNull(preview) ? null : reader.GetValue(preview) as byte[];

                    // Indexer assignment lets a later row with the same id replace an earlier one;
                    // with a negative id ordinal, every item keeps id 0 and only the last row
                    // remains.
                    ret[item.id] = item;
                }
            }
            return ret;
        }
    }

}
