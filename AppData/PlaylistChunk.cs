/*
 * Reads and rebuilds a playlist record: a fixed header carrying counts of two kinds of child
 * chunks, followed by those children, data atoms first and then item containers. Read relies on
 * ReadHeaderFields having filled both counts before its loops run. Write serializes every child
 * into memory first, so the total length is known before the header is emitted, and
 * WriteHeaderFields refreshes the counts from the list sizes so header and body agree.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Data {
	/// <summary>
	/// Represents a playlist, containing an ordered list of songs
	/// </summary>
	internal sealed class PlaylistChunk : HeaderChunk {
		public override string Tag {
			get { return StringTable.Get(9724); }
		}


		private int dataAtomCount;
		private int itemAtomCount;
		private byte version;
		private byte[] reserved;
		private DateTime creationTime;
		private ulong duration;
		private byte[] unknown2;
		private Int16 unknown3;
		private Int16 preferredVolume;
		private int podcastFlag;
		private byte[] unknown7;
		private byte trailingByte;
		private List<DataAtom> dataAtoms = new List<DataAtom>();
		private List<ContainerChunk> itemAtoms = new List<ContainerChunk>();

		#region Properties
		public byte Version { get { return version; } }
		public DateTime CreationTime { get { return creationTime; } }
		public ulong Duration { get { return duration; } }
		public Int16 PreferredVolume { get { return preferredVolume; } }
		public byte TrailingByte { get { return trailingByte; } }
		public List<DataAtom> DataAtoms { get { return dataAtoms; } }
		public List<ContainerChunk> ItemAtoms { get { return itemAtoms; } }
		#endregion

		protected override void Read(BinaryReader reader) {
			base.Read(reader);

			#region DataObjects
			// A child that is not a DataAtom is dropped, so DataAtoms can end up shorter than
			// dataAtomCount, and a later write leaves that child out.
			for (int i = 0; i < dataAtomCount; ++i) {
				DataAtom dataAtom = HeaderChunk.ReadChild(reader) as DataAtom;
				if (dataAtom != null) {
					dataAtoms.Add(dataAtom);
				}
			}

			for (int i = 0; i < itemAtomCount; ++i) {
				ContainerChunk itemAtom = HeaderChunk.ReadChild(reader) as ContainerChunk;
				if (itemAtom != null) {
					itemAtoms.Add(itemAtom);
				}
			}
			#endregion
		}

		protected override void ReadHeaderFields(BinaryReader reader) {
			base.ReadHeaderFields(reader);

			// These counts drive the child loops in Read.
			dataAtomCount = reader.ReadInt32();
			itemAtomCount = reader.ReadInt32();

			version = reader.ReadByte(); // hidden flag? "0x01 for normal, 0x02 if hidden"
			reserved = reader.ReadBytes(3); // unknown1 "3 bytes reserved"
			uint seconds = reader.ReadUInt32();
			// Stored as unsigned seconds counted from the fixed base date; for example 86400 gives
			// one day after it.
			creationTime = new DateTime(1904, 1, 1).AddSeconds(seconds);
			duration = reader.ReadUInt64(); // long ID
			unknown2 = reader.ReadBytes(4); // unknown2
			unknown3 = reader.ReadInt16(); // unknown3
			preferredVolume = reader.ReadInt16(); // sortorder: 3 = track order, 1 = manual positions
			podcastFlag = reader.ReadInt32(); // podcast flags 1 = podcast, 0 = normal playlist (0x0900 magnitude suggests other cases)
			unknown7 = reader.ReadBytes(34); // unknown7
			trailingByte = reader.ReadByte(); // unknown8 "0,1,3 - 'masters gate' playlists are the only ones to have the unknown8 field =3"
		}

		protected override void Write(BinaryWriter writer) {
			using (BinaryWriter bodyWriter = new BinaryWriter(new MemoryStream())) {
				#region Write DataObjects and SubData items
				for (int i = 0; i < dataAtoms.Count; ++i) {
					bodyWriter.Write(HeaderChunk.SerializeChunk(dataAtoms[i]));
				}

				for (int i = 0; i < itemAtoms.Count; ++i) {
					bodyWriter.Write(HeaderChunk.SerializeChunk(itemAtoms[i]));
				}
				#endregion

				// A non-positive header length becomes 184; with a 500-byte body, totalLength is
				// then 684.
				if (headerLength <= 0) {
					headerLength = 184;
				}

				totalLength = (int)bodyWriter.BaseStream.Length + headerLength;

				// totalLength must be set before the header is written, and the buffered body
				// bytes follow it.
				base.Write(writer); // manually write headers

				writer.Write(((MemoryStream)bodyWriter.BaseStream).ToArray());
			}
		}

		protected override void WriteHeaderFields(BinaryWriter writer) {
			base.WriteHeaderFields(writer);

			#region store dataobject counts
			// Counts come from the lists, not from the values read, so removed or added children
			// are reflected.
			dataAtomCount = dataAtoms.Count;
			itemAtomCount = itemAtoms.Count;
			#endregion

			#region store unknown data
			if (reserved == null) {
				reserved = new byte[3];
			}

			// A creation time before the base date, such as an unset DateTime, clamps to 0
			// seconds.
			uint seconds = (uint)Math.Max(0, (creationTime - new DateTime(1904, 1, 1)).TotalSeconds);

			if (unknown2 == null) {
				unknown2 = new byte[4];
			}

			// Zero or negative values are treated as unset and written as 1; the podcast flag keeps
			// 0, which marks a normal playlist.
			if (unknown3 <= 0) {
				unknown3 = 1;
			}

			if (podcastFlag < 0) {
				podcastFlag = 1;
			}

			if (unknown7 == null) {
				unknown7 = new byte[34];
			}
			#endregion

			// Field order mirrors ReadHeaderFields exactly: 71 bytes after the base fields
			// (4+4+1+3+4+8+4+2+2+4+34+1).
			writer.Write(dataAtomCount);
			writer.Write(itemAtomCount);
			writer.Write(version);
			writer.Write(reserved);
			writer.Write(seconds);
			writer.Write(duration);
			writer.Write(unknown2);
			writer.Write(unknown3);
			writer.Write(preferredVolume);
			writer.Write(podcastFlag);
			writer.Write(unknown7);
			writer.Write(trailingByte);
		}
	}
}
