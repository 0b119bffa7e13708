/*
 * Keeps a local copy of a device file's bytes while reads, writes and resizes go through to the
 * device. The copy starts in memory and moves to a temporary file in the device directory once
 * data reaches past a size threshold. Each device operation is passed through
 * Connection.Device.Invoke to a Core method, and a Core method that succeeds on the device mirrors
 * its effect into the cache stream and a list of valid byte ranges. Reads take covered bytes from
 * the cache, fetch the rest from the device and cache what they fetch. Moving to the file cache
 * starts a background copy of the memory cache; code touching bytes below the copied length waits
 * for it, and both sides lock the stream objects.
 */
namespace App.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Common.Core;
    using Common.Core.Logging;
    using Common.Core.Synchronization;
    using Common.Core.Types;

    /// <summary>
    /// Wraps AfcFile so that its block operations also keep the cache streams and their range lists
    /// in step with the device.
    /// </summary>
    public sealed class AfcFileStream : AfcFile
    {
        /// <summary>
        /// 7 MiB, or 7,340,032 bytes. A cached block ending past this offset, or a resize past it,
        /// moves the cache to a file.
        /// </summary>
        private int memoryThreshold = 1024 * 1024 * 7;
        private bool fillCacheOnClose;
        /// <summary>
        /// Byte ranges of memoryCache that hold file data. These ranges stay here until the
        /// background copy into the file is done.
        /// </summary>
        private List<Int64Range> memoryRanges = new List<Int64Range>();
        /// <summary>
        /// Byte ranges of cacheStream that hold file data. Until the file cache is in use this is
        /// the same list object as memoryRanges, so adding to one adds to both.
        /// </summary>
        private List<Int64Range> cacheRanges;
        private MemoryStream memoryCache = new MemoryStream();
        private Stream cacheStream;
        /// <summary>
        /// Length of the memory cache when the file cache was created, which is how far the
        /// background copy will write into the file.
        /// </summary>
        private long migratedLength;
        /// <summary>
        /// Tracks the background copy, so callers can wait for it to finish or ask it to stop.
        /// </summary>
        private CancelationObject migration = new CancelationObject();
        /// <summary>
        /// Set once memoryCache has been disposed after the copy, after which reads no longer look
        /// in it.
        /// </summary>
        private bool memoryCacheReleased;

        /// <summary>
        /// fillCacheOnClose decides whether Close reads the whole file into the cache or throws the
        /// cache away.
        /// </summary>
        internal
            AfcFileStream(AfcClient client, string path, IntPtr handle, bool canRead, bool canWrite, FileShare share, bool fillCacheOnClose = true)
            : base(client, path, handle, canRead, canWrite, share)
        {
            this.fillCacheOnClose = fillCacheOnClose;
            // Both aliases start on the memory cache, so IsUsingFileCache is false until
            // SwitchToFileCache replaces them.
            this.cacheStream = this.memoryCache;
            this.cacheRanges = this.memoryRanges;
        }

        /// <summary>
        /// Only checked when a block is cached or the size is set, so a new value takes effect on
        /// the next such call and cannot undo a switch already made.
        /// </summary>
        public int MemoryThreshold
        {
            get
            {
                return this.memoryThreshold;
            }

            set
            {
                this.memoryThreshold = value;
            }
        }

        /// <summary>
        /// True once SwitchToFileCache has assigned a file stream, judged by reference and not by
        /// type.
        /// </summary>
        private bool IsUsingFileCache
        {
            get
            {
                return this.cacheStream != this.memoryCache;
            }
        }

        /// <summary>
        /// Returns the shared cache stream, not a copy. A disposed object gets that stream without
        /// a fill, and any failure during the fill gives null.
        /// </summary>
        public override Stream OpenSourceStream()
        {
            if (this.disposed)
            {
                return this.cacheStream;
            }

            try
            {
                return this.Connection.Device.Invoke(new Common.Core.Func<Stream>(this.OpenSourceStreamCore));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads every uncached part of the file from the device first, so the returned stream
        /// holds the whole file.
        /// </summary>
        private Stream OpenSourceStreamCore()
        {
            if (!this.disposed)
            {
                this.FillCache();
            }

            return this.cacheStream;
        }

        public override bool WriteBlock(byte[] data, long offset, uint count)
        {
            return this.Connection.Device.Invoke(new Common.Core.Func<bool, byte[], long, uint>(this.WriteBlockCore), data, offset, count);
        }

        /// <summary>
        /// Only bytes the device accepted reach the cache, so the cache never holds data the device
        /// lacks. Count, not the array length, sets the cached range.
        /// </summary>
        private bool WriteBlockCore(byte[] data, long offset, uint count)
        {
            bool written = base.WriteBlock(data, offset, count);
            if (written)
            {
                this.AddToCache(new CacheBlock(offset, data, count));
            }

            return written;
        }

        /// <summary>
        /// ReadBlockCore returns a buffer of the requested length in every path, filling zeros
        /// where a device read failed.
        /// </summary>
        public override bool ReadBlock(long offset, uint length, out byte[] data)
        {
            data = this.Connection.Device.Invoke(new Common.Core.Func<byte[], long, uint>(this.ReadBlockCore), offset, length);
            return data != null;
        }

        /// <summary>
        /// Example: request [0,100) with memory range [0,40) and file range [60,80). The memory
        /// pass copies [0,40). The file pass fetches [40,60) from the device and copies [60,80).
        /// The last step fetches [80,100). Fetched blocks go into the cache only at the end.
        /// </summary>
        private byte[] ReadBlockCore(long offset, uint length)
        {
            byte[] buffer = new byte[length];
            Int64Range requested = new Int64Range(offset, offset + length);
            long position = offset;
            var fetched = new List<CacheBlock>();

            // While the background copy runs, recent data lives in memory and newer data in the
            // file, so memory is read first. Before the switch, cacheRanges is memoryRanges and
            // one pass covers it.
            if (this.IsUsingFileCache && !this.memoryCacheReleased)
            {
                this.MergeRanges(this.memoryRanges);
                position = this.ReadFromCache(buffer, position, requested, this.memoryRanges, this.memoryCache, fetched);
            }

            if (position < requested.To)
            {
                // ReadFromCache expects ranges sorted and not overlapping, which MergeRanges
                // provides.
                this.MergeRanges(this.cacheRanges);
                position = this.ReadFromCache(buffer, position, requested, this.cacheRanges, this.cacheStream, fetched);
            }

            if (position < requested.To)
            {
                byte[] data;

                // A failed device read leaves zeros in this part of the buffer, and nothing is
                // cached for it.
                if (base.ReadBlock(position, (uint)(requested.To - position), out data))
                {
                    fetched.Add(new CacheBlock(position, data, data.Length));
                }
                else
                {
                    data = new byte[requested.To - position];
                }

                Array.Copy(data, 0, buffer, position - offset, data.LongLength);
                position = requested.To;
            }

            // Caching happens after all reads, because AddToCache may change cacheStream or wait
            // on the copy thread.
            for (int index = 0; index < fetched.Count; ++index)
            {
                this.AddToCache(fetched[index]);
            }

            return buffer;
        }

        // @formatter:off
        private long ReadFromCache(byte[] buffer, long position, 
                                   Int64Range requested, List<Int64Range> ranges, 
                                   Stream stream, List<CacheBlock> fetched)
        // @formatter:on
        {
            // Walks the sorted ranges in order of their start. Any gap between position and the
            // next covered start is read from the device and recorded in fetched. The covered part
            // is then copied from the stream. The method returns how far the buffer is filled,
            // which may be short of requested.To when no range reaches the end.
            for (int index = 0; index < ranges.Count; ++index)
            {
                Int64Range range = ranges[index];

                if (!range.Overlaps(requested))
                {
                    continue;
                }

                // The copy thread moves the memory stream's position, so the seek and read must
                // happen under the same lock.
                lock (stream)
                {
                    long start = Math.Max(range.From, requested.From);

                    if (start > position)
                    {
                        byte[] data;

                        if (base.ReadBlock(position, (uint)(start - position), out data))
                        {
                            fetched.Add(new CacheBlock(position, data, data.LongLength));
                        }
                        else
                        {
                            data = new byte[start - position];
                        }

                        Array.Copy(data, 0, buffer, position - requested.From, data.LongLength);
                        position = start;
                    }

                    long bufferOffset = start - requested.From;
                    // For requested [100,200) and range [150,300): the gap [100,150) comes from
                    // the device, bufferOffset is 50, and count is min(150, 50) = 50. A file range
                    // may start below the position the memory ranges reached, so position moves
                    // to the range's end only when that lies further on.
                    long count = Math.Min(range.To - requested.From - bufferOffset, requested.Length - bufferOffset);

                    if (stream.Position != start)
                    {
                        stream.Position = start;
                    }

                    stream.Read(buffer, (int)bufferOffset, (int)count);
                    position = Math.Max(position, start + count);
                }
            }

            return position;
        }

        /// <summary>
        /// Joins any ranges that overlap or touch, repeating for each entry until no join happens,
        /// then sorts by start. Example: [0,10), [20,30), [10,20) become one range [0,30).
        /// </summary>
        private void MergeRanges(List<Int64Range> ranges)
        {
            for (int index = 0; index < ranges.Count - 1; ++index)
            {
                bool merged = true;

                // A union can grow the range so that it now touches ranges checked earlier in the
                // inner loop, so the scan starts again after each join.
                while (merged)
                {
                    merged = false;

                    for (int other = index + 1; other < ranges.Count;)
                    {
                        if (!ranges[index].OverlapsOrIsTangential(ranges[other]))
                        {
                            ++other;
                            continue;
                        }

                        ranges[index] = Int64Range.FromRange(ranges[index].Union(ranges[other]));
                        ranges.RemoveAt(other);
                        merged = true;
                    }
                }
            }

            ranges.Sort(delegate(Int64Range first, Int64Range second) { return first.From.CompareTo(second.From); });
        }

        /// <summary>
        /// Writes a block into the current cache stream at its own offset and records its range.
        /// The switch check runs first, so a block that crosses the threshold is written to the
        /// file.
        /// </summary>
        private void AddToCache(CacheBlock block)
        {
            long end = block.Range.To;

            if (end > this.memoryThreshold)
            {
                this.SwitchToFileCache();
            }

            long start = block.Range.From;

            // The migration thread may be writing the file, so the resize holds its lock.
            lock (this.cacheStream)
            {
                // Extending the stream to the block's start lets the write below land at that
                // offset.
                if (this.cacheStream.Length < start)
                {
                    this.cacheStream.SetLength(start);
                }
            }

            // Bytes below migratedLength will still be written by the copy thread. Writing there
            // before it ends would let the old memory bytes overwrite the new block.
            if (this.IsUsingFileCache && this.migratedLength > block.Range.From)
            {
                this.migration.WaitForFinished();
            }

            lock (this.cacheStream)
            {
                if (this.cacheStream.Position != block.Range.From)
                {
                    this.cacheStream.Position = block.Range.From;
                }

                this.cacheStream.Write(block.Data, 0, (int)block.Range.Length);
            }

            // Ranges are appended unmerged. Readers call MergeRanges before using the list.
            this.cacheRanges.Add(block.Range);
        }

        public override bool Flush()
        {
            return this.Connection.Device.Invoke(new Common.Core.Func<bool>(this.FlushCore));
        }

        /// <summary>
        /// The cache is flushed only after the device flush succeeds.
        /// </summary>
        private bool FlushCore()
        {
            bool flushed = base.Flush();

            if (flushed)
            {
                this.cacheStream.Flush();
            }

            return flushed;
        }

        public override bool SetSize(ulong size)
        {
            return this.Connection.Device.Invoke(new Common.Core.Func<bool, ulong>(this.SetSizeCore), size);
        }

        /// <summary>
        /// Changes the cache only when the device accepted a new size that differs from the old
        /// one.
        /// </summary>
        private bool SetSizeCore(ulong size)
        {
            long oldLength = this.GetSize();
            long newLength = (long)size;
            bool resized = base.SetSize(size);

            if (resized && newLength != oldLength)
            {
                if (newLength > this.memoryThreshold)
                {
                    this.SwitchToFileCache();
                }

                // SetLength must not run while the copy thread may still be writing the file.
                if (this.IsUsingFileCache)
                {
                    this.migration.WaitForFinished();
                }

                this.cacheStream.SetLength((long)size);

                // Growing marks [old,new) as cached, since the cache stream now has that length
                // too.
                if (newLength > oldLength)
                {
                    this.cacheRanges.Add(new Int64Range(oldLength, newLength));
                }
                else
                {
                    // Shrinking drops ranges that start at or past the new end and cuts the one
                    // range holding it. Example: new length 60 turns [0,100) into the first part
                    // of its split at 60, and drops [80,120).
                    for (int index = 0; index < this.memoryRanges.Count;)
                    {
                        if (this.memoryRanges[index].From >= newLength)
                        {
                            this.memoryRanges.RemoveAt(index);
                            continue;
                        }

                        if (this.memoryRanges[index].Contains(newLength))
                        {
                            this.memoryRanges[index] = Int64Range.FromRange(this.memoryRanges[index].Split(newLength)[0]);
                        }

                        ++index;
                    }

                    // Without the file cache, cacheRanges is memoryRanges and has just been
                    // trimmed.
                    if (this.IsUsingFileCache)
                    {
                        for (int index = 0; index < this.cacheRanges.Count;)
                        {
                            if (this.cacheRanges[index].From >= newLength)
                            {
                                this.cacheRanges.RemoveAt(index);
                                continue;
                            }

                            if (this.cacheRanges[index].Contains(newLength))
                            {
                                this.cacheRanges[index] = Int64Range.FromRange(this.cacheRanges[index].Split(newLength)[0]);
                            }

                            ++index;
                        }
                    }
                }
            }

            return resized;
        }

        /// <summary>
        /// Exceptions from the device call are swallowed, so Close does not throw.
        /// </summary>
        internal override void Close()
        {
            if (!this.disposed)
            {
                try
                {
                    this.Connection.Device.Invoke(new Common.Core.Action(this.CloseCore));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Without fillCacheOnClose, the file cache is dropped: the copy is stopped and awaited
        /// before the file is closed and deleted. base.Close runs in every case, even after a
        /// failure.
        /// </summary>
        private void CloseCore()
        {
            try
            {
                if (!this.fillCacheOnClose)
                {
                    if (this.IsUsingFileCache)
                    {
                        this.migration.RequestCancelation();
                        this.migration.WaitForFinished();
                        var fileName = ((FileStream)this.cacheStream).Name;
                        this.cacheStream.Close();

                        try
                        {
                            File.Delete(fileName);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        this.cacheStream.Dispose();
                    }
                }
                else
                {
                    this.FillCache();
                }
            }
            catch
            {
            }

            base.Close();
        }

        /// <summary>
        /// Reads into the cache every part of [0, file size) that no range covers, then trims the
        /// cache stream to the file size.
        /// </summary>
        private void FillCache()
        {
            // During the copy the valid data is spread over both lists, so they are combined
            // before merging.
            var ranges = new List<Int64Range>(this.memoryRanges.Count + this.cacheRanges.Count);

            if (this.IsUsingFileCache)
            {
                this.migration.WaitForFinished();
                ranges.AddRange(this.memoryRanges);
                ranges.AddRange(this.cacheRanges);
            }
            else
            {
                ranges.AddRange(this.cacheRanges);
            }

            // Example: size 1000 with ranges [200,400) and [600,700). The walk fetches [0,200) and
            // [400,600) and ends at 700. The tail [700,1000) is fetched after the loop.
            this.MergeRanges(ranges);
            long length = this.GetSize();
            Int64Range whole = new Int64Range(0, length);
            long position = 0;
            var fetched = new List<CacheBlock>();

            for (int index = 0; index < ranges.Count; ++index)
            {
                Int64Range range = ranges[index];

                if (!range.Overlaps(whole))
                {
                    continue;
                }

                lock (this.cacheStream)
                {
                    long start = Math.Max(range.From, whole.From);

                    if (start > position)
                    {
                        byte[] gap;

                        if (base.ReadBlock(position, (uint)(start - position), out gap))
                        {
                            fetched.Add(new CacheBlock(position, gap, gap.LongLength));
                        }
                        else
                        {
                            gap = new byte[start - position];
                        }

                        position = start;
                    }

                    long relativeStart = start - whole.From;
                    // Count is cut at the file size, so a range that reaches past a shrunken file
                    // moves position only to the end of the file.
                    long count = Math.Min(range.To - whole.From - relativeStart, whole.Length - relativeStart);
                    position += count;
                }
            }

            // Gaps are cached only after the walk, outside the lock: AddToCache may switch to the
            // file cache and wait for the migration, which takes that lock.
            for (int index = 0; index < fetched.Count; ++index)
            {
                this.AddToCache(fetched[index]);
            }

            if (position < whole.To)
            {
                byte[] tail;

                if (base.ReadBlock(position, (uint)(whole.To - position), out tail))
                {
                    this.AddToCache(new CacheBlock(position, tail, tail.LongLength));
                }
                else
                {
                    tail = new byte[whole.To - position];
                }

                position = whole.To;
            }

            // The cache may be longer than the file after a range reached past the device's
            // current size.
            if (this.cacheStream.Length > length)
            {
                this.cacheStream.SetLength(length);
            }
        }

        /// <summary>
        /// Switches at most once. With no device directory, or if creating or sizing the file
        /// throws, the memory cache stays in use.
        /// </summary>
        private void SwitchToFileCache()
        {
            if (!this.IsUsingFileCache)
            {
                var directory = this.Connection.Device.GetDeviceDirectory();

                if (directory != null)
                {
                    try
                    {
                        // The file is pre-sized to the memory length so that the copy and any new
                        // writes land at real offsets.
                        this.migratedLength = this.memoryCache.Length;
                        string fileName = System.IO.Path.Combine(directory.FullName, Guid.NewGuid().ToString());
                        var fileStream = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                        fileStream.SetLength(this.migratedLength);
                        this.cacheStream = fileStream;
                        // A fresh list for the file: data reached through memoryRanges is read
                        // from memory until the copy ends.
                        this.cacheRanges = new List<Int64Range>();
                        this.StartMigration();
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void StartMigration()
        {
            var thread = new Thread(this.MigrateMemoryCache);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Copies the memory cache into the file in 64 KiB chunks at matching offsets, stopping at
        /// the end of the data or on a cancel request.
        /// </summary>
        private void MigrateMemoryCache()
        {
            int bufferSize = 65536;
            byte[] buffer = new byte[bufferSize];
            int read = 0;
            int position = 0;

            try
            {
                while (!this.migration.IsCancelationRequested)
                {
                    // Locks are taken memory first and then cache stream, which other code holding
                    // a lock on one of them has to keep in mind.
                    lock (this.memoryCache)
                    {
                        if (this.memoryCache.Position != position)
                        {
                            this.memoryCache.Position = position;
                        }

                        read = this.memoryCache.Read(buffer, 0, bufferSize);

                        if (read > 0)
                        {
                            lock (this.cacheStream)
                            {
                                if (this.cacheStream.Position != position)
                                {
                                    this.cacheStream.Position = position;
                                }

                                this.cacheStream.Write(buffer, 0, read);
                            }
                        }
                    }

                    position += read;

                    if (read <= 0)
                    {
                        break;
                    }
                }
            }
            catch (IOException)
            {
                // A failed file write (a full disk) ends the copy unfinished. The migrated ranges
                // stay in memoryRanges, which reads still serve first, and waiters are released.
                this.migration.SetFinished();
                return;
            }

            // Waiters are released before the range hand-over, which runs on the device's Invoke.
            this.migration.SetFinished();

            try
            {
                this.Connection.Device.Invoke(new Common.Core.Action(this.OnMigrationFinished));
            }
            catch (ObjectDisposedException)
            {
                // With the device gone, the memory stream is still released, but its ranges stay
                // in memoryRanges.
                this.memoryCache.Dispose();
                this.memoryCacheReleased = true;
            }
        }

        /// <summary>
        /// Closes both streams and drops both range lists, forcing a collection after each step. An
        /// exception ends the sequence at that step and is swallowed.
        /// </summary>
        public void ReleaseCache()
        {
            try
            {
                this.memoryCache.Close();
                this.memoryCache.Dispose();
                this.memoryCache = null;
                System.GC.Collect(5);
                this.cacheStream.Close();
                this.cacheStream.Dispose();
                this.cacheStream = null;
                System.GC.Collect(5);
                this.memoryRanges.Clear();
                this.memoryRanges = null;
                System.GC.Collect(5);
                this.cacheRanges.Clear();
                this.cacheRanges = null;
                System.GC.Collect(5);
                Logger.DebugLog("\"_VirtualMemoryStream\" Disposed Successfullly");
            }
            catch
            {
            }
        }

        /// <summary>
        /// After the copy, every memory range is valid in the file, so the ranges move to
        /// cacheRanges and the memory stream is disposed.
        /// </summary>
        private void OnMigrationFinished()
        {
            this.cacheRanges.AddRange(this.memoryRanges);
            this.memoryRanges.Clear();
            this.memoryCache.Dispose();
            this.memoryCacheReleased = true;
        }

        /// <summary>
        /// Pairs bytes with the file range they belong to. The range length, not the array length,
        /// decides how many bytes AddToCache writes.
        /// </summary>
        private sealed class CacheBlock
        {
            private Int64Range range;
            private byte[] data;

            public CacheBlock(long offset, byte[] data, long length)
            {
                this.range = new Int64Range(offset, offset + length);
                this.data = data;
            }

            public Int64Range Range
            {
                get
                {
                    return this.range;
                }
            }

            public byte[] Data
            {
                get
                {
                    return this.data;
                }
            }
        }
    }
}
