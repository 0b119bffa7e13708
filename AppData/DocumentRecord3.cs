/*
 * Loads the rows of one fixed query into DocumentRecord3 instances keyed by id, in the same loader
 * shape as the attachment and link records but with sixteen columns. All sixteen ordinals are
 * looked up before any row is read. For each row a new record is built, filled with twelve
 * nullable long references, one string and two byte arrays, and stored under its id. Callers
 * receive finished, getter-only objects.
 */
using System.Data;

namespace App.Data { using System; 
    /// <summary>
    /// Read-only document row: tree links (parent, previous, first and last child, sibling), media
    /// kind and six person references, a title and two binary payloads. All fields except id are
    /// nullable references, and LoadById is the only writer.
    /// </summary>
    internal sealed class DocumentRecord3 { 
        /// <summary>
        /// Plain long, not nullable, because it is the dictionary key; it stays 0 for a record
        /// whose id ordinal is negative.
        /// </summary>
        private long id;
        private System.Nullable<long> parentId =   default(System.Nullable<long>);
        private System.Nullable<long> previousId =   default(System.Nullable<long>);
        private string title;
        private System.Nullable<long> firstChildId =   default(System.Nullable<long>);
        private System.Nullable<long> lastChildId =   default(System.Nullable<long>);
        private System.Nullable<long> siblingId =   default(System.Nullable<long>);
        /// <summary>
        /// Read as a nullable long like the reference ids; no mapping to a named kind happens here.
        /// </summary>
        private System.Nullable<long> mediaKind =   default(System.Nullable<long>);
        private System.Nullable<long> ownerId =   default(System.Nullable<long>);
        private System.Nullable<long> reviewerId =   default(System.Nullable<long>);
        private System.Nullable<long> approverId =   default(System.Nullable<long>);
        private System.Nullable<long> creatorId =   default(System.Nullable<long>);
        private System.Nullable<long> editorId =   default(System.Nullable<long>);
        private System.Nullable<long> modifierId =   default(System.Nullable<long>);
        /// <summary>
        /// Both payloads are the array instances produced by the as cast on the reader value, and
        /// the Body and Signature getters hand out those same instances.
        /// </summary>
        private byte[] body;
        private byte[] signature;

        internal long Id {
            get { return id; }
        }

        internal System.Nullable<long> ParentId {
            get { return parentId; }
        }

        internal System.Nullable<long> PreviousId {
            get { return previousId; }
        }

        internal System.Nullable<long> FirstChildId {
            get { return firstChildId; }
        }

        internal System.Nullable<long> LastChildId {
            get { return lastChildId; }
        }

        internal System.Nullable<long> SiblingId {
            get { return siblingId; }
        }

        internal System.Nullable<long> MediaKind {
            get { return mediaKind; }
        }

        internal System.Nullable<long> OwnerId {
            get { return ownerId; }
        }

        internal System.Nullable<long> ReviewerId {
            get { return reviewerId; }
        }

        internal System.Nullable<long> ApproverId {
            get { return approverId; }
        }

        internal System.Nullable<long> CreatorId {
            get { return creatorId; }
        }

        internal System.Nullable<long> EditorId {
            get { return editorId; }
        }

        internal System.Nullable<long> ModifierId {
            get { return modifierId; }
        }

        /// <summary>
        /// Null when the column is DBNull or when the stored value is not a string, since LoadById
        /// reads it with an as cast.
        /// </summary>
        internal string Title {
            get { return title; }
        }

        internal byte[] Body {
            get { return body; }
        }

        internal byte[] Signature {
            get { return signature; }
        }
    
        /// <summary>
        /// Runs one command per call and returns a new dictionary each time; an empty result set
        /// yields an empty dictionary rather than null. The connection and the optional transaction
        /// stay with the caller.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, DocumentRecord3> LoadById(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, DocumentRecord3> ret = new System.Collections.Generic.Dictionary<long, DocumentRecord3>();

