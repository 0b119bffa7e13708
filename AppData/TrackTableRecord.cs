using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: Track
	
	// Implementation of the Database Table
	
	sealed class TrackTableRecord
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
		
		internal long? TrackNumber
		{
			get
			{
				return this.trackNumber;
			}
		}
		
		internal long? VolumeNumber
		{
			get
			{
				return this.volumeNumber;
			}
		}
		
		internal long? Duration
		{
			get
			{
				return this.duration;
			}
		}
		
		internal long? StartTime
		{
			get
			{
				return this.startTime;
			}
		}
		
		internal long? EndTime
		{
			get
			{
				return this.endTime;
			}
		}
		
		internal long? PlayCount
		{
			get
			{
				return this.playCount;
			}
		}
		
		internal long? Rating
		{
			get
			{
				return this.rating;
			}
		}
		
		internal double? RelativeVolumeAdjustment
		{
			get
			{
				return this.relativeVolumeAdjustment;
			}
		}
		
		internal long? LastPlaybackTime
		{
			get
			{
				return this.lastPlaybackTime;
			}
		}
		
		internal long? TotalBytes
		{
			get
			{
				return this.totalBytes;
			}
		}
		
		internal long TrackId
		{
			get
			{
				return this.trackId;
			}
		}
		
		internal string TransportPropertiesData
		{
			get
			{
				return this.transportPropertiesData;
			}
		}
		#endregion
		
		#region Table
		
		/// <summary>
		/// Database Table Name: Track
		/// </summary>
		/// <!--<TN N="T"/>-->
		#region Table Methods
		
		/* Selects - Shared Methods */


		internal static Dictionary<Int64, TrackTableRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			// Reads every row of Track into a map keyed by songid. An empty table gives an empty
			// map. The indexer is used rather than Add, so a later row with a songid already seen
			// replaces the earlier entry instead of throwing.
			Dictionary<Int64, TrackTableRecord> result = new Dictionary<Int64, TrackTableRecord>();
			#region Command Setup
			// The transaction may be omitted and is then passed to CreateCommand as null.
			DbCommand command =database.CreateCommand(@"SELECT * FROM Track;", connection, transaction);
			#endregion Command Setup
			#region Command Execute
			// The finally block disposes the command whether reading completes or a cast throws
			// partway. The exception still reaches the caller, and the partly filled map is not
			// returned.
			try
			{
				
				#region Read Results
				using DbDataReader reader = command.ExecuteReader();
				// Columns are looked up by name once before the loop, so their order in the table
				// does not matter.
				int recordIdOrdinal = reader.GetOrdinal("songid");
				int trackNumberOrdinal = reader.GetOrdinal("tracknumber");
				int volumeNumberOrdinal = reader.GetOrdinal("volumenumber");
				int durationOrdinal = reader.GetOrdinal("duration");
				int startTimeOrdinal = reader.GetOrdinal("starttime");
				int endTimeOrdinal = reader.GetOrdinal("endtime");
				int playCountOrdinal = reader.GetOrdinal("playcount");
				int ratingOrdinal = reader.GetOrdinal("rating");
				int relativeVolumeAdjustmentOrdinal = reader.GetOrdinal("relativevolumeadjustment");
				int lastPlaybackTimeOrdinal = reader.GetOrdinal("lastplaybacktime");
				int totalBytesOrdinal = reader.GetOrdinal("totalbytes");
				
				int trackIdOrdinal = reader.GetOrdinal("trackid");
				
				int transportPropertiesDataOrdinal = reader.GetOrdinal("transportpropertiesdata");
				while (reader.Read())
				{
					TrackTableRecord record = new TrackTableRecord();
					
					if (recordIdOrdinal >= 0)
					{
						// songid is cast directly, so a NULL or non-integer value throws
						// InvalidCastException and ends the whole load.
						record.recordId = (Int64) reader.GetValue(recordIdOrdinal);
					}	
					
					
					
					if (trackNumberOrdinal >= 0)
					{
						// IsDBNull is checked first, so NULL becomes null. After that, "as" also
						// gives null, not an exception, for any value that is not a boxed Int64.
						record.trackNumber = (reader.IsDBNull(trackNumberOrdinal) ? (Int64?) null : reader.GetValue(trackNumberOrdinal) as Int64?);
					}	
					
					if (volumeNumberOrdinal >= 0)
					{
						record.volumeNumber = (reader.IsDBNull(volumeNumberOrdinal) ? (Int64?) null : reader.GetValue(volumeNumberOrdinal) as Int64?);
					}	
					
					if (durationOrdinal >= 0)
					{
						record.duration = (reader.IsDBNull(durationOrdinal) ? (Int64?) null : reader.GetValue(durationOrdinal) as Int64?);
					}	
					
					if (startTimeOrdinal >= 0)
					{
						record.startTime = (reader.IsDBNull(startTimeOrdinal) ? (Int64?) null : reader.GetValue(startTimeOrdinal) as Int64?);
					}	
					
					if (endTimeOrdinal >= 0)
					{
						record.endTime = (reader.IsDBNull(endTimeOrdinal) ? (Int64?) null : reader.GetValue(endTimeOrdinal) as Int64?);
					}	
					
					if (playCountOrdinal >= 0)
					{
						record.playCount = (reader.IsDBNull(playCountOrdinal) ? (Int64?) null : reader.GetValue(playCountOrdinal) as Int64?);
					}	
					
					if (ratingOrdinal >= 0)
					{
						record.rating = (reader.IsDBNull(ratingOrdinal) ? (Int64?) null : reader.GetValue(ratingOrdinal) as Int64?);
					}	
					
					if (relativeVolumeAdjustmentOrdinal >= 0)
					{
						// This follows the integer pattern. If GetValue returns anything other
						// than a Double, such as a boxed Int64, the value becomes null here.
						record.relativeVolumeAdjustment = (reader.IsDBNull(relativeVolumeAdjustmentOrdinal) ? (double?) null : reader.GetValue(relativeVolumeAdjustmentOrdinal) as double?);
					}	
					
					if (lastPlaybackTimeOrdinal >= 0)
					{
						record.lastPlaybackTime = (reader.IsDBNull(lastPlaybackTimeOrdinal) ? (Int64?) null : reader.GetValue(lastPlaybackTimeOrdinal) as Int64?);
					}	
					
					if (totalBytesOrdinal >= 0)
					{
						record.totalBytes = (reader.IsDBNull(totalBytesOrdinal) ? (Int64?) null : reader.GetValue(totalBytesOrdinal) as Int64?);
					}	
					
					
					if (trackIdOrdinal >= 0)
					{
						// trackid gets the same direct cast as songid, so a NULL here also aborts
						// the load.
						record.trackId = (Int64) reader.GetValue(trackIdOrdinal);
					}	
					
					if (transportPropertiesDataOrdinal >= 0)
					{
						// A value that GetValue does not return as a string becomes null through
						// "as".
						record.transportPropertiesData = (reader.IsDBNull(transportPropertiesDataOrdinal) ? (string) null : reader.GetValue(transportPropertiesDataOrdinal) as string);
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
		/// Database Field Name: songid
		/// </summary>
		/// <!--<FN N="T:songid"/>-->
		private Int64 recordId;

		/// <summary>
		/// Database Field Name: tracknumber
		/// </summary>
		/// <!--<FN N="T:tracknumber"/>-->
		private Int64? trackNumber = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: volumenumber
		/// </summary>
		/// <!--<FN N="T:volumenumber"/>-->
		private Int64? volumeNumber = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: duration
		/// </summary>
		/// <!--<FN N="T:duration"/>-->
		private Int64? duration = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: starttime
		/// </summary>
		/// <!--<FN N="T:starttime"/>-->
		private Int64? startTime = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: endtime
		/// </summary>
		/// <!--<FN N="T:endtime"/>-->
		private Int64? endTime = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: playcount
		/// </summary>
		/// <!--<FN N="T:playcount"/>-->
		private Int64? playCount = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: rating
		/// </summary>
		/// <!--<FN N="T:rating"/>-->
		private Int64? rating = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: relativevolumeadjustment
		/// </summary>
		/// <!--<FN N="T:relativevolumeadjustment"/>-->
		private Double? relativeVolumeAdjustment = default(Double?);

		/// <summary>
		/// Database Field Name: lastplaybacktime
		/// </summary>
		/// <!--<FN N="T:lastplaybacktime"/>-->
		private Int64? lastPlaybackTime = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: totalbytes
		/// </summary>
		/// <!--<FN N="T:totalbytes"/>-->
		private Int64? totalBytes = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: trackid
		/// </summary>
		/// <!--<FN N="T:trackid"/>-->
		private long trackId;

		/// <summary>
		/// Database Field Name: transportpropertiesdata
		/// </summary>
		/// <!--<FN N="T:transportpropertiesdata"/>-->
		private string transportPropertiesData;
		#endregion Table
	}
}
