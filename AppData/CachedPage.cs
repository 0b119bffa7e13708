/*
 * Loads every row of a query into read-only in-memory records keyed by their 64-bit id. LoadAll
 * builds a command on the caller's connection and optional transaction and resolves each column's
 * ordinal by a name taken from StringTable. It then walks the reader once, copying an id, eleven
 * nullable integers, three nullable doubles, four strings and five byte arrays into a new instance
 * per row. The fields are private and have only getters, so LoadAll is the only shown code that
 * fills them, and a returned record never changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
	/// <summary>
	/// One row of the query result; database NULLs are kept as null rather than turned into zero or
	/// empty values.
	/// </summary>
	internal sealed class CachedPage
	{
		/// <summary>
		/// Callers outside this class get an instance with every field at its default (id 0,
		/// everything else null), since no setters exist.
		/// </summary>
		public CachedPage()
		{
		}
		
		/// <summary>
		/// Key of the row and of the dictionary LoadAll returns; stays 0 if the id column was not
		/// found.
		/// </summary>
		internal long Id
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// OptionalNumber1 to OptionalNumber11 are null when the column held NULL, was not found,
		/// or held a boxed value that is not a long.
		/// </summary>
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

		internal System.Nullable<long> OptionalNumber3
		{
			get
			{
				return this.optionalNumber3;
			}
		}

		internal System.Nullable<long> OptionalNumber4
		{
			get
			{
				return this.optionalNumber4;
			}
		}

		internal System.Nullable<long> OptionalNumber5
		{
			get
			{
				return this.optionalNumber5;
			}
		}

		internal System.Nullable<long> OptionalNumber6
		{
			get
			{
				return this.optionalNumber6;
			}
		}

		internal System.Nullable<long> OptionalNumber7
		{
			get
			{
				return this.optionalNumber7;
			}
		}

		internal System.Nullable<long> OptionalNumber8
		{
			get
			{
				return this.optionalNumber8;
			}
		}

		internal System.Nullable<long> OptionalNumber9
		{
			get
			{
				return this.optionalNumber9;
			}
		}

		internal System.Nullable<long> OptionalNumber10
		{
			get
			{
				return this.optionalNumber10;
			}
		}

		internal System.Nullable<long> OptionalNumber11
		{
			get
			{
				return this.optionalNumber11;
			}
		}

		/// <summary>
		/// Measure1 and Measure2 come from GetDouble, while Measure3 comes from GetValue with an as
		/// cast, so a non-double stored value yields null only for Measure3.
		/// </summary>
		internal System.Nullable<double> Measure1
		{
			get
			{
				return this.measure1;
			}
		}

		internal System.Nullable<double> Measure2
		{
			get
			{
				return this.measure2;
			}
		}

		internal System.Nullable<double> Measure3
		{
			get
			{
				return this.measure3;
			}
		}

		/// <summary>
		/// Text1 to Text4 are null for NULL, a missing column or a non-string value.
		/// </summary>
		internal string Text1
		{
			get
			{
				return this.text1;
			}
		}

		internal string Text2
		{
			get
			{
				return this.text2;
			}
		}

		internal string Text3
		{
			get
			{
				return this.text3;
			}
		}

		internal string Text4
		{
			get
			{
				return this.text4;
			}
		}

		/// <summary>
		/// Blob1 to Blob5 hand out the array the reader produced, not a copy made here, so a caller
		/// that edits it changes what this record holds.
		/// </summary>
		internal byte[] Blob1
		{
			get
			{
				return this.blob1;
			}
		}

		internal byte[] Blob2
		{
			get
			{
				return this.blob2;
			}
		}

		internal byte[] Blob3
		{
			get
			{
				return this.blob3;
			}
		}

		internal byte[] Blob4
		{
			get
			{
				return this.blob4;
			}
		}

		internal byte[] Blob5
		{
			get
			{
				return this.blob5;
			}
		}

		/// <summary>
		/// Returns an empty dictionary when the query yields no rows; transaction defaults to null
		/// and is passed to CreateCommand as given.
		/// </summary>
		internal static Dictionary<long, CachedPage> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, CachedPage> pages = new Dictionary<long, CachedPage>();
			// The query text and every column name below are fetched from StringTable by index, so
			// the SQL and the names must stay in step.
			DbCommand command = database.CreateCommand(StringTable.Get(19190), connection, transaction);
			try
			{
				using System.Data.Common.DbDataReader reader = command.ExecuteReader();
				// Ordinals are resolved once before the loop rather than per row; a negative
				// result makes the matching guard below skip that field for every row.
				int idOrdinal = reader.GetOrdinal(StringTable.Get(17864));
				int number1Ordinal = reader.GetOrdinal(StringTable.Get(17873));
				int number2Ordinal = reader.GetOrdinal(StringTable.Get(17884));
				int number3Ordinal = reader.GetOrdinal(StringTable.Get(19245));
				int number4Ordinal = reader.GetOrdinal(StringTable.Get(19264));
				int number5Ordinal = reader.GetOrdinal(StringTable.Get(19281));
				int number6Ordinal = reader.GetOrdinal(StringTable.Get(18974));
				int number7Ordinal = reader.GetOrdinal(StringTable.Get(19296));
				int number8Ordinal = reader.GetOrdinal(StringTable.Get(19321));
				int number9Ordinal = reader.GetOrdinal(StringTable.Get(19352));
				int number10Ordinal = reader.GetOrdinal(StringTable.Get(19383));
				int number11Ordinal = reader.GetOrdinal(StringTable.Get(19396));
				int measure1Ordinal = reader.GetOrdinal(StringTable.Get(19439));
				int measure2Ordinal = reader.GetOrdinal(StringTable.Get(19464));
				int measure3Ordinal = reader.GetOrdinal(StringTable.Get(19499));
				int text1Ordinal = reader.GetOrdinal(StringTable.Get(19520));
				int text2Ordinal = reader.GetOrdinal(StringTable.Get(19541));
				int text3Ordinal = reader.GetOrdinal(StringTable.Get(19166));
				int text4Ordinal = reader.GetOrdinal(StringTable.Get(19560));
				int blob1Ordinal = reader.GetOrdinal(StringTable.Get(19605));
				int blob2Ordinal = reader.GetOrdinal(StringTable.Get(19179));
				int blob3Ordinal = reader.GetOrdinal(StringTable.Get(19636));
				int blob4Ordinal = reader.GetOrdinal(StringTable.Get(19663));
				int blob5Ordinal = reader.GetOrdinal(StringTable.Get(19690));
				// The reader is declared with using inside the try, so it is disposed when the try
				// block ends, before the finally disposes the command.
				while (reader.Read())
				{
					CachedPage page = new CachedPage();
					// The id is read before the other columns only by position; its value is
					// needed last, as the dictionary key.
					if (idOrdinal >= 0)
					{
						// An unboxing cast, so a NULL id or a value not boxed as long throws and
						// ends the whole load.
						page.id = ((long)reader.GetValue(idOrdinal));
					}
					if (number1Ordinal >= 0)
					{
						// IsDBNull is checked first because DBNull is not a long; the as cast
						// would also give null, but the check makes NULL explicit.
						page.optionalNumber1 = ((reader.IsDBNull(number1Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number1Ordinal) as System.Nullable<long>)));
					}
					if (number2Ordinal >= 0)
					{
						page.optionalNumber2 = ((reader.IsDBNull(number2Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number2Ordinal) as System.Nullable<long>)));
					}
					if (number3Ordinal >= 0)
					{
						page.optionalNumber3 = ((reader.IsDBNull(number3Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number3Ordinal) as System.Nullable<long>)));
					}
					if (number4Ordinal >= 0)
					{
						page.optionalNumber4 = ((reader.IsDBNull(number4Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number4Ordinal) as System.Nullable<long>)));
					}
					if (number5Ordinal >= 0)
					{
						page.optionalNumber5 = ((reader.IsDBNull(number5Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number5Ordinal) as System.Nullable<long>)));
					}
					if (number6Ordinal >= 0)
					{
						page.optionalNumber6 = ((reader.IsDBNull(number6Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number6Ordinal) as System.Nullable<long>)));
					}
					if (number7Ordinal >= 0)
					{
						page.optionalNumber7 = ((reader.IsDBNull(number7Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number7Ordinal) as System.Nullable<long>)));
					}
					if (number8Ordinal >= 0)
					{
						page.optionalNumber8 = ((reader.IsDBNull(number8Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number8Ordinal) as System.Nullable<long>)));
					}
					if (number9Ordinal >= 0)
					{
						page.optionalNumber9 = ((reader.IsDBNull(number9Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number9Ordinal) as System.Nullable<long>)));
					}
					if (number10Ordinal >= 0)
					{
						page.optionalNumber10 = ((reader.IsDBNull(number10Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number10Ordinal) as System.Nullable<long>)));
					}
					if (number11Ordinal >= 0)
					{
						page.optionalNumber11 = ((reader.IsDBNull(number11Ordinal)) ? (default(System.Nullable<long>)) : ((reader.GetValue(number11Ordinal) as System.Nullable<long>)));
					}
					if (measure1Ordinal >= 0)
					{
						// Unlike the as-cast reads, GetDouble leaves any conversion to the
						// provider, and it may throw when the stored type does not fit.
						page.measure1 = ((reader.IsDBNull(measure1Ordinal)) ? (default(System.Nullable<double>)) : new System.Nullable<double>(reader.GetDouble(measure1Ordinal)));
					}
					if (measure2Ordinal >= 0)
					{
						page.measure2 = ((reader.IsDBNull(measure2Ordinal)) ? (default(System.Nullable<double>)) : new System.Nullable<double>(reader.GetDouble(measure2Ordinal)));
					}
					if (measure3Ordinal >= 0)
					{
						// Same NULL handling as the integer columns: a boxed double becomes the
						// value and anything else becomes null.
						page.measure3 = ((reader.IsDBNull(measure3Ordinal)) ? (default(System.Nullable<double>)) : ((reader.GetValue(measure3Ordinal) as System.Nullable<double>)));
					}
					if (text1Ordinal >= 0)
					{
						// A stored non-string value becomes null here instead of throwing.
						page.text1 = ((reader.IsDBNull(text1Ordinal)) ? (null) : (reader.GetValue(text1Ordinal) as string));
					}
					if (text2Ordinal >= 0)
					{
						page.text2 = ((reader.IsDBNull(text2Ordinal)) ? (null) : (reader.GetValue(text2Ordinal) as string));
					}
					if (text3Ordinal >= 0)
					{
						page.text3 = ((reader.IsDBNull(text3Ordinal)) ? (null) : (reader.GetValue(text3Ordinal) as string));
					}
					if (text4Ordinal >= 0)
					{
						page.text4 = ((reader.IsDBNull(text4Ordinal)) ? (null) : (reader.GetValue(text4Ordinal) as string));
					}
					if (blob1Ordinal >= 0)
					{
						// Only a value the reader boxes as byte[] survives the as cast; anything
						// else becomes null.
						page.blob1 = ((reader.IsDBNull(blob1Ordinal)) ? (null) : (reader.GetValue(blob1Ordinal) as byte[]));
					}
					if (blob2Ordinal >= 0)
					{
						page.blob2 = ((reader.IsDBNull(blob2Ordinal)) ? (null) : (reader.GetValue(blob2Ordinal) as byte[]));
					}
					if (blob3Ordinal >= 0)
					{
						page.blob3 = ((reader.IsDBNull(blob3Ordinal)) ? (null) : (reader.GetValue(blob3Ordinal) as byte[]));
					}
					if (blob4Ordinal >= 0)
					{
						page.blob4 = ((reader.IsDBNull(blob4Ordinal)) ? (null) : (reader.GetValue(blob4Ordinal) as byte[]));
					}
					if (blob5Ordinal >= 0)
					{
						page.blob5 = ((reader.IsDBNull(blob5Ordinal)) ? (null) : (reader.GetValue(blob5Ordinal) as byte[]));
					}
					// The indexer overwrites, so with duplicate ids the last row wins; for
					// example, rows with ids 5, 7, 5 leave two entries, and key 5 holds the third
					// row.
					pages[page.id] = page;
				}
			}
			finally
			{
				// Reached on success and on any exception, such as the id cast failing, so the
				// command is disposed either way.
				if (command != null)
				{
					command.Dispose();
				}
			}
			// Holds one entry per distinct id read.
			return pages;
		}

		/// <summary>
		/// Set only in LoadAll; 0 until then.
		/// </summary>
		private long id;

		private string text1;

		private string text2;

		private string text3;

		private string text4;

		private byte[] blob1;

		private byte[] blob2;

		private byte[] blob3;

		private byte[] blob4;

		private byte[] blob5;

		/// <summary>
		/// The explicit default(long?) initialisers equal the null the field would get anyway.
		/// </summary>
		private System.Nullable<long> optionalNumber1 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber2 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber3 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber4 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber5 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber6 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber7 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber8 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber9 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber10 = default(System.Nullable<long>);

		private System.Nullable<long> optionalNumber11 = default(System.Nullable<long>);

		/// <summary>
		/// Null until LoadAll reads a non-NULL value into it.
		/// </summary>
		private System.Nullable<double> measure1 = default(System.Nullable<double>);

		private System.Nullable<double> measure2 = default(System.Nullable<double>);

		private System.Nullable<double> measure3 = default(System.Nullable<double>);
	}
}
