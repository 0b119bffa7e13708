/*
 * Reads the whole Playlist table into a map from playlistid to record, with the name column
 * exposed as Title. The query runs through the database object's CreateCommand on the caller's
 * connection and optional transaction. The reader is disposed when the try block ends, and the
 * command is disposed in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: Playlist
	
	// Implementation of the Database Table
	
	sealed class PlaylistRecord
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
		
		internal string Title
		{
			get
			{
				return this.title;
			}
		}
		#endregion
		
		#region Table
		
		/// <summary>
		/// Database Table Name: Playlist
		/// </summary>
		/// <!--<TN N="T"/>-->
		#region Table Methods
		
		/* Selects - Shared Methods */


		internal static Dictionary<Int64, PlaylistRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<Int64, PlaylistRecord> result = new Dictionary<Int64, PlaylistRecord>();
			#region Command Setup
			DbCommand command =database.CreateCommand(@"SELECT * FROM Playlist;", connection, transaction);
			#endregion Command Setup
			#region Command Execute
			try
			{
				
				#region Read Results
				using DbDataReader reader = command.ExecuteReader();
				int recordIdOrdinal = reader.GetOrdinal("playlistid");
				int titleOrdinal = reader.GetOrdinal("name");
				while (reader.Read())
				{
					PlaylistRecord record = new PlaylistRecord();
					
					if (recordIdOrdinal >= 0)
					{
						// The cast throws InvalidCastException unless the id is a non-NULL value
						// stored as Int64.
						record.recordId = (Int64) reader.GetValue(recordIdOrdinal);
					}	
					
					if (titleOrdinal >= 0)
					{
						// Title is null both for a NULL name and for any value GetValue does not
						// return as a string, such as a byte array.
						record.title = (reader.IsDBNull(titleOrdinal) ? (string) null : reader.GetValue(titleOrdinal) as string);
					}	
					// A repeated playlistid overwrites the earlier entry, so the last row read
					// wins.
					result[record.recordId] = record;
				}
				#endregion Read Results
			}
			finally
			{
				if (command != null)
				{
					command.Dispose();
				}
			}
			#endregion Database Execute
			
			return result;
		}

		
		#endregion Table Methods
		
		/// <summary>
		/// Database Field Name: playlistid
		/// </summary>
		/// <!--<FN N="T:playlistid"/>-->
		private Int64 recordId;

		/// <summary>
		/// Database Field Name: name
		/// </summary>
		/// <!--<FN N="T:name"/>-->
		private string title;
		#endregion Table
	}
}
