/*
 * Loads link rows from one fixed query into LinkRecord instances keyed by id. Each record carries
 * parent, previous, next and owner references as nullable longs. LoadById resolves the five
 * ordinals, creates one record per row and returns the filled dictionary.
 */
using System.Data;

namespace App.Data { using System; 
    /// <summary>
    /// Fields are private, with getters only, and are assigned solely inside LoadById.
    /// </summary>
    internal sealed class LinkRecord { 
        private long id;
        private System.Nullable<long> parentId =   default(System.Nullable<long>);
        private System.Nullable<long> previousId =   default(System.Nullable<long>);
        private System.Nullable<long> nextId =   default(System.Nullable<long>);
        private System.Nullable<long> ownerId =   default(System.Nullable<long>);
        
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

        internal System.Nullable<long> OwnerId {
            get { return ownerId; }
        }
    
        /// <summary>
        /// The caller keeps ownership of the connection and the optional transaction; an empty
        /// result gives an empty dictionary, not null.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, LinkRecord> LoadById(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, LinkRecord> ret = new System.Collections.Generic.Dictionary<long, LinkRecord>();

            // The reader's using declaration disposes it at the end of this block, before the
            // command itself is disposed.
            using (System.Data.Common.DbCommand cmd = database.CreateCommand(StringTable.Get(18637), connection, transaction)) {
                using System.Data.Common.DbDataReader reader = cmd.ExecuteReader();
                int id = reader.GetOrdinal(StringTable.Get(17864));
                int parentId = reader.GetOrdinal(StringTable.Get(17873));
                int previousId = reader.GetOrdinal(StringTable.Get(17884));
                int nextId = reader.GetOrdinal(StringTable.Get(18537));
                int ownerId = reader.GetOrdinal(StringTable.Get(18686));

                while (reader.Read()) {
                    LinkRecord item = new LinkRecord();
                    // A DBNull id fails the unbox with InvalidCastException; a negative ordinal
                    // leaves id at 0 for every row.
                    if (id >= 0)
                        item.id = (long)reader.GetValue(id);
                    if (parentId >= 0)
                        item.parentId = reader.IsDBNull(parentId) ? null : reader.GetValue(parentId) as System.Nullable<long>;
                    if (previousId >= 0)
                        item.previousId = reader.IsDBNull(previousId) ? null : reader.GetValue(previousId) as System.Nullable<long>;
                    if (nextId >= 0)
                        item.nextId = reader.IsDBNull(nextId) ? null : reader.GetValue(nextId) as System.Nullable<long>;
                    if (ownerId >= 0)
                        item.ownerId = reader.IsDBNull(ownerId) ? null : reader.GetValue(ownerId) as System.Nullable<long>;

                    // Later rows overwrite earlier ones with the same id: with ids 4, 9, 4 the
                    // dictionary ends with two entries, and the second id-4 row wins.
                    ret[item.id] = item;
                }
            }
            return ret;
        }
    }

}
