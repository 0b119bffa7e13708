/*
 * Five sealed record classes each turn every row of one query into plain objects through a static
 * LoadAll that takes a SqliteDatabase, a connection and an optional transaction. Each LoadAll
 * builds a command from StringTable text and opens a reader. It resolves the column ordinals once
 * by name, then copies each row into a fresh record, turning DBNull into null for nullable
 * columns. Record fields are written only inside their own class's LoadAll and are read through
 * getters. Three classes return dictionaries keyed by a long column, and two return lists that
 * keep rows in read order.
 */
namespace App.Data {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;


    /// <summary>
    /// Holds one row made of a long key, a text value and a byte array. A field keeps its default
    /// of 0 or null when its ordinal is negative. The text and bytes are also null when the stored
    /// value is DBNull or has a different type.
    /// </summary>
    internal sealed class KeyedBlobRecord {

        long id;

        string name;

        byte[] data;

        public KeyedBlobRecord()
        {
        }

        internal long Id
        {
            get
            {
                return id;
            }
        }

        internal string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// The getter hands back the stored array itself, not a copy, so changes made through it
        /// are seen by every holder of this record.
        /// </summary>
        internal byte[] Data
        {
            get
            {
                return data;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call, holding one entry per distinct id. The transaction
        /// goes to CreateCommand exactly as given and is null by default.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, KeyedBlobRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction 
        transaction = null)
        {
            System.Collections.Generic.Dictionary<long, KeyedBlobRecord> result = new System.Collections.Generic.Dictionary<long, KeyedBlobRecord>();
            // The command is created before the try block. If CreateCommand throws, there is
            // nothing to dispose. Once the command exists, the finally block disposes it even when
            // ExecuteReader or a row conversion throws.
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(19770), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Ordinals are looked up once, before the loop, so each row is then read by index
                // rather than by name.
                int idOrdinal = reader.GetOrdinal(StringTable.Get(19819));
                int nameOrdinal = reader.GetOrdinal(StringTable.Get(19838));
                int dataOrdinal = reader.GetOrdinal(StringTable.Get(19851));
                while (reader.Read()) {
                    KeyedBlobRecord record = new KeyedBlobRecord();
                    // A field is filled only when its ordinal is non-negative. Otherwise the id
                    // stays 0, and every row would then land on key 0.
                    if ((idOrdinal >= 0)) {
                        // This unboxing cast needs the value to be a boxed Int64. A DBNull or a
                        // boxed Int32 throws InvalidCastException, which ends the load with no
                        // result returned.
                        record.id = ((long)(reader.GetValue(idOrdinal)));
                    }
                    if ((nameOrdinal >= 0)) {
                        // The DBNull test comes first. The as string cast then turns any
                        // non-string value, such as a stored number, into null rather than an
                        // error.
                        record.name = ((reader.IsDBNull(nameOrdinal) == true) ? null 
                                    : (reader.GetValue(nameOrdinal) as string));
                    }
                    if ((dataOrdinal >= 0)) {
                        // The same rule applies here: DBNull or a value that is not a byte array
                        // both give null.
                        record.data = ((reader.IsDBNull(dataOrdinal) == true) ? null 
                                    : (reader.GetValue(dataOrdinal) as byte[]));
                    }
                    // Assigning through the indexer lets a later row with the same id replace an
                    // earlier one without throwing. For example, rows (5, "a") and (5, "b") leave
                    // one entry, whose name is "b".
                    result[record.id] = record;
                }
            }
            finally {
                // The using declaration closes the reader at the end of the try block, before this
                // finally block runs. The reader is therefore always released before its command.
                if ((command != null)) {
                    command.Dispose();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Holds one row with a long id, a text value and two optional long values. The optional values
    /// default to null until LoadAll fills them.
    /// </summary>
    internal sealed class NullableKeyRecord {

        long id;

        string name;

        System.Nullable<long> parentId = null;

        System.Nullable<long> ownerId = null;

        public NullableKeyRecord()
        {
        }

        internal long Id
        {
            get
            {
                return id;
            }
        }

        internal string Name
        {
            get
            {
                return name;
            }
        }

        internal System.Nullable<long> ParentId
        {
            get
            {
                return parentId;
            }
        }

        internal System.Nullable<long> OwnerId
        {
            get
            {
                return ownerId;
            }
        }

        internal static System.Collections.Generic.Dictionary<long, NullableKeyRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction 
        transaction = null)
        {
            System.Collections.Generic.Dictionary<long, NullableKeyRecord> result = new System.Collections.Generic.Dictionary<long, NullableKeyRecord>();
            // The flow matches KeyedBlobRecord.LoadAll: one command, ordinals resolved once, one
            // record per row, and the command disposed in finally.
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(19866), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int idOrdinal = reader.GetOrdinal(StringTable.Get(17873));
                int nameOrdinal = reader.GetOrdinal(StringTable.Get(19919));
                int parentIdOrdinal = reader.GetOrdinal(StringTable.Get(19932));
                int ownerIdOrdinal = reader.GetOrdinal(StringTable.Get(19947));
                while (reader.Read()) {
                    NullableKeyRecord record = new NullableKeyRecord();
                    if ((idOrdinal >= 0)) {
                        // The id needs a non-null Int64 value, or the cast throws.
                        record.id = ((long)(reader.GetValue(idOrdinal)));
                    }
                    if ((nameOrdinal >= 0)) {
                        record.name = ((reader.IsDBNull(nameOrdinal) == true) ? null
                                    : (reader.GetValue(nameOrdinal) as string));
                    }
                    if ((parentIdOrdinal >= 0)) {
                        // The as long? cast gives a value only for a boxed Int64. A boxed Int32
                        // such as 7 becomes null, which looks the same as a DBNull column.
                        record.parentId = ((reader.IsDBNull(parentIdOrdinal) == true) ? null 
                                    : (reader.GetValue(parentIdOrdinal) as System.Nullable<long>));
                    }
                    if ((ownerIdOrdinal >= 0)) {
                        // The owner column follows the same null and type rule as the parent
                        // column above.
                        record.ownerId = ((reader.IsDBNull(ownerIdOrdinal) == true) ? null 
                                    : (reader.GetValue(ownerIdOrdinal) as System.Nullable<long>));
                    }
                    // Rows that repeat an id overwrite earlier ones, so the dictionary keeps only
                    // the last row read for each id.
                    result[record.id] = record;
                }
            }
            finally {
                if ((command != null)) {
                    command.Dispose();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Holds one wide row: a long id, eight optional long values and three text values. Every field
    /// is filled independently of the others.
    /// </summary>
    internal sealed class DetailRecord {

        long id;

        System.Nullable<long> firstOptional = null;

        System.Nullable<long> secondOptional = null;

        System.Nullable<long> thirdOptional = null;

        System.Nullable<long> fourthOptional = null;

        System.Nullable<long> fifthOptional = null;

        System.Nullable<long> sixthOptional = null;

        System.Nullable<long> seventhOptional = null;

        System.Nullable<long> eighthOptional = null;

        string firstText;

        string secondText;

        string thirdText;

        public DetailRecord()
        {
        }

        internal long Id
        {
            get
            {
                return id;
            }
        }

        internal System.Nullable<long> FirstOptional
        {
            get
            {
                return firstOptional;
            }
        }

        internal System.Nullable<long> SecondOptional
        {
            get
            {
                return secondOptional;
            }
        }

        internal System.Nullable<long> ThirdOptional
        {
            get
            {
                return thirdOptional;
            }
        }

        internal System.Nullable<long> FourthOptional
        {
            get
            {
                return fourthOptional;
            }
        }

        internal System.Nullable<long> FifthOptional
        {
            get
            {
                return fifthOptional;
            }
        }

        internal System.Nullable<long> SixthOptional
        {
            get
            {
                return sixthOptional;
            }
        }

        internal System.Nullable<long> SeventhOptional
        {
            get
            {
                return seventhOptional;
            }
        }

        internal System.Nullable<long> EighthOptional
        {
            get
            {
                return eighthOptional;
            }
        }

        internal string FirstText
        {
            get
            {
                return firstText;
            }
        }

        internal string SecondText
        {
            get
            {
                return secondText;
            }
        }

        internal string ThirdText
        {
            get
            {
                return thirdText;
            }
        }

        internal static System.Collections.Generic.Dictionary<long, DetailRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction 
        transaction = null)
        {
            System.Collections.Generic.Dictionary<long, DetailRecord> result = new System.Collections.Generic.Dictionary<long, DetailRecord>();
            // The flow matches the other LoadAll methods in this namespace; only the query text
            // and the column set differ.
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(19958), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Twelve ordinals are resolved before any row is read. A field whose ordinal is
                // negative keeps null, or 0 in the case of the id.
                int idOrdinal = reader.GetOrdinal(StringTable.Get(17864));
                int firstOptionalOrdinal = reader.GetOrdinal(StringTable.Get(17873));
                int secondOptionalOrdinal = reader.GetOrdinal(StringTable.Get(17884));
                int thirdOptionalOrdinal = reader.GetOrdinal(StringTable.Get(20011));
                int fourthOptionalOrdinal = reader.GetOrdinal(StringTable.Get(20042));
                int fifthOptionalOrdinal = reader.GetOrdinal(StringTable.Get(18268));
                int sixthOptionalOrdinal = reader.GetOrdinal(StringTable.Get(18281));
                int seventhOptionalOrdinal = reader.GetOrdinal(StringTable.Get(20055));
                int eighthOptionalOrdinal = reader.GetOrdinal(StringTable.Get(19464));
                int firstTextOrdinal = reader.GetOrdinal(StringTable.Get(19541));
                int secondTextOrdinal = reader.GetOrdinal(StringTable.Get(18352));
                int thirdTextOrdinal = reader.GetOrdinal(StringTable.Get(19560));
                while (reader.Read()) {
                    DetailRecord record = new DetailRecord();
                    if ((idOrdinal >= 0)) {
                        // The id cast throws on DBNull or on any type other than Int64.
                        record.id = ((long)(reader.GetValue(idOrdinal)));
                    }
                    if ((firstOptionalOrdinal >= 0)) {
                        // Each of the eight optional columns uses this pattern. DBNull gives null,
                        // a boxed Int64 gives its value, and any other boxed type also gives null.
                        record.firstOptional = ((reader.IsDBNull(firstOptionalOrdinal) == true) ? null 
                                        : (reader.GetValue(firstOptionalOrdinal) as System.Nullable<long>));
                    }
                    if ((secondOptionalOrdinal >= 0)) {
                        record.secondOptional = ((reader.IsDBNull(secondOptionalOrdinal) == true) ? null 
                                        : (reader.GetValue(secondOptionalOrdinal) as System.Nullable<long>));
                    }
                    if ((thirdOptionalOrdinal >= 0)) {
                        record.thirdOptional = ((reader.IsDBNull(thirdOptionalOrdinal) == true) ? null 
                                        : (reader.GetValue(thirdOptionalOrdinal) as System.Nullable<long>));
                    }
                    if ((fourthOptionalOrdinal >= 0)) {
                        record.fourthOptional = ((reader.IsDBNull(fourthOptionalOrdinal) == true) ? null 
                                        : (reader.GetValue(fourthOptionalOrdinal) as System.Nullable<long>));
                    }
                    if ((fifthOptionalOrdinal >= 0)) {
                        record.fifthOptional = ((reader.IsDBNull(fifthOptionalOrdinal) == true) ? null 
                                        : (reader.GetValue(fifthOptionalOrdinal) as System.Nullable<long>));
                    }
                    if ((sixthOptionalOrdinal >= 0)) {
                        record.sixthOptional = ((reader.IsDBNull(sixthOptionalOrdinal) == true) ? null 
                                        : (reader.GetValue(sixthOptionalOrdinal) as System.Nullable<long>));
                    }
                    if ((seventhOptionalOrdinal >= 0)) {
                        record.seventhOptional = ((reader.IsDBNull(seventhOptionalOrdinal) == true) ? null 
                                        : (reader.GetValue(seventhOptionalOrdinal) as System.Nullable<long>));
                    }
                    if ((eighthOptionalOrdinal >= 0)) {
                        record.eighthOptional = ((reader.IsDBNull(eighthOptionalOrdinal) == true) ? null 
                                        : (reader.GetValue(eighthOptionalOrdinal) as System.Nullable<long>));
                    }
                    if ((firstTextOrdinal >= 0)) {
                        // Each of the three text columns becomes null for DBNull and for any
                        // non-string value.
                        record.firstText = ((reader.IsDBNull(firstTextOrdinal) == true) ? null 
                                        : (reader.GetValue(firstTextOrdinal) as string));
                    }
                    if ((secondTextOrdinal >= 0)) {
                        record.secondText = ((reader.IsDBNull(secondTextOrdinal) == true) ? null 
                                        : (reader.GetValue(secondTextOrdinal) as string));
                    }
                    if ((thirdTextOrdinal >= 0)) {
                        record.thirdText = ((reader.IsDBNull(thirdTextOrdinal) == true) ? null 
                                        : (reader.GetValue(thirdTextOrdinal) as string));
                    }
                    // A repeated id keeps only the last row read, so the dictionary can hold fewer
                    // entries than the query returned.
                    result[record.id] = record;
                }
            }
            finally {
                if ((command != null)) {
                    command.Dispose();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Holds one row with two required long keys and one optional long value. Neither key is unique
    /// by itself, so the rows are collected in a list.
    /// </summary>
    internal sealed class PairRecord {

        long firstKey;

        long secondKey;

        System.Nullable<long> optionalValue = null;

        public PairRecord()
        {
        }

        internal long FirstKey
        {
            get
            {
                return firstKey;
            }
        }

        internal long SecondKey
        {
            get
            {
                return secondKey;
            }
        }

        internal System.Nullable<long> OptionalValue
        {
            get
            {
                return optionalValue;
            }
        }

        internal static System.Collections.Generic.List<PairRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction 
        transaction = null)
        {
            // The list keeps every row in the order the reader returns them, duplicates included.
            // For example, two identical rows (1, 2, null) yield two separate records.
            System.Collections.Generic.List<PairRecord> result = new System.Collections.Generic.List<PairRecord>();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(20307), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int firstKeyOrdinal = reader.GetOrdinal(StringTable.Get(20364));
                int secondKeyOrdinal = reader.GetOrdinal(StringTable.Get(17613));
                int optionalValueOrdinal = reader.GetOrdinal(StringTable.Get(20385));
                while (reader.Read()) {
                    PairRecord record = new PairRecord();
                    if ((firstKeyOrdinal >= 0)) {
                        // Both keys are unboxed directly, so a DBNull or a non-Int64 value in
                        // either column throws and ends the load.
                        record.firstKey = ((long)(reader.GetValue(firstKeyOrdinal)));
                    }
                    if ((secondKeyOrdinal >= 0)) {
                        record.secondKey = ((long)(reader.GetValue(secondKeyOrdinal)));
                    }
                    if ((optionalValueOrdinal >= 0)) {
                        // The optional value is null for DBNull and for any boxed type other than
                        // Int64.
                        record.optionalValue = ((reader.IsDBNull(optionalValueOrdinal) == true) ? null 
                                        : (reader.GetValue(optionalValueOrdinal) as System.Nullable<long>));
                    }
                    // Add appends without any key check, so nothing is overwritten.
                    result.Add(record);
                }
            }
            finally {
                // As in the other loaders, the reader is closed before the command is disposed,
                // and disposal also happens when a row fails.
                if ((command != null)) {
                    command.Dispose();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Has the same shape as PairRecord, with two required long keys and an optional long value. It
    /// is filled from its own query and column names.
    /// </summary>
    internal sealed class LinkRecord3 {

        long firstKey;

        long secondKey;

        System.Nullable<long> optionalValue = null;

        public LinkRecord3()
        {
        }

        internal long FirstKey
        {
            get
            {
                return firstKey;
            }
        }

        internal long SecondKey
        {
            get
            {
                return secondKey;
            }
        }

        internal System.Nullable<long> OptionalValue
        {
            get
            {
                return optionalValue;
            }
        }

        internal static System.Collections.Generic.List<LinkRecord3> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction 
        transaction = null)
        {
            // Returns a new list on every call, in read order, with no merging of repeated key
            // pairs.
            System.Collections.Generic.List<LinkRecord3> result = new System.Collections.Generic.List<LinkRecord3>();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(20414), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                int firstKeyOrdinal = reader.GetOrdinal(StringTable.Get(20463));
                int secondKeyOrdinal = reader.GetOrdinal(StringTable.Get(20484));
                int optionalValueOrdinal = reader.GetOrdinal(StringTable.Get(20505));
                while (reader.Read()) {
                    LinkRecord3 record = new LinkRecord3();
                    if ((firstKeyOrdinal >= 0)) {
                        // The first key must be a non-null Int64 or the cast throws.
                        record.firstKey = ((long)(reader.GetValue(firstKeyOrdinal)));
                    }
                    if ((secondKeyOrdinal >= 0)) {
                        // The second key follows the same rule as the first, so rows with a null
                        // in either key column cannot be loaded.
                        record.secondKey = ((long)(reader.GetValue(secondKeyOrdinal)));
                    }
                    if ((optionalValueOrdinal >= 0)) {
                        // A boxed Int64 gives a value here, while DBNull or any other type gives
                        // null.
                        record.optionalValue = ((reader.IsDBNull(optionalValueOrdinal) == true) ? null 
                                        : (reader.GetValue(optionalValueOrdinal) as System.Nullable<long>));
                    }
                    // Every row becomes one list entry, so the list's count equals the number of
                    // rows read.
                    result.Add(record);
                }
            }
            finally {
                // Disposing the command here runs after the reader's using declaration has already
                // closed the reader.
                if ((command != null)) {
                    command.Dispose();
                }
            }
            return result;
        }
    }
}
