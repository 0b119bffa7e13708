/*
 * Simulates a file that keeps only a current position and a length, never the bytes themselves.
 * Seek, SetSize, ReadBlock and WriteBlock share the two fields: reads hand back zero-filled arrays
 * clipped at the length, and writes only move the position and grow the length. OpenSourceStream
 * produces a zero-filled MemoryStream as long as the current size. Close only sets the disposed
 * flag that IsClosed reports.
 */
using System;

using System.IO;

namespace App.Data
{
    public sealed class InMemoryFileStream : AfcFile
    {
        /// <summary>
        /// Current offset. Seek may leave it beyond length, and SetSize pulls it back down when
        /// shrinking.
        /// </summary>
        long pos;
        long length;

        public InMemoryFileStream(AfcClient client, string strFileName, FileShare sharing, bool bEnableReading = true, bool bEnableWriting = true)
            : base(client, strFileName, IntPtr.Zero, bEnableReading, bEnableWriting, sharing)
        {

        }
        public override bool IsClosed
        {
            get { return this.disposed; }
        }
        public override Stream OpenSourceStream()
        {
            MemoryStream memoryStream = new MemoryStream((int)GetSize());
            // Setting the length to the capacity makes the stream expose the full size as zero
            // bytes, e.g. size 50 gives a 50-byte stream of zeros.
            memoryStream.SetLength(memoryStream.Capacity);
            return memoryStream;
        }
        public override long GetPosition()
        {
            return pos;
        }
        /// <summary>
        /// Only negative targets are rejected, so positions past the end are allowed, e.g. length
        /// 10 with Seek(5, End) sets pos to 15. An unknown origin returns false.
        /// </summary>
        public override Boolean Seek(long nOffset, SeekOrigin seekType)
        {
            switch (seekType)
            {
                case (SeekOrigin.Begin):
                    {
                        if (nOffset < 0)
                            return false;

                        pos = nOffset;
                        return true;
                    }
                case (SeekOrigin.Current):
                    {
                        long realpos = pos + nOffset;

                        if (realpos < 0)
                            return false;

                        pos = realpos;
                        return true;
                    }
                case (SeekOrigin.End):
                    {
                        long realpos = length + nOffset;

                        if (realpos < 0)
                            return false;

                        pos = realpos;
                        return true;
                    }
                default:
                    return false;
            }
        }
        public override Boolean SetSize(UInt64 nNewSize)
        {
            length = (long)nNewSize;

            // Shrinking clamps the position, e.g. pos 80 and new size 50 leaves pos at 50. Growing
            // leaves pos unchanged.
            if (pos > length)
                pos = length;

            return true;
        }
        public override long GetSize()
        {
            return length;
        }
        public override bool ReadBlock(long nOffset, UInt32 nCount, out Byte[] ppResult)
        {
            try
            {
                if (false == Seek(nOffset, SeekOrigin.Begin))
                {
                    ppResult = null;
                    return false;
                }

                // Reads are clipped to the bytes left before the end, e.g. length 100, offset 90,
                // nCount 32 gives 10 zero bytes and leaves pos at 100.
                long rRead = length - pos;

                if (rRead > nCount)
                    rRead = nCount;

                if (rRead <= 0)
                    ppResult = new Byte[0];
                else
                    ppResult = new Byte[rRead];

                // When pos starts past the end, rRead is negative, e.g. length 10 and offset 20
                // give an empty array and set pos to 10.
                pos += rRead;

                return true;
            }
            catch
            {
                ppResult = null;
                return false;
            }
        }
        public override bool WriteBlock(Byte[] pBuffer, long nOffset, UInt32 nCount)
        {
            try
            {
                // The buffer must hold at least nCount bytes, but its contents are never kept. A
                // null buffer throws and is caught, returning false.
                if (pBuffer.Length < nCount)
                    return false;

                if (false == Seek(nOffset, SeekOrigin.Begin))
                    return false;

                long rEnd = pos + nCount;

                // Catches a sum that overflowed past long.MaxValue.
                if (rEnd < 0)
                    return false;

                // Writes never shrink the length, e.g. length 10, offset 4, nCount 3 leaves length
                // 10 and pos 7.
                if (rEnd > length)
                    length = rEnd;

                pos = rEnd;

                return true;
            }
            catch
            {
                return false;
            }
        }
        public override Boolean Flush()
        {
            // There is no pending data, so flushing always succeeds.
            return true;
        }
        public override Boolean Lock(Boolean bEnabled = true)
        {
            // Locking is never granted; Unlock likewise always returns false.
            return false;
        }
        public override Boolean Unlock()
        {
            return false;
        }
        internal override void Close()
        {
            disposed = true;
        }
    }
}
