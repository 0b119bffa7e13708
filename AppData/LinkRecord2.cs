/*
 * Loads the rows returned by one database command into LinkRecord2 objects keyed by their long
 * key. LoadAll resolves five column ordinals by names from StringTable, then for each row creates
 * a record and fills its private key and four nullable long fields, which the read-only properties
 * return unchanged. The reader is disposed at the end of the try block and the command afterwards
 * in finally.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace App.Data {
    internal sealed class LinkRecord2 {
        /// <summary>
        /// Remains 0 if the key ordinal is negative, leaving every row under key 0 with only the
        /// last one kept.
        /// </summary>
        private long key;
        private System.Nullable<long> firstValue = default(System.Nullable<long>);
        private System.Nullable<long> secondValue = default(System.Nullable<long>);
        private System.Nullable<long> thirdValue = default(System.Nullable<long>);
        private System.Nullable<long> fourthValue = default(System.Nullable<long>);
        // constructor
        public LinkRecord2() {
        }
        
        // properties
        internal long Key {
            get {
                return this.key;
            }
        }
        
        internal System.Nullable<long> FirstValue {
            get {
                return this.firstValue;
            }
        }
        
        internal System.Nullable<long> SecondValue {
            get {
                return this.secondValue;
            }
        }
        
        internal System.Nullable<long> ThirdValue {
            get {
                return this.thirdValue;
            }
        }
        
        internal System.Nullable<long> FourthValue {
            get {
                return this.fourthValue;
            }
        }
        
        /// <summary>
        /// An empty result yields an empty dictionary; an exception while reading propagates after
        /// the command is disposed, and no partial dictionary is returned.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, LinkRecord2> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, LinkRecord2> result = new System.Collections.Generic.Dictionary<long, LinkRecord2>();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(18637), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // The first four names come from the same StringTable entries as
                // AttachmentRecord2's key, first, second and third columns; the fifth uses the
                // entry of DocumentRecord's seventh column.
                int keyOrdinal = reader.GetOrdinal(StringTable.Get(17864));
                int firstOrdinal = reader.GetOrdinal(StringTable.Get(17873));
                int secondOrdinal = reader.GetOrdinal(StringTable.Get(17884));
                int thirdOrdinal = reader.GetOrdinal(StringTable.Get(18537));
                int fourthOrdinal = reader.GetOrdinal(StringTable.Get(18686));
                while (reader.Read()) {
                    LinkRecord2 record = new LinkRecord2();
                    if ((0 <= keyOrdinal)) {
                        // Throws InvalidCastException for a NULL key or one boxed as a type other
                        // than long.
                        record.key = ((long)(reader.GetValue(keyOrdinal)));
                    }
                    if ((0 <= firstOrdinal)) {
                        // For example, a long 42 gives FirstValue 42, while NULL or a value boxed
                        // as int gives null.
                        record.firstValue = ((!reader.IsDBNull(firstOrdinal) ? reader.GetValue(firstOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= secondOrdinal)) {
                        record.secondValue = ((!reader.IsDBNull(secondOrdinal) ? reader.GetValue(secondOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= thirdOrdinal)) {
                        record.thirdValue = ((!reader.IsDBNull(thirdOrdinal) ? reader.GetValue(thirdOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= fourthOrdinal)) {
                        record.fourthValue = ((!reader.IsDBNull(fourthOrdinal) ? reader.GetValue(fourthOrdinal) as System.Nullable<long> : null));
                    }
                    // A repeated key replaces the earlier record instead of throwing.
                    result[record.key] = record;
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
}
