namespace App.Data {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SQLite;

    /// <summary>
    /// One row of the Config table, filled only by LoadAll. Every field is private and has only a
    /// getter, so a loaded record cannot be changed from outside except through the byte arrays.
    /// </summary>
    internal sealed class PrimaryRecord
    {
        public PrimaryRecord() { }
        private long recordId;
        /// <summary>
        /// OptionalValue1 to 13 come from FieldId, HIVEId, TsId, Tid, PilotId, PopId, TrackId,
        /// MarkID, StateId, CellId, ConfigType, Tid and TestTime, in that order. A null means the
        /// column was NULL or held a value that is not a 64-bit integer.
        /// </summary>
        private System.Nullable<long> optionalValue1 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue2 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue3 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue4 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue5 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue6 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue7 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue8 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue9 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue10 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue11 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue12 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue13 = default(System.Nullable<long>);
        /// <summary>
        /// Read from TraceFrequency; null when the column is NULL or the boxed value is not a
        /// double.
        /// </summary>
        private System.Nullable<double> optionalScoreValue = default(System.Nullable<double>);
        /// <summary>
        /// Label, description and notes come from ConfigFile, SystemInit and RfInit.
        /// </summary>
        private string label;
        private string description;
        private string notes;
        /// <summary>
        /// The two payloads come from SystemSettings and RfSettings.
        /// </summary>
        private byte[] payloadOne;
        private byte[] payloadTwo;

