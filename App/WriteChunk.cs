namespace App
{
    /// <summary>
    /// Pairs a byte buffer with a count of bytes written and a long stream offset, plus the
    /// inherited name.
    /// </summary>
    public sealed class WriteChunk : NamedItemBase
    {
        private byte[] buffer;
        /// <summary>
        /// The count is kept apart from Buffer.Length, so a 4096-byte buffer may report only 100
        /// written bytes; nothing checks that the count fits the array.
        /// </summary>
        private uint writtenBytes;
        private long offset;
        public WriteChunk() : base()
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
        public uint WrittenBytes
        {
            get
            {
                return writtenBytes;
            }
            set
            {
                writtenBytes = value;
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
