/*
 * Loads id and parent-id pairs from one query into SectionRecord objects keyed by id, in the same
 * ordinal-then-row pattern as the other loaders. The id must be a non-null Int64, and a repeated
 * id keeps only the last row read.
 */
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	sealed class SectionRecord
	{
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
		long id;
		long? parentId = null;
		internal static Dictionary<long, SectionRecord> LoadSections(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, SectionRecord> result = new Dictionary<long, SectionRecord>();
			using (DbCommand command = database.CreateCommand(StringTable.Get(10801), connection, transaction))
			{
				DbDataReader reader = command.ExecuteReader();
				int idOrdinal = reader.GetOrdinal(StringTable.Get(10864));
				int parentIdOrdinal = reader.GetOrdinal(StringTable.Get(10877));
				while (reader.Read())
				{
					SectionRecord record = new SectionRecord();
					if (idOrdinal >= 0)
					{
						record.id = (long)reader.GetValue(idOrdinal);
					}
					if (parentIdOrdinal >= 0)
					{
						// A null parent id, or one that is not an Int64, becomes an empty long?.
						record.parentId = (reader.IsDBNull(parentIdOrdinal) ? (long?)null : reader.GetValue(parentIdOrdinal) as long?);
					}
					result[record.id] = record;
				}
			}
			return result;
		}
	}
}
