using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: ArtworkStore
	
	// Implementation of the Database Table
	
	sealed class AttachmentRecord5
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
		
		internal byte[] Payload
		{
			get
			{
				return this.payload;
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


		internal static Dictionary<Int64, AttachmentRecord5> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			// Reads all of ArtworkStore into a map keyed by artworkstoreid. A repeated id replaces
			// the earlier entry, and an empty table gives an empty map.
			Dictionary<Int64, AttachmentRecord5> result = new Dictionary<Int64, AttachmentRecord5>();
			#region Command Setup
			DbCommand command =database.CreateCommand(@"SELECT * FROM ArtworkStore;", connection, transaction);
			#endregion Command Setup
			#region Command Execute
			try
			{
				
				#region Read Results
				DbDataReader reader;
				reader = command.ExecuteReader();
				int recordIdOrdinal = reader.GetOrdinal("artworkstoreid");
				int payloadOrdinal = reader.GetOrdinal("imagedata");
				while (reader.Read())
				{
					AttachmentRecord5 record = new AttachmentRecord5();
					
					if (recordIdOrdinal >= 0)
					{
						// A NULL or non-integer artworkstoreid throws InvalidCastException and
						// ends the load.
						record.recordId = (Int64) reader.GetValue(recordIdOrdinal);
					}	
					
					if (payloadOrdinal >= 0)
					{
						// imagedata stays null both for NULL and for any value GetValue does not
						// return as a byte array.
						record.payload = (reader.IsDBNull(payloadOrdinal) ? (byte[]) null : reader.GetValue(payloadOrdinal) as byte[]);
					}	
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
		/// Database Field Name: artworkstoreid
		/// </summary>
		/// <!--<FN N="T:artworkstoreid"/>-->
		private Int64 recordId;

		/// <summary>
		/// Database Field Name: imagedata
		/// </summary>
		/// <!--<FN N="T:imagedata"/>-->
		private byte[] payload;
		#endregion Table
	}
}
