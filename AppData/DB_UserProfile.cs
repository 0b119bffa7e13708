using System.Collections.Generic;
using System.Data.Common;

namespace App.Data
{
	/// <summary>
	/// Holds one stored row: a numeric key and an optional binary payload. Instances are filled
	/// only by Load.
	/// </summary>
	internal sealed class BinaryRecord
	{
		private long _key;
		private byte[] _data;

		public BinaryRecord()
		{
		}

		internal long Key
		{
			get { return this._key; }
		}

		internal byte[] Data
		{
			get { return this._data; }
		}

		/// <summary>
		/// Return a new <see cref="Dictionary&lt;System.Int64,BinaryRecord&gt;"/> by reading a set of <see cref="BinaryRecord"/> items using the database connection and the command created by the <paramref name="generator"/> param.
		/// </summary>
		/// <param name="generator">Instance of <see cref="SqliteDatabase"/> that creates the command.</param>
		/// <param name="connection">Database connection to use.</param>
		/// <param name="transaction">Optional database transaction that this operation is a part of.</param>
		internal static Dictionary<long, BinaryRecord> Load(SqliteDatabase generator, DbConnection connection, DbTransaction transaction = null)
		{
			// The result is keyed by Key. It is empty when the query returns no rows.
			var result = new Dictionary<long, BinaryRecord>();
			// The using block disposes the command when the read ends. The connection and the
			// optional transaction stay owned by the caller.
			using (var command = generator.CreateCommand(StringTable.Get(12622), connection, transaction))
			{
			var reader = command.ExecuteReader();
			var ordKey = reader.GetOrdinal(StringTable.Get(12574));
			var ordData = reader.GetOrdinal(StringTable.Get(9969));
			while (reader.Read())
			{
				var instance = new BinaryRecord();
				// A negative ordinal skips the column and leaves Key at 0. Every row then lands on
				// key 0, and only the last row survives in the map. The cast is an unboxing
				// conversion, so a NULL or any value not boxed as Int64 throws
				// InvalidCastException and aborts the whole load.
				if (ordKey >= 0)
					instance._key = (long)(reader.GetValue(ordKey));
				// The 'as byte[]' conversion turns a non-blob value into null instead of throwing,
				// so a null Data can mean NULL or a value of another type.
				if (ordData >= 0)
					instance._data = reader.IsDBNull(ordData) ? null : reader.GetValue(ordData) as byte[];
				// Indexer assignment, not Add. A repeated key overwrites the earlier record, so
				// the last row read wins and no exception is raised.
				result[instance._key] = instance;
			}
			}
			return result;
		}
	} // BinaryRecord
} // App.Data

namespace App.Data
{
	/// <summary>
	/// Holds one stored row with an id, title, payload, revision and position. Instances are filled
	/// only by Load and keyed by Id.
	/// </summary>
	internal sealed class ItemRecord2
	{
		private long _id;
		private string _title;
		private byte[] _payload;
		private long _revision;
		private long _position;

		public ItemRecord2()
		{
		}

		internal long Id
		{
			get { return this._id; }
		}

		internal string Title
		{
			get { return this._title; }
		}

		internal byte[] Payload
		{
			get { return this._payload; }
		}

		internal long Revision
		{
			get { return this._revision; }
		}

		internal long Position
		{
			get { return this._position; }
		}

		/// <summary>
		/// Return a new <see cref="Dictionary&lt;System.Int64,ItemRecord2&gt;"/> by reading a set of <see cref="ItemRecord2"/> items using the database connection and the command created by the <paramref name="generator"/> param.
		/// </summary>
		/// <param name="generator">Instance of <see cref="SqliteDatabase"/> that creates the command.</param>
		/// <param name="connection">Database connection to use.</param>
		/// <param name="transaction">Optional database transaction that this operation is a part of.</param>
		internal static Dictionary<long, ItemRecord2> Load(SqliteDatabase generator, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new Dictionary<long, ItemRecord2>();
			using (var command = generator.CreateCommand(StringTable.Get(12689), connection, transaction))
			{
			var reader = command.ExecuteReader();
			var ordId = reader.GetOrdinal(StringTable.Get(11664));
			var ordTitle = reader.GetOrdinal(StringTable.Get(12728));
			var ordPayload = reader.GetOrdinal(StringTable.Get(10172));
			var ordRevision = reader.GetOrdinal(StringTable.Get(10197));
			var ordPosition = reader.GetOrdinal(StringTable.Get(10222));
			while (reader.Read())
			{
				var instance = new ItemRecord2();
				// Id, Revision and Position use unboxing casts, so a NULL or a non-Int64 value in
				// any of them throws and ends the load.
				if (ordId >= 0)
					instance._id = (long)(reader.GetValue(ordId));
				// Title and Payload become null both for SQL NULL and for a value of an unexpected
				// type.
				if (ordTitle >= 0)
					instance._title = reader.IsDBNull(ordTitle) ? null : reader.GetValue(ordTitle) as string;
				if (ordPayload >= 0)
					instance._payload = reader.IsDBNull(ordPayload) ? null : reader.GetValue(ordPayload) as byte[];
				if (ordRevision >= 0)
					instance._revision = (long)(reader.GetValue(ordRevision));
				if (ordPosition >= 0)
					instance._position = (long)(reader.GetValue(ordPosition));
				// If the same id appears twice, the later row replaces the earlier one.
				result[instance._id] = instance;
			}
			}
			return result;
		}
	} // ItemRecord2
} // App.Data

