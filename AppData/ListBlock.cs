/*
 * Reads and writes two chunk kinds of a binary list format. ListBlock reads its header fields,
 * including a list-type integer. Depending on that type, it then either parses one child group or
 * keeps the rest of its body as raw bytes, and writing makes the same choice. ItemListBlock is
 * such a group: its totalLength field holds a child count instead of a byte size. On write it
 * serializes its PlaylistChunk items to a buffer before calling base.Write. Both types fall back
 * to a fixed header length when headerLength is not positive.
 */
using System.IO;

namespace App.Data
{
    internal sealed class ListBlock : HeaderChunk
    {
        /// <summary>
        /// Type codes stored in the header; 6 is not defined, so a stored 6 reads as Unknown.
        /// </summary>
        public enum ListBlockType : int
        {
            Unknown = 0x00000000,
            Tracks = 0x00000001,
            Playlists = 0x00000002,
            Playlists2 = 0x00000003,
            Albums = 0x00000004,
            SmartPlaylists = 0x00000005,
            Artists = 0x00000007,
            Artists2 = 0x00000008
        }

        /// <summary>
        /// Holds the integer exactly as read, so an undefined code is written back unchanged even
        /// though ListKind shows Unknown.
        /// </summary>
        private int listTypeValue;

        public override string Tag
        {
            get
            {
                return "hfm";
            }
        }

        public ListBlockType BlockType
        {
            get
            {
                return ListKind;
            }
        }
        protected ListBlockType ListKind;

        public GroupBase Container
        {
            get
            {
                return ContainerData;
            }
        }
        protected GroupBase ContainerData;
        protected byte[] RawData;

        protected override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Only these four kinds have a parsed child group; every other kind, including
            // Unknown, keeps its body as opaque bytes.
            if (ListKind == ListBlockType.Tracks ||
                ListKind == ListBlockType.Albums ||
                ListKind == ListBlockType.Playlists ||
                ListKind == ListBlockType.Playlists2)
            {
                ContainerData = (GroupBase)HeaderChunk.ReadChild(reader);
            }
            else
            {
                // Body size is total length minus header length; for example, a total of 196 with
                // a 96-byte header gives 100 raw bytes.
                long rawLength = (long)totalLength - (long)headerLength;

                // Before allocating, this rejects negative sizes, sizes too large for a byte
                // array, and, on seekable streams, sizes running past the end of the stream.
                if (rawLength < 0 || rawLength > int.MaxValue ||
                    (reader.BaseStream.CanSeek && rawLength > reader.BaseStream.Length - reader.BaseStream.Position))
                {
                    throw new InvalidDataException("List block length is out of range.");
                }

                RawData = reader.ReadBytes((int)rawLength);
            }
        }

        protected override void ReadHeaderFields(BinaryReader reader)
        {
            base.ReadHeaderFields(reader);

            listTypeValue = reader.ReadInt32();

            if (System.Enum.IsDefined(typeof(ListBlockType), listTypeValue))
            {
                ListKind = (ListBlockType)listTypeValue;
            }
            else
            {
                ListKind = ListBlockType.Unknown;
            }
        }

        protected override void Write(BinaryWriter writer)
        {
            byte[] bytes;

            // This uses the same kind test as Read, so the body is written back in the form it was
            // read.
            if (ListKind == ListBlockType.Tracks ||
                ListKind == ListBlockType.Albums ||
                ListKind == ListBlockType.Playlists ||
                ListKind == ListBlockType.Playlists2)
            {
                bytes = HeaderChunk.SerializeChunk(ContainerData);
            }
            else
            {
                bytes = RawData;
            }


            if (headerLength <= 0)
            {
                // A non-positive header length, as in a newly built block, falls back to 96 bytes.
                headerLength = 96;
            }

            // This is set before base.Write is called; for example, 100 body bytes plus a 96-byte
            // header give 196.
            totalLength = bytes.Length + headerLength;

            base.Write(writer);
            writer.Write(bytes);
        }

        protected override void WriteHeaderFields(BinaryWriter writer)
        {
            base.WriteHeaderFields(writer);

            // For Unknown, listTypeValue keeps the code that was read, so unrecognized codes are
            // preserved on a round trip.
            if (ListKind != ListBlockType.Unknown)
                listTypeValue = (int)ListKind;

            writer.Write(listTypeValue);
        }
    }

    internal sealed class ItemListBlock : GroupBase
    {
        protected System.Collections.Generic.List<PlaylistChunk> Items = new System.Collections.Generic.List<PlaylistChunk>();
        public System.Collections.Generic.List<PlaylistChunk> ItemList
        {
            get
            {
                return Items;
            }
        }

        public override string Tag
        {
            get
            {
                return "htp";
            }
        }

        protected override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Here totalLength is a child count; a count larger than the remaining byte count is
            // rejected before any child is read.
            if (reader.BaseStream.CanSeek &&
                totalLength > reader.BaseStream.Length - reader.BaseStream.Position)
            {
                throw new InvalidDataException("Item count exceeds the remaining data.");
            }

            for (int i = 0; i < totalLength; i++)
            {
                PlaylistChunk item = HeaderChunk.ReadChild(reader) as PlaylistChunk;

                // Children that are not PlaylistChunk are dropped here and are not written back
                // by Write.
                if (item != null)
                    Items.Add(item);
            }
        }

        protected override void Write(BinaryWriter writer)
        {
            // Children are serialized to memory first, so all of them are complete before the
            // header is written.
            using (var buffer = new BinaryWriter(new MemoryStream()))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    buffer.Write(HeaderChunk.SerializeChunk(Items[i]));
                }

                if(headerLength <= 0)
                {
                    // Item list headers default to 92 bytes.
                    headerLength = 92;
                }

                // This stores the number of kept items, not a byte length, matching how Read uses
                // totalLength as a loop count.
                totalLength = Items.Count;

                base.Write(writer);
                writer.Write(((MemoryStream)buffer.BaseStream).ToArray());
            }
        }
    }
}
