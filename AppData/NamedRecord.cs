/*
 * Reads every row of one fixed query into NamedRecord objects, each an id and a nullable name,
 * returned in a dictionary keyed by id; a query with no rows gives an empty dictionary.
 */
namespace App.Data {
	internal sealed class NamedRecord {
		public NamedRecord() {
		}
		private long id;
		internal long Id {
			get {
				return id;
			}
		}
		private string name;
		internal string Name {
			get {
				return name;
			}
		}
		internal static System.Collections.Generic.Dictionary<long, NamedRecord> ReadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
			System.Collections.Generic.Dictionary<long, NamedRecord> records = new System.Collections.Generic.Dictionary<long, NamedRecord>();
			System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(21450), connection, transaction);
			try {
				using System.Data.Common.DbDataReader reader = command.ExecuteReader();
				int idOrdinal = reader.GetOrdinal(StringTable.Get(20844));
				int nameOrdinal = reader.GetOrdinal(StringTable.Get(14587));
				while (reader.Read()) {
					NamedRecord record = new NamedRecord();
					if (idOrdinal>=0) {
						// Unboxing with a cast requires the id value to be a boxed long; any other
						// type throws InvalidCastException.
						record.id = (long)reader.GetValue(idOrdinal);
					}
					if (nameOrdinal>=0) {
						record.name = reader.IsDBNull(nameOrdinal)?null:reader.GetValue(nameOrdinal) as string;
					}
					// Indexer assignment lets a repeated id replace the earlier record instead of
					// failing.
					records[record.id] = record;
				}
			}
			finally {
				if (command!=null) {
					command.Dispose();
				}
			}
			return records;
		}
	}
}
