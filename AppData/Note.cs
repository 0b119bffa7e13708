/*
 * Builds Note objects from one query's rows, each with an id, an optional rank and text, and
 * returns them in a dictionary keyed by id.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class Note
    {
        private long id;
        /// <summary>
        /// Null here means either that the rank column was absent or that the row's cell was NULL,
        /// and the two are not told apart.
        /// </summary>
        private long? rank = null;
        private string text;

        internal long Id
        {
            get
            {
                return id;
            }
        }

        internal long? Rank
        {
            get
            {
                return rank;
            }
        }

        internal string Text
        {
            get
            {
                return text;
            }
        }

        internal static Dictionary<long, Note> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            var dictionary = new Dictionary<long, Note>();
            var command = database.CreateCommand(StringTable.Get(10269), connection, transaction);
            try
            {
                using var reader = command.ExecuteReader();
                // Column lookups run once, before any row is read.
                var idOrdinal = reader.GetOrdinal(StringTable.Get(10310));
                var rankOrdinal = reader.GetOrdinal(StringTable.Get(10327));
                var textOrdinal = reader.GetOrdinal(StringTable.Get(10344));
                while (reader.Read())
                {
                    var item = new Note();
                    // The id is cast without a NULL check, so a NULL id throws
                    // InvalidCastException, while rank and text tolerate NULL.
                    if (idOrdinal >= 0)
                        item.id = (long) reader.GetValue(idOrdinal);
                    if (rankOrdinal >= 0)
                        item.rank = !reader.IsDBNull(rankOrdinal) ? reader.GetValue(rankOrdinal) as long? : null;
                    if (textOrdinal >= 0)
                        item.text = !reader.IsDBNull(textOrdinal) ? reader.GetValue(textOrdinal) as string : null;
                    // Each id appears once in the result, and a repeated id keeps the later row.
                    dictionary[item.id] = item;
                }
            }
            finally
            {
                command.Dispose();
            }
            return dictionary;
        }

        public Note()
        {
        }
    }
}
