/*
 * Stores a tagged chunk whose payload is raw bytes after the header; reading sizes the payload
 * from the header lengths, and writing recomputes those lengths from the payload.
 */
using System;
using System.IO;

namespace App.Data
{
	internal sealed class BlobRecord : HeaderChunk
	{
		private string tag;

		private byte[] data;

		public override string Tag
		{
			get
			{
				return this.tag;
			}
		}

		public byte[] Data
		{
			get
			{
				return this.data;
			}
		}

		public BlobRecord(string tag)
		{
			this.tag = tag;
		}

		protected override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// The payload size is the total length minus the header length, so 40 and 12 give 28;
			// on a seekable stream it is cut to the bytes left.
			int length = base.totalLength - base.headerLength;
			Stream stream = reader.BaseStream;
			if (length > 0 && stream.CanSeek)
			{
				long remaining = stream.Length - stream.Position;
				if (length > remaining)
				{
					length = (int)Math.Max(0L, remaining);
				}
			}
			this.data = reader.ReadBytes(length);
		}

		protected override void Write(BinaryWriter writer)
		{
			if (this.data == null)
			{
				this.data = new byte[0];
			}
			if (base.headerLength <= 0)
			{
				// With no header length set, it defaults to 12 plus the length of any remainder
				// bytes.
				this.headerLength = ((this.remainderBytes != null) ? (this.remainderBytes.Length + 12) : 12);
			}
			base.totalLength = this.data.Length + this.headerLength;
			base.Write(writer);
		}

		protected override void WriteHeaderFields(BinaryWriter writer)
		{
			base.WriteHeaderFields(writer);
			writer.Write(this.data);
		}
	}
}
