using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Builder;
using Stubs;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Starts the stand-in server once for all tests and points the standard proxy settings at it,
    /// so that the code's own URLs reach it, and trusts its HTTPS certificate.
    /// </summary>
    public sealed class StubServerFixture
    {
        public static readonly int Port = int.TryParse(Environment.GetEnvironmentVariable("STUB_PORT"), out int port) ? port : StubServer.DefaultPort;
        private static readonly Lazy<WebApplication> _server = new Lazy<WebApplication>(() => StubServer.Start(Port));

        [ModuleInitializer]
        internal static void UseProxy()
        {
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable("HTTPS_PROXY", "http://127.0.0.1:" + (Port + 1));
            // TLS reads the trusted certificates once, through the C library's environment: before the server starts
            setenv("SSL_CERT_FILE", StubServer.CertificateFile(Port), 1);
        }

        public StubServerFixture()
        {
            _ = _server.Value;
        }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);
    }

    [CollectionDefinition("stub server")]
    public class StubServerCollection : ICollectionFixture<StubServerFixture>
    {
    }
}
