/*
 * Reads every row returned by one stored query into Attachment objects keyed by id. A
 * SqliteDatabase builds the command on a connection and optional transaction that the caller
 * supplies. Each column is located by name once, then copied into private fields that only
 * read-only properties expose, so an Attachment is not changed after loading.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class Attachment
    {
        private long id;
        /// <summary>
        /// Stays empty when the title column is absent from the result, but becomes null when the
        /// column is present and the row holds NULL.
        /// </summary>
        private string title = "";
        private string path;
        private byte[] data;
        private long created;
        private long modified;

        internal long Id
        {
            get
            {
                return id;
            }
        }

        internal string Title
        {
            get
            {
                return title;
            }
        }

        internal string Path
        {
            get
            {
                return path;
            }
        }

        internal byte[] Data
        {
            get
            {
                return data;
            }
        }

        internal long Created
        {
            get
            {
                return created;
            }
        }

        internal long Modified
        {
            get
            {
                return modified;
            }
        }

        /// <summary>
        /// The connection must already be open, since this method neither opens nor closes it. The
        /// finally block disposes the command whether reading succeeds or throws.
        /// </summary>
        internal static Dictionary<long, Attachment> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            var dictionary = new Dictionary<long, Attachment>();
            var command = database.CreateCommand(StringTable.Get(10454), connection, transaction);
            try
            {
                var reader = command.ExecuteReader();
                var idOrdinal = reader.GetOrdinal(StringTable.Get(10499));
                var titleOrdinal = reader.GetOrdinal(StringTable.Get(10524));
                var pathOrdinal = reader.GetOrdinal(StringTable.Get(10541));
                var dataOrdinal = reader.GetOrdinal(StringTable.Get(10172));
                var createdOrdinal = reader.GetOrdinal(StringTable.Get(10197));
                var modifiedOrdinal = reader.GetOrdinal(StringTable.Get(10222));
                while (reader.Read())
                {
                    var item = new Attachment();
                    // A negative ordinal leaves the field at its initializer value. The id and
                    // both timestamps are cast directly, so a NULL or non-integer value there
                    // throws InvalidCastException instead of being skipped.
                    if (idOrdinal >= 0)
                        item.id = (long) reader.GetValue(idOrdinal);
                    if (titleOrdinal >= 0)
                        item.title = !reader.IsDBNull(titleOrdinal) ? reader.GetValue(titleOrdinal) as string : null;
                    if (pathOrdinal >= 0)
                        item.path = !reader.IsDBNull(pathOrdinal) ? reader.GetValue(pathOrdinal) as string : null;
                    if (dataOrdinal >= 0)
                        item.data = !reader.IsDBNull(dataOrdinal) ? reader.GetValue(dataOrdinal) as byte[] : null;
                    if (createdOrdinal >= 0)
                        item.created = (long) reader.GetValue(createdOrdinal);
                    if (modifiedOrdinal >= 0)
                        item.modified = (long) reader.GetValue(modifiedOrdinal);
                    // Rows sharing an id overwrite each other: if two rows with id 4 are read,
                    // only the second object remains.
                    dictionary[item.id] = item;
                }
            }
            finally
            {
                command.Dispose();
            }
            return dictionary;
        }

        public Attachment()
        {
        }
    }
}
