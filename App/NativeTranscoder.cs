/*
 * Runs one native transcoding session for a file under a write lock. The path goes to the native
 * side as zero-terminated UTF-8 in unmanaged memory. The session is prepared (for video also
 * started and configured), finished, prepared again, then polled for results that deliver data
 * chunks, seek requests or completion to subscribers. Sequence and State are reset on every exit.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace App
{
    public sealed partial class NativeTranscoder
    {
        #region Public Methods

        public void TranscodeFile(string filePath, bool isVideo, List<string> removableArtists = null)
        {
            // Records whether the write lock was entered, so the finally block exits it only in
            // that case.
            bool lockTaken = false;
            // Starts at zero so the finally block can always free it, since FreeHGlobal accepts
            // IntPtr.Zero.
            IntPtr ptr = IntPtr.Zero;
            try
            {
                stateLock.EnterWriteLock();
                lockTaken = true;

                Sequence = 1;

                var sb = new StringBuilder();
                sb.Append(filePath);
                var bytes = Encoding.UTF8.GetBytes(sb.ToString());
                var inputBytes = GetZeroTerminatedBytes(bytes);
                // The size includes the terminator, so a 5-byte path such as "a.mp4" allocates and
                // passes 6 bytes.
                ptr = Marshal.AllocHGlobal(inputBytes.Length);
                Marshal.Copy(inputBytes, 0, ptr, inputBytes.Length);
                var session = CreateSession(ptr, inputBytes.Length);
                handle = session;
                Prepare(session);
                if (isVideo)
                {
                    Start(session);
                    ConfigureStream(session, session, 0);
                }
                Finish(session);
                Prepare(session);
                // Polling stops when TryReadResult returns false or when a break inside the switch
                // reaches the break after it.
                while (TryReadResult(session, out var kind, out var buffer, out var value))
                {
                    switch (kind)
                    {
                        // Kind 0 is a data chunk. While State is 0, value bytes are copied into a
                        // managed array for subscribers, and each chunk is confirmed before the
                        // next read.
                        case 0:
                            if (State == 0)
                            {
                                var byteArray = new byte[value];
                                Marshal.Copy(buffer, byteArray, 0, byteArray.Length);
                                RaiseChunkReady(byteArray);
                                ConfirmChunk(session);
                                continue;
                            }
                            else
                            {
                                // A nonzero State resets Sequence and State and ends polling.
                                Sequence = 0;
                                State = 0;
                            }
                            break;
                        // Kind 1 asks subscribers to seek to the absolute offset given in value.
                        case 1:
                            if (State == 0)
                            {
                                RaiseSeekRequested(value, SeekOrigin.Begin);
                                ConfirmChunk(session);
                                continue;
                            }
                            else
                            {
                                Sequence = 0;
                                State = 0;
                            }
                            break;
                        // Kind 2 reports completion and always ends polling.
                        case 2:
                            RaiseFinished();
                            State = 0;
                            break;
                        // Unknown kinds are ignored and polling continues.
                        default:
                            continue;
                    }
                    break;
                }
                // Reached only when the loop ends without an exception. The path buffer is still
                // freed in the finally block either way.
                ReleaseSession(session);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
                Sequence = 0;
                State = 0;

                if (lockTaken)
                    stateLock.ExitWriteLock();
            }
        }

        public void ClearCallbacks()
        {
            ChunkReady = null;
            SeekCallback = null;
            Finished = null;
        }

        #endregion // Public Methods

        #region Private Methods

        private static byte[] GetZeroTerminatedBytes(byte[] bytes)
        {
            // the native side reads the name as a zero-terminated UTF-8 string
            var result = new byte[bytes.Length + 1];
            // The added last byte stays zero from array creation, so 3 bytes become 4 ending in 0.
            Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
            return result;
        }

        #endregion // Private Methods
    } // end of class
}
