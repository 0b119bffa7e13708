/*
 * Loads every row of one fixed query into ExtendedRecord2 objects keyed by id, each with three
 * optional long values and an untyped extra value. The caller supplies the connection and an
 * optional transaction, and fields are set only inside ReadAll.
 */
namespace App.Data {
	internal sealed class ExtendedRecord2 {
		public ExtendedRecord2() {
		}
		private long id;
		internal long Id {
			get {
				return id;
			}
		}
		private System.Nullable<long> parentId = default(System.Nullable<long>);
		internal System.Nullable<long> ParentId {
			get {
				return parentId;
			}
		}
		private System.Nullable<long> ownerId = default(System.Nullable<long>);
		internal System.Nullable<long> OwnerId {
			get {
				return ownerId;
			}
		}
		private System.Nullable<long> sequenceNumber = default(System.Nullable<long>);
		internal System.Nullable<long> SequenceNumber {
			get {
				return sequenceNumber;
			}
		}
		private object extraValue;
		internal object ExtraValue {
			get {
				return extraValue;
			}
		}
		internal static System.Collections.Generic.Dictionary<long, ExtendedRecord2> ReadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
			System.Collections.Generic.Dictionary<long, ExtendedRecord2> records = new System.Collections.Generic.Dictionary<long, ExtendedRecord2>();
			// The reader's using declaration closes it at the end of the try block, before the
			// finally block disposes this command.
			System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(21340), connection, transaction);
			try {
				using System.Data.Common.DbDataReader reader = command.ExecuteReader();
				int idOrdinal = reader.GetOrdinal(StringTable.Get(20844));
				int parentIdOrdinal = reader.GetOrdinal(StringTable.Get(21391));
				int ownerIdOrdinal = reader.GetOrdinal(StringTable.Get(21412));
				int sequenceNumberOrdinal = reader.GetOrdinal(StringTable.Get(21433));
				int extraValueOrdinal = reader.GetOrdinal(StringTable.Get(17322));
				while (reader.Read()) {
					ExtendedRecord2 record = new ExtendedRecord2();
					if (idOrdinal>=0) {
						// The cast unboxes, so the value must be a boxed long; a boxed int or
						// DBNull throws InvalidCastException.
						record.id = (long)reader.GetValue(idOrdinal);
					}
					if (parentIdOrdinal>=0) {
						// The as operator turns any value that is not a boxed long into null, so a
						// boxed int of 5 ends up the same as a database NULL.
						record.parentId = reader.IsDBNull(parentIdOrdinal)?default(System.Nullable<long>):reader.GetValue(parentIdOrdinal) as System.Nullable<long>;
					}
					if (ownerIdOrdinal>=0) {
						record.ownerId = reader.IsDBNull(ownerIdOrdinal)?default(System.Nullable<long>):reader.GetValue(ownerIdOrdinal) as System.Nullable<long>;
					}
					if (sequenceNumberOrdinal>=0) {
						record.sequenceNumber = reader.IsDBNull(sequenceNumberOrdinal)?default(System.Nullable<long>):reader.GetValue(sequenceNumberOrdinal) as System.Nullable<long>;
					}
					if (extraValueOrdinal>=0) {
						record.extraValue = reader.IsDBNull(extraValueOrdinal)?null:reader.GetValue(extraValueOrdinal);
					}
					// A later row with the same id replaces an earlier one: two rows with id 7
					// leave only the second. If the id column is not read, every record keeps id 0
					// and only the last row survives.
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
