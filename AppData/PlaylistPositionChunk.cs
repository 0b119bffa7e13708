/*
 * Payload holding a 32-bit playlist position followed by 16 bytes kept verbatim, 20 bytes in all.
 */
using App.Data;
using System.IO;

namespace App.Data
{
	sealed class PlaylistPositionChunk : DataChunk
	{
		private int position;

		private byte[] padding;

		public int Position
		{
			get
			{
				return this.position;
			}
			set
			{
				this.position = value;
			}
		}

		protected override void Read(BinaryReader reader)
		{
			this.position = reader.ReadInt32();
			// These 16 bytes are not interpreted; they are stored only so they can be written back
			// unchanged.
			this.padding = reader.ReadBytes(16);
		}

		protected override void Write(BinaryWriter writer)
		{
			// Zero-fills the bytes for a chunk that was created rather than read.
			if (this.padding == null)
			{
				this.padding = new byte[16];
			}
			writer.Write(this.position);
			writer.Write(this.padding);
		}
	}
}
