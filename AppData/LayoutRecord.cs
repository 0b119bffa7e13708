/*
 * Loads every row of one query into LayoutRecord objects keyed by id, following the same pattern:
 * column ordinals are resolved once, then each row is copied field by field. Id, width, height and
 * the four edge values are unboxed as Int64 and cannot hold nulls. Caption, slug, image, label and
 * rank map database nulls to null. The query and column names are looked up through StringTable.
 */
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
namespace App.Data
{
	sealed class LayoutRecord
	{
		internal long Id
		{
			get
			{
				return id;
			}
		}
		internal string Caption
		{
			get
			{
				return caption;
			}
		}
		internal string Slug
		{
			get
			{
				return slug;
			}
		}
		internal long Width
		{
			get
			{
				return width;
			}
		}
		internal long Height
		{
			get
			{
				return height;
			}
		}
		internal byte[] Image
		{
			get
			{
				return image;
			}
		}
		internal long Left
		{
			get
			{
				return left;
			}
		}
		internal long Top
		{
			get
			{
				return top;
			}
		}
		internal long Right
		{
			get
			{
				return right;
			}
		}
		internal long Bottom
		{
			get
			{
				return bottom;
			}
		}
		internal string Label
		{
			get
			{
				return label;
			}
		}
		internal long? Rank
		{
			get
			{
				return rank;
			}
		}
		long id;
		string slug;
		long width;
		long height;
		byte[] image;
		/// <summary>
		/// The empty string survives only when the caption column is skipped; a database null in
		/// that column overwrites it with null. For example, a row whose caption is null yields
		/// Caption == null, not "".
		/// </summary>
		string caption = "";
		long left;
		long top;
		long right;
		long bottom;
		long? rank = null;
		string label;
		/// <summary>
		/// Returns a fresh dictionary, which is empty when there are no rows; the optional
		/// transaction lets the read run inside a caller's open transaction.
		/// </summary>
		internal static Dictionary<long, LayoutRecord> LoadLayouts(SqliteDatabase database, DbConnection connection, DbTransaction transaction = null)
		{
			Dictionary<long, LayoutRecord> result = new Dictionary<long, LayoutRecord>();
			using (DbCommand command = database.CreateCommand(StringTable.Get(10890), connection, transaction))
			{
				using DbDataReader reader = command.ExecuteReader();
				int idOrdinal = reader.GetOrdinal(StringTable.Get(10929));
				int captionOrdinal = reader.GetOrdinal(StringTable.Get(10948));
				int slugOrdinal = reader.GetOrdinal(StringTable.Get(10959));
				int widthOrdinal = reader.GetOrdinal(StringTable.Get(10980));
				int heightOrdinal = reader.GetOrdinal(StringTable.Get(10222));
				int imageOrdinal = reader.GetOrdinal(StringTable.Get(10172));
				int leftOrdinal = reader.GetOrdinal(StringTable.Get(10197));
				int topOrdinal = reader.GetOrdinal(StringTable.Get(11013));
				int rightOrdinal = reader.GetOrdinal(StringTable.Get(11046));
				int bottomOrdinal = reader.GetOrdinal(StringTable.Get(11069));
				int labelOrdinal = reader.GetOrdinal(StringTable.Get(11102));
				int rankOrdinal = reader.GetOrdinal(StringTable.Get(11119));
				// Each row gets a new record, so a skipped column leaves that record's field at
				// its default, for example 0 for left or null for label.
				while (reader.Read())
				{
					LayoutRecord record = new LayoutRecord();
					if (idOrdinal >= 0)
					{
						record.id = (long)reader.GetValue(idOrdinal);
					}
					if (captionOrdinal >= 0)
					{
						record.caption = (reader.IsDBNull(captionOrdinal) ? null : reader.GetValue(captionOrdinal) as string);
					}
					if (slugOrdinal >= 0)
					{
						record.slug = (reader.IsDBNull(slugOrdinal) ? null : reader.GetValue(slugOrdinal) as string);
					}
					if (widthOrdinal >= 0)
					{
						// A plain cast, as with the edge values below, so a null or a non-Int64
						// width throws InvalidCastException and aborts the whole load with no
						// partial dictionary returned.
						record.width = (long)reader.GetValue(widthOrdinal);
					}
					if (heightOrdinal >= 0)
					{
						record.height = (long)reader.GetValue(heightOrdinal);
					}
					if (imageOrdinal >= 0)
					{
						record.image = (reader.IsDBNull(imageOrdinal) ? null : reader.GetValue(imageOrdinal) as byte[]);
					}
					if (leftOrdinal >= 0)
					{
						record.left = (long)reader.GetValue(leftOrdinal);
					}
					if (topOrdinal >= 0)
					{
						record.top = (long)reader.GetValue(topOrdinal);
					}
					if (rightOrdinal >= 0)
					{
						record.right = (long)reader.GetValue(rightOrdinal);
					}
					if (bottomOrdinal >= 0)
					{
						record.bottom = (long)reader.GetValue(bottomOrdinal);
					}
					if (labelOrdinal >= 0)
					{
						record.label = (reader.IsDBNull(labelOrdinal) ? null : reader.GetValue(labelOrdinal) as string);
					}
					if (rankOrdinal >= 0)
					{
						// Rank is the only nullable long here, so a missing rank becomes null
						// rather than 0.
						record.rank = (reader.IsDBNull(rankOrdinal) ? (long?)null : reader.GetValue(rankOrdinal) as long?);
					}
					// A duplicate id overwrites the earlier entry, so only the last row with that
					// id is kept.
					result[record.id] = record;
				}
			}
			return result;
		}
	}
}
