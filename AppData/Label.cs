/*
 * Reads one query's rows into Label objects, each pairing an id with a text value, and returns
 * them keyed by id.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    internal sealed class Label
    {
        private long id;
        private string text;

        internal long Id
        {
            get
            {
                return id;
            }
        }

        internal string Text
        {
            get
            {
                return text;
            }
        }

        /// <summary>
        /// Uses the caller's open connection and optional transaction and leaves both to the
        /// caller. It disposes its own reader and command before returning.
        /// </summary>
        internal static Dictionary<long, Label> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
        {
            var dictionary = new Dictionary<long, Label>();
            var command = database.CreateCommand(StringTable.Get(10357), connection, transaction);
            try
            {
                using var reader = command.ExecuteReader();
                var idOrdinal = reader.GetOrdinal(StringTable.Get(10412));
                var textOrdinal = reader.GetOrdinal(StringTable.Get(10445));
                while (reader.Read())
                {
                    var item = new Label();
                    if (idOrdinal >= 0)
                        item.id = (long) reader.GetValue(idOrdinal);
                    // A NULL text cell gives null, and so does a non-string value through the as
                    // cast.
                    if (textOrdinal >= 0)
                        item.text = !reader.IsDBNull(textOrdinal) ? reader.GetValue(textOrdinal) as string : null;
                    // Duplicate ids keep only the last row read.
                    dictionary[item.id] = item;
                }
            }
            finally
            {
                command.Dispose();
            }
            return dictionary;
        }

        public Label()
        {
        }
    }
}
