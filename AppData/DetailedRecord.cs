/*
 * Loads two kinds of rows into memory through a SqliteDatabase and returns each kind as a
 * dictionary keyed by its 64-bit id. Each class has one static LoadAll that asks the database
 * object to build a command on the caller's connection and optional transaction, runs it once,
 * looks up every column position by name before reading, and then fills one new record per row.
 * Values are written straight into private fields, so once LoadAll returns, outside code can only
 * read the records through their getters. The two classes keep no shared state, and either loader
 * can be called on its own, in any order.
 */
namespace App.Data
{
    using System.Collections.Generic;
    using System;
    using System.Data;
    using System.Runtime.CompilerServices;
    /// <summary>
    /// Holds one row of the smaller result: an id, six optional integers, one text value and one
    /// byte array. The constructor does nothing, so every field starts at null or zero until
    /// LoadAll fills it.
    /// </summary>
    internal sealed class SummaryRecord2
    {
        public SummaryRecord2()
        {
        }
        
        /// <summary>
        /// Stays 0 when the id column is skipped, and 0 then also becomes this record's dictionary
        /// key.
        /// </summary>
        long id;
        internal long Id { get { return id; } }
        
        /// <summary>
        /// Null for a database NULL, for a value that is not a string, or when the column was
        /// skipped.
        /// </summary>
        string text1;
        
        internal string Text1 { get { return text1; } }
        
        /// <summary>
        /// Null means a database NULL, a value that was not a boxed long, or a column that was
        /// never read.
        /// </summary>
        long? number01 = default(long?);
        long? number02 = default(long?);
        long? number03 = default(long?);
        long? number04 = default(long?);
        long? number05 = default(long?);
        long? number06 = default(long?);
        
        internal long? Number01 { get { return number01; } }
        internal long? Number02 { get { return number02; } }
        internal long? Number03 { get { return number03; } }
        internal long? Number04 { get { return number04; } }
        internal long? Number05 { get { return number05; } }
        internal long? Number06 { get { return number06; } }
        
        /// <summary>
        /// The getter hands back this same array, so a caller that changes its bytes changes the
        /// record held in the dictionary.
        /// </summary>
        byte[] blob1;
        
        internal byte[] Blob1 { get { return blob1; } }
        
