/*
 * Loads every row returned by one database command into DocumentRecord objects keyed by their long
 * key. LoadAll resolves sixteen column ordinals by names from StringTable, then for each row
 * creates a record and writes its private fields directly: the key by an unboxing cast, and twelve
 * nullable longs, one string and two byte arrays through the same null-tolerant conversion. The
 * properties only return those fields, so records stay as loaded. The reader is disposed at the
 * end of the try block and the command afterwards in finally.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

namespace App.Data {
    /// <summary>
    /// The public parameterless constructor leaves every field at its default; only LoadAll, inside
    /// this class, assigns them.
    /// </summary>
    internal sealed class DocumentRecord {
        /// <summary>
        /// Zero when the key ordinal is negative; all rows then share key 0 in the result and only
        /// the last one is kept.
        /// </summary>
        private long key;
        private string title;
        private byte[] preview;
        private byte[] checksum;
        private System.Nullable<long> firstValue = default(System.Nullable<long>);
        private System.Nullable<long> secondValue = default(System.Nullable<long>);
        private System.Nullable<long> thirdValue = default(System.Nullable<long>);
        private System.Nullable<long> fourthValue = default(System.Nullable<long>);
        private System.Nullable<long> fifthValue = default(System.Nullable<long>);
        /// <summary>
        /// Filled like the other eleven nullable longs, with no range check, so any long value or
        /// null may appear here.
        /// </summary>
        private System.Nullable<long> mediaKind = default(System.Nullable<long>);
        private System.Nullable<long> seventhValue = default(System.Nullable<long>);
        private System.Nullable<long> eighthValue = default(System.Nullable<long>);
        private System.Nullable<long> ninthValue = default(System.Nullable<long>);
        private System.Nullable<long> tenthValue = default(System.Nullable<long>);
        private System.Nullable<long> eleventhValue = default(System.Nullable<long>);
        private System.Nullable<long> twelfthValue = default(System.Nullable<long>);
        // constructor
        public DocumentRecord() {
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
        
        internal System.Nullable<long> MediaKind {
            get {
                return this.mediaKind;
            }
        }
        
        internal System.Nullable<long> SeventhValue {
            get {
                return this.seventhValue;
            }
        }
        
        internal System.Nullable<long> EighthValue {
            get {
                return this.eighthValue;
            }
        }
        
        internal System.Nullable<long> NinthValue {
            get {
                return this.ninthValue;
            }
        }
        
        internal System.Nullable<long> TenthValue {
            get {
                return this.tenthValue;
            }
        }
        
        internal System.Nullable<long> EleventhValue {
            get {
                return this.eleventhValue;
            }
        }
        
        internal System.Nullable<long> TwelfthValue {
            get {
                return this.twelfthValue;
            }
        }
        
        /// <summary>
        /// Returns the stored string; null when the column was NULL, had a negative ordinal, or
        /// held a value that is not a string.
        /// </summary>
        internal string Title {
            get {
                return this.title;
            }
        }
        
        internal byte[] Preview {
            get {
                return this.preview;
            }
        }
        
        /// <summary>
        /// Checksum and Preview return the stored arrays themselves, not copies, so a caller that
        /// writes into them changes the record's data.
        /// </summary>
        internal byte[] Checksum {
            get {
                return this.checksum;
            }
        }
        
        /// <summary>
        /// For an empty result set the loop never runs and an empty dictionary is returned; the
        /// default null transaction is passed straight to CreateCommand.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, DocumentRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            System.Collections.Generic.Dictionary<long, DocumentRecord> result = new System.Collections.Generic.Dictionary<long, DocumentRecord>();
            System.Data.Common.DbCommand command = database.CreateCommand(StringTable.Get(18820), connection, transaction);
            try {
                using System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // All ordinals are resolved once ahead of the loop; the key, first and second
                // columns use the same StringTable entries as the other record loaders, and the
                // seventh column shares its entry with the fourth column of LinkRecord2.
                int keyOrdinal = reader.GetOrdinal(StringTable.Get(17864));
                int firstOrdinal = reader.GetOrdinal(StringTable.Get(17873));
                int secondOrdinal = reader.GetOrdinal(StringTable.Get(17884));
                int thirdOrdinal = reader.GetOrdinal(StringTable.Get(18875));
                int fourthOrdinal = reader.GetOrdinal(StringTable.Get(18900));
                int fifthOrdinal = reader.GetOrdinal(StringTable.Get(18937));
                int mediaKindOrdinal = reader.GetOrdinal(StringTable.Get(18974));
                int seventhOrdinal = reader.GetOrdinal(StringTable.Get(18686));
                int eighthOrdinal = reader.GetOrdinal(StringTable.Get(18985));
                int ninthOrdinal = reader.GetOrdinal(StringTable.Get(19020));
                int tenthOrdinal = reader.GetOrdinal(StringTable.Get(19039));
                int eleventhOrdinal = reader.GetOrdinal(StringTable.Get(19064));
                int twelfthOrdinal = reader.GetOrdinal(StringTable.Get(19111));
                int titleOrdinal = reader.GetOrdinal(StringTable.Get(19166));
                int previewOrdinal = reader.GetOrdinal(StringTable.Get(18414));
                int checksumOrdinal = reader.GetOrdinal(StringTable.Get(19179));
                while (reader.Read()) {
                    DocumentRecord record = new DocumentRecord();
                    if ((0 <= keyOrdinal)) {
                        // Unboxing cast: throws InvalidCastException when the key is NULL or boxed
                        // as anything other than long, which ends the whole load with no
                        // dictionary returned.
                        record.key = ((long)(reader.GetValue(keyOrdinal)));
                    }
                    if ((0 <= firstOrdinal)) {
                        // IsDBNull is checked first so NULL maps to null; a non-NULL value boxed
                        // as a type other than long, such as int, also becomes null because of the
                        // as conversion.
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
                    if ((0 <= mediaKindOrdinal)) {
                        // For example, a row whose column holds the long value 3 gives MediaKind
                        // 3; a NULL there, or a negative ordinal, leaves it null.
                        record.mediaKind = ((!reader.IsDBNull(mediaKindOrdinal) ? reader.GetValue(mediaKindOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= seventhOrdinal)) {
                        record.seventhValue = ((!reader.IsDBNull(seventhOrdinal) ? reader.GetValue(seventhOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= eighthOrdinal)) {
                        record.eighthValue = ((!reader.IsDBNull(eighthOrdinal) ? reader.GetValue(eighthOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= ninthOrdinal)) {
                        record.ninthValue = ((!reader.IsDBNull(ninthOrdinal) ? reader.GetValue(ninthOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= tenthOrdinal)) {
                        record.tenthValue = ((!reader.IsDBNull(tenthOrdinal) ? reader.GetValue(tenthOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= eleventhOrdinal)) {
                        record.eleventhValue = ((!reader.IsDBNull(eleventhOrdinal) ? reader.GetValue(eleventhOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= twelfthOrdinal)) {
                        record.twelfthValue = ((!reader.IsDBNull(twelfthOrdinal) ? reader.GetValue(twelfthOrdinal) as System.Nullable<long> : null));
                    }
                    if ((0 <= titleOrdinal)) {
                        // The string column uses the same conversion: a non-string value such as a
                        // number becomes null, not its text form.
                        record.title = ((!reader.IsDBNull(titleOrdinal) ? reader.GetValue(titleOrdinal) as string : null));
                    }
                    if ((0 <= previewOrdinal)) {
                        // Blob columns keep the array the reader returns; a non-NULL value of
                        // another type becomes null.
                        record.preview = ((!reader.IsDBNull(previewOrdinal) ? reader.GetValue(previewOrdinal) as byte[] : null));
                    }
                    if ((0 <= checksumOrdinal)) {
                        record.checksum = ((!reader.IsDBNull(checksumOrdinal) ? reader.GetValue(checksumOrdinal) as byte[] : null));
                    }
                    // Indexer assignment overwrites on a repeated key, so duplicates do not throw
                    // and the later row replaces the earlier one.
                    result[record.key] = record;
                }
            }
            finally {
                // Runs on every exit from the try block, including exceptions from ExecuteReader
                // or GetOrdinal.
                if ((command != null)) {
                    command.Dispose();
                }
            }
            return result;
        }
    }
}
