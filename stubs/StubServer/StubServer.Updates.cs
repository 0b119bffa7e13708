// STAND-IN: the update server. It serves the files of a folder that the test or the user gives it (the feed
// appcast.xml and the installers it names); it cannot sign with the maker's key, so the program refuses every
// installer it downloads from here.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    public static partial class StubServer
    {
        /// <summary>The folder served as http://updates.example/waw/; null: the server answers as unreachable.</summary>
        public static string UpdatesFolder = Environment.GetEnvironmentVariable("STUB_UPDATES_DIR");

        private static void MapUpdates(WebApplication app)
        {
            app.MapGet("/waw/{file}", (string file) =>
            {
                string folder = UpdatesFolder;
                if (folder == null)
                    return Results.StatusCode(StatusCodes.Status502BadGateway);
                string path = Path.GetFullPath(Path.Combine(folder, Path.GetFileName(file)));
                return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
            }).RequireHost("updates.example");
        }
    }
}
