/*
 * Loads every row of one query into Document objects keyed by id, reading the optional parent
 * link, size, revision and binary content from columns it finds by name. Fields are set only
 * during loading and read back through getters.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class Document
    {
        private long id;
        private long? parentId = null;
        /// <summary>
        /// Size and revision start at 0, so a result without those columns reports 0. A NULL in a
        /// column that is present reports null, so callers see the two cases differently.
        /// </summary>
        private long? size = 0L;
        private long? revision = 0L;
        private byte[] content;

        internal long Id
        {
            get
            {
                return id;
            }
        }

        internal long? ParentId
        {
            get
            {
                return parentId;
            }
        }

        internal long? Size
        {
            get
            {
                return size;
            }
        }

        internal long? Revision
        {
            get
            {
                return revision;
            }
        }

        internal byte[] Content
        {
            get
            {
                return content;
            }
        }

        internal static Dictionary<long, Document> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            var dictionary = new Dictionary<long, Document>();
            var command = database.CreateCommand(StringTable.Get(9824), connection, transaction);
            try
            {
                // The using declaration disposes the reader when the try block ends, before the
                // finally block disposes the command that produced it.
                using var reader = command.ExecuteReader();
                var idOrdinal = reader.GetOrdinal(StringTable.Get(9879));
                var parentIdOrdinal = reader.GetOrdinal(StringTable.Get(9884));
                var sizeOrdinal = reader.GetOrdinal(StringTable.Get(9899));
                var revisionOrdinal = reader.GetOrdinal(StringTable.Get(9938));
                var contentOrdinal = reader.GetOrdinal(StringTable.Get(9969));
                while (reader.Read())
                {
                    var item = new Document();
                    if (idOrdinal >= 0)
                        item.id = (long) reader.GetValue(idOrdinal);
                    if (parentIdOrdinal >= 0)
                        item.parentId = !reader.IsDBNull(parentIdOrdinal) ? reader.GetValue(parentIdOrdinal) as long? : null;
                    if (sizeOrdinal >= 0)
                        item.size = !reader.IsDBNull(sizeOrdinal) ? reader.GetValue(sizeOrdinal) as long? : null;
                    if (revisionOrdinal >= 0)
                        item.revision = !reader.IsDBNull(revisionOrdinal) ? reader.GetValue(revisionOrdinal) as long? : null;
                    if (contentOrdinal >= 0)
                        item.content = !reader.IsDBNull(contentOrdinal) ? reader.GetValue(contentOrdinal) as byte[] : null;
                    // A later row with the same id replaces the earlier one in the dictionary.
                    dictionary[item.id] = item;
                }
            }
            finally
            {
                command.Dispose();
            }
            return dictionary;
        }

        public Document()
        {
        }
    }
}
