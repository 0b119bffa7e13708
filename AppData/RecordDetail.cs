/*
 * Reads every row returned by one stored SQL query into RecordDetail objects, keyed by each row's
 * Id. LoadAll builds the command through SqliteDatabase.CreateCommand on the caller's connection
 * and optional transaction. It resolves each column's position once by name, then walks the reader
 * and copies each column into the matching property. The query text and column names come from
 * StringTable lookups by number, not literals. Objects can only be filled by LoadAll, since every
 * setter is private.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Data
{
    /// <summary>
    /// Holds one row's values. Id is non-nullable and defaults to 0, while every other property is
    /// nullable so a database NULL stays distinct from a stored zero or empty value.
    /// </summary>
    internal sealed class RecordDetail
    {
        internal Int64 Id { get; private set; }
        internal Int64? Amount { get; private set; }
        internal Int64? Quantity { get; private set; }
        internal Int64? Total { get; private set; }
        internal Int64? Balance { get; private set; }
        internal Int64? Rank { get; private set; }
        internal Int64? Score { get; private set; }
        internal Int64? Weight { get; private set; }
        internal Int64? Offset { get; private set; }
        internal Int64? Limit { get; private set; }
        internal Int64? Margin { get; private set; }
        internal Int64? Interval { get; private set; }
        internal Int64? Ceiling { get; private set; }
        internal Int64? Floor { get; private set; }
        internal double? Ratio { get; private set; }
        internal string Label { get; private set; }
        internal string Title { get; private set; }
        internal string Note { get; private set; }
        internal byte[] Content { get; private set; }
        internal byte[] Thumbnail { get; private set; }

        /// <summary>
        /// Returns all rows as a Dictionary keyed by Id
        /// </summary>
        internal static Dictionary<Int64, RecordDetail> LoadAll(
            SqliteDatabase Db, DbConnection DbCon, DbTransaction DbTrans = null)
        {
            // An empty result set returns this empty dictionary rather than null.
            Dictionary<Int64, RecordDetail> output = new Dictionary<long, RecordDetail>();

            // The reader is disposed before the command when the block ends; the connection and
            // transaction belong to the caller and are left as they were.
            using (DbCommand cmd = Db.CreateCommand(StringTable.Get(17783), DbCon, DbTrans))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                // Positions are looked up once here so the loop reads each row by index instead of
                // by name; a property whose position is negative is left at its default.
                int ordId = reader.GetOrdinal(StringTable.Get(17864));
                int ordAmount = reader.GetOrdinal(StringTable.Get(17873));
                int ordQuantity = reader.GetOrdinal(StringTable.Get(17884));
                int ordTotal = reader.GetOrdinal(StringTable.Get(17895));
                int ordBalance = reader.GetOrdinal(StringTable.Get(17944));
                int ordRank = reader.GetOrdinal(StringTable.Get(17993));
                int ordScore = reader.GetOrdinal(StringTable.Get(18042));
                int ordWeight = reader.GetOrdinal(StringTable.Get(18089));
                int ordOffset = reader.GetOrdinal(StringTable.Get(18132));
                int ordLimit = reader.GetOrdinal(StringTable.Get(18167));
                int ordMargin = reader.GetOrdinal(StringTable.Get(18198));
                int ordInterval = reader.GetOrdinal(StringTable.Get(18239));
                int ordCeiling = reader.GetOrdinal(StringTable.Get(18268));
                int ordFloor = reader.GetOrdinal(StringTable.Get(18281));
                int ordRatio = reader.GetOrdinal(StringTable.Get(18300));
                int ordLabel = reader.GetOrdinal(StringTable.Get(18319));
                int ordTitle = reader.GetOrdinal(StringTable.Get(18352));
                int ordNote = reader.GetOrdinal(StringTable.Get(18387));
                int ordContent = reader.GetOrdinal(StringTable.Get(18414));
                int ordThumbnail = reader.GetOrdinal(StringTable.Get(18447));

                while (reader.Read())
                {
                    RecordDetail item = new RecordDetail();

                    // The unboxing cast needs a boxed Int64 and throws on NULL or any other type,
                    // so one row with a null or non-long Id stops the whole load with an
                    // exception.
                    if (ordId >= 0)
                        item.Id = (Int64)reader.GetValue(ordId);
                    // The as operator on a boxed value yields null when its runtime type is not
                    // exactly Int64, so a value boxed as Int32 would be stored as null, just like
                    // a database NULL.
                    if (ordAmount >= 0)
                        item.Amount = (!reader.IsDBNull(ordAmount)) ? reader.GetValue(ordAmount) as Int64? : null;
                    if (ordQuantity >= 0)
                        item.Quantity = (!reader.IsDBNull(ordQuantity)) ? reader.GetValue(ordQuantity) as Int64? : null;
                    if (ordTotal >= 0)
                        item.Total = (!reader.IsDBNull(ordTotal)) ? reader.GetValue(ordTotal) as Int64? : null;
                    if (ordBalance >= 0)
                        item.Balance = (!reader.IsDBNull(ordBalance)) ? reader.GetValue(ordBalance) as Int64? : null;
                    if (ordRank >= 0)
                        item.Rank = (!reader.IsDBNull(ordRank)) ? reader.GetValue(ordRank) as Int64? : null;
                    if (ordScore >= 0)
                        item.Score = (!reader.IsDBNull(ordScore)) ? reader.GetValue(ordScore) as Int64? : null;
                    if (ordWeight >= 0)
                        item.Weight = (!reader.IsDBNull(ordWeight)) ? reader.GetValue(ordWeight) as Int64? : null;
                    if (ordOffset >= 0)
                        item.Offset = (!reader.IsDBNull(ordOffset)) ? reader.GetValue(ordOffset) as Int64? : null;
                    if (ordLimit >= 0)
                        item.Limit = (!reader.IsDBNull(ordLimit)) ? reader.GetValue(ordLimit) as Int64? : null;
                    if (ordMargin >= 0)
                        item.Margin = (!reader.IsDBNull(ordMargin)) ? reader.GetValue(ordMargin) as Int64? : null;
                    if (ordInterval >= 0)
                        item.Interval = (!reader.IsDBNull(ordInterval)) ? reader.GetValue(ordInterval) as Int64? : null;
                    if (ordCeiling >= 0)
                        item.Ceiling = (!reader.IsDBNull(ordCeiling)) ? reader.GetValue(ordCeiling) as Int64? : null;
                    if (ordFloor >= 0)
                        item.Floor = (!reader.IsDBNull(ordFloor)) ? reader.GetValue(ordFloor) as Int64? : null;
                    // Ratio follows the same rule with double: a value boxed as Int64 or float
                    // gives null rather than being converted.
                    if (ordRatio >= 0)
                        item.Ratio = (!reader.IsDBNull(ordRatio)) ? reader.GetValue(ordRatio) as double? : null;
                    // Text and blob columns test IsDBNull first and also fall back to null when
                    // the value is not a string or byte array.
                    if (ordLabel >= 0)
                        item.Label = (reader.IsDBNull(ordLabel)) ? null : reader.GetValue(ordLabel) as string;
                    if (ordTitle >= 0)
                        item.Title = (reader.IsDBNull(ordTitle)) ? null : reader.GetValue(ordTitle) as string;
                    if (ordNote >= 0)
                        item.Note = (reader.IsDBNull(ordNote)) ? null : reader.GetValue(ordNote) as string;
                    if (ordContent >= 0)
                        item.Content = (reader.IsDBNull(ordContent)) ? null : reader.GetValue(ordContent) as byte[];
                    if (ordThumbnail >= 0)
                        item.Thumbnail = (reader.IsDBNull(ordThumbnail)) ? null : reader.GetValue(ordThumbnail) as byte[];

                    // The indexer overwrites on a duplicate key, so if two rows share Id 5 the one
                    // read later is kept; if the Id column is skipped every key is 0 and only the
                    // last row survives.
                    output[item.Id] = item;
                }
            }

            return output;
        }
    }
}
