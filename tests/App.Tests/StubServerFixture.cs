using System;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Stubs;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Starts the stand-in server once for all tests and points the standard proxy setting at it,
    /// so that the code's own URLs reach it.
    /// </summary>
    public sealed class StubServerFixture
    {
        public static readonly int Port = int.TryParse(Environment.GetEnvironmentVariable("STUB_PORT"), out int port) ? port : StubServer.DefaultPort;
        private static readonly Lazy<WebApplication> _server = new Lazy<WebApplication>(() => StubServer.Start(Port));

        [ModuleInitializer]
        internal static void UseProxy()
        {
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Port);
        }

        public StubServerFixture()
        {
            _ = _server.Value;
        }
    }

    [CollectionDefinition("stub server")]
    public class StubServerCollection : ICollectionFixture<StubServerFixture>
    {
    }
}