namespace App.Data
{
	/// <summary>
	/// Holds one stored row: an id and an optional binary payload, keyed by Id.
	/// </summary>
	internal sealed class AttachmentRecord4
	{
		private long _id;
		private byte[] _payload;

		public AttachmentRecord4()
		{
		}

		internal long Id
		{
			get { return this._id; }
		}

		internal byte[] Payload
		{
			get { return this._payload; }
		}

		/// <summary>
		/// Return a new <see cref="Dictionary&lt;System.Int64,AttachmentRecord4&gt;"/> by reading a set of <see cref="AttachmentRecord4"/> items using the database connection and the command created by the <paramref name="generator"/> param.
		/// </summary>
		/// <param name="generator">Instance of <see cref="SqliteDatabase"/> that creates the command.</param>
		/// <param name="connection">Database connection to use.</param>
		/// <param name="transaction">Optional database transaction that this operation is a part of.</param>
		internal static Dictionary<long, AttachmentRecord4> Load(SqliteDatabase generator, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new Dictionary<long, AttachmentRecord4>();
			using (var command = generator.CreateCommand(StringTable.Get(12739), connection, transaction))
			{
			var reader = command.ExecuteReader();
			var ordId = reader.GetOrdinal(StringTable.Get(12798));
			var ordPayload = reader.GetOrdinal(StringTable.Get(12825));
			while (reader.Read())
			{
				var instance = new AttachmentRecord4();
				if (ordId >= 0)
					instance._id = (long)(reader.GetValue(ordId));
				if (ordPayload >= 0)
					instance._payload = reader.IsDBNull(ordPayload) ? null : reader.GetValue(ordPayload) as byte[];
				// A duplicate id keeps only the last row read.
				result[instance._id] = instance;
			}
			}
			return result;
		}
	} // AttachmentRecord4
} // App.Data

namespace App.Data
{
	/// <summary>
	/// Holds one stored row: an id and an optional name, keyed by Id.
	/// </summary>
	internal sealed class NameRecord
	{
		private long _id;
		private string _name;

		public NameRecord()
		{
		}

		internal long Id
		{
			get { return this._id; }
		}

		internal string Name
		{
			get { return this._name; }
		}

		/// <summary>
		/// Return a new <see cref="Dictionary&lt;System.Int64,NameRecord&gt;"/> by reading a set of <see cref="NameRecord"/> items using the database connection and the command created by the <paramref name="generator"/> param.
		/// </summary>
		/// <param name="generator">Instance of <see cref="SqliteDatabase"/> that creates the command.</param>
		/// <param name="connection">Database connection to use.</param>
		/// <param name="transaction">Optional database transaction that this operation is a part of.</param>
		internal static Dictionary<long, NameRecord> Load(SqliteDatabase generator, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new Dictionary<long, NameRecord>();
			using (var command = generator.CreateCommand(StringTable.Get(12852), connection, transaction))
			{
			var reader = command.ExecuteReader();
			var ordId = reader.GetOrdinal(StringTable.Get(11872));
			var ordName = reader.GetOrdinal(StringTable.Get(12907));
			while (reader.Read())
			{
				var instance = new NameRecord();
				if (ordId >= 0)
					instance._id = (long)(reader.GetValue(ordId));
				// The 'as string' conversion yields null for a non-text value as well as for NULL.
				if (ordName >= 0)
					instance._name = reader.IsDBNull(ordName) ? null : reader.GetValue(ordName) as string;
				// A duplicate id keeps only the last row read.
				result[instance._id] = instance;
			}
			}
			return result;
		}
	} // NameRecord
} // App.Data

