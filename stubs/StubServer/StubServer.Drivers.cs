// STAND-IN: the drivers package mirror. It serves one package file, chosen by the test (DriversPackagePath)
// or the user (STUB_DRIVERS_PACKAGE); without one it answers 404 Not Found.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    public static partial class StubServer
    {
        /// <summary>The file served as the drivers package; null for none.</summary>
        public static volatile string DriversPackagePath = Environment.GetEnvironmentVariable("STUB_DRIVERS_PACKAGE");

        private static void MapDrivers(WebApplication app)
        {
            app.MapGet("/iTunes/{name}", (string name) =>
            {
                string path = DriversPackagePath;
                return path != null && File.Exists(path)
                    ? Results.File(Path.GetFullPath(path), "application/octet-stream")
                    : Results.NotFound();
            }).RequireHost("bddc.updatestar.com");
        }
    }
}
