/*
 * Loads every row of the Config and TestRecordDetail SQLite tables into read-only record objects
 * keyed by their Id column. Each record class has a static LoadAll that builds one command through
 * the given SqliteDatabase on the caller's connection and optional transaction, looks up each
 * column's ordinal once, then walks the reader row by row, copying values straight into private
 * fields. Nullable columns become null either when the database value is NULL or when the boxed
 * value is not of the field's exact type, because the copy uses an 'as' conversion rather than a
 * cast. Callers read the results only through get-only properties, and nothing here writes back to
 * the database.
 */
namespace App.Data {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;

    /// <summary>
    /// One row of the Config table; its fields are set only by LoadAll, which assigns them directly
    /// because none of the properties has a setter.
    /// </summary>
    internal sealed class PrimaryRecord
    {
        /// <summary>
        /// Leaves recordId at zero and every other field null until LoadAll copies a row in.
        /// </summary>
        public PrimaryRecord() { }
        /// <summary>
        /// Dictionary key for this record; being a plain long, it needs the Id column to hold a
        /// non-NULL value boxed as a long, or the unboxing cast in LoadAll throws.
        /// </summary>
        private long recordId;
        /// <summary>
        /// A null means the column was NULL or held a value that is not a 64-bit integer.
        /// </summary>
        private System.Nullable<long> fieldId = default(System.Nullable<long>);
        /// <summary>
        /// The same null rule as fieldId applies to this and to each nullable long field that
        /// follows.
        /// </summary>
        private System.Nullable<long> hiveId = default(System.Nullable<long>);
        private System.Nullable<long> tsId = default(System.Nullable<long>);
        private System.Nullable<long> tid = default(System.Nullable<long>);
        private System.Nullable<long> pilotId = default(System.Nullable<long>);
        private System.Nullable<long> popId = default(System.Nullable<long>);
        private System.Nullable<long> trackId = default(System.Nullable<long>);
        private System.Nullable<long> markId = default(System.Nullable<long>);
        private System.Nullable<long> stateId = default(System.Nullable<long>);
        private System.Nullable<long> cellId = default(System.Nullable<long>);
        private System.Nullable<long> configType = default(System.Nullable<long>);
        private System.Nullable<long> secondTid = default(System.Nullable<long>);
        private System.Nullable<long> testTime = default(System.Nullable<long>);
        /// <summary>
        /// Null when the column is NULL or the boxed value is not a double.
        /// </summary>
        private System.Nullable<double> traceFrequency = default(System.Nullable<double>);
        /// <summary>
        /// The three string fields are null when the column is NULL or holds anything other than
        /// text, since LoadAll copies them with 'as string'.
        /// </summary>
        private string configFile;
        private string systemInit;
        private string rfInit;
        /// <summary>
        /// The settings blobs are null for NULL or for a value that is not a byte array; the
        /// properties hand out these array references as stored, so changes a caller makes to the
        /// contents are seen through the record too.
        /// </summary>
        private byte[] systemSettings;
        private byte[] rfSettings;

