using System;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	
	// Table Name: PlaylistTrack
	
	// Implementation of the Database Table
	
	sealed class CounterRecord2
	{
		
		
		#region Constructor
		
		#endregion
		
		#region Object Public Properties
		/// <summary>
		/// Alpha holds playlistid, Beta trackid, Gamma playlistsortorder and Delta
		/// playlistupdatecounter, as the field comments below record.
		/// </summary>
		internal long Alpha
		{
			get
			{
				return this.alpha;
			}
		}
		
		internal long Beta
		{
			get
			{
				return this.beta;
			}
		}
		
		internal long Gamma
		{
			get
			{
				return this.gamma;
			}
		}
		
		internal long Delta
		{
			get
			{
				return this.delta;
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


		internal static Dictionary<Int64, CounterRecord2> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			// The map is keyed by row order, not by playlistid (Alpha): a playlist links many
			// tracks, and every row of the link table is kept.
			Dictionary<Int64, CounterRecord2> result = new Dictionary<Int64, CounterRecord2>();
			#region Command Setup
			DbCommand command =database.CreateCommand(@"SELECT * FROM PlaylistTrack;", connection, transaction);
			#endregion Command Setup
			#region Command Execute
			try
			{
				
				#region Read Results
				using DbDataReader reader = command.ExecuteReader();
				int alphaOrdinal = reader.GetOrdinal("playlistid");
				int betaOrdinal = reader.GetOrdinal("trackid");
				int gammaOrdinal = reader.GetOrdinal("playlistsortorder");
				int deltaOrdinal = reader.GetOrdinal("playlistupdatecounter");
				while (reader.Read())
				{
					CounterRecord2 record = new CounterRecord2();
					
					// All four columns are cast directly with no NULL check. A NULL or non-integer
					// value in any of them throws InvalidCastException and ends the load.
					if (alphaOrdinal >= 0)
					{
						record.alpha = (Int64) reader.GetValue(alphaOrdinal);
					}	
					
					if (betaOrdinal >= 0)
					{
						record.beta = (Int64) reader.GetValue(betaOrdinal);
					}	
					
					if (gammaOrdinal >= 0)
					{
						record.gamma = (Int64) reader.GetValue(gammaOrdinal);
					}	
					
					if (deltaOrdinal >= 0)
					{
						record.delta = (Int64) reader.GetValue(deltaOrdinal);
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
		private Int64 alpha;

		/// <summary>
		/// Database Field Name: trackid
		/// </summary>
		/// <!--<FN N="T:trackid"/>-->
		private Int64 beta;

		/// <summary>
		/// Database Field Name: playlistsortorder
		/// </summary>
		/// <!--<FN N="T:playlistsortorder"/>-->
		private Int64 gamma;

		/// <summary>
		/// Database Field Name: playlistupdatecounter
		/// </summary>
		/// <!--<FN N="T:playlistupdatecounter"/>-->
		private Int64 delta;
		#endregion Table
	}
}
