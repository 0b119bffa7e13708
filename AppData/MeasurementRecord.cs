using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: Track
	
	// Implementation of the Database Table
	
	sealed class MeasurementRecord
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
		
		internal long? Minimum
		{
			get
			{
				return this.minimum;
			}
		}
		
		internal long? Maximum
		{
			get
			{
				return this.maximum;
			}
		}
		
		internal long? Average
		{
			get
			{
				return this.average;
			}
		}
		
		internal long? Spread
		{
			get
			{
				return this.spread;
			}
		}
		
		internal long? Median
		{
			get
			{
				return this.median;
			}
		}
		
		internal long? Peak
		{
			get
			{
				return this.peak;
			}
		}
		
		internal long? Trough
		{
			get
			{
				return this.trough;
			}
		}
		
		internal double? Ratio
		{
			get
			{
				return this.ratio;
			}
		}
		
		internal long? Samples
		{
			get
			{
				return this.samples;
			}
		}
		
		internal long? Offset
		{
			get
			{
				return this.offset;
			}
		}
		
		internal long Revision
		{
			get
			{
				return this.revision;
			}
		}
		
		internal string Label
		{
			get
			{
				return this.label;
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


		internal static Dictionary<Int64, MeasurementRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			// Reads every row of Track into a map keyed by songid. An empty table gives an empty
			// map. The indexer is used rather than Add, so a later row with a songid already seen
			// replaces the earlier entry instead of throwing.
			Dictionary<Int64, MeasurementRecord> result = new Dictionary<Int64, MeasurementRecord>();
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
				// does not matter. Property names do not follow column names; the comment on each
				// field below gives its column.
				int recordIdOrdinal = reader.GetOrdinal("songid");
				int minimumOrdinal = reader.GetOrdinal("tracknumber");
				int maximumOrdinal = reader.GetOrdinal("volumenumber");
				int averageOrdinal = reader.GetOrdinal("duration");
				int spreadOrdinal = reader.GetOrdinal("starttime");
				int medianOrdinal = reader.GetOrdinal("endtime");
				int peakOrdinal = reader.GetOrdinal("playcount");
				int troughOrdinal = reader.GetOrdinal("rating");
				int ratioOrdinal = reader.GetOrdinal("relativevolumeadjustment");
				int samplesOrdinal = reader.GetOrdinal("lastplaybacktime");
				int offsetOrdinal = reader.GetOrdinal("totalbytes");
				
				int revisionOrdinal = reader.GetOrdinal("trackid");
				
				int labelOrdinal = reader.GetOrdinal("transportpropertiesdata");
				while (reader.Read())
				{
					MeasurementRecord record = new MeasurementRecord();
					
					if (recordIdOrdinal >= 0)
					{
						// songid is cast directly, so a NULL or non-integer value throws
						// InvalidCastException and ends the whole load.
						record.recordId = (Int64) reader.GetValue(recordIdOrdinal);
					}	
					
					
					
					if (minimumOrdinal >= 0)
					{
						// IsDBNull is checked first, so NULL becomes null. After that, "as" also
						// gives null, not an exception, for any value that is not a boxed Int64.
						record.minimum = (reader.IsDBNull(minimumOrdinal) ? (Int64?) null : reader.GetValue(minimumOrdinal) as Int64?);
					}	
					
					if (maximumOrdinal >= 0)
					{
						record.maximum = (reader.IsDBNull(maximumOrdinal) ? (Int64?) null : reader.GetValue(maximumOrdinal) as Int64?);
					}	
					
					if (averageOrdinal >= 0)
					{
						record.average = (reader.IsDBNull(averageOrdinal) ? (Int64?) null : reader.GetValue(averageOrdinal) as Int64?);
					}	
					
					if (spreadOrdinal >= 0)
					{
						record.spread = (reader.IsDBNull(spreadOrdinal) ? (Int64?) null : reader.GetValue(spreadOrdinal) as Int64?);
					}	
					
					if (medianOrdinal >= 0)
					{
						record.median = (reader.IsDBNull(medianOrdinal) ? (Int64?) null : reader.GetValue(medianOrdinal) as Int64?);
					}	
					
					if (peakOrdinal >= 0)
					{
						record.peak = (reader.IsDBNull(peakOrdinal) ? (Int64?) null : reader.GetValue(peakOrdinal) as Int64?);
					}	
					
					if (troughOrdinal >= 0)
					{
						record.trough = (reader.IsDBNull(troughOrdinal) ? (Int64?) null : reader.GetValue(troughOrdinal) as Int64?);
					}	
					
					if (ratioOrdinal >= 0)
					{
						// This follows the integer pattern. If GetValue returns anything other
						// than a Double, such as a boxed Int64, the value becomes null here.
						record.ratio = (reader.IsDBNull(ratioOrdinal) ? (double?) null : reader.GetValue(ratioOrdinal) as double?);
					}	
					
					if (samplesOrdinal >= 0)
					{
						record.samples = (reader.IsDBNull(samplesOrdinal) ? (Int64?) null : reader.GetValue(samplesOrdinal) as Int64?);
					}	
					
					if (offsetOrdinal >= 0)
					{
						record.offset = (reader.IsDBNull(offsetOrdinal) ? (Int64?) null : reader.GetValue(offsetOrdinal) as Int64?);
					}	
					
					
					if (revisionOrdinal >= 0)
					{
						// trackid gets the same direct cast as songid, so a NULL here also aborts
						// the load.
						record.revision = (Int64) reader.GetValue(revisionOrdinal);
					}	
					
					if (labelOrdinal >= 0)
					{
						// A value that GetValue does not return as a string becomes null through
						// "as".
						record.label = (reader.IsDBNull(labelOrdinal) ? (string) null : reader.GetValue(labelOrdinal) as string);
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
		private Int64? minimum = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: volumenumber
		/// </summary>
		/// <!--<FN N="T:volumenumber"/>-->
		private Int64? maximum = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: duration
		/// </summary>
		/// <!--<FN N="T:duration"/>-->
		private Int64? average = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: starttime
		/// </summary>
		/// <!--<FN N="T:starttime"/>-->
		private Int64? spread = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: endtime
		/// </summary>
		/// <!--<FN N="T:endtime"/>-->
		private Int64? median = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: playcount
		/// </summary>
		/// <!--<FN N="T:playcount"/>-->
		private Int64? peak = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: rating
		/// </summary>
		/// <!--<FN N="T:rating"/>-->
		private Int64? trough = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: relativevolumeadjustment
		/// </summary>
		/// <!--<FN N="T:relativevolumeadjustment"/>-->
		private Double? ratio = default(Double?);

		/// <summary>
		/// Database Field Name: lastplaybacktime
		/// </summary>
		/// <!--<FN N="T:lastplaybacktime"/>-->
		private Int64? samples = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: totalbytes
		/// </summary>
		/// <!--<FN N="T:totalbytes"/>-->
		private Int64? offset = new Int64?( 0L );

		/// <summary>
		/// Database Field Name: trackid
		/// </summary>
		/// <!--<FN N="T:trackid"/>-->
		private long revision;

		/// <summary>
		/// Database Field Name: transportpropertiesdata
		/// </summary>
		/// <!--<FN N="T:transportpropertiesdata"/>-->
		private string label;
		#endregion Table
	}
}
