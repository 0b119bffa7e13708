using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: ZArtwork
	
	// Implementation of the Database Table
	
	sealed class ArtworkRecord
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
		
		internal long? ForWhat
		{
			get
			{
				return this.forWhat;
			}
		}
		
		internal long? Opt
		{
			get
			{
				return this.opt;
			}
		}
		
		internal long? ImageWidth
		{
			get
			{
				return this.imageWidth;
			}
		}
		
		internal byte[] ImageHeight
		{
			get
			{
				return this.imageHeight;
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


		internal static Dictionary<Int64, ArtworkRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			// Reads all of ZArtwork into a map keyed by z_pid. A repeated z_pid replaces the
			// earlier entry, and an empty table gives an empty map.
			Dictionary<Int64, ArtworkRecord> result = new Dictionary<Int64, ArtworkRecord>();
			#region Command Setup
			DbCommand command =database.CreateCommand(@"SELECT * FROM ZArtwork;", connection, transaction);
			#endregion Command Setup
			#region Command Execute
			try
			{
				
				#region Read Results
				DbDataReader reader;
				reader = command.ExecuteReader();
				int recordIdOrdinal = reader.GetOrdinal("z_pid");
				int forWhatOrdinal = reader.GetOrdinal("z_forwhat");
				int optOrdinal = reader.GetOrdinal("z_opt");
				int imageWidthOrdinal = reader.GetOrdinal("artworkimagewidth");
				int imageHeightOrdinal = reader.GetOrdinal("artworkimageheight");
				while (reader.Read())
				{
					ArtworkRecord record = new ArtworkRecord();
					
					if (recordIdOrdinal >= 0)
					{
						// A NULL or non-integer z_pid throws InvalidCastException and ends the
						// load.
						record.recordId = (Int64) reader.GetValue(recordIdOrdinal);
					}	
					
					if (forWhatOrdinal >= 0)
					{
						// NULL gives null, and "as" also gives null rather than throwing for a
						// value of any type other than Int64.
						record.forWhat = (reader.IsDBNull(forWhatOrdinal) ? (Int64?) null : reader.GetValue(forWhatOrdinal) as Int64?);
					}	
					
					if (optOrdinal >= 0)
					{
						record.opt = (reader.IsDBNull(optOrdinal) ? (Int64?) null : reader.GetValue(optOrdinal) as Int64?);
					}	
					
					if (imageWidthOrdinal >= 0)
					{
						record.imageWidth = (reader.IsDBNull(imageWidthOrdinal) ? (Int64?) null : reader.GetValue(imageWidthOrdinal) as Int64?);
					}	
					
					if (imageHeightOrdinal >= 0)
					{
						// ImageHeight is null both for NULL and for any value GetValue does not return as
						// a byte array.
						record.imageHeight = (reader.IsDBNull(imageHeightOrdinal) ? (byte[]) null : reader.GetValue(imageHeightOrdinal) as byte[]);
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
		private Int64? forWhat = default(Int64?);

		/// <summary>
		/// Database Field Name: z_opt
		/// </summary>
		/// <!--<FN N="T:z_opt"/>-->
		private Int64? opt = default(Int64?);

		/// <summary>
		/// Database Field Name: artworkimagewidth
		/// </summary>
		/// <!--<FN N="T:artworkimagewidth"/>-->
		private Int64? imageWidth = default(Int64?);

		/// <summary>
		/// Database Field Name: artworkimageheight
		/// </summary>
		/// <!--<FN N="T:artworkimageheight"/>-->
		private byte[] imageHeight;
		#endregion Table
	}
}
