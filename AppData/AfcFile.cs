/*
 * Wraps a file opened over an AFC connection to a device and offers positioned block reads and
 * writes, seeking, resizing, locking and closing. Open picks a factory and runs OpenCore through
 * the device's Invoke. OpenCore maps the .NET FileMode and FileAccess pair to a native open mode,
 * has the connection process an open operation, and hands the resulting descriptor to the factory.
 * Each public operation runs its private Core counterpart through connection.Device.Invoke. Every
 * Core method builds a native descriptor operation, passes it to connection.ProcessOperation and
 * reads or reports the result. The disposed flag is set by CloseCore and read by Close, the
 * finalizer and IsClosed.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
namespace App.Data {
    using Common.Core;
    /// <summary>
    /// The constructor is protected, so instances come only from the factory passed to Open, the
    /// default CreateInstance, or subclasses.
    /// </summary>
    public class AfcFile : FinalizableFile {
        private AfcClient connection;
        private string path;
        private bool canRead;
        private bool canWrite;
        private FileShare share;
        /// <summary>
        /// Set to true at the start of CloseCore and never reset; once true, Close and the
        /// finalizer skip the native close.
        /// </summary>
        protected bool disposed = false;
        /// <summary>
        /// Cached default factory. Open fills it with CreateInstance the first time it is called
        /// without a custom factory, then reuses it.
        /// </summary>
        private static Func<AfcFile, AfcClient, string, IntPtr, bool, bool, FileShare> defaultFactory;
        /// <summary>
        /// Native open mode passed to AFCOperationCreateOpenFile. OpenCore selects only Read,
        /// ReadWrite, WriteNew, CreateReadWrite and Write.
        /// </summary>
        private enum OpenMode : ulong {
            None = 0,
            Read,
            ReadWrite,
            WriteNew,
            CreateReadWrite,
            Write,
            Reserved6,
            Reserved7,
        }
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefOpen(IntPtr conn, byte[] path, AfcFile.OpenMode mode, out long handle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateOpenFile", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateOpenFile(IntPtr allocator, IntPtr path, AfcFile.OpenMode mode, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefRead", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefRead(IntPtr conn, long handle, byte[] buffer, ref uint length);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateReadOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateReadOperation(IntPtr descriptor, IntPtr buffer, IntPtr allocator, uint length, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefWrite", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefWrite(IntPtr conn, long handle, byte[] buffer, uint length);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateWriteOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateWriteOperation(IntPtr descriptor, IntPtr data, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefTell", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefTell(IntPtr conn, long handle, out ulong position);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateGetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateGetPositionOperation(IntPtr descriptor, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSeek", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefSeek(IntPtr conn, long handle, long offset, System.IO.SeekOrigin origin);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateSetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateSetPositionOperation(IntPtr descriptor, System.IO.SeekOrigin origin, long offset, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSetFileSize", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefSetFileSize(IntPtr conn, long handle, ulong size);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateSetSizeOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateSetSizeOperation(IntPtr descriptor, ulong size, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefClose(IntPtr conn, long handle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateCloseOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateCloseOperation(IntPtr descriptor, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFlushData", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFlushData(IntPtr conn, long handle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefLock", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefLock(IntPtr conn, long handle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateLockOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateLockOperation(IntPtr descriptor, [MarshalAs(UnmanagedType.I1)] bool exclusive, IntPtr context);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefUnlock", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileRefUnlock(IntPtr conn, long handle);
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateUnlockOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCFileDescriptorCreateUnlockOperation(IntPtr descriptor, IntPtr context);
        /// <summary>
        /// Native descriptor returned by the open operation. Every Core method passes it to the
        /// descriptor operation it creates, so it must stay valid until CloseCore runs.
        /// </summary>
        private IntPtr descriptor = IntPtr.Zero;
        /// <summary>
        /// Stores the values without checking them; OpenCore derives canRead and canWrite from the
        /// requested access bits.
        /// </summary>
        protected AfcFile(AfcClient connection, string path, IntPtr descriptor, bool canRead, bool canWrite, FileShare share) {
            this.connection = connection;
            this.path = path;
            this.descriptor = descriptor;
            this.canRead = canRead;
            this.canWrite = canWrite;
            this.share = share;
        }
        public AfcClient Connection {
            get {
                return connection;
            }
        }
        public string Path {
            get {
                return path;
            }
        }
        public bool CanRead {
            get {
                return canRead;
            }
        }
        public bool CanWrite {
            get {
                return canWrite;
            }
        }
        public FileShare Share {
            get {
                return share;
            }
        }
        /// <summary>
        /// Reads disposed through the same Invoke path that CloseCore uses to write it.
        /// </summary>
        public virtual bool IsClosed {
            get {
                return connection.Device.Invoke(()=>disposed);
            }
        }
        /// <summary>
        /// Returns null when the mode and access combination has no mapping, or when any native
        /// step fails. Callers must check for null rather than expect an exception.
        /// </summary>
        internal static AfcFile Open(AfcClient connection, string path, FileAccess access, FileShare share, FileMode mode, Func<AfcFile, AfcClient, string, IntPtr, bool, bool, FileShare> createStream = null) {
            DeviceInfo device = connection.Device;
            Func<AfcFile, AfcClient, string, IntPtr, bool, bool, FileShare> factory = createStream ?? (defaultFactory ?? (defaultFactory = CreateInstance));
            // The arguments travel as an object array, and the untyped result of Invoke is cast
            // back to AfcFile.
            return (AfcFile)device.Invoke(new Func<AfcFile, AfcClient, string, FileAccess, FileShare, FileMode, Func<AfcFile, AfcClient, string, IntPtr, bool, bool, FileShare>>(OpenCore), new object[] { connection, path, access, share, mode, factory });
        }
        private static AfcFile OpenCore(AfcClient connection, string path, FileAccess access, FileShare share, FileMode mode, Func<AfcFile, AfcClient, string, IntPtr, bool, bool, FileShare> createStream) {
            AfcFile stream = null;
            AfcFile.OpenMode? openMode = null;
            IntPtr cfPath, operation, fileDescriptor;
            // Each FileMode and FileAccess pair is mapped to one native open mode. For example,
            // Create with Read still opens as CreateReadWrite, so the file can be created. Append
            // with anything other than Write leaves openMode null, as do modes that are not
            // listed, such as OpenOrCreate.
            switch (mode) {
                case FileMode.CreateNew:
                case FileMode.Create:
                case FileMode.Truncate:
                    if (access == FileAccess.Write) {
                        openMode = AfcFile.OpenMode.WriteNew;
                    } else if (access == FileAccess.ReadWrite) {
                        openMode = AfcFile.OpenMode.CreateReadWrite;
                    } else {
                        openMode = AfcFile.OpenMode.CreateReadWrite;
                    }
                    break;
                case FileMode.Open:
                    if (access == FileAccess.Read) {
                        openMode = AfcFile.OpenMode.Read;
                    } else if (access == FileAccess.Write || access == FileAccess.ReadWrite) {
                        // Write (5) appends; an open file is written in place, as ReadWrite.
                        openMode = AfcFile.OpenMode.ReadWrite;
                    }
                    break;
                case FileMode.Append:
                    if (access == FileAccess.Write) {
                        openMode = AfcFile.OpenMode.Write;
                    }
                    break;
            }
            // A null openMode skips all native work, and the method returns null.
            if (openMode != null) {
                cfPath = CoreFoundation.CreateCFStringFromString(path);
                if (cfPath != IntPtr.Zero) {
                    operation = AFCOperationCreateOpenFile(IntPtr.Zero, cfPath, openMode.Value, IntPtr.Zero);
                    if (operation != IntPtr.Zero) {
                        if (connection.ProcessOperation(operation)) {
                            fileDescriptor = connection.GetOperationResultObject(operation);
                            if (fileDescriptor != IntPtr.Zero) {
                                // The flags are bit tests on access. ReadWrite sets both, Read
                                // sets only canRead, and Write sets only canWrite.
                                stream = createStream(connection, path, fileDescriptor, (access & FileAccess.Read) != 0, (access & FileAccess.Write) != 0, share);
                            }
                        }
                    }
                    // The path string is released once the open attempt ends, whether or not it
                    // succeeded.
                    CoreFoundation.ReleaseIfNotNull(cfPath);
                }
            }
            return stream;
        }
        /// <summary>
        /// Delegates to the connection's ReadFileToStream with this file and the given stream. By
        /// default the stream is left open.
        /// </summary>
        public bool CopyFrom(Stream stream, int bufferSize = 4096, bool closeStream = false) {
            return connection.ReadFileToStream(this, stream, bufferSize, closeStream, null);
        }
        /// <summary>
        /// Delegates to the connection's WriteFileFromStream. Unlike CopyFrom, it closes the stream
        /// by default.
        /// </summary>
        public bool CopyTo(Stream stream, int bufferSize = 4096, bool closeStream = true) {
            return connection.WriteFileFromStream(this, stream, bufferSize, closeStream, null);
        }
        public virtual long GetPosition() {
            return connection.Device.Invoke(()=>GetPositionCore());
        }
        private long GetPositionCore() {
            // Stays -1 when the operation cannot be created or processed. Callers such as
            // ReadBlockCore rely on -1 never matching a real position.
            long position = -1;
            IntPtr operation = AFCFileDescriptorCreateGetPositionOperation(descriptor, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                if (connection.ProcessOperation(operation)) {
                    position = Convert.ToInt64(CoreFoundation.CFNumberToObject(connection.GetOperationResultObject(operation), true));
                }
            }
            return position;
        }
        public virtual bool Seek(long offset, SeekOrigin origin) {
            return connection.Device.Invoke(SeekCore, offset, origin);
        }
        private bool SeekCore(long offset, SeekOrigin origin) {
            bool result = false;
            IntPtr operation = AFCFileDescriptorCreateSetPositionOperation(descriptor, origin, offset, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = connection.ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
            }
            return result;
        }
        public virtual bool SetSize(ulong size) {
            return connection.Device.Invoke(SetSizeCore, size);
        }
        private bool SetSizeCore(ulong size) {
            bool result = false;
            IntPtr operation = AFCFileDescriptorCreateSetSizeOperation(descriptor, size, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = connection.ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
            }
            return result;
        }
        /// <summary>
        /// Asks the connection for file info by path, not by descriptor, so the size is whatever
        /// the connection reports for that path.
        /// </summary>
        public virtual long GetSize() {
            System.Collections.Generic.Dictionary<string, string> info = connection.GetFileInfo(path);
            ulong size = AfcClient.GetFileSize(info);
            return (long)size;
        }
        /// <summary>
        /// Moves the file position to the end as a side effect. It returns -1 if the seek fails;
        /// otherwise it returns the position, which may also be -1.
        /// </summary>
        private long GetSizeBySeeking() {
            if (SeekCore(0, SeekOrigin.End)) {
                return GetPositionCore();
            }
            return -1;
        }
        public virtual bool ReadBlock(long position, uint count, out byte[] data) {
            data = connection.Device.Invoke(ReadBlockCore, position, count);
            return data != null;
        }
        private byte[] ReadBlockCore(long position, uint count) {
            byte[] data = null;
            // Keeps the later (int)count cast positive. A uint such as 4294967295 would wrap to -1
            // and reach AllocHGlobal as a negative length.
            if (count < int.MaxValue) {
                // If the file position already equals position, no set-position operation is sent.
                // Otherwise the code seeks from the beginning. If GetPositionCore fails, its -1
                // never matches, so the seek is still tried.
                if (GetPositionCore() == position || SeekCore(position, SeekOrigin.Begin)) {
                    int length = (int)count;
                    IntPtr buffer = Marshal.AllocHGlobal(length);
                    if (buffer != IntPtr.Zero) {
                        // The unmanaged buffer of count bytes and the allocator go to the read
                        // operation. The bytes come back through the operation's result object,
                        // which is copied into a managed array.
                        IntPtr operation = AFCFileDescriptorCreateReadOperation(descriptor, buffer, CoreFoundation.ReadSystemGlobalPointer(), count, IntPtr.Zero);
                        if (operation != IntPtr.Zero) {
                            if (connection.ProcessOperation(operation)) {
                                data = CoreFoundation.CFDataToByteArray(connection.GetOperationResultObject(operation), true);
                            }
                        }
                        // The buffer is freed on every path once it was allocated, including after
                        // a failed read.
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
            return data;
        }
        public virtual bool WriteBlock(byte[] data, long position, uint count) {
            return connection.Device.Invoke(WriteBlockCore, data, position, count);
        }
        private bool WriteBlockCore(byte[] data, long position, uint count) {
            bool result = false;
            // Same positioning rule as ReadBlockCore: seek only when the current position differs
            // from the requested one.
            if (GetPositionCore() == position || SeekCore(position, SeekOrigin.Begin)) {
                // Only the first count bytes of data, cast to int, are wrapped as CFData for the
                // write operation.
                IntPtr cfData = CoreFoundation.CreateCFDataFromBytes(data, (int)count);
                if (cfData != IntPtr.Zero) {
                    IntPtr operation = AFCFileDescriptorCreateWriteOperation(descriptor, cfData, IntPtr.Zero);
                    if (operation != IntPtr.Zero) {
                        result = connection.ProcessOperation(operation);
                        CoreFoundation.ReleaseIfNotNull(operation);
                    }
                    // The data object is released after the write attempt, whether or not it
                    // succeeded.
                    CoreFoundation.ReleaseIfNotNull(cfData);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true without sending any native operation.
        /// </summary>
        public virtual bool Flush() {
            return true;
        }
        public virtual bool Lock(bool exclusive = true) {
            return connection.Device.Invoke(LockCore, exclusive);
        }
        /// <summary>
        /// exclusive is marshalled as a one-byte bool, as the MarshalAs attribute on the import
        /// declares.
        /// </summary>
        private bool LockCore(bool exclusive) {
            bool result = false;
            IntPtr operation = AFCFileDescriptorCreateLockOperation(descriptor, exclusive, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = connection.ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
            }
            return result;
        }
        public virtual bool Unlock() {
            return connection.Device.Invoke(()=>UnlockCore());
        }
        private bool UnlockCore() {
            bool result = false;
            IntPtr operation = AFCFileDescriptorCreateUnlockOperation(descriptor, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                result = connection.ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
            }
            return result;
        }
        /// <summary>
        /// Skipped once disposed is true. Any exception from the close is swallowed, so Close never
        /// throws to its caller or to the finalizer.
        /// </summary>
        internal override void Close() {
            if (!disposed) {
                try {
                    connection.Device.Invoke(()=>CloseCore());
                } catch {
                }
            }
        }
        private void CloseCore() {
            // Set before the close operation is sent, so a close that fails still marks the file
            // closed and is not retried.
            disposed = true;
            IntPtr operation = AFCFileDescriptorCreateCloseOperation(descriptor, IntPtr.Zero);
            if (operation != IntPtr.Zero) {
                connection.ProcessOperation(operation);
                CoreFoundation.ReleaseIfNotNull(operation);
            }
        }
        /// <summary>
        /// Runs Close only if it has not already run, so the native descriptor is closed even when
        /// no caller closed the file.
        /// </summary>
        ~AfcFile() {
            if (!disposed) {
                try {
                    Close();
                } catch {
                }
            }
        }
        private bool IsDisposed() {
            return disposed;
        }
        /// <summary>
        /// The default factory used by Open: it simply calls the protected constructor with the
        /// values from OpenCore.
        /// </summary>
        private static AfcFile CreateInstance(AfcClient connection, string path, IntPtr descriptor, bool canRead, bool canWrite, FileShare share) {
            return new AfcFile(connection, path, descriptor, canRead, canWrite, share);
        }
    }
}
