using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: PlaylistTrack
	
	// Implementation of the Database Table
	
	sealed class PlaylistTrackRecord
	{
		
		
		#region Constructor
		
		#endregion
		
		#region Object Public Properties
		internal long PlaylistId
		{
			get
			{
				return this.playlistId;
			}
		}
		
		internal long TrackId
		{
			get
			{
				return this.trackId;
			}
		}
		
		internal long SortOrder
		{
			get
			{
				return this.sortOrder;
			}
		}
		
		internal long UpdateCounter
		{
			get
			{
				return this.updateCounter;
			}
		}
		#endregion
		
		#region Table
		
		/// <summary>
		/// Database Table Name: PlaylistTrack
		/// </summary>
		/// <!--<TN N="T"/>-->
		#region Table Methods
		
		/* Selects - Shared Methods */


		internal static Dictionary<Int64, PlaylistTrackRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			// The map is keyed by row order, not by playlistid: a playlist links many
			// tracks, and every row of the link table is kept.
			Dictionary<Int64, PlaylistTrackRecord> result = new Dictionary<Int64, PlaylistTrackRecord>();
			#region Command Setup
			DbCommand command =database.CreateCommand(@"SELECT * FROM PlaylistTrack;", connection, transaction);
			#endregion Command Setup
			#region Command Execute
			try
			{
				
				#region Read Results
				using DbDataReader reader = command.ExecuteReader();
				int playlistIdOrdinal = reader.GetOrdinal("playlistid");
				int trackIdOrdinal = reader.GetOrdinal("trackid");
				int sortOrderOrdinal = reader.GetOrdinal("playlistsortorder");
				int updateCounterOrdinal = reader.GetOrdinal("playlistupdatecounter");
				while (reader.Read())
				{
					PlaylistTrackRecord record = new PlaylistTrackRecord();
					
					// All four columns are cast directly with no NULL check. A NULL or non-integer
					// value in any of them throws InvalidCastException and ends the load.
					if (playlistIdOrdinal >= 0)
					{
						record.playlistId = (Int64) reader.GetValue(playlistIdOrdinal);
					}	
					
					if (trackIdOrdinal >= 0)
					{
						record.trackId = (Int64) reader.GetValue(trackIdOrdinal);
					}	
					
					if (sortOrderOrdinal >= 0)
					{
						record.sortOrder = (Int64) reader.GetValue(sortOrderOrdinal);
					}	
					
					if (updateCounterOrdinal >= 0)
					{
						record.updateCounter = (Int64) reader.GetValue(updateCounterOrdinal);
					}	
					result[result.Count] = record;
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
		private Int64 playlistId;

		/// <summary>
		/// Database Field Name: trackid
		/// </summary>
		/// <!--<FN N="T:trackid"/>-->
		private Int64 trackId;

		/// <summary>
		/// Database Field Name: playlistsortorder
		/// </summary>
		/// <!--<FN N="T:playlistsortorder"/>-->
		private Int64 sortOrder;

		/// <summary>
		/// Database Field Name: playlistupdatecounter
		/// </summary>
		/// <!--<FN N="T:playlistupdatecounter"/>-->
		private Int64 updateCounter;
		#endregion Table
	}
}
