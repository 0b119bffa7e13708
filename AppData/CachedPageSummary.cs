/*
 * Loads a narrower set of columns than CachedPage: the id, two nullable integers and one string,
 * looked up through the same StringTable entries CachedPage uses for its id, OptionalNumber1,
 * OptionalNumber2 and Text3, but run through its own query text. Rows go into a dictionary keyed
 * by id with the same NULL handling, last-row-wins overwriting and disposal order as
 * CachedPage.LoadAll.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
	/// <summary>
	/// Read-only summary record; its fields are set only by LoadAll.
	/// </summary>
	internal sealed class CachedPageSummary
	{
		public CachedPageSummary()
		{
		}
		
		internal long Id
		{
			get
			{
				return this.id;
			}
		}

		internal System.Nullable<long> OptionalNumber1
		{
			get
			{
				return this.optionalNumber1;
			}
		}

		internal System.Nullable<long> OptionalNumber2
		{
			get
			{
				return this.optionalNumber2;
			}
		}

		internal string Text3
		{
			get
			{
				return this.text3;
			}
		}

		/// <summary>
		/// Returns an empty dictionary for an empty result.
		/// </summary>
		internal static Dictionary<long, CachedPageSummary> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, CachedPageSummary> summaries = new Dictionary<long, CachedPageSummary>();
			// The query index differs from CachedPage's, while the column-name indices below match
			// it.
			DbCommand command = database.CreateCommand(StringTable.Get(19725), connection, transaction);
			try
			{
				using System.Data.Common.DbDataReader reader = command.ExecuteReader();
				int idOrdinal = reader.GetOrdinal(StringTable.Get(17864));
				int number1Ordinal = reader.GetOrdinal(StringTable.Get(17873));
				int number2Ordinal = reader.GetOrdinal(StringTable.Get(17884));
				int text3Ordinal = reader.GetOrdinal(StringTable.Get(19166));
				while (reader.Read())
				{
					CachedPageSummary summary = new CachedPageSummary();
					if (idOrdinal >= 0)
					{
						// Throws on a NULL or non-long id, ending the load.
						summary.id = ((long)reader.GetValue(idOrdinal));
					}
					if (number1Ordinal >= 0)
					{
						summary.optionalNumber1 = ((reader.IsDBNull(number1Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number1Ordinal) as System.Nullable<long>)));
					}
					if (number2Ordinal >= 0)
					{
						summary.optionalNumber2 = ((reader.IsDBNull(number2Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number2Ordinal) as System.Nullable<long>)));
					}
					if (text3Ordinal >= 0)
					{
						summary.text3 = ((reader.IsDBNull(text3Ordinal)) ? (null) : (reader.GetValue(text3Ordinal) as string));
					}
					// A repeated id replaces the earlier summary.
					summaries[summary.id] = summary;
				}
			}
			finally
			{
				// Runs on both success and failure, after the reader has been disposed.
				if (command != null)
				{
					command.Dispose();
				}
			}
			return summaries;
		}

		private long id;

		private string text3;

		private System.Nullable<long> optionalNumber1 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber2 = default(System.Nullable<long>);
	}
}
