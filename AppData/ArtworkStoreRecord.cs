/*
 * Loads every row of the ArtworkStore table into memory as read-only records, keyed by their
 * artworkstoreid value. LoadAll builds the query through the supplied database object on the
 * caller's connection and optional transaction, copies the id and image bytes from each row, and
 * disposes the command when it is done.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: ArtworkStore
	
	// Implementation of the Database Table
	
	sealed class ArtworkStoreRecord
	{
		

		
		#region Constructor
		
		#endregion
		
		#region Object Public Properties
		internal long RecordId
		{
			get
			{
				return this.recordId;
			}
		}
		
		internal byte[] ImageData
		{
			get
			{
				return this.imageData;
			}
		}
		#endregion
		
		#region Table
		
		/// <summary>
		/// Database Table Name: ArtworkStore
		/// </summary>
		/// <!--<TN N="T"/>-->
		#region Table Methods
		
		/* Selects - Shared Methods */


		internal static Dictionary<Int64, ArtworkStoreRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<Int64, ArtworkStoreRecord> result = new Dictionary<Int64, ArtworkStoreRecord>();
			#region Command Setup
			DbCommand command =database.CreateCommand(@"SELECT * FROM ArtworkStore;", connection, transaction);
			#endregion Command Setup
			#region Command Execute
			try
			{
				
				#region Read Results
				DbDataReader reader;
				reader = command.ExecuteReader();
				// Column positions are looked up by name once before the loop, so the table's
				// column order does not matter.
				int recordIdOrdinal = reader.GetOrdinal("artworkstoreid");
				int imageDataOrdinal = reader.GetOrdinal("imagedata");
				while (reader.Read())
				{
					ArtworkStoreRecord record = new ArtworkStoreRecord();
					
					if (recordIdOrdinal >= 0)
					{
						// The unboxing cast needs a non-NULL value boxed as Int64; a NULL or
						// another numeric type throws InvalidCastException.
						record.recordId = (Int64) reader.GetValue(recordIdOrdinal);
					}	
					
					if (imageDataOrdinal >= 0)
					{
						record.imageData = (reader.IsDBNull(imageDataOrdinal) ? (byte[]) null : reader.GetValue(imageDataOrdinal) as byte[]);
					}	
					// The indexer overwrites, so a repeated id keeps only the last row read, and
					// without an id column every record lands on key 0.
					result[record.recordId] = record;
				}
				#endregion Read Results
			}
			finally
			{
				if (command != null)
				{
					// This runs even when reading throws, so the command is released on every
					// path.
					command.Dispose();
				}
			}
			#endregion Database Execute
			
			return result;
		}

		
		#endregion Table Methods
		
		/// <summary>
		/// Database Field Name: artworkstoreid
		/// </summary>
		/// <!--<FN N="T:artworkstoreid"/>-->
		private Int64 recordId;

		/// <summary>
		/// Database Field Name: imagedata
		/// </summary>
		/// <!--<FN N="T:imagedata"/>-->
		private byte[] imageData;
		#endregion Table
	}
}
