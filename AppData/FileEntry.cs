/*
 * Turns each row of one query into a read-only FileEntry keyed by id. Each entry holds text fields
 * for title, path, summary and name, a binary payload and two integer timestamps. The data,
 * created and modified columns are found through the same string table entries that Attachment
 * uses, so the two loaders share those column names.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class FileEntry
    {
        private long id;
        /// <summary>
        /// Title and summary begin as empty strings, while path and name begin null. A missing
        /// column keeps these defaults, but a NULL cell sets any of the four to null.
        /// </summary>
        private string title = "";
        private string path;
        private string summary = "";
        private string name;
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

        internal string Summary
        {
            get
            {
                return summary;
            }
        }

        internal string Name
        {
            get
            {
                return name;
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

        internal static Dictionary<long, FileEntry> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            var dictionary = new Dictionary<long, FileEntry>();
            var command = database.CreateCommand(StringTable.Get(9978), connection, transaction);
            try
            {
                // The reader is disposed at the end of the try block, ahead of the command in
                // finally.
                using var reader = command.ExecuteReader();
                // Each ordinal is resolved once before the loop, so the work done per row is only
                // index lookups.
                var idOrdinal = reader.GetOrdinal(StringTable.Get(10029));
                var titleOrdinal = reader.GetOrdinal(StringTable.Get(10060));
                var pathOrdinal = reader.GetOrdinal(StringTable.Get(10083));
                var summaryOrdinal = reader.GetOrdinal(StringTable.Get(10116));
                var nameOrdinal = reader.GetOrdinal(StringTable.Get(10139));
                var dataOrdinal = reader.GetOrdinal(StringTable.Get(10172));
                var createdOrdinal = reader.GetOrdinal(StringTable.Get(10197));
                var modifiedOrdinal = reader.GetOrdinal(StringTable.Get(10222));
                while (reader.Read())
                {
                    var item = new FileEntry();
                    // Only the id and the two timestamps are read without a NULL check. A NULL or
                    // non-integer value there makes the cast throw and abandons the whole load,
                    // though finally still disposes the command.
                    if (idOrdinal >= 0)
                        item.id = (long) reader.GetValue(idOrdinal);
                    if (titleOrdinal >= 0)
                        item.title = !reader.IsDBNull(titleOrdinal) ? reader.GetValue(titleOrdinal) as string : null;
                    if (pathOrdinal >= 0)
                        item.path = !reader.IsDBNull(pathOrdinal) ? reader.GetValue(pathOrdinal) as string : null;
                    if (summaryOrdinal >= 0)
                        item.summary = !reader.IsDBNull(summaryOrdinal) ? reader.GetValue(summaryOrdinal) as string : null;
                    if (nameOrdinal >= 0)
                        item.name = !reader.IsDBNull(nameOrdinal) ? reader.GetValue(nameOrdinal) as string : null;
                    // A value that is not a byte array becomes null through the as cast.
                    if (dataOrdinal >= 0)
                        item.data = !reader.IsDBNull(dataOrdinal) ? reader.GetValue(dataOrdinal) as byte[] : null;
                    if (createdOrdinal >= 0)
                        item.created = (long) reader.GetValue(createdOrdinal);
                    if (modifiedOrdinal >= 0)
                        item.modified = (long) reader.GetValue(modifiedOrdinal);
                    // If the id column is absent, every row keeps id 0, so all rows land on key 0
                    // and only the last one survives.
                    dictionary[item.id] = item;
                }
            }
            finally
            {
                command.Dispose();
            }
            return dictionary;
        }

        public FileEntry()
        {
        }
    }
}
