/*
 * Reads every row returned by one query into DocumentRecord2 objects keyed by id and exposes their
 * columns through read-only properties. LoadDocuments is where the fields get their values: it
 * resolves each column's ordinal once and then copies values row by row. Database nulls become
 * null references or empty nullable longs. The query text and column names come from StringTable
 * lookups, and the caller supplies the connection and an optional transaction.
 */
using System.Data;
using System.Collections.Generic;
using System;
using System.Data.Common;
namespace App.Data
{
	sealed class DocumentRecord2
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
		internal string Title
		{
			get
			{
				return title;
			}
		}
		internal long? Version
		{
			get
			{
				return version;
			}
		}
		internal long? Revision
		{
			get
			{
				return revision;
			}
		}
		internal string Summary
		{
			get
			{
				return summary;
			}
		}
		internal byte[] Thumbnail
		{
			get
			{
				return thumbnail;
			}
		}
		internal byte[] Content
		{
			get
			{
				return content;
			}
		}
		/// <summary>
		/// Unlike the other fields, id has no null form, so it stays 0 when its column is skipped.
		/// </summary>
		long id;
		long? parentId = null;
		string title = null;
		long? version = null;
		long? revision = null;
		string summary = null;
		byte[] thumbnail = null;
		byte[] content = null;
		/// <summary>
		/// Returns a new dictionary, which is empty when the query yields no rows; the command and
		/// reader are disposed before it is returned.
		/// </summary>
		internal static Dictionary<long, DocumentRecord2> LoadDocuments(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, DocumentRecord2> result = new Dictionary<long, DocumentRecord2>();
			using (DbCommand command = database.CreateCommand(StringTable.Get(10568), connection, transaction))
			{
				using DbDataReader reader = command.ExecuteReader();
				// Ordinals are resolved once before the loop so that each row is read by index
				// rather than by name.
				int idOrdinal = reader.GetOrdinal(StringTable.Get(10611));
				int parentIdOrdinal = reader.GetOrdinal(StringTable.Get(10624));
				int titleOrdinal = reader.GetOrdinal(StringTable.Get(10667));
				int versionOrdinal = reader.GetOrdinal(StringTable.Get(10700));
				int revisionOrdinal = reader.GetOrdinal(StringTable.Get(10729));
				int summaryOrdinal = reader.GetOrdinal(StringTable.Get(10764));
				int thumbnailOrdinal = reader.GetOrdinal(StringTable.Get(10787));
				int contentOrdinal = reader.GetOrdinal(StringTable.Get(10794));
				while (reader.Read())
				{
					DocumentRecord2 record = new DocumentRecord2();
					// A negative ordinal skips the column, and the field keeps its initializer
					// value.
					if (idOrdinal >= 0)
					{
						// This is an unboxing cast, so the value must come back as a boxed Int64;
						// a database null or another numeric type throws InvalidCastException.
						record.id = (long)reader.GetValue(idOrdinal);
					}
					if (parentIdOrdinal >= 0)
					{
						// The as-cast turns any value that is not an Int64 into null instead of
						// throwing, so of these columns only id fails on a type mismatch.
						record.parentId = (reader.IsDBNull(parentIdOrdinal) ? (long?)null : reader.GetValue(parentIdOrdinal) as long?);
					}
					if (titleOrdinal >= 0)
					{
						record.title = (reader.IsDBNull(titleOrdinal) ? null : reader.GetValue(titleOrdinal) as string);
					}
					if (versionOrdinal >= 0)
					{
						record.version = (reader.IsDBNull(versionOrdinal) ? (long?)null : reader.GetValue(versionOrdinal) as long?);
					}
					if (revisionOrdinal >= 0)
					{
						record.revision = (reader.IsDBNull(revisionOrdinal) ? (long?)null : reader.GetValue(revisionOrdinal) as long?);
					}
					if (summaryOrdinal >= 0)
					{
						record.summary = (reader.IsDBNull(summaryOrdinal) ? null : reader.GetValue(summaryOrdinal) as string);
					}
					if (thumbnailOrdinal >= 0)
					{
						record.thumbnail = (reader.IsDBNull(thumbnailOrdinal) ? null : reader.GetValue(thumbnailOrdinal) as byte[]);
					}
					if (contentOrdinal >= 0)
					{
						record.content = (reader.IsDBNull(contentOrdinal) ? null : reader.GetValue(contentOrdinal) as byte[]);
					}
					// The indexer is used rather than Add, so a repeated id replaces the earlier
					// row instead of throwing, and the last row read wins.
					result[record.id] = record;
				}
			}
			return result;
		}
	}
}
