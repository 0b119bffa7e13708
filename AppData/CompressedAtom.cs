/*
 * Stores the child records of a track database deflate-compressed: reading inflates the rest of
 * the underlying stream into memory and gives the base parser a reader over that buffer, while
 * writing has the base serialize children into memory first and then deflates those bytes onto the
 * output stream.
 */
using System.IO;

using Common.WinInterop.Compression.Zip.Compression.Streams;
using Common.WinInterop.Compression.Zip;
using Common.WinInterop.Helpers;

namespace App.Data {
	internal sealed class CompressedAtom : TrackDatabase {
		public CompressedAtom() : base() {
		}
		protected override void ReadChildren(BinaryReader reader) {
			MemoryStream buffer = new MemoryStream();
			// IsStreamOwner is false so disposing the inflater leaves the caller's stream open.
			using (InflaterInputStream input = new InflaterInputStream(reader.BaseStream) { IsStreamOwner = false }) {
				StreamHelper.Copy(input, buffer, 4096);
			}

			// Rewind so the base parser starts at the first decompressed byte.
			buffer.Position = 0;

			using (BinaryReader bufferReader = new BinaryReader(buffer)) {
				base.ReadChildren(bufferReader);
			}
		}
		protected override void WriteChildren(BinaryWriter writer) {
			MemoryStream buffer = new MemoryStream();
			using (BinaryWriter bufferWriter = new BinaryWriter(buffer)) {
				base.WriteChildren(bufferWriter);

				using (DeflaterOutputStream output = new DeflaterOutputStream(writer.BaseStream) { IsStreamOwner = false }) {
					// Rewind the filled buffer before copying it into the compressor.
					buffer.Position = 0L;
					StreamHelper.Copy(buffer, output, 4096);
				}
			}
		}
	}
}