        internal long RecordId {
            get { return this.recordId; }
        }
        internal System.Nullable<long> FieldId { get { return this.fieldId; } }
        internal System.Nullable<long> HiveId { get { return this.hiveId; } }
        internal System.Nullable<long> TsId { get { return this.tsId; } }
        internal System.Nullable<long> Tid { get { return this.tid; } }
        internal System.Nullable<long> PilotId { get { return this.pilotId; } }
        internal System.Nullable<long> PopId { get { return this.popId; } }
        internal System.Nullable<long> TrackId { get { return this.trackId; } }
        internal System.Nullable<long> MarkId { get { return this.markId; } }
        internal System.Nullable<long> StateId { get { return this.stateId; } }
        internal System.Nullable<long> CellId { get { return this.cellId; } }
        internal System.Nullable<long> ConfigType { get { return this.configType; } }
        internal System.Nullable<long> SecondTid { get { return this.secondTid; } }
        internal System.Nullable<long> TestTime { get { return this.testTime; } }
        internal System.Nullable<double> TraceFrequency { get { return this.traceFrequency; } }
        internal string ConfigFile { get { return this.configFile; } }
        internal string SystemInit { get { return this.systemInit; } }
        internal string RfInit { get { return this.rfInit; } }
        internal byte[] SystemSettings { get { return this.systemSettings; } }
        internal byte[] RfSettings { get { return this.rfSettings; } }
        /// <summary>
        /// Runs one query over the Config table and returns its rows keyed by Id, or an empty
        /// dictionary for an empty table. If two rows share an Id, the row read later replaces the
        /// earlier one, because the final indexer assignment overwrites.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, PrimaryRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            var result = new System.Collections.Generic.Dictionary<long, PrimaryRecord>();
            // The transaction defaults to null and is passed on unchanged to CreateCommand
            // together with the connection; the command is disposed when the using block ends.
            using (var command = database.CreateCommand("SELECT * FROM 'Config' ORDER BY 'Id'", connection, transaction)) {
                var reader = command.ExecuteReader();
                // Ordinals are resolved once before the loop so each row is then read by index
                // instead of by name. Some column names differ in spelling from their fields, such
                // as HIVEId for hiveId and MarkID for markId.
                var idOrdinal = reader.GetOrdinal("Id");
                var fieldIdOrdinal = reader.GetOrdinal("FieldId");
                var hiveIdOrdinal = reader.GetOrdinal("HIVEId");
                var tsIdOrdinal = reader.GetOrdinal("TsId");
                var tidOrdinal = reader.GetOrdinal("Tid");
                var pilotIdOrdinal = reader.GetOrdinal("PilotId");
                var popIdOrdinal = reader.GetOrdinal("PopId");
                var trackIdOrdinal = reader.GetOrdinal("TrackId");
                var markIdOrdinal = reader.GetOrdinal("MarkID");
                var stateIdOrdinal = reader.GetOrdinal("StateId");
                var cellIdOrdinal = reader.GetOrdinal("CellId");
                var configTypeOrdinal = reader.GetOrdinal("ConfigType");
                // This asks for the same Tid column as tidOrdinal, so SecondTid always holds
                // the same value as Tid.
                var secondTidOrdinal = reader.GetOrdinal("Tid");
                var testTimeOrdinal = reader.GetOrdinal("TestTime");
                var traceFrequencyOrdinal = reader.GetOrdinal("TraceFrequency");
                var configFileOrdinal = reader.GetOrdinal("ConfigFile");
                var systemInitOrdinal = reader.GetOrdinal("SystemInit");
                var rfInitOrdinal = reader.GetOrdinal("RfInit");
                var systemSettingsOrdinal = reader.GetOrdinal("SystemSettings");
                var rfSettingsOrdinal = reader.GetOrdinal("RfSettings");
                // Each Read advances one row, and a fresh record is made per row, so no value can
                // carry over from the previous row.
                while (reader.Read()) {
                    var record = new PrimaryRecord();
                    // Every column is copied only when its ordinal is non-negative. Id uses a
                    // direct unboxing cast, which succeeds only for a boxed long; a NULL or a
                    // value of another type throws and ends the whole load.
                    if (idOrdinal >= 0)
                        record.recordId = ((long)(reader.GetValue(idOrdinal)));
                    // IsDBNull is tested first so a NULL maps to null; otherwise 'as long?' yields
                    // the value only when it is boxed as a long. For example a boxed 7L gives 7,
                    // while the text '7' or a boxed double gives null without any error.
                    if (fieldIdOrdinal >= 0)
                        record.fieldId = !reader.IsDBNull(fieldIdOrdinal) ? reader.GetValue(fieldIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (hiveIdOrdinal >= 0)
                        record.hiveId = !reader.IsDBNull(hiveIdOrdinal) ? reader.GetValue(hiveIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (tsIdOrdinal >= 0)
                        record.tsId = !reader.IsDBNull(tsIdOrdinal) ? reader.GetValue(tsIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (tidOrdinal >= 0)
                        record.tid = !reader.IsDBNull(tidOrdinal) ? reader.GetValue(tidOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (pilotIdOrdinal >= 0)
                        record.pilotId = !reader.IsDBNull(pilotIdOrdinal) ? reader.GetValue(pilotIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (popIdOrdinal >= 0)
                        record.popId = !reader.IsDBNull(popIdOrdinal) ? reader.GetValue(popIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (trackIdOrdinal >= 0)
                        record.trackId = !reader.IsDBNull(trackIdOrdinal) ? reader.GetValue(trackIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (markIdOrdinal >= 0)
                        record.markId = !reader.IsDBNull(markIdOrdinal) ? reader.GetValue(markIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (stateIdOrdinal >= 0)
                        record.stateId = !reader.IsDBNull(stateIdOrdinal) ? reader.GetValue(stateIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (cellIdOrdinal >= 0)
                        record.cellId = !reader.IsDBNull(cellIdOrdinal) ? reader.GetValue(cellIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (configTypeOrdinal >= 0)
                        record.configType = !reader.IsDBNull(configTypeOrdinal) ? reader.GetValue(configTypeOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (secondTidOrdinal >= 0)
                        record.secondTid = !reader.IsDBNull(secondTidOrdinal) ? reader.GetValue(secondTidOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (testTimeOrdinal >= 0)
                        record.testTime = !reader.IsDBNull(testTimeOrdinal) ? reader.GetValue(testTimeOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    // Only a boxed double survives 'as double?'; a whole number that the reader
                    // returns as a long, such as 60L, becomes null rather than 60.0.
                    if (traceFrequencyOrdinal >= 0)
                        record.traceFrequency = !reader.IsDBNull(traceFrequencyOrdinal) ? reader.GetValue(traceFrequencyOrdinal) as System.Nullable<double> : default(System.Nullable<double>);
                    // 'as string' gives null for a non-text value instead of converting it, so a
                    // numeric value in ConfigFile reads as null.
                    if (configFileOrdinal >= 0)
                        record.configFile = !reader.IsDBNull(configFileOrdinal) ? reader.GetValue(configFileOrdinal) as string : null;
                    if (systemInitOrdinal >= 0)
                        record.systemInit = !reader.IsDBNull(systemInitOrdinal) ? reader.GetValue(systemInitOrdinal) as string : null;
                    if (rfInitOrdinal >= 0)
                        record.rfInit = !reader.IsDBNull(rfInitOrdinal) ? reader.GetValue(rfInitOrdinal) as string : null;
                    if (systemSettingsOrdinal >= 0)
                        record.systemSettings = !reader.IsDBNull(systemSettingsOrdinal) ? reader.GetValue(systemSettingsOrdinal) as byte[] : null;
                    if (rfSettingsOrdinal >= 0)
                        record.rfSettings = !reader.IsDBNull(rfSettingsOrdinal) ? reader.GetValue(rfSettingsOrdinal) as byte[] : null;
                    // Records are stored under the Id read from the row, so the key and the
                    // record's RecordId always match.
                    result[record.recordId] = record;
                }
            }
            return result;
        }
    }
    /// <summary>
    /// One row of the TestRecordDetail table, loaded the same way as PrimaryRecord: fields are set
    /// only by LoadAll and exposed through get-only properties.
    /// </summary>
    internal sealed class SecondaryRecord
    {
        public SecondaryRecord() { }
        /// <summary>
        /// Must come from a non-NULL Id boxed as a long, as the unboxing cast in LoadAll requires.
        /// </summary>
        private long recordId;
        private System.Nullable<long> fieldId = default(System.Nullable<long>);
        private System.Nullable<long> hiveId = default(System.Nullable<long>);
        /// <summary>
        /// Like the other nullable longs here, configId is null for NULL or for a value not boxed
        /// as a long; LoadAll does not check it against the rows PrimaryRecord loads.
        /// </summary>
        private System.Nullable<long> configId = default(System.Nullable<long>);
        private System.Nullable<long> tid = default(System.Nullable<long>);
        private System.Nullable<long> testTime = default(System.Nullable<long>);
        /// <summary>
        /// Held as a whole number, so a temperature the reader returns as a double, such as 21.5,
        /// becomes null rather than a rounded value.
        /// </summary>
        private System.Nullable<long> temperature = default(System.Nullable<long>);
        /// <summary>
        /// productNo and recorder are null for NULL or for a value of another type, since they are
        /// copied with 'as string' and 'as byte[]'.
        /// </summary>
        private string productNo;
        private byte[] recorder;

        internal long RecordId {
            get { return this.recordId; }
        }
        internal System.Nullable<long> FieldId { get { return this.fieldId; } }
        internal System.Nullable<long> HiveId { get { return this.hiveId; } }
        internal System.Nullable<long> ConfigId { get { return this.configId; } }
        internal System.Nullable<long> Tid { get { return this.tid; } }
        internal System.Nullable<long> TestTime { get { return this.testTime; } }
        internal System.Nullable<long> Temperature { get { return this.temperature; } }
        internal string ProductNo { get { return this.productNo; } }
        internal byte[] Recorder { get { return this.recorder; } }
        /// <summary>
        /// Runs one query over the TestRecordDetail table and returns its rows keyed by Id; an
        /// empty table gives an empty dictionary, and a repeated Id keeps only the row read last.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, SecondaryRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            var result = new System.Collections.Generic.Dictionary<long, SecondaryRecord>();
            using (var command = database.CreateCommand("SELECT * FROM 'TestRecordDetail' ORDER BY 'Id'", connection, transaction)) {
                var reader = command.ExecuteReader();
                // Ordinals are looked up once before reading so the loop works by index; HIVEId is
                // the column behind hiveId.
                var idOrdinal = reader.GetOrdinal("Id");
                var fieldIdOrdinal = reader.GetOrdinal("FieldId");
                var hiveIdOrdinal = reader.GetOrdinal("HIVEId");
                var configIdOrdinal = reader.GetOrdinal("ConfigId");
                var tidOrdinal = reader.GetOrdinal("Tid");
                var testTimeOrdinal = reader.GetOrdinal("TestTime");
                var temperatureOrdinal = reader.GetOrdinal("Temperature");
                var productNoOrdinal = reader.GetOrdinal("ProductNo");
                var recorderOrdinal = reader.GetOrdinal("Recorder");
                // Each pass builds a new record, so fields of a skipped column keep their defaults
                // rather than the previous row's values.
                while (reader.Read()) {
                    var record = new SecondaryRecord();
                    // Columns are copied only for non-negative ordinals; the Id cast throws on
                    // NULL or on a value not boxed as a long, which stops the load with nothing
                    // returned.
                    if (idOrdinal >= 0)
                        record.recordId = ((long)(reader.GetValue(idOrdinal)));
                    if (fieldIdOrdinal >= 0)
                        record.fieldId = !reader.IsDBNull(fieldIdOrdinal) ? reader.GetValue(fieldIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (hiveIdOrdinal >= 0)
                        record.hiveId = !reader.IsDBNull(hiveIdOrdinal) ? reader.GetValue(hiveIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (configIdOrdinal >= 0)
                        record.configId = !reader.IsDBNull(configIdOrdinal) ? reader.GetValue(configIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (tidOrdinal >= 0)
                        record.tid = !reader.IsDBNull(tidOrdinal) ? reader.GetValue(tidOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (testTimeOrdinal >= 0)
                        record.testTime = !reader.IsDBNull(testTimeOrdinal) ? reader.GetValue(testTimeOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    // Uses the same IsDBNull-then-'as long?' pattern as the other nullable
                    // columns, so a NULL and a value of the wrong type both end up as null.
                    if (temperatureOrdinal >= 0)
                        record.temperature = !reader.IsDBNull(temperatureOrdinal) ? reader.GetValue(temperatureOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (productNoOrdinal >= 0)
                        record.productNo = !reader.IsDBNull(productNoOrdinal) ? reader.GetValue(productNoOrdinal) as string : null;
                    if (recorderOrdinal >= 0)
                        record.recorder = !reader.IsDBNull(recorderOrdinal) ? reader.GetValue(recorderOrdinal) as byte[] : null;
                    // Indexer assignment rather than Add, so a duplicate Id overwrites instead of
                    // throwing.
                    result[record.recordId] = record;
                }
            }
            // The caller owns the returned dictionary; nothing here keeps a reference to it after
            // returning.
            return result;
        }
    }
}
