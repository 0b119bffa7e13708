/*
 * Lets an ordinary stream stand in where an AfcFile is expected, with no native handle behind it.
 * Block reads and writes seek only when the current position differs from the requested offset,
 * then call the stream. Position and size queries return -1 on failure. The leaveOpen flag decides
 * whether Close also closes the wrapped stream.
 */
#region Using Directives

using System;
using System.IO;

#endregion

namespace App.Data;

/// <summary>
/// Adapts a plain Stream to the AfcFile contract. Every member reports failure through its
/// return value and never lets an exception escape.
/// </summary>
public sealed class WrappedStream : AfcFile
{
    /// <summary>
    /// The base gets null owners and a zero handle, and read and write access come from the stream
    /// itself.
    /// </summary>
    public WrappedStream(Stream stream, bool leaveOpen = false)
        : base(null, null, IntPtr.Zero, stream.CanRead, stream.CanWrite, FileShare.None)
    {
        this.stream = stream;
        this.leaveOpen = leaveOpen;
    }

    public Stream BaseStream => stream;

    public override bool IsClosed => disposed;

    public override Stream OpenSourceStream() => stream;

    public override long GetPosition()
    {
        try
        {
            return stream.Position;
        }
        catch
        {
            return -1L;
        }
    }

    public override bool Seek(long offset,
        SeekOrigin origin)
    {
        try
        {
            if (stream.CanSeek)
            {
                stream.Seek(offset, origin);
                return true;
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    public override bool SetSize(ulong size)
    {
        try
        {
            stream.SetLength((long)size);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public override long GetSize()
    {
        try
        {
            return stream.Length;
        }
        catch
        {
            return -1L;
        }
    }

    public override bool ReadBlock(long offset,
        uint count, out byte[] data)
    {
        try
        {
            var array = new byte[count];
            // Skipping the seek when already at the offset lets sequential reads work on streams
            // that cannot seek.
            if (GetPosition() != offset && !Seek(offset, SeekOrigin.Begin))
            {
                data = null;
                return false;
            }
            // Read may return fewer bytes than asked, so data is trimmed. For example, asking for
            // 4096 bytes with 100 left yields a 100-byte array.
            var bytesRead = stream.Read(array, 0, array.Length);
            data = new byte[bytesRead];
            Array.Copy(array, data, bytesRead);
            return true;
        }
        catch
        {
            data = null;
            return false;
        }
    }

    public override bool WriteBlock(byte[] data,
        long offset, uint count)
    {
        try
        {
            if (GetPosition() != offset && !Seek(offset, SeekOrigin.Begin))
            {
                return false;
            }
            // A count larger than data.Length throws and is reported as false.
            stream.Write(data, 0, (int)count);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public override bool Flush()
    {
        try
        {
            stream.Flush();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Locking is not supported, so both methods report failure.
    /// </summary>
    public override bool Lock(bool exclusive = true) => false;

    public override bool Unlock() => false;

    internal override void Close()
    {
        if (disposed)
        {
            return;
        }
        try
        {
            // The flag is set before closing, so a repeat call returns at once even if the first
            // close threw.
            disposed = true;
            if (!leaveOpen)
            {
                stream.Close();
            }
        }
        catch
        {
        }
    }

    private Stream stream;

    private bool leaveOpen;
}
