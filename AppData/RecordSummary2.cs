/*
 * Loads a narrower set of columns into RecordSummary2 objects keyed by Id, using the same steps as
 * RecordDetail.LoadAll. It builds one command on the caller's connection and optional transaction,
 * resolves column positions once, then copies each row into a new object. Its query and several
 * column-name lookups differ from RecordDetail's, while others reuse the same StringTable numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace App.Data
{
    /// <summary>
    /// Nullable properties keep a database NULL apart from a stored value; Id alone is a plain long
    /// and stays 0 unless read.
    /// </summary>
    internal sealed class RecordSummary2
    {
        internal long Id { get; private set; }
        internal System.Nullable<long> Amount { get; private set; }
        internal System.Nullable<long> Quantity { get; private set; }
        internal System.Nullable<long> Total { get; private set; }
        internal System.Nullable<long> Ceiling { get; private set; }
        internal System.Nullable<long> Floor { get; private set; }
        internal System.Nullable<long> Rank { get; private set; }
        internal string Label { get; private set; }
        internal byte[] Content { get; private set; }

        internal static Dictionary<Int64, RecordSummary2> LoadAll(
            SqliteDatabase Db, DbConnection DbCon, DbTransaction DbTrans = null)
        {
            Dictionary<Int64, RecordSummary2> output = new Dictionary<long, RecordSummary2>();

            using (DbCommand cmd = Db.CreateCommand(StringTable.Get(18486), DbCon, DbTrans))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                int ordId = reader.GetOrdinal(StringTable.Get(17864));
                int ordAmount = reader.GetOrdinal(StringTable.Get(17873));
                int ordQuantity = reader.GetOrdinal(StringTable.Get(17884));
                // Total, Rank, Label and Content use StringTable numbers that RecordDetail does
                // not use, so they may name different columns than RecordDetail's properties of
                // the same name.
                int ordTotal = reader.GetOrdinal(StringTable.Get(18537));
                int ordCeiling = reader.GetOrdinal(StringTable.Get(18268));
                int ordFloor = reader.GetOrdinal(StringTable.Get(18281));
                int ordRank = reader.GetOrdinal(StringTable.Get(18560));
                int ordLabel = reader.GetOrdinal(StringTable.Get(18583));
                int ordContent = reader.GetOrdinal(StringTable.Get(18606));

                while (reader.Read())
                {
                    RecordSummary2 item = new RecordSummary2();

                    if (ordId >= 0)
                        item.Id = (Int64)reader.GetValue(ordId);
                    if (ordAmount >= 0)
                        item.Amount = (!reader.IsDBNull(ordAmount)) ? reader.GetValue(ordAmount) as Int64? : null;
                    if (ordQuantity >= 0)
                        item.Quantity = (!reader.IsDBNull(ordQuantity)) ? reader.GetValue(ordQuantity) as Int64? : null;
                    if (ordTotal >= 0)
                        item.Total = (!reader.IsDBNull(ordTotal)) ? reader.GetValue(ordTotal) as Int64? : null;
                    if (ordCeiling >= 0)
                        item.Ceiling = (!reader.IsDBNull(ordCeiling)) ? reader.GetValue(ordCeiling) as Int64? : null;
                    if (ordFloor >= 0)
                        item.Floor = (!reader.IsDBNull(ordFloor)) ? reader.GetValue(ordFloor) as Int64? : null;
                    if (ordRank >= 0)
                        item.Rank = (!reader.IsDBNull(ordRank)) ? reader.GetValue(ordRank) as Int64? : null;
                    if (ordLabel >= 0)
                        item.Label = (reader.IsDBNull(ordLabel)) ? null : reader.GetValue(ordLabel) as string;
                    if (ordContent >= 0)
                        item.Content = (reader.IsDBNull(ordContent)) ? null : reader.GetValue(ordContent) as byte[];

                    // A later row with the same Id replaces the earlier entry.
                    output[item.Id] = item;
                }
            }

            return output;
        }

    }
}
