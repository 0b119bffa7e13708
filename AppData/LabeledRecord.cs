/*
 * Reads every row of one fixed query into LabeledRecord objects keyed by id, each with a text
 * title and an untyped payload, using query text and column names from StringTable.
 */
namespace App.Data {
	internal sealed class LabeledRecord {
		public LabeledRecord() {
		}
		private long id;
		internal long Id {
			get {
				return id;
			}
		}
		private string title;
		internal string Title {
			get {
				return title;
			}
		}
		private object payload;
		internal object Payload {
			get {
				return payload;
			}
		}
		internal static System.Collections.Generic.Dictionary<long, LabeledRecord> ReadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
			System.Collections.Generic.Dictionary<long, LabeledRecord> records = new System.Collections.Generic.Dictionary<long, LabeledRecord>();
			System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(21493), connection, transaction);
			try {
				using System.Data.Common.DbDataReader reader = command.ExecuteReader();
				int idOrdinal = reader.GetOrdinal(StringTable.Get(20844));
				int titleOrdinal = reader.GetOrdinal(StringTable.Get(21412));
				int payloadOrdinal = reader.GetOrdinal(StringTable.Get(17322));
				while (reader.Read()) {
					LabeledRecord record = new LabeledRecord();
					if (idOrdinal>=0) {
						record.id = (long)reader.GetValue(idOrdinal);
					}
					if (titleOrdinal>=0) {
						// A non-string value in this column becomes null through the as operator,
						// the same as a database NULL.
						record.title = reader.IsDBNull(titleOrdinal)?null:reader.GetValue(titleOrdinal) as string;
					}
					if (payloadOrdinal>=0) {
						record.payload = reader.IsDBNull(payloadOrdinal)?null:reader.GetValue(payloadOrdinal);
					}
					// For duplicate ids the last row read wins, since the indexer overwrites where
					// Add would throw.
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
