using System;
using System.IO;
using System.IO.Pipes;

namespace App
{
    /// <summary>
    /// Client of the out-of-process hashing service (x86\AnimationService.exe), which computes the
    /// checksums the phone's media library is signed with. One request at a time over a local pipe:
    /// an operation byte, then the data and the init vector, each as a length and the bytes; the
    /// answer is a length (-1 for failure) and the bytes.
    /// </summary>
    internal sealed class ServicesController
    {
        internal const string PipeName = "AnimationService";
        private const byte MacOperation = 1;
        private const byte DecryptOperation = 2;

        private static readonly ServicesController instance = new ServicesController();
        private readonly object syncRoot = new object();
        private NamedPipeClientStream pipe;

        private ServicesController()
        {
        }

        internal static ServicesController Instance
        {
            get { return instance; }
        }

        internal void Connect()
        {
            lock (syncRoot)
            {
                if (IsConnected())
                    return;
                var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
                try
                {
                    client.Connect(100);
                    pipe = client;
                }
                catch (Exception)
                {
                    client.Dispose();
                }
            }
        }

        internal bool IsConnected()
        {
            return pipe != null && pipe.IsConnected;
        }

        internal byte[] GetMacBytes(byte[] data, byte[] initVector)
        {
            return Request(MacOperation, data, initVector);
        }

        internal byte[] DecryptBytes(byte[] data, byte[] initVector)
        {
            return Request(DecryptOperation, data, initVector);
        }

        /// <summary>
        /// Null when the service is not connected or the request fails.
        /// </summary>
        private byte[] Request(byte operation, byte[] data, byte[] initVector)
        {
            lock (syncRoot)
            {
                if (!IsConnected())
                    return null;
                try
                {
                    var writer = new BinaryWriter(pipe);
                    writer.Write(operation);
                    writer.Write(data.Length);
                    writer.Write(data);
                    writer.Write(initVector.Length);
                    writer.Write(initVector);
                    writer.Flush();
                    var reader = new BinaryReader(pipe);
                    int length = reader.ReadInt32();
                    return length < 0 ? null : reader.ReadBytes(length);
                }
                catch (IOException)
                {
                    pipe.Dispose();
                    pipe = null;
                    return null;
                }
            }
        }
    }
}