namespace App.Data
{
	/// <summary>
	/// This record has no key column, so Load returns a list. Rows keep the reader's order, and
	/// duplicates are all kept.
	/// </summary>
	internal sealed class OptionalRecord
	{
		private string _label;
		private byte[] _payload;
		private long? _start;
		private long? _end;

		public OptionalRecord()
		{
		}

		internal string Label
		{
			get { return this._label; }
		}

		internal System.Nullable<long> Start
		{
			get { return this._start; }
		}

		internal System.Nullable<long> End
		{
			get { return this._end; }
		}

		internal byte[] Payload
		{
			get { return this._payload; }
		}

		/// <summary>
		/// Return a new <see cref="List&lt;OptionalRecord&gt;"/> by reading a set of <see cref="OptionalRecord"/> items using the database connection and the command created by the <paramref name="generator"/> param.
		/// </summary>
		/// <param name="generator">Instance of <see cref="SqliteDatabase"/> that creates the command.</param>
		/// <param name="connection">Database connection to use.</param>
		/// <param name="transaction">Optional database transaction that this operation is a part of.</param>
		internal static List<OptionalRecord> Load(SqliteDatabase generator, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new List<OptionalRecord>();
			using (var command = generator.CreateCommand(StringTable.Get(12916), connection, transaction))
			{
			var reader = command.ExecuteReader();
			var ordLabel = reader.GetOrdinal(StringTable.Get(12961));
			var ordStart = reader.GetOrdinal(StringTable.Get(12970));
			var ordEnd = reader.GetOrdinal(StringTable.Get(12991));
			var ordPayload = reader.GetOrdinal(StringTable.Get(13016));
			while (reader.Read())
			{
				var instance = new OptionalRecord();
				if (ordLabel >= 0)
					instance._label = reader.IsDBNull(ordLabel) ? null : reader.GetValue(ordLabel) as string;
				if (ordStart >= 0)
					instance._start = reader.IsDBNull(ordStart) ? default(long?) : reader.GetValue(ordStart) as long?;
				if (ordEnd >= 0)
					instance._end = reader.IsDBNull(ordEnd) ? default(long?) : reader.GetValue(ordEnd) as long?;
				if (ordPayload >= 0)
					instance._payload = reader.IsDBNull(ordPayload) ? null : reader.GetValue(ordPayload) as byte[];
				result.Add(instance);
			}
			}
			return result;
		}
	} // OptionalRecord
} // App.Data

namespace App.Data
{
	/// <summary>
	/// Holds one stored row: an id, a count and an optional limit. Load returns a list, so rows
	/// sharing an id are all kept.
	/// </summary>
	internal sealed class CounterRecord
	{
		private long _id;
		private long _count;
		/// <summary>
		/// Starts at 0 rather than null, so Limit reads 0 when the reader has no limit column, but
		/// null when the column is there and holds NULL.
		/// </summary>
		private long? _limit = 0L;

		public CounterRecord()
		{
		}

		internal long Id
		{
			get { return this._id; }
		}

		internal long Count
		{
			get { return this._count; }
		}

		internal System.Nullable<long> Limit
		{
			get { return this._limit; }
		}

		/// <summary>
		/// Return a new <see cref="List&lt;CounterRecord&gt;"/> by reading a set of <see cref="CounterRecord"/> items using the database connection and the command created by the <paramref name="generator"/> param.
		/// </summary>
		/// <param name="generator">Instance of <see cref="SqliteDatabase"/> that creates the command.</param>
		/// <param name="connection">Database connection to use.</param>
		/// <param name="transaction">Optional database transaction that this operation is a part of.</param>
		internal static List<CounterRecord> Load(SqliteDatabase generator, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new List<CounterRecord>();
			using (var command = generator.CreateCommand(StringTable.Get(13033), connection, transaction))
			{
			var reader = command.ExecuteReader();
			var ordId = reader.GetOrdinal(StringTable.Get(12798));
			var ordCount = reader.GetOrdinal(StringTable.Get(10310));
			var ordLimit = reader.GetOrdinal(StringTable.Get(13090));
			while (reader.Read())
			{
				var instance = new CounterRecord();
				// Id and Count must hold non-NULL Int64 values, otherwise the unboxing cast
				// throws.
				if (ordId >= 0)
					instance._id = (long)(reader.GetValue(ordId));
				if (ordCount >= 0)
					instance._count = (long)(reader.GetValue(ordCount));
				if (ordLimit >= 0)
					instance._limit = reader.IsDBNull(ordLimit) ? default(long?) : reader.GetValue(ordLimit) as long?;
				result.Add(instance);
			}
			}
			return result;
		}
	} // CounterRecord
} // App.Data

