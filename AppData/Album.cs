/*
 * Loads three kinds of record from a SQLite-backed database into dictionaries keyed by each
 * record's integer id. Each class has read-only properties and a static LoadAll that runs one
 * query, looks up column positions by name once, then copies each row into a new instance by
 * writing its private fields directly. Several column-name lookups use the same StringTable key
 * across the three loaders, so those fields come from the same-named columns. Each LoadAll call
 * builds a new dictionary and caches nothing, and the caller supplies and keeps ownership of the
 * connection and the optional transaction.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Collections.Generic;
using System.Security.Policy;
using System.Security.Cryptography;

namespace App.Data {
	/// <summary>
	/// Snapshot of one row with an id and four nullable integer columns; instances are created and
	/// filled only inside LoadAll, since it has no public setters or constructor arguments.
	/// </summary>
	internal sealed class SummaryRecord {
		/// <summary>
		/// Stays 0 when the id column is absent from the result, which makes every row share key 0
		/// in LoadAll.
		/// </summary>
		private long _id;
		/// <summary>
		/// Starts as null, so a column missing from the query result reads back as null rather than
		/// 0.
		/// </summary>
		private Nullable<long> _optionalValue1 = default (Nullable<long>);
		private Nullable<long> _optionalValue2 = default (Nullable<long>);
		private Nullable<long> _optionalValue3 = default (Nullable<long>);
		private Nullable<long> _optionalValue4 = default (Nullable<long>);

		internal long Id {
			get {
				return _id;
			}
		}
	
		internal Nullable<long> OptionalValue1 {
			get {
				return _optionalValue1;
			}
		}
	
		internal Nullable<long> OptionalValue2 {
			get {
				return _optionalValue2;
			}
		}
	
		internal Nullable<long> OptionalValue3 {
			get {
				return _optionalValue3;
			}
		}
	
		internal Nullable<long> OptionalValue4 {
			get {
				return _optionalValue4;
			}
		}
	
		/// <summary>
		/// Runs the query, reads every row, and returns them keyed by id, so an empty result gives
		/// an empty dictionary. The connection is neither opened nor closed here and must be usable
		/// when called. The transaction defaults to null and is passed unchanged to CreateCommand.
		/// </summary>
		internal static Dictionary<long, global::App.Data.SummaryRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = default (DbTransaction)) {
			var result = new Dictionary<long, global::App.Data.SummaryRecord>();
			// The command text and every column name come from StringTable by numeric key, so
			// editing one of those strings changes which query runs or which column feeds a field.
			using (DbCommand command = database.CreateCommand(StringTable.Get(18637), connection, transaction)) {
				// `using var` disposes the reader at the end of the enclosing using block, so the
				// reader closes before the command is disposed.
				using var reader = command.ExecuteReader();
				// Column positions are resolved once, before the loop, so name lookup is not
				// repeated per row. A negative ordinal makes the guards below skip that field and
				// leave its default.
				var idOrdinal = reader.GetOrdinal(StringTable.Get(17864));
				var optionalValue1Ordinal = reader.GetOrdinal(StringTable.Get(17873));
				var optionalValue2Ordinal = reader.GetOrdinal(StringTable.Get(17884));
				var optionalValue3Ordinal = reader.GetOrdinal(StringTable.Get(18537));
				var optionalValue4Ordinal = reader.GetOrdinal(StringTable.Get(18686));
				while (reader.Read()) {
					var record = new global::App.Data.SummaryRecord();
					if ((idOrdinal >= 0)) {
						// This is a direct unbox, so a NULL id or one not stored as Int64 throws
						// InvalidCastException and aborts the whole load.
						record._id = ((long)(reader.GetValue(idOrdinal)));
					}
		
					if ((optionalValue1Ordinal >= 0)) {
						// The `is` test matches only a boxed Int64. For example, DBNull.Value or a
						// boxed Int32 of 5 both yield null here rather than throwing. GetValue is
						// called twice, once for the test and once for the cast.
						record._optionalValue1 = (((reader.GetValue(optionalValue1Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue1Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue2Ordinal >= 0)) {
						record._optionalValue2 = (((reader.GetValue(optionalValue2Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue2Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue3Ordinal >= 0)) {
						record._optionalValue3 = (((reader.GetValue(optionalValue3Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue3Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue4Ordinal >= 0)) {
						record._optionalValue4 = (((reader.GetValue(optionalValue4Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue4Ordinal))) : default (Nullable<long>)));
					}
		
					// The indexer overwrites instead of throwing, so when two rows share an id the
					// later row wins. For example, ids 7, 7 and 9 give a two-entry dictionary with
					// the second row stored under 7.
					result[record._id] = record;
				}
			}
	
			return result;
		}
	}

	/// <summary>
	/// Like SummaryRecord, but with five nullable integer columns and two binary columns, loaded by
	/// its own query.
	/// </summary>
	internal sealed class DetailRecord3 {
		private long _id;
		/// <summary>
		/// Holds whatever array the reader returns, with no copy, so callers that change it change
		/// the stored record.
		/// </summary>
		private byte[] _blob1;
		private byte[] _blob2;
		private Nullable<long> _optionalValue1 = default (Nullable<long>);
		private Nullable<long> _optionalValue2 = default (Nullable<long>);
		private Nullable<long> _optionalValue3 = default (Nullable<long>);
		private Nullable<long> _optionalValue4 = default (Nullable<long>);
		private Nullable<long> _optionalValue5 = default (Nullable<long>);

		internal long Id {
			get {
				return _id;
			}
		}
	
		internal Nullable<long> OptionalValue1 {
			get {
				return _optionalValue1;
			}
		}
	
		internal Nullable<long> OptionalValue2 {
			get {
				return _optionalValue2;
			}
		}
	
		internal Nullable<long> OptionalValue3 {
			get {
				return _optionalValue3;
			}
		}
	
		internal Nullable<long> OptionalValue4 {
			get {
				return _optionalValue4;
			}
		}
	
		internal Nullable<long> OptionalValue5 {
			get {
				return _optionalValue5;
			}
		}
	
		internal byte[] Blob1 {
			get {
				return _blob1;
			}
		}
	
		internal byte[] Blob2 {
			get {
				return _blob2;
			}
		}
	
		/// <summary>
		/// Follows the same read loop as SummaryRecord.LoadAll: ordinals first, then a guarded copy
		/// per field, then keyed insertion.
		/// </summary>
		internal static Dictionary<long, global::App.Data.DetailRecord3> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = default (DbTransaction)) {
			var result = new Dictionary<long, global::App.Data.DetailRecord3>();
			using (DbCommand command = database.CreateCommand(StringTable.Get(18723), connection, transaction)) {
				using var reader = command.ExecuteReader();
				// Keys 17864, 17873 and 17884 are the same as in the other two loaders, so id and
				// the first two optional values come from identically named columns in each query.
				var idOrdinal = reader.GetOrdinal(StringTable.Get(17864));
				var optionalValue1Ordinal = reader.GetOrdinal(StringTable.Get(17873));
				var optionalValue2Ordinal = reader.GetOrdinal(StringTable.Get(17884));
				var optionalValue3Ordinal = reader.GetOrdinal(StringTable.Get(18537));
				// Unlike SummaryRecord, the fourth optional value here uses a different name key,
				// so the two classes' OptionalValue4 properties do not necessarily hold the same
				// column.
				var optionalValue4Ordinal = reader.GetOrdinal(StringTable.Get(18268));
				var optionalValue5Ordinal = reader.GetOrdinal(StringTable.Get(18281));
				var blob1Ordinal = reader.GetOrdinal(StringTable.Get(18762));
				var blob2Ordinal = reader.GetOrdinal(StringTable.Get(18783));
				while (reader.Read()) {
					var record = new global::App.Data.DetailRecord3();
					if ((idOrdinal >= 0)) {
						record._id = ((long)(reader.GetValue(idOrdinal)));
					}
		
					if ((optionalValue1Ordinal >= 0)) {
						record._optionalValue1 = (((reader.GetValue(optionalValue1Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue1Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue2Ordinal >= 0)) {
						record._optionalValue2 = (((reader.GetValue(optionalValue2Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue2Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue3Ordinal >= 0)) {
						record._optionalValue3 = (((reader.GetValue(optionalValue3Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue3Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue4Ordinal >= 0)) {
						record._optionalValue4 = (((reader.GetValue(optionalValue4Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue4Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue5Ordinal >= 0)) {
						record._optionalValue5 = (((reader.GetValue(optionalValue5Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue5Ordinal))) : default (Nullable<long>)));
					}
		
					if ((blob1Ordinal >= 0)) {
						// The `as` cast turns NULL or any non-binary value into null instead of
						// throwing, so callers must handle a null array.
						record._blob1 = ((reader.GetValue(blob1Ordinal) as byte[]));
					}
		
					if ((blob2Ordinal >= 0)) {
						record._blob2 = ((reader.GetValue(blob2Ordinal) as byte[]));
					}
		
					// Same overwrite rule as the other loaders, so a duplicate id keeps only the
					// last row read.
					result[record._id] = record;
				}
			}
	
			return result;
		}
	}

	/// <summary>
	/// The widest record: twelve nullable integer columns, one text column and two binary columns,
	/// all read by one query.
	/// </summary>
	internal sealed class FullRecord {
		private long _id;
		private string _label;
		private byte[] _blob1;
		private byte[] _blob2;
		private Nullable<long> _optionalValue1 = default (Nullable<long>);
		private Nullable<long> _optionalValue2 = default (Nullable<long>);
		private Nullable<long> _optionalValue3 = default (Nullable<long>);
		private Nullable<long> _optionalValue4 = default (Nullable<long>);
		private Nullable<long> _optionalValue5 = default (Nullable<long>);
		/// <summary>
		/// Filled like the other nullable fields: null unless the column holds a boxed Int64.
		/// </summary>
		private Nullable<long> _mediaKind = default (Nullable<long>);
		private Nullable<long> _optionalValue7 = default (Nullable<long>);
		private Nullable<long> _optionalValue8 = default (Nullable<long>);
		private Nullable<long> _optionalValue9 = default (Nullable<long>);
		private Nullable<long> _optionalValue10 = default (Nullable<long>);
		private Nullable<long> _optionalValue11 = default (Nullable<long>);
		private Nullable<long> _optionalValue12 = default (Nullable<long>);

		internal long Id {
			get {
				return _id;
			}
		}
	
		internal Nullable<long> OptionalValue1 {
			get {
				return _optionalValue1;
			}
		}
	
		internal Nullable<long> OptionalValue2 {
			get {
				return _optionalValue2;
			}
		}
	
		internal Nullable<long> OptionalValue3 {
			get {
				return _optionalValue3;
			}
		}
	
		internal Nullable<long> OptionalValue4 {
			get {
				return _optionalValue4;
			}
		}
	
		internal Nullable<long> OptionalValue5 {
			get {
				return _optionalValue5;
			}
		}
	
		internal Nullable<long> MediaKind {
			get {
				return _mediaKind;
			}
		}
	
		internal Nullable<long> OptionalValue7 {
			get {
				return _optionalValue7;
			}
		}
	
		internal Nullable<long> OptionalValue8 {
			get {
				return _optionalValue8;
			}
		}
	
		internal Nullable<long> OptionalValue9 {
			get {
				return _optionalValue9;
			}
		}
	
		internal Nullable<long> OptionalValue10 {
			get {
				return _optionalValue10;
			}
		}
	
		internal Nullable<long> OptionalValue11 {
			get {
				return _optionalValue11;
			}
		}
	
		internal Nullable<long> OptionalValue12 {
			get {
				return _optionalValue12;
			}
		}
	
		internal string Label {
			get {
				return _label;
			}
		}
	
		internal byte[] Blob1 {
			get {
				return _blob1;
			}
		}
	
		internal byte[] Blob2 {
			get {
				return _blob2;
			}
		}
	
		/// <summary>
		/// Same per-row pattern as the other loaders, with sixteen ordinals resolved up front and
		/// each field copied only when its column is present.
		/// </summary>
		internal static Dictionary<long, global::App.Data.FullRecord> LoadAll(SqliteDatabase database, DbConnection connection, DbTransaction transaction = default (DbTransaction)) {
			var result = new Dictionary<long, global::App.Data.FullRecord>();
			using (DbCommand command = database.CreateCommand(StringTable.Get(18820), connection, transaction)) {
				using var reader = command.ExecuteReader();
				var idOrdinal = reader.GetOrdinal(StringTable.Get(17864));
				var optionalValue1Ordinal = reader.GetOrdinal(StringTable.Get(17873));
				var optionalValue2Ordinal = reader.GetOrdinal(StringTable.Get(17884));
				// Starting here, the name keys for optional values three to five differ from those
				// DetailRecord3 uses, so same-numbered properties in the two classes can map to
				// different columns.
				var optionalValue3Ordinal = reader.GetOrdinal(StringTable.Get(18875));
				var optionalValue4Ordinal = reader.GetOrdinal(StringTable.Get(18900));
				var optionalValue5Ordinal = reader.GetOrdinal(StringTable.Get(18937));
				var mediaKindOrdinal = reader.GetOrdinal(StringTable.Get(18974));
				// OptionalValue7 uses the same name key as SummaryRecord's OptionalValue4, so both
				// read from identically named columns.
				var optionalValue7Ordinal = reader.GetOrdinal(StringTable.Get(18686));
				var optionalValue8Ordinal = reader.GetOrdinal(StringTable.Get(18985));
				var optionalValue9Ordinal = reader.GetOrdinal(StringTable.Get(19020));
				var optionalValue10Ordinal = reader.GetOrdinal(StringTable.Get(19039));
				var optionalValue11Ordinal = reader.GetOrdinal(StringTable.Get(19064));
				var optionalValue12Ordinal = reader.GetOrdinal(StringTable.Get(19111));
				var labelOrdinal = reader.GetOrdinal(StringTable.Get(19166));
				// Blob1 here uses a different name key from DetailRecord3's Blob1, so the two
				// properties are not necessarily the same column.
				var blob1Ordinal = reader.GetOrdinal(StringTable.Get(18414));
				var blob2Ordinal = reader.GetOrdinal(StringTable.Get(19179));
				while (reader.Read()) {
					var record = new global::App.Data.FullRecord();
					if ((idOrdinal >= 0)) {
						record._id = ((long)(reader.GetValue(idOrdinal)));
					}
		
					if ((optionalValue1Ordinal >= 0)) {
						record._optionalValue1 = (((reader.GetValue(optionalValue1Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue1Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue2Ordinal >= 0)) {
						record._optionalValue2 = (((reader.GetValue(optionalValue2Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue2Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue3Ordinal >= 0)) {
						record._optionalValue3 = (((reader.GetValue(optionalValue3Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue3Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue4Ordinal >= 0)) {
						record._optionalValue4 = (((reader.GetValue(optionalValue4Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue4Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue5Ordinal >= 0)) {
						record._optionalValue5 = (((reader.GetValue(optionalValue5Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue5Ordinal))) : default (Nullable<long>)));
					}
		
					if ((mediaKindOrdinal >= 0)) {
						record._mediaKind = (((reader.GetValue(mediaKindOrdinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(mediaKindOrdinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue7Ordinal >= 0)) {
						record._optionalValue7 = (((reader.GetValue(optionalValue7Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue7Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue8Ordinal >= 0)) {
						record._optionalValue8 = (((reader.GetValue(optionalValue8Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue8Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue9Ordinal >= 0)) {
						record._optionalValue9 = (((reader.GetValue(optionalValue9Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue9Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue10Ordinal >= 0)) {
						record._optionalValue10 = (((reader.GetValue(optionalValue10Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue10Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue11Ordinal >= 0)) {
						record._optionalValue11 = (((reader.GetValue(optionalValue11Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue11Ordinal))) : default (Nullable<long>)));
					}
		
					if ((optionalValue12Ordinal >= 0)) {
						record._optionalValue12 = (((reader.GetValue(optionalValue12Ordinal) is Nullable<long>) ? ((Nullable<long>)(reader.GetValue(optionalValue12Ordinal))) : default (Nullable<long>)));
					}
		
					if ((labelOrdinal >= 0)) {
						// A NULL or non-text value becomes null rather than throwing, so callers
						// must allow a null label.
						record._label = ((reader.GetValue(labelOrdinal) as string));
					}
		
					if ((blob1Ordinal >= 0)) {
						record._blob1 = ((reader.GetValue(blob1Ordinal) as byte[]));
					}
		
					if ((blob2Ordinal >= 0)) {
						record._blob2 = ((reader.GetValue(blob2Ordinal) as byte[]));
					}
		
					// Rows without an id column all land under key 0, so only the last such row
					// survives.
					result[record._id] = record;
				}
			}
	
			// A new dictionary is built on every call, and callers hold its only reference.
			return result;
		}
	}
}
