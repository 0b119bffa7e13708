// STAND-IN: the crash-report server. It records the form of each report posted to it; it keeps nothing else.
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    public static partial class StubServer
    {
        /// <summary>The body (a url-encoded form) of every crash report received, in order.</summary>
        public static readonly ConcurrentQueue<string> CrashReports = new ConcurrentQueue<string>();

        private static void MapCrashReports(WebApplication app)
        {
            app.MapPost("/of.php", async (HttpRequest request) =>
            {
                using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                    CrashReports.Enqueue(await reader.ReadToEndAsync());
                return Results.Ok();
            }).RequireHost("hook.reporter.example");
        }
    }
}
