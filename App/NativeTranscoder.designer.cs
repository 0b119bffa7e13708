namespace App
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Text;
    using System.Threading;

    /// <summary>
    ///     Managed-to-native callback bridge for the native transcoder component.
    /// </summary>
    public sealed partial class NativeTranscoder
    {
        public Action<byte[]> ChunkReady;
        public Action<long, SeekOrigin> SeekCallback;
        public Action Finished;
        private IntPtr handle;
        private int stateValue;
        private int sequenceValue;
        private NativeTranscoder()
        {
            this.Sequence = 0;
            this.State = 0;
        }

        private static readonly NativeTranscoder instance = new NativeTranscoder();
        /// <summary>
        ///     Gets accessor for singleton NativeTranscoder instance.
        /// </summary>
        public static NativeTranscoder Instance
        {
            get
            {
                return instance;
            }
        }

        #region Interop

        [DllImport("transcoder.dll", EntryPoint = "SdP9BuF9dxVNvk8mSuJ5", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateSession(IntPtr context, System.Int32 flags);

        [DllImport("transcoder.dll", EntryPoint = "e3flJsbfdf065hITVVQD", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Prepare(IntPtr session);

        [DllImport("transcoder.dll", EntryPoint = "sG3BXBptr9J24U2inq1m", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ReleaseSession(IntPtr session);

        [DllImport("transcoder.dll", EntryPoint = "SP07G9jzIHPldPQM7jag", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Abort(IntPtr session);

        [DllImport("transcoder.dll", EntryPoint = "R0UPtz4u5hZpbNOUMB4O", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnabled(IntPtr session, System.Boolean enabled);

        [DllImport("transcoder.dll", EntryPoint = "AogsRXAbX1rZwfSJjvvE", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetStatusText(IntPtr session, StringBuilder text);

        [DllImport("transcoder.dll", EntryPoint = "lTNt22SLozr4chO3p831", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Finish(IntPtr session);

        [DllImport("transcoder.dll", EntryPoint = "EawylNBTvV19ce4kNieM", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConfigureStream(IntPtr session, IntPtr stream, System.Single factor);

        [DllImport("transcoder.dll", EntryPoint = "BVwUNmLgQpkFICkIldG5", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Start(IntPtr session);

        [DllImport("transcoder.dll", EntryPoint = "PzBGETSe8YSzSYYNeyTe", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.Boolean TryReadResult(IntPtr session, out System.Int32 status, out IntPtr buffer, out System.Int64 length);

        [DllImport("transcoder.dll", EntryPoint = "mxtN1i1X90FhfRNnGPjN", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConfirmChunk(IntPtr session);

        #endregion Interop

        private void RaiseFinished()
        {
            var callback = this.Finished;

            if(callback != null)
            {
                callback();
            }
        }

        private void RaiseSeekRequested(System.Int64 offset, System.IO.SeekOrigin origin)
        {
            var callback = this.SeekCallback;

            if(callback != null)
            {
                callback(offset, origin);
            }
        }

        private void RaiseChunkReady(byte[] chunk)
        {
            var callback = this.ChunkReady;

            if(callback != null)
            {
                callback(chunk);
            }
        }

        public void Shutdown()
        {
            if(this.handle != IntPtr.Zero)
            {
                this.State = 1;
                Abort(this.handle);
            }
        }

        /// <summary>
        ///     Gets the current state value.
        /// </summary>
        public Int32 State
        {
            get
            {
                return Thread.VolatileRead(ref this.stateValue);
            }

            private set
            {
                Interlocked.Exchange(ref this.stateValue, value);
            }
        }
        /// <summary>
        ///     Gets the current sequence value.
        /// </summary>
        public Int32 Sequence
        {
            get
            {
                return Thread.VolatileRead(ref this.sequenceValue);
            }

            private set
            {
                Interlocked.Exchange(ref this.sequenceValue, value);
            }
        }

        private readonly ReaderWriterLockSlim stateLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
    }
}
