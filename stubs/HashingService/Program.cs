// STAND-IN, not the real service. The hashing service program (x86\AnimationService.exe) is not in the
// source, nor is the way it computes the phone's library checksums. This plain stand-in answers the
// requests of App.ServicesController over the same pipe so that the program's path can be followed:
// its MAC is HMAC-SHA1 keyed with the init vector, its "decryption" XORs the data with the init vector.
// A phone will not accept either result.
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0 || !string.Equals(args[0], "/Start", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine("usage: AnimationService /Start");
            return 1;
        }
        while (true)
        {
            using (var pipe = new NamedPipeServerStream("AnimationService", PipeDirection.InOut, 1))
            {
                pipe.WaitForConnection();
                Serve(pipe);
            }
        }
    }

    private static void Serve(Stream pipe)
    {
        var reader = new BinaryReader(pipe);
        var writer = new BinaryWriter(pipe);
        try
        {
            while (true)
            {
                byte operation = reader.ReadByte();
                byte[] data = reader.ReadBytes(reader.ReadInt32());
                byte[] initVector = reader.ReadBytes(reader.ReadInt32());
                byte[] result = operation == 1 ? HMACSHA1.HashData(initVector, data)
                    : operation == 2 && initVector.Length > 0 ? Xor(data, initVector) : null;
                writer.Write(result == null ? -1 : result.Length);
                if (result != null)
                {
                    writer.Write(result);
                }
                writer.Flush();
            }
        }
        catch (EndOfStreamException)
        {
        }
        catch (IOException)
        {
        }
    }

    private static byte[] Xor(byte[] data, byte[] key)
    {
        var result = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            result[i] = (byte)(data[i] ^ key[i % key.Length]);
        }
        return result;
    }
}
