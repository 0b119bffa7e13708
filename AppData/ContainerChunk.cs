/*
 * Parses and rebuilds a container chunk, a fixed header followed by a counted run of child chunks.
 * Read lets the base class consume the header, with this class supplying its own fields through
 * the ReadHeaderFields override, then reads that many children. Write serializes every child into
 * a buffer first, so the total length is known before the header is written, and then appends the
 * buffered children.
 */
using App.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
	sealed class ContainerChunk : HeaderChunk
	{
		/// <summary>
		/// Number of children that follow the header; set when read, and reset to Children.Count
		/// just before writing.
		/// </summary>
		private int childCount;

		private int unknownValue1;

		private int unknownValue2;

		private int trackSequence;

		private DateTime timestamp;

		private int unknownValue3;

		private long unknownLong;

		private long trackUniqueId;

		/// <summary>
		/// Only DataAtom children are kept; this list is handed out as is, and its current Count is
		/// what gets written.
		/// </summary>
		private List<DataAtom> children = new List<DataAtom>();

		public override string Tag
		{
			get
			{
				return StringTable.Get(9733);
			}
		}

		public int TrackSequence
		{
			get
			{
				return this.trackSequence;
			}
			set
			{
				this.trackSequence = value;
			}
		}

		public DateTime Timestamp
		{
			get
			{
				return this.timestamp;
			}
			set
			{
				this.timestamp = value;
			}
		}

		public long TrackUniqueId
		{
			get
			{
				return this.trackUniqueId;
			}
			set
			{
				this.trackUniqueId = value;
			}
		}

		internal List<DataAtom> Children
		{
			get
			{
				return this.children;
			}
		}

		/// <summary>
		/// The base call reads the header fields and the leftover header bytes, so the stream is
		/// positioned at the first child when the loop starts.
		/// </summary>
		protected override void Read(BinaryReader reader)
		{
			base.Read(reader);
			for (int i = 0; i < this.childCount; i++)
			{
				// A child of any other chunk type is still fully consumed from the stream but
				// dropped, so it is lost on rewrite.
				DataAtom atom = HeaderChunk.ReadChild(reader) as DataAtom;
				if (atom != null)
				{
					this.children.Add(atom);
				}
			}
		}

		protected override void ReadHeaderFields(BinaryReader reader)
		{
			base.ReadHeaderFields(reader);
			this.childCount = reader.ReadInt32();
			this.unknownValue1 = reader.ReadInt32();
			this.unknownValue2 = reader.ReadInt32();
			this.trackSequence = reader.ReadInt32();
			// Stored as unsigned seconds since 1904-01-01; for example, 3600 becomes 1904-01-01
			// 01:00:00.
			uint value = reader.ReadUInt32();
			this.timestamp = new DateTime(1904, 1, 1).AddSeconds((double)value);
			this.unknownValue3 = reader.ReadInt32();
			this.unknownLong = reader.ReadInt64();
			this.trackUniqueId = reader.ReadInt64();
		}

		protected override void Write(BinaryWriter writer)
		{
			// Children go to a separate memory stream first because their combined size must be in
			// totalLength, which is written before them.
			using (BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream()))
			{
				for (int i = 0; i < this.children.Count; i++)
				{
					binaryWriter.Write(HeaderChunk.SerializeChunk(this.children[i]));
				}
				// A chunk that was never read has no header length; 76 is used, leaving 24
				// zero-filled bytes after the 52 bytes of fields written here.
				if (this.headerLength <= 0)
				{
					this.headerLength = 76;
				}
				// For example, two children of 100 and 60 bytes with the 76-byte header give a
				// totalLength of 236.
				this.totalLength = (int)binaryWriter.BaseStream.Length + this.headerLength;
				base.Write(writer);
				writer.Write(((MemoryStream)binaryWriter.BaseStream).ToArray());
			}
		}

		protected override void WriteHeaderFields(BinaryWriter writer)
		{
			base.WriteHeaderFields(writer);
			this.childCount = this.children.Count;
			// Converts back to whole seconds since 1904-01-01; any fractional second is dropped by
			// the cast.
			uint value = (uint)(this.timestamp - new DateTime(1904, 1, 1)).TotalSeconds;
			writer.Write(this.childCount);
			writer.Write(this.unknownValue1);
			writer.Write(this.unknownValue2);
			writer.Write(this.trackSequence);
			writer.Write(value);
			writer.Write(this.unknownValue3);
			writer.Write(this.unknownLong);
			writer.Write(this.trackUniqueId);
		}
	}
}
