/*
 * Loads the rows returned by one database command into AttachmentRecord2 objects held in a
 * dictionary by their key. LoadAll is the only code that writes the private fields: it resolves
 * each column's ordinal once by a name taken from StringTable, then walks the reader row by row,
 * creating a record and copying each column into the matching field. The properties only read
 * those fields back, so a record does not change after LoadAll returns it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace App.Data {
    internal sealed class AttachmentRecord2 {
        /// <summary>
        /// Stays 0 when the key ordinal is negative; then every row lands under key 0 and only the
        /// last one survives.
        /// </summary>
        private long key;
        private byte[] content;
        private byte[] thumbnail;
        /// <summary>
        /// Each nullable field is null both when its column holds database NULL and when its
        /// ordinal is negative.
        /// </summary>
        private System.Nullable<long> firstValue = default(System.Nullable<long>);
        private System.Nullable<long> secondValue = default(System.Nullable<long>);
        private System.Nullable<long> thirdValue = default(System.Nullable<long>);
        private System.Nullable<long> fourthValue = default(System.Nullable<long>);
        private System.Nullable<long> fifthValue = default(System.Nullable<long>);
        // constructor
        public AttachmentRecord2() {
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
        
        internal System.Nullable<long> FifthValue {
            get {
                return this.fifthValue;
            }
        }
        
        internal byte[] Content {
            get {
                return this.content;
            }
        }
        
        internal byte[] Thumbnail {
            get {
                return this.thumbnail;
            }
        }
        
        /// <summary>
        /// Returns an empty dictionary when the command yields no rows; the transaction defaults to
        /// null and is handed to CreateCommand along with the connection.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, AttachmentRecord2> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, AttachmentRecord2> result = new System.Collections.Generic.Dictionary<long, AttachmentRecord2>();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(18723), connection, transaction);
            try {
                System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Ordinals are looked up once, before the loop, so each row is read by position;
                // the key and first two columns use the same StringTable entries as the other
                // record loaders.
                int keyOrdinal = reader.GetOrdinal(StringTable.Get(17864));
                int firstOrdinal = reader.GetOrdinal(StringTable.Get(17873));
                int secondOrdinal = reader.GetOrdinal(StringTable.Get(17884));
                int thirdOrdinal = reader.GetOrdinal(StringTable.Get(18537));
                int fourthOrdinal = reader.GetOrdinal(StringTable.Get(18268));
                int fifthOrdinal = reader.GetOrdinal(StringTable.Get(18281));
                int contentOrdinal = reader.GetOrdinal(StringTable.Get(18762));
                int thumbnailOrdinal = reader.GetOrdinal(StringTable.Get(18783));
                while (reader.Read()) {
                    AttachmentRecord2 record = new AttachmentRecord2();
                    if ((0 <= keyOrdinal)) {
                        // A direct unboxing cast: a NULL key, or a value boxed as any type other
                        // than long, throws InvalidCastException.
                        record.key = ((long)(reader.GetValue(keyOrdinal)));
                    }
                    if ((0 <= firstOrdinal)) {
                        // The as-conversion to long? yields null, not an exception, when the
                        // stored value is boxed as another type such as int, so such a value reads
                        // the same as NULL.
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
                    if ((0 <= fifthOrdinal)) {
                        record.fifthValue = ((!reader.IsDBNull(fifthOrdinal) ? reader.GetValue(fifthOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= contentOrdinal)) {
                        // Both blob columns follow the same pattern: the array is kept as the
                        // reader returned it, and a value that is not a byte[] becomes null.
                        record.content = ((!reader.IsDBNull(contentOrdinal) ? reader.GetValue(contentOrdinal) as byte[] : null));
                    }
                    if ((0 <= thumbnailOrdinal)) {
                        record.thumbnail = ((!reader.IsDBNull(thumbnailOrdinal) ? reader.GetValue(thumbnailOrdinal) as byte[] : null));
                    }
                    // Indexer assignment instead of Add, so a repeated key replaces the earlier
                    // record rather than throwing.
                    result[record.key] = record;
                }
            }
            finally {
                // Runs even if ExecuteReader or GetOrdinal throws, so the command is disposed on
                // every path out of the try block.
                if ((command != null)) {
                    command.Dispose();
                }
            }
            return result;
        }
    }
}