        /// <summary>
        /// Reads every row of the command's result and returns them keyed by id; with no rows the
        /// dictionary is empty, never null. The connection and transaction go to CreateCommand as
        /// given, and nothing here opens or closes the connection.
        /// </summary>
        internal static Dictionary<long, SummaryRecord2> 
            LoadAll(SqliteDatabase 
            database, System.Data.Common.DbConnection 
            connection, System.Data.Common.DbTransaction 
            transaction = null)
        {
            Dictionary<long, SummaryRecord2> result = new 
                Dictionary<long, SummaryRecord2>();
            // The command is created before the try, so if CreateCommand throws there is nothing
            // to dispose; from here on the finally block releases it.
            System.Data.Common.DbCommand command = 
                database.CreateCommand(StringTable.Get(18486), connection, transaction);
            // The reader declared inside is disposed when the try block ends, which comes before
            // the finally disposes the command, so the reader never outlives its command.
            try
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Each ordinal is looked up once per call so the loop below reads by index. A
                // negative ordinal skips that assignment and leaves the field at its default. Keys
                // 17864, 17873 and 17884 are the same lookups DetailedRecord uses for its id,
                // Number01 and Number02.
                var idOrdinal = reader.GetOrdinal(StringTable.Get(17864));
                var number01Ordinal = reader.GetOrdinal(StringTable.Get(17873));
                var number02Ordinal = reader.GetOrdinal(StringTable.Get(17884));
                var number03Ordinal = reader.GetOrdinal(StringTable.Get(18537));
                var number04Ordinal = reader.GetOrdinal(StringTable.Get(18268));
                var number05Ordinal = reader.GetOrdinal(StringTable.Get(18281));
                var number06Ordinal = reader.GetOrdinal(StringTable.Get(18560));
                var text1Ordinal = reader.GetOrdinal(StringTable.Get(18583));
                var blob1Ordinal = reader.GetOrdinal(StringTable.Get(18606));
                while (reader.Read())
                {
                    var record = new SummaryRecord2();
                    // Unboxing with (long) needs the stored value to be exactly a boxed long; a
                    // NULL or any other type throws InvalidCastException and ends the whole load.
                    if (idOrdinal >= 0) record.id = (long) reader.GetValue(idOrdinal);
                    // IsDBNull is checked first, then "as long?" turns any value that is not a
                    // boxed long into null instead of throwing. For example a boxed 7L gives 7,
                    // but a boxed int 7 gives null.
                    if (number01Ordinal >= 0) record.number01 = reader.IsDBNull(number01Ordinal) 
                          ? (long?) null : 
                    reader.GetValue(number01Ordinal) as long?;
                    if (number02Ordinal >= 0) record.number02 = reader.IsDBNull(number02Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number02Ordinal) as long?;
                    if (number03Ordinal >= 0) record.number03 = reader.IsDBNull(number03Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number03Ordinal) as long?;
                    if (number04Ordinal >= 0) record.number04 = reader.IsDBNull(number04Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number04Ordinal) as long?;
                    if (number05Ordinal >= 0) record.number05 = reader.IsDBNull(number05Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number05Ordinal) as long?;
                    if (number06Ordinal >= 0) record.number06 = reader.IsDBNull(number06Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number06Ordinal) as long?;
                    // Text and blob columns follow the same pattern: a value of another type, such
                    // as a number in the text column, becomes null rather than being converted.
                    if (text1Ordinal >= 0) record.text1 = reader.IsDBNull(text1Ordinal) 
                        ? (string) null
                        : 
                    reader.GetValue(text1Ordinal) as string;
                    if (blob1Ordinal >= 0) record.blob1 = reader.IsDBNull(blob1Ordinal) 
                        ? (byte[]) null
                        : 
                    reader.GetValue(blob1Ordinal) as byte[];
                    // The indexer overwrites rather than throwing, so if two rows share an id the
                    // later row wins; if the id column was skipped, every row lands on key 0 and
                    // only the last one survives.
                    result[record.id] = record;
                }
            }
            finally
            {
                // Runs whether the read succeeds or throws, so the command is released even when a
                // cast above fails.
                if (command != null) command.Dispose();
            }
            return result;
        }
    }
    /// <summary>
    /// Holds one row of the larger result: an id, thirteen optional integers, one optional
    /// floating-point value, three text values and two byte arrays, all filled only by LoadAll.
    /// </summary>
    internal sealed class DetailedRecord
    {
        public DetailedRecord()
        {
        }
        
        /// <summary>
        /// Zero until LoadAll reads it, and left at zero when the id column is skipped.
        /// </summary>
        long id;
        internal long Id { get { return id; } }
        
        long? number01 = default(long?);
        long? number02 = default(long?);
        long? number03 = default(long?);
        long? number04 = default(long?);
        long? number05 = default(long?);
        long? number06 = default(long?);
        long? number07 = default(long?);
        long? number08 = default(long?);
        long? number09 = default(long?);
        long? number10 = default(long?);
        long? number11 = default(long?);
        long? number12 = default(long?);
        long? number13 = default(long?);
        
        internal long? Number01 { get { return number01; } }
        internal long? Number02 { get { return number02; } }
        internal long? Number03 { get { return number03; } }
        internal long? Number04 { get { return number04; } }
        internal long? Number05 { get { return number05; } }
        internal long? Number06 { get { return number06; } }
        internal long? Number07 { get { return number07; } }
        internal long? Number08 { get { return number08; } }
        internal long? Number09 { get { return number09; } }
        internal long? Number10 { get { return number10; } }
        internal long? Number11 { get { return number11; } }
        internal long? Number12 { get { return number12; } }
        internal long? Number13 { get { return number13; } }
        
        /// <summary>
        /// Null when unread, when the column holds NULL, or when the stored value is not a double.
        /// </summary>
        double? ratio = default(double?);
        
        internal double? Ratio { get { return ratio; } }
        
        string text1;
        
        internal string Text1 { get { return text1; } }
        
        string text2;
        
        internal string Text2 { get { return text2; } }
        
        string text3;
        
        internal string Text3 { get { return text3; } }
        
        /// <summary>
        /// Like Blob2, returned by reference, so edits to the array through the getter reach the
        /// stored record.
        /// </summary>
        byte[] blob1;
        
        internal byte[] Blob1 { get { return blob1; } }
        
        byte[] blob2;
        
        internal byte[] Blob2 { get { return blob2; } }
        
        /// <summary>
        /// Same flow as SummaryRecord2.LoadAll with its own command and twenty column lookups. Each
        /// call builds a new dictionary and new records, so two calls give independent sets.
        /// </summary>
        internal static Dictionary<long, DetailedRecord> 
            LoadAll(SqliteDatabase 
            database, System.Data.Common.DbConnection 
            connection, System.Data.Common.DbTransaction 
            transaction = null)
        {
            Dictionary<long, DetailedRecord> result = new 
                Dictionary<long, DetailedRecord>();
            System.Data.Common.DbCommand command = 
                database.CreateCommand(StringTable.Get(17783), connection, transaction);
            try
            {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                var idOrdinal = reader.GetOrdinal(StringTable.Get(17864));
                var number01Ordinal = reader.GetOrdinal(StringTable.Get(17873));
                var number02Ordinal = reader.GetOrdinal(StringTable.Get(17884));
                var number03Ordinal = reader.GetOrdinal(StringTable.Get(17895));
                var number04Ordinal = reader.GetOrdinal(StringTable.Get(17944));
                var number05Ordinal = reader.GetOrdinal(StringTable.Get(17993));
                var number06Ordinal = reader.GetOrdinal(StringTable.Get(18042));
                var number07Ordinal = reader.GetOrdinal(StringTable.Get(18089));
                var number08Ordinal = reader.GetOrdinal(StringTable.Get(18132));
                var number09Ordinal = reader.GetOrdinal(StringTable.Get(18167));
                var number10Ordinal = reader.GetOrdinal(StringTable.Get(18198));
                var number11Ordinal = reader.GetOrdinal(StringTable.Get(18239));
                // Keys 18268 and 18281 are also looked up by SummaryRecord2, where they fill
                // Number04 and Number05 instead of Number12 and Number13.
                var number12Ordinal = reader.GetOrdinal(StringTable.Get(18268));
                var number13Ordinal = reader.GetOrdinal(StringTable.Get(18281));
                var ratioOrdinal = reader.GetOrdinal(StringTable.Get(18300));
                var text1Ordinal = reader.GetOrdinal(StringTable.Get(18319));
                var text2Ordinal = reader.GetOrdinal(StringTable.Get(18352));
                var text3Ordinal = reader.GetOrdinal(StringTable.Get(18387));
                var blob1Ordinal = reader.GetOrdinal(StringTable.Get(18414));
                var blob2Ordinal = reader.GetOrdinal(StringTable.Get(18447));
                while (reader.Read())
                {
                    var record = new DetailedRecord();
                    // Same rule as the other loader: the id must be a non-null boxed long or the
                    // cast throws and no dictionary is returned.
                    if (idOrdinal >= 0) record.id = (long) reader.GetValue(idOrdinal);
                    if (number01Ordinal >= 0) record.number01 = reader.IsDBNull(number01Ordinal) 
                          ? (long?) null : 
                    reader.GetValue(number01Ordinal) as long?;
                    if (number02Ordinal >= 0) record.number02 = reader.IsDBNull(number02Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number02Ordinal) as long?;
                    if (number03Ordinal >= 0) record.number03 = reader.IsDBNull(number03Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number03Ordinal) as long?;
                    if (number04Ordinal >= 0) record.number04 = reader.IsDBNull(number04Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number04Ordinal) as long?;
                    if (number05Ordinal >= 0) record.number05 = reader.IsDBNull(number05Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number05Ordinal) as long?;
                    if (number06Ordinal >= 0) record.number06 = reader.IsDBNull(number06Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number06Ordinal) as long?;
                    if (number07Ordinal >= 0) record.number07 = reader.IsDBNull(number07Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number07Ordinal) as long?;
                    if (number08Ordinal >= 0) record.number08 = reader.IsDBNull(number08Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number08Ordinal) as long?;
                    if (number09Ordinal >= 0) record.number09 = reader.IsDBNull(number09Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number09Ordinal) as long?;
                    if (number10Ordinal >= 0) record.number10 = reader.IsDBNull(number10Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number10Ordinal) as long?;
                    if (number11Ordinal >= 0) record.number11 = reader.IsDBNull(number11Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number11Ordinal) as long?;
                    if (number12Ordinal >= 0) record.number12 = reader.IsDBNull(number12Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number12Ordinal) as long?;
                    if (number13Ordinal >= 0) record.number13 = reader.IsDBNull(number13Ordinal) 
                        ? (long?) null
                        : 
                    reader.GetValue(number13Ordinal) as long?;
                    // "as double?" does no numeric conversion, so a boxed long such as 3L yields
                    // null rather than 3.0, while a boxed 0.5 yields 0.5.
                    if (ratioOrdinal >= 0) record.ratio = reader.IsDBNull(ratioOrdinal) 
                        ? (double?) null
                        : 
                    reader.GetValue(ratioOrdinal) as double?;
                    if (text1Ordinal >= 0) record.text1 = reader.IsDBNull(text1Ordinal) 
                        ? (string) null
                        : 
                    reader.GetValue(text1Ordinal) as string;
                    if (text2Ordinal >= 0) record.text2 = reader.IsDBNull(text2Ordinal) 
                        ? (string) null
                        : 
                    reader.GetValue(text2Ordinal) as string;
                    if (text3Ordinal >= 0) record.text3 = reader.IsDBNull(text3Ordinal) 
                        ? (string) null
                        : 
                    reader.GetValue(text3Ordinal) as string;
                    if (blob1Ordinal >= 0) record.blob1 = reader.IsDBNull(blob1Ordinal) 
                        ? (byte[]) null
                        : 
                    reader.GetValue(blob1Ordinal) as byte[];
                    if (blob2Ordinal >= 0) record.blob2 = reader.IsDBNull(blob2Ordinal) 
                        ? (byte[]) null
                        : 
                    reader.GetValue(blob2Ordinal) as byte[];
                    // Duplicate ids overwrite as in SummaryRecord2, so the dictionary can hold
                    // fewer entries than the number of rows read.
                    result[record.id] = record;
                }
            }
            finally
            {
                // Disposing here also covers an exception thrown partway through the loop; records
                // built so far are dropped because result is never returned.
                if (command != null) command.Dispose();
            }
            return result;
        }
    }
}
