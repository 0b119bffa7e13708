using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Common.WinInterop.Helpers;

namespace App.Data {
	internal sealed class DataAtom : HeaderChunk {
		public override string Tag {
			get { return StringTable.Get(9742); }
		}

		public enum DataObjectType {
			Unknown = 0,

			/// <summary>
			/// Song name
			/// </summary>
			Title = 1,
			/// <summary>
			/// Path in iPod filesystem (mixed / and :)
			/// </summary>
			Location = 2,
			Album = 3,
			Artist = 4,
			Genre = 5,
			/// <summary>
			/// Mime type; ex. "audio/x-wav"
			/// </summary>
			Filetype = 6,
			EQSetting = 7,
			Comment = 8,

			/// <summary>
			/// Podcast category title
			/// </summary>
			Category = 9,

			Composer = 12,
			Grouping = 13,
			Description = 14,
			/// <summary>
			/// URL for the podcast's file
			/// </summary>
			PodcastEnclosureURL = 15,
			/// <summary>
			/// URL for the podcast's RSS feed
			/// </summary>
			PodcastRSSURL = 16,
			TVShow = 19,

			AlbumArtist = 22,
			ArtistSort = 23,
			TitleSort = 27,
			AlbumSort = 28,
			AlbumArtistSort = 29,
			ComposerSort = 30,
			TVShowSort = 31,

			/// <summary>
			/// Custom DataObject, used by playlist tracks
			/// </summary>
			PlaylistItemPosition = 100,
			/// <summary>
			/// Custom DataObject, used by the Album List to sort album covers
			/// </summary>
			AlbumInAlbumList = 200,
			/// <summary>
			/// Custom DataObject, used by the Album List to sort album covers
			/// </summary>
			ArtistInAlbumList = 201,
			/// <summary>
			/// Custom DataObject, used by the Album List to sort album covers
			/// </summary>
			ArtistSortInAlbumList = 202,
			/// <summary>
			/// Custom DataObject, used by the Album List to sort album covers
			/// </summary>
			PodcastURLInAlbumList = 203,
			/// <summary>
			/// Custom DataObject, used by the Album List to sort album covers
			/// </summary>
			TVShowInAlbumList = 204,
		}


		private int rawType;
		private DataObjectType dataType;
		private long unknown;
		private DataChunk payload;
		private byte[] trailingData;

		public DataObjectType DataType { get { return dataType; } set { dataType = value; } }
		public DataChunk Payload { get { return payload; } set { payload = value; } }

		protected override void Read(BinaryReader reader) {
			base.Read(reader);

			payload = DataChunk.ReadObject(dataType, reader);
			// Any bytes between the end of the payload and totalLength (counted from headerStart)
			// are kept as they are, so a rewrite reproduces them.
			trailingData = reader.ReadBytes(totalLength - (int)(reader.BaseStream.Position - headerStart));
		}

		protected override void ReadHeaderFields(BinaryReader reader) {
			base.ReadHeaderFields(reader);

			rawType = reader.ReadInt32();
			// A type code that is not defined maps to Unknown, but rawType keeps the original
			// number so it can be written back unchanged.
			if (Enum.IsDefined(typeof(DataObjectType), rawType)) {
				dataType = (DataObjectType)rawType;
			} else {
				dataType = DataObjectType.Unknown;
			}

			unknown = reader.ReadInt64(); // unknown
		}

		protected override void Write(BinaryWriter writer) {
			byte[] payloadBytes;

			if (payload != null) {
				payloadBytes = DataChunk.Serialize(payload);
			} else {
				payloadBytes = new byte[] { };
			}

			if (trailingData == null) {
				trailingData = new byte[] { };
			}

			// A header length of zero or less means none was read. New records then get a 24-byte
			// header.
			if (headerLength <= 0) {
				headerLength = 24;
			}

			// For example, a 40-byte payload with no trailing data and a 24-byte header gives a
			// totalLength of 64.
			totalLength = payloadBytes.Length + trailingData.Length + headerLength;

			base.Write(writer);

			writer.Write(payloadBytes);
			writer.Write(trailingData);
		}

		protected override void WriteHeaderFields(BinaryWriter writer) {
			base.WriteHeaderFields(writer);

			// Only a known type replaces rawType. Unknown (0) writes back the code that was read
			// from disk.
			if (dataType != 0) {
				rawType = (int)dataType;
			}

			writer.Write(rawType);

			writer.Write(unknown);
		}
	}

	internal sealed class TextPayload : DataChunk {
		private int textType;
		private int byteLength;
		private long unknown;
		private string text;

		public string Text {
			get {
				return text;
			}
			set {
				text = value;
			}
		}

		protected override void Read(BinaryReader reader) {
			textType = reader.ReadInt32();
			byteLength = reader.ReadInt32();
			unknown = reader.ReadInt64();
			// byteLength is a count of bytes, not characters. The text is UTF-16 little-endian.
			text = Encoding.Unicode.GetString(reader.ReadBytes(byteLength));
		}

		protected override void Write(BinaryWriter writer) {
			// Zero is treated as unset and defaults to 1. Values that were read are kept.
			if (textType == 0) {
				textType = 1;
			}

			byte[] textBytes;

			if (text != null) {
				textBytes = Encoding.Unicode.GetBytes(text);
			} else {
				textBytes = new byte[] { };
			}

			// For example, "Abc" encodes to 6 bytes, so 6 is written as the length.
			byteLength = textBytes.Length;

			if (unknown == 0) {
				unknown = 1;
			}

			writer.Write(textType);
			writer.Write(byteLength);
			writer.Write(unknown);

			writer.Write(textBytes);
		}
	}
}
