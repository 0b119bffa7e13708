using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: ZArtwork
	
	// Implementation of the Database Table
	
	sealed class SnapshotRecord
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
		
		internal long? LowerBound
		{
			get
			{
				return this.lowerBound;
			}
		}
		
		internal long? UpperBound
		{
			get
			{
				return this.upperBound;
			}
		}
		
		internal long? Threshold
		{
			get
			{
				return this.threshold;
			}
		}
		
		internal byte[] Blob
		{
			get
			{
				return this.blob;
			}
		}
		#endregion
		
		#region Table
		
		/// <summary>
		/// Database Table Name: ZArtwork
		/// </summary>
		/// <!--<TN N="T"/>-->
		#region Table Methods
		
		/* Selects - Shared Methods */


		internal static Dictionary<Int64, SnapshotRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			// Reads all of ZArtwork into a map keyed by z_pid. A repeated z_pid replaces the
			// earlier entry, and an empty table gives an empty map.
			Dictionary<Int64, SnapshotRecord> result = new Dictionary<Int64, SnapshotRecord>();
			#region Command Setup
			DbCommand command =database.CreateCommand(@"SELECT * FROM ZArtwork;", connection, transaction);
			#endregion Command Setup
			#region Command Execute
			try
			{
				
				#region Read Results
				DbDataReader reader;
				reader = command.ExecuteReader();
				// Property names do not follow the columns. LowerBound holds z_forwhat, UpperBound
				// z_opt, Threshold artworkimagewidth and Blob artworkimageheight.
				int recordIdOrdinal = reader.GetOrdinal("z_pid");
				int lowerBoundOrdinal = reader.GetOrdinal("z_forwhat");
				int upperBoundOrdinal = reader.GetOrdinal("z_opt");
				int thresholdOrdinal = reader.GetOrdinal("artworkimagewidth");
				int blobOrdinal = reader.GetOrdinal("artworkimageheight");
				while (reader.Read())
				{
					SnapshotRecord record = new SnapshotRecord();
					
					if (recordIdOrdinal >= 0)
					{
						// A NULL or non-integer z_pid throws InvalidCastException and ends the
						// load.
						record.recordId = (Int64) reader.GetValue(recordIdOrdinal);
					}	
					
					if (lowerBoundOrdinal >= 0)
					{
						// NULL gives null, and "as" also gives null rather than throwing for a
						// value of any type other than Int64.
						record.lowerBound = (reader.IsDBNull(lowerBoundOrdinal) ? (Int64?) null : reader.GetValue(lowerBoundOrdinal) as Int64?);
					}	
					
					if (upperBoundOrdinal >= 0)
					{
						record.upperBound = (reader.IsDBNull(upperBoundOrdinal) ? (Int64?) null : reader.GetValue(upperBoundOrdinal) as Int64?);
					}	
					
					if (thresholdOrdinal >= 0)
					{
						record.threshold = (reader.IsDBNull(thresholdOrdinal) ? (Int64?) null : reader.GetValue(thresholdOrdinal) as Int64?);
					}	
					
					if (blobOrdinal >= 0)
					{
						// Blob is null both for NULL and for any value GetValue does not return as
						// a byte array.
						record.blob = (reader.IsDBNull(blobOrdinal) ? (byte[]) null : reader.GetValue(blobOrdinal) as byte[]);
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
		/// Database Field Name: z_pid
		/// </summary>
		/// <!--<FN N="T:z_pid"/>-->
		private Int64 recordId;

		/// <summary>
		/// Database Field Name: z_forwhat
		/// </summary>
		/// <!--<FN N="T:z_forwhat"/>-->
		private Int64? lowerBound = default(Int64?);

		/// <summary>
		/// Database Field Name: z_opt
		/// </summary>
		/// <!--<FN N="T:z_opt"/>-->
		private Int64? upperBound = default(Int64?);

		/// <summary>
		/// Database Field Name: artworkimagewidth
		/// </summary>
		/// <!--<FN N="T:artworkimagewidth"/>-->
		private Int64? threshold = default(Int64?);

		/// <summary>
		/// Database Field Name: artworkimageheight
		/// </summary>
		/// <!--<FN N="T:artworkimageheight"/>-->
		private byte[] blob;
		#endregion Table
	}
}
