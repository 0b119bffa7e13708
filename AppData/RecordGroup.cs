/*
 * Stores a tagged chunk holding a list of child chunks; the header's total length field carries
 * the child count rather than a byte size.
 */
using System.Collections.Generic;
using System.IO;

namespace App.Data
{
	internal sealed class RecordGroup : GroupBase
	{
		private string tag;

		private List<HeaderChunk> records = new List<HeaderChunk>();

		public override string Tag
		{
			get
			{
				return this.tag;
			}
		}

		public List<HeaderChunk> Records
		{
			get
			{
				return this.records;
			}
		}

		public RecordGroup(string tag)
		{
			this.tag = tag;
		}

		protected override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// Reads exactly totalLength children, one ReadChild call each.
			for (int i = 0; i < base.totalLength; i++)
			{
				this.records.Add(HeaderChunk.ReadChild(reader));
			}
		}

		protected override void Write(BinaryWriter writer)
		{
			using (BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream()))
			{
				for (int i = 0; i < this.records.Count; i++)
				{
					binaryWriter.Write(HeaderChunk.SerializeChunk(this.records[i]));
				}
				if (base.headerLength <= 0)
				{
					this.headerLength = ((this.remainderBytes != null) ? (this.remainderBytes.Length + 12) : 12);
				}
				// The children are buffered above so that the header written by base.Write comes
				// before them; three records, for example, store 3 here.
				base.totalLength = this.records.Count;
				base.Write(writer);
				writer.Write(((MemoryStream)binaryWriter.BaseStream).ToArray());
			}
		}
	}
}