        internal long RecordId {
            get { return this.recordId; }
        }
        internal System.Nullable<long> OptionalValue1 { get { return this.optionalValue1; } }
        internal System.Nullable<long> OptionalValue2 { get { return this.optionalValue2; } }
        internal System.Nullable<long> OptionalValue3 { get { return this.optionalValue3; } }
        internal System.Nullable<long> OptionalValue4 { get { return this.optionalValue4; } }
        internal System.Nullable<long> OptionalValue5 { get { return this.optionalValue5; } }
        internal System.Nullable<long> OptionalValue6 { get { return this.optionalValue6; } }
        internal System.Nullable<long> OptionalValue7 { get { return this.optionalValue7; } }
        internal System.Nullable<long> OptionalValue8 { get { return this.optionalValue8; } }
        internal System.Nullable<long> OptionalValue9 { get { return this.optionalValue9; } }
        internal System.Nullable<long> OptionalValue10 { get { return this.optionalValue10; } }
        internal System.Nullable<long> OptionalValue11 { get { return this.optionalValue11; } }
        internal System.Nullable<long> OptionalValue12 { get { return this.optionalValue12; } }
        internal System.Nullable<long> OptionalValue13 { get { return this.optionalValue13; } }
        internal System.Nullable<double> OptionalScoreValue { get { return this.optionalScoreValue; } }
        internal string Label { get { return this.label; } }
        internal string Description { get { return this.description; } }
        internal string Notes { get { return this.notes; } }
        /// <summary>
        /// These getters return the stored array itself, not a copy, so writes by a caller show up
        /// in the record.
        /// </summary>
        internal byte[] PayloadOne { get { return this.payloadOne; } }
        internal byte[] PayloadTwo { get { return this.payloadTwo; } }
        /// <summary>
        /// Reads every Config row into a dictionary keyed by Id. An empty table gives an empty
        /// dictionary.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, PrimaryRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            var result = new System.Collections.Generic.Dictionary<long, PrimaryRecord>();
            using (var command = database.CreateCommand("SELECT * FROM 'Config' ORDER BY 'Id'", connection, transaction)) {
                var reader = command.ExecuteReader();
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
                // This asks for the same Tid column as tidOrdinal, so OptionalValue12 always holds
                // the same value as OptionalValue4.
                var secondTidOrdinal = reader.GetOrdinal("Tid");
                var testTimeOrdinal = reader.GetOrdinal("TestTime");
                var traceFrequencyOrdinal = reader.GetOrdinal("TraceFrequency");
                var configFileOrdinal = reader.GetOrdinal("ConfigFile");
                var systemInitOrdinal = reader.GetOrdinal("SystemInit");
                var rfInitOrdinal = reader.GetOrdinal("RfInit");
                var systemSettingsOrdinal = reader.GetOrdinal("SystemSettings");
                var rfSettingsOrdinal = reader.GetOrdinal("RfSettings");
                while (reader.Read()) {
                    var record = new PrimaryRecord();
                    // The unboxing cast needs a non-null 64-bit integer. NULL or any other stored
                    // type throws InvalidCastException and ends the load. If the ordinal were
                    // negative, recordId would stay 0 and every row would share key 0.
                    if (idOrdinal >= 0)
                        record.recordId = ((long)(reader.GetValue(idOrdinal)));
                    // The as operator yields null instead of throwing when the boxed type differs.
                    // A TEXT value such as "12" therefore loads as null, not 12.
                    if (fieldIdOrdinal >= 0)
                        record.optionalValue1 = !reader.IsDBNull(fieldIdOrdinal) ? reader.GetValue(fieldIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (hiveIdOrdinal >= 0)
                        record.optionalValue2 = !reader.IsDBNull(hiveIdOrdinal) ? reader.GetValue(hiveIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (tsIdOrdinal >= 0)
                        record.optionalValue3 = !reader.IsDBNull(tsIdOrdinal) ? reader.GetValue(tsIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (tidOrdinal >= 0)
                        record.optionalValue4 = !reader.IsDBNull(tidOrdinal) ? reader.GetValue(tidOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (pilotIdOrdinal >= 0)
                        record.optionalValue5 = !reader.IsDBNull(pilotIdOrdinal) ? reader.GetValue(pilotIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (popIdOrdinal >= 0)
                        record.optionalValue6 = !reader.IsDBNull(popIdOrdinal) ? reader.GetValue(popIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (trackIdOrdinal >= 0)
                        record.optionalValue7 = !reader.IsDBNull(trackIdOrdinal) ? reader.GetValue(trackIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (markIdOrdinal >= 0)
                        record.optionalValue8 = !reader.IsDBNull(markIdOrdinal) ? reader.GetValue(markIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (stateIdOrdinal >= 0)
                        record.optionalValue9 = !reader.IsDBNull(stateIdOrdinal) ? reader.GetValue(stateIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (cellIdOrdinal >= 0)
                        record.optionalValue10 = !reader.IsDBNull(cellIdOrdinal) ? reader.GetValue(cellIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (configTypeOrdinal >= 0)
                        record.optionalValue11 = !reader.IsDBNull(configTypeOrdinal) ? reader.GetValue(configTypeOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (secondTidOrdinal >= 0)
                        record.optionalValue12 = !reader.IsDBNull(secondTidOrdinal) ? reader.GetValue(secondTidOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (testTimeOrdinal >= 0)
                        record.optionalValue13 = !reader.IsDBNull(testTimeOrdinal) ? reader.GetValue(testTimeOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    // The as operator needs an exact boxed double. If the provider returns a value
                    // stored as INTEGER as a boxed long, for example 50, it loads as null, while
                    // 50.0 loads as 50.
                    if (traceFrequencyOrdinal >= 0)
                        record.optionalScoreValue = !reader.IsDBNull(traceFrequencyOrdinal) ? reader.GetValue(traceFrequencyOrdinal) as System.Nullable<double> : default(System.Nullable<double>);
                    // Non-string values, such as a BLOB in this column, load as null.
                    if (configFileOrdinal >= 0)
                        record.label = !reader.IsDBNull(configFileOrdinal) ? reader.GetValue(configFileOrdinal) as string : null;
                    if (systemInitOrdinal >= 0)
                        record.description = !reader.IsDBNull(systemInitOrdinal) ? reader.GetValue(systemInitOrdinal) as string : null;
                    if (rfInitOrdinal >= 0)
                        record.notes = !reader.IsDBNull(rfInitOrdinal) ? reader.GetValue(rfInitOrdinal) as string : null;
                    if (systemSettingsOrdinal >= 0)
                        record.payloadOne = !reader.IsDBNull(systemSettingsOrdinal) ? reader.GetValue(systemSettingsOrdinal) as byte[] : null;
                    if (rfSettingsOrdinal >= 0)
                        record.payloadTwo = !reader.IsDBNull(rfSettingsOrdinal) ? reader.GetValue(rfSettingsOrdinal) as byte[] : null;
                    // The indexer is used instead of Add, so a repeated Id does not throw. The row
                    // read last replaces the earlier one.
                    result[record.recordId] = record;
                }
            }
            return result;
        }
    }
    /// <summary>
    /// One row of the TestRecordDetail table, filled only by LoadAll. Like PrimaryRecord, it
    /// exposes getters only.
    /// </summary>
    internal sealed class SecondaryRecord
    {
        public SecondaryRecord() { }
        private long recordId;
        /// <summary>
        /// OptionalValue1 to 6 come from FieldId, HIVEId, ConfigId, Tid, TestTime and Temperature.
        /// Label comes from ProductNo and Payload comes from Recorder.
        /// </summary>
        private System.Nullable<long> optionalValue1 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue2 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue3 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue4 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue5 = default(System.Nullable<long>);
        private System.Nullable<long> optionalValue6 = default(System.Nullable<long>);
        private string label;
        private byte[] payload;

        internal long RecordId {
            get { return this.recordId; }
        }
        internal System.Nullable<long> OptionalValue1 { get { return this.optionalValue1; } }
        internal System.Nullable<long> OptionalValue2 { get { return this.optionalValue2; } }
        internal System.Nullable<long> OptionalValue3 { get { return this.optionalValue3; } }
        internal System.Nullable<long> OptionalValue4 { get { return this.optionalValue4; } }
        internal System.Nullable<long> OptionalValue5 { get { return this.optionalValue5; } }
        internal System.Nullable<long> OptionalValue6 { get { return this.optionalValue6; } }
        internal string Label { get { return this.label; } }
        /// <summary>
        /// This returns the stored array itself, so changes made through it reach the record.
        /// </summary>
        internal byte[] Payload { get { return this.payload; } }
        /// <summary>
        /// Reads every TestRecordDetail row into a dictionary keyed by Id, with the same null and
        /// type rules as PrimaryRecord.LoadAll.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<long, SecondaryRecord> LoadAll(SqliteDatabase database, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction = null) {
            var result = new System.Collections.Generic.Dictionary<long, SecondaryRecord>();
            using (var command = database.CreateCommand("SELECT * FROM 'TestRecordDetail' ORDER BY 'Id'", connection, transaction)) {
                var reader = command.ExecuteReader();
                var idOrdinal = reader.GetOrdinal("Id");
                var fieldIdOrdinal = reader.GetOrdinal("FieldId");
                var hiveIdOrdinal = reader.GetOrdinal("HIVEId");
                var configIdOrdinal = reader.GetOrdinal("ConfigId");
                var tidOrdinal = reader.GetOrdinal("Tid");
                var testTimeOrdinal = reader.GetOrdinal("TestTime");
                var temperatureOrdinal = reader.GetOrdinal("Temperature");
                var productNoOrdinal = reader.GetOrdinal("ProductNo");
                var recorderOrdinal = reader.GetOrdinal("Recorder");
                while (reader.Read()) {
                    var record = new SecondaryRecord();
                    if (idOrdinal >= 0)
                        record.recordId = ((long)(reader.GetValue(idOrdinal)));
                    if (fieldIdOrdinal >= 0)
                        record.optionalValue1 = !reader.IsDBNull(fieldIdOrdinal) ? reader.GetValue(fieldIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (hiveIdOrdinal >= 0)
                        record.optionalValue2 = !reader.IsDBNull(hiveIdOrdinal) ? reader.GetValue(hiveIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (configIdOrdinal >= 0)
                        record.optionalValue3 = !reader.IsDBNull(configIdOrdinal) ? reader.GetValue(configIdOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (tidOrdinal >= 0)
                        record.optionalValue4 = !reader.IsDBNull(tidOrdinal) ? reader.GetValue(tidOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (testTimeOrdinal >= 0)
                        record.optionalValue5 = !reader.IsDBNull(testTimeOrdinal) ? reader.GetValue(testTimeOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    // Temperature is read as a whole number. A value stored as REAL, such as 23.5,
                    // does not unbox through as and loads as null.
                    if (temperatureOrdinal >= 0)
                        record.optionalValue6 = !reader.IsDBNull(temperatureOrdinal) ? reader.GetValue(temperatureOrdinal) as System.Nullable<long> : default(System.Nullable<long>);
                    if (productNoOrdinal >= 0)
                        record.label = !reader.IsDBNull(productNoOrdinal) ? reader.GetValue(productNoOrdinal) as string : null;
                    if (recorderOrdinal >= 0)
                        record.payload = !reader.IsDBNull(recorderOrdinal) ? reader.GetValue(recorderOrdinal) as byte[] : null;
                    // A repeated Id keeps the row read last.
                    result[record.recordId] = record;
                }
            }
            return result;
        }
    }
}
