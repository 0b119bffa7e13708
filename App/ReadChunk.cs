/*
 * Pairs a byte buffer with a count of bytes read and a long stream offset, plus the inherited
 * name.
 */
namespace App
{
    public sealed class ReadChunk : NamedItemBase
    {
        private byte[] buffer;
        /// <summary>
        /// The count is kept apart from Buffer.Length, so a 4096-byte buffer may report only 100
        /// read bytes; nothing checks that the count fits the array.
        /// </summary>
        private uint readBytes;
        private long offset;
        public ReadChunk() : base()
        {
        }
        public byte[] Buffer
        {
            get
            {
                return buffer;
            }
            set
            {
                buffer = value;
            }
        }
        public uint ReadBytes
        {
            get
            {
                return readBytes;
            }
            set
            {
                readBytes = value;
            }
        }
        public long Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }
    }
}