namespace App.Data
{
	/// <summary>
	/// Holds one stored row: a name, an id, five required 64-bit counters and optional minimum and
	/// maximum bounds. Load returns a list in reader order.
	/// </summary>
	internal sealed class ConfigRecord
	{
		private string _name;
		private long _id;
		private long _weight;
		private long _rank;
		private long _size;
		private long _quota;
		private long _limit;
		private long? _minimum;
		private long? _maximum;

		public ConfigRecord()
		{
		}

		internal string Name
		{
			get { return this._name; }
		}

		internal long Id
		{
			get { return this._id; }
		}

		internal System.Nullable<long> Minimum
		{
			get { return this._minimum; }
		}

		internal System.Nullable<long> Maximum
		{
			get { return this._maximum; }
		}

		internal long Weight
		{
			get { return this._weight; }
		}

		internal long Rank
		{
			get { return this._rank; }
		}

		internal long Size
		{
			get { return this._size; }
		}

		internal long Quota
		{
			get { return this._quota; }
		}

		internal long Limit
		{
			get { return this._limit; }
		}

		/// <summary>
		/// Return a new <see cref="List&lt;ConfigRecord&gt;"/> by reading a set of <see cref="ConfigRecord"/> items using the database connection and the command created by the <paramref name="generator"/> param.
		/// </summary>
		/// <param name="generator">Instance of <see cref="SqliteDatabase"/> that creates the command.</param>
		/// <param name="connection">Database connection to use.</param>
		/// <param name="transaction">Optional database transaction that this operation is a part of.</param>
		internal static List<ConfigRecord> Load(SqliteDatabase generator, DbConnection connection, DbTransaction transaction = null)
		{
			var result = new List<ConfigRecord>();
			using (var command = generator.CreateCommand(StringTable.Get(13111), connection, transaction))
			{
			var reader = command.ExecuteReader();
			var ordName = reader.GetOrdinal(StringTable.Get(13164));
			var ordId = reader.GetOrdinal(StringTable.Get(13181));
			var ordMinimum = reader.GetOrdinal(StringTable.Get(10877));
			var ordMaximum = reader.GetOrdinal(StringTable.Get(10864));
			var ordWeight = reader.GetOrdinal(StringTable.Get(13200));
			var ordRank = reader.GetOrdinal(StringTable.Get(13225));
			var ordSize = reader.GetOrdinal(StringTable.Get(13254));
			var ordQuota = reader.GetOrdinal(StringTable.Get(13285));
			var ordLimit = reader.GetOrdinal(StringTable.Get(13320));
			while (reader.Read())
			{
				var instance = new ConfigRecord();
				if (ordName >= 0)
					instance._name = reader.IsDBNull(ordName) ? null : reader.GetValue(ordName) as string;
				// Id, Weight, Rank, Size, Quota and Limit are read with unboxing casts. A NULL or
				// non-Int64 value in any of them throws and aborts the whole load.
				if (ordId >= 0)
					instance._id = (long)(reader.GetValue(ordId));
				// Minimum and Maximum read as null when absent, NULL, or stored as a type other
				// than Int64. Nothing here checks that Minimum is not greater than Maximum.
				if (ordMinimum >= 0)
					instance._minimum = reader.IsDBNull(ordMinimum) ? default(long?) : reader.GetValue(ordMinimum) as long?;
				if (ordMaximum >= 0)
					instance._maximum = reader.IsDBNull(ordMaximum) ? default(long?) : reader.GetValue(ordMaximum) as long?;
				if (ordWeight >= 0)
					instance._weight = (long)(reader.GetValue(ordWeight));
				if (ordRank >= 0)
					instance._rank = (long)(reader.GetValue(ordRank));
				if (ordSize >= 0)
					instance._size = (long)(reader.GetValue(ordSize));
				if (ordQuota >= 0)
					instance._quota = (long)(reader.GetValue(ordQuota));
				if (ordLimit >= 0)
					instance._limit = (long)(reader.GetValue(ordLimit));
				result.Add(instance);
			}
			}
			return result;
		}
	} // ConfigRecord
} // App.Data