            using (System.Data.Common.DbCommand cmd = database.CreateCommand(StringTable.Get(18820), connection, transaction)) {
                System.Data.Common.DbDataReader reader = cmd.ExecuteReader();
                // Every ordinal is resolved before the first Read, so name lookup happens once per
                // call rather than once per row; the >= 0 guards below skip any column whose
                // ordinal is negative and leave that field at its default.
                int id = reader.GetOrdinal(StringTable.Get(17864));
                int parentId = reader.GetOrdinal(StringTable.Get(17873));
                int previousId = reader.GetOrdinal(StringTable.Get(17884));
                int firstChildId = reader.GetOrdinal(StringTable.Get(18875));
                int lastChildId = reader.GetOrdinal(StringTable.Get(18900));
                int siblingId = reader.GetOrdinal(StringTable.Get(18937));
                int mediaKind = reader.GetOrdinal(StringTable.Get(18974));
                int ownerId = reader.GetOrdinal(StringTable.Get(18686));
                int reviewerId = reader.GetOrdinal(StringTable.Get(18985));
                int approverId = reader.GetOrdinal(StringTable.Get(19020));
                int creatorId = reader.GetOrdinal(StringTable.Get(20553));
                int editorId = reader.GetOrdinal(StringTable.Get(19064));
                int modifierId = reader.GetOrdinal(StringTable.Get(19111));
                int title = reader.GetOrdinal(StringTable.Get(19166));
                int body = reader.GetOrdinal(StringTable.Get(18414));
                int signature = reader.GetOrdinal(StringTable.Get(19179));

                // Each iteration creates a fresh record, so no state carries over between rows.
                while (reader.Read()) {
                    DocumentRecord3 item = new DocumentRecord3();
                    // The direct unbox needs a boxed long; a DBNull or differently typed id throws
                    // InvalidCastException and ends the whole load, so no dictionary is returned
                    // even for the rows already read.
                    if (id >= 0)
                        item.id = (long)reader.GetValue(id);
                    if (parentId >= 0)
                        item.parentId = reader.IsDBNull(parentId) ? null : reader.GetValue(parentId) as System.Nullable<long>;
                    if (previousId >= 0)
                        item.previousId = reader.IsDBNull(previousId) ? null : reader.GetValue(previousId) as System.Nullable<long>;
                    if (firstChildId >= 0)
                        item.firstChildId = reader.IsDBNull(firstChildId) ? null : reader.GetValue(firstChildId) as System.Nullable<long>;
                    if (lastChildId >= 0)
                        item.lastChildId = reader.IsDBNull(lastChildId) ? null : reader.GetValue(lastChildId) as System.Nullable<long>;
                    if (siblingId >= 0)
                        item.siblingId = reader.IsDBNull(siblingId) ? null : reader.GetValue(siblingId) as System.Nullable<long>;
                    // Example: a value 3 boxed as long becomes mediaKind 3, while DBNull becomes
                    // null without GetValue being called.
                    if (mediaKind >= 0)
                        item.mediaKind = reader.IsDBNull(mediaKind) ? null : reader.GetValue(mediaKind) as System.Nullable<long>;
                    if (ownerId >= 0)
                        item.ownerId = reader.IsDBNull(ownerId) ? null : reader.GetValue(ownerId) as System.Nullable<long>;
                    if (reviewerId >= 0)
                        item.reviewerId = reader.IsDBNull(reviewerId) ? null : reader.GetValue(reviewerId) as System.Nullable<long>;
                    if (approverId >= 0)
                        item.approverId = reader.IsDBNull(approverId) ? null : reader.GetValue(approverId) as System.Nullable<long>;
                    if (creatorId >= 0)
                        item.creatorId = reader.IsDBNull(creatorId) ? null : reader.GetValue(creatorId) as System.Nullable<long>;
                    if (editorId >= 0)
                        item.editorId = reader.IsDBNull(editorId) ? null : reader.GetValue(editorId) as System.Nullable<long>;
                    if (modifierId >= 0)
                        item.modifierId = reader.IsDBNull(modifierId) ? null : reader.GetValue(modifierId) as System.Nullable<long>;
                    if (title >= 0)
                        item.title = reader.IsDBNull(title) ? null : reader.GetValue(title) as string;
                    if (body >= 0)
                        item.body = reader.IsDBNull(body) ? null : reader.GetValue(body) as byte[];
                    if (signature >= 0)
                        item.signature = reader.IsDBNull(signature) ? null : reader.GetValue(signature) as byte[];

                    // Rows with equal ids overwrite one another, so the dictionary holds the last
                    // one read; two rows with id 7 leave only the second.
                    ret[item.id] = item;
                }
            }
            // The using block has disposed the command by this point; the returned records hold
            // plain values and no reference to the command or the reader.
            return ret;
        }
    }

}
