/*
 * Reads and writes nested binary chunks, each with a header and then child chunks or raw bytes.
 * ItemGroup holds DataAtom entries and stores their count and a revision in its header.
 * SectionList holds ItemGroups and BlockList holds BinaryBlocks; for these two list chunks the
 * totalLength field carries the child count rather than a byte size. Children are read through
 * HeaderChunk.ReadChild and written with HeaderChunk.SerializeChunk. On write, children are first
 * serialized into a memory buffer, so the header fields are known before the header is written.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;


namespace App.Data
{
    internal sealed class ItemGroup : HeaderChunk
    {
        public ItemGroup()
        {
        }

        public override string Tag
        {
            get
            {
                return StringTable.GetString( 9706 );
            }
        }
        /// <summary>
        /// Entry count from the header; it is refreshed from entries.Count on every header write.
        /// </summary>
        protected int ItemCount;
        private Int32 revision;

        public Int32 Revision
        {
            get
            {
                return revision;
            }
            set
            {
                revision = value;
            }
        }

        private List<DataAtom> entries = new List<DataAtom>();

        public List<DataAtom> Entries
        {
            get
            {
                return entries;
            }
        }

        protected override void Read( BinaryReader reader )
        {
            base.Read( reader );
            // The loop bound is ItemCount from the header, so children that are not DataAtom are
            // still consumed but not stored.
            for( Int32 i = 0; i < ItemCount; i++ )
            {
                var item = HeaderChunk.ReadChild( reader ) as DataAtom;
                if( item != null )
                {
                    entries.Add( item );
                }
            }
        }


        protected override void ReadHeaderFields( BinaryReader reader )
        {
            base.ReadHeaderFields( reader );
            ItemCount = reader.ReadInt32();
            revision = reader.ReadInt32();
        }

        protected override void Write( BinaryWriter writer )
        {
            // Children go into a buffer first because totalLength must be set before base.Write
            // emits the header.
            using( var buffer = new BinaryWriter( new MemoryStream() ) )
            {
                for( Int32 i = 0; i < entries.Count; i++ )
                {
                    buffer.Write( HeaderChunk.SerializeChunk( entries[i] ) );
                }

                // A chunk that was never read gets an 88-byte header.
                if( headerLength <= 0 )
                {
                    headerLength = 88;
                }

                // totalLength is the children's byte size plus the header, e.g. 40 bytes of
                // entries plus 88 gives 128.
                totalLength = (Int32)buffer.BaseStream.Length + headerLength;

                base.Write( writer );
                writer.Write( ( (MemoryStream)buffer.BaseStream ).ToArray() );
            }
        }

        protected override void WriteHeaderFields( BinaryWriter writer )
        {
            base.WriteHeaderFields( writer );
            // Syncing the count here keeps the header in step with entries if the list was edited
            // after reading.
            ItemCount = entries.Count;

            writer.Write( ItemCount );
            writer.Write( revision );
        }
    }

    internal abstract class GroupBase : HeaderChunk
    {
        protected GroupBase()
        {
        }
    }

    internal sealed class SectionList : GroupBase
    {
        public SectionList()
        {
        }

        public override string Tag
        {
            get
            {
                return StringTable.GetString( 9670 );
            }
        }

        protected List<ItemGroup> GroupList = new List<ItemGroup>();

        public List<ItemGroup> Groups
        {
            get
            {
                return GroupList;
            }
        }

        protected override void Read( BinaryReader reader )
        {
            base.Read( reader );
            // totalLength holds the number of child groups here, not a byte length, matching what
            // Write stores.
            for( Int32 i = 0; i < totalLength; i++ )
            {
                var item = HeaderChunk.ReadChild( reader ) as ItemGroup;
                if( item != null )
                {
                    GroupList.Add( item );
                }
            }
        }

        protected override void Write( BinaryWriter writer )
        {
            using( var buffer = new BinaryWriter( new MemoryStream() ) )
            {
                for( Int32 i = 0; i < GroupList.Count; i++ )
                {
                    buffer.Write( HeaderChunk.SerializeChunk( GroupList[i] ) );
                }

                // A chunk that was never read gets a 92-byte header.
                if( headerLength <= 0 )
                {
                    headerLength = 92;
                }

                // The child count is stored in totalLength, which Read then uses as its loop
                // bound.
                totalLength = GroupList.Count;

                base.Write( writer );
                writer.Write( ( (MemoryStream)buffer.BaseStream ).ToArray() );
            }
        }
    }

    internal sealed class BinaryBlock : HeaderChunk
    {
        public override string Tag
        {
            get
            {
                return StringTable.GetString( 9715 );
            }
        }
        protected Int32 BlockCount;
        private Int32 checksum;
        public Int32 Checksum
        {
            get
            {
                return checksum;
            }
        }

        private byte[] data;

        public BinaryBlock()
        {
        }

        protected override void Read( BinaryReader reader )
        {
            base.Read( reader );
            // Payload size is the total length minus the header, e.g. 200 minus 88 gives 112
            // bytes; BinaryReader.ReadBytes returns fewer bytes if the stream ends first.
            data = reader.ReadBytes( totalLength - headerLength );
        }

        protected override void ReadHeaderFields( BinaryReader reader )
        {
            base.ReadHeaderFields( reader );
            BlockCount = reader.ReadInt32();
            checksum = reader.ReadInt32();
        }
    }

    internal sealed class BlockList : GroupBase
    {
        public BlockList()
        {
        }

        public override string Tag
        {
            get
            {
                return StringTable.GetString( 9679 );
            }
        }

        protected List<BinaryBlock> BinaryBlockList = new List<BinaryBlock>();

        public List<BinaryBlock> Blocks
        {
            get
            {
                return BinaryBlockList;
            }
        }

        protected override void Read( BinaryReader reader )
        {
            base.Read( reader );

            // As in SectionList, totalLength holds the child count, and any child that is not a
            // BinaryBlock is read but dropped.
            for( Int32 i = 0; i < totalLength; i++ )
            {
                var item = HeaderChunk.ReadChild( reader ) as BinaryBlock;
                if( item != null )
                {
                    BinaryBlockList.Add( item );
                }
            }
        }
    }
}
