/*
 * Base reader and writer for tagged chunks: a four-character tag, a header length, a total length,
 * subclass fields, then any unparsed header bytes. ReadChild reads a tag, creates the matching
 * subclass, and calls its Read, which records where the header began and reads the fields. Write
 * mirrors this, and WriteRemainder pads or trims the stored leftover bytes so the header always
 * takes exactly headerLength bytes. SerializeChunk renders a chunk to bytes so that parent chunks
 * can size their children.
 */
using App.Data;
using System;
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
	abstract class HeaderChunk
	{
		/// <summary>
		/// Built on the first ReadChild call and reused afterwards; it maps each known tag to a
		/// case of the switch.
		/// </summary>
		private static Dictionary<string, int> chunkTypes;

		/// <summary>
		/// Stream position of the tag; header lengths are measured from here.
		/// </summary>
		protected long headerStart;

		protected int headerLength;

		protected int totalLength;

		/// <summary>
		/// Header bytes past the fields this class understands, kept so they can be written back
		/// unchanged.
		/// </summary>
		protected byte[] remainderBytes;

		public abstract string Tag
		{
			get;
		}

		protected virtual void Read(BinaryReader reader)
		{
			// ReadChild has already consumed the four tag bytes, so the header starts four bytes
			// back.
			this.headerStart = reader.BaseStream.Position - 4L;
			this.ReadHeaderFields(reader);
			this.ReadRemainder(reader);
		}

		protected virtual void ReadHeaderFields(BinaryReader reader)
		{
			this.headerLength = reader.ReadInt32();
			this.totalLength = reader.ReadInt32();
		}

		protected void ReadRemainder(BinaryReader reader)
		{
			long consumed = reader.BaseStream.Position - this.headerStart;
			// Reads whatever header bytes remain after the subclass fields; for example, with a
			// headerLength of 76 and 52 bytes consumed, 24 bytes are read.
			this.remainderBytes = reader.ReadBytes((int)(this.headerLength - consumed));
		}

		protected static HeaderChunk ReadChild(BinaryReader reader)
		{
			HeaderChunk result;
			// The tag is read before the chunk object exists because it decides which subclass to
			// create.
			string tag = new string(reader.ReadChars(4));
			if (HeaderChunk.chunkTypes == null)
			{
				Dictionary<string, int> dictionary = new Dictionary<string, int>(11);
				dictionary.Add(StringTable.Get(9652), 0);
				dictionary.Add(StringTable.Get(9661), 1);
				dictionary.Add(StringTable.Get(9670), 2);
				dictionary.Add(StringTable.Get(9679), 3);
				dictionary.Add(StringTable.Get(9688), 4);
				dictionary.Add(StringTable.Get(9697), 5);
				dictionary.Add(StringTable.Get(9706), 6);
				dictionary.Add(StringTable.Get(9715), 7);
				dictionary.Add(StringTable.Get(9724), 8);
				dictionary.Add(StringTable.Get(9733), 9);
				dictionary.Add(StringTable.Get(9742), 10);
				HeaderChunk.chunkTypes = dictionary;
			}
			int chunkType;
			if (!HeaderChunk.chunkTypes.TryGetValue(tag, out chunkType))
			{
				chunkType = -1;
			}
			switch (chunkType)
			{
			case 0:
				result = new ListBlock();
				break;
			case 1:
				result = new TrackListRecord();
				break;
			case 2:
				result = new SectionList();
				break;
			case 3:
				result = new BlockList();
				break;
			case 4:
				result = new ItemListBlock();
				break;
			case 5:
				result = new TrackRecord();
				break;
			case 6:
				result = new ItemGroup();
				break;
			case 7:
				result = new BinaryBlock();
				break;
			case 8:
				result = new PlaylistChunk();
				break;
			case 9:
				result = new ContainerChunk();
				break;
			case 10:
				result = new DataAtom();
				break;
			// Unknown tags still produce a chunk, so unknown content is kept rather than failing
			// the read.
			default:
				if (tag.StartsWith(StringTable.Get(9751)))
				{
					result = new RecordGroup(tag);
				}
				else
				{
					result = new BlobRecord(tag);
				}
				break;
			}
			result.Read(reader);
			return result;
		}

		protected virtual void Write(BinaryWriter writer)
		{
			// The tag is written at the current position, so this position marks the header start,
			// as it does on read.
			this.headerStart = writer.BaseStream.Position;
			writer.Write(this.Tag.ToCharArray());
			this.WriteHeaderFields(writer);
			this.WriteRemainder(writer);
		}

		protected virtual void WriteHeaderFields(BinaryWriter writer)
		{
			writer.Write(this.headerLength);
			writer.Write(this.totalLength);
		}

		protected void WriteRemainder(BinaryWriter writer)
		{
			long written = writer.BaseStream.Position - this.headerStart;
			long remaining = this.headerLength - written;
			// A chunk that was never read gets zero-filled padding up to headerLength, and the
			// array is kept for later writes.
			if (this.remainderBytes == null)
			{
				this.remainderBytes = new byte[remaining];
				writer.Write(this.remainderBytes);
				return;
			}
			// A stored remainder longer than needed is truncated; a shorter one is written in full
			// and then zero-padded.
			if (this.remainderBytes.Length >= remaining)
			{
				writer.Write(this.remainderBytes, 0, (int)remaining);
				return;
			}
			writer.Write(this.remainderBytes, 0, this.remainderBytes.Length);
			writer.Write(new byte[remaining - this.remainderBytes.Length]);
		}

		protected static byte[] SerializeChunk(HeaderChunk chunk)
		{
			byte[] result;
			using (BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream()))
			{
				chunk.Write(binaryWriter);
				result = ((MemoryStream)binaryWriter.BaseStream).ToArray();
			}
			return result;
		}
	}
}
