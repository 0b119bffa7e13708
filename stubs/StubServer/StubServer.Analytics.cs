// STAND-IN: the analytics collector. It records each hit it receives; it analyses nothing.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    public static partial class StubServer
    {
        /// <summary>The query string of every analytics hit received, in order.</summary>
        public static readonly ConcurrentQueue<string> AnalyticsHits = new ConcurrentQueue<string>();

        private static void MapAnalytics(WebApplication app)
        {
            app.MapGet("/collect", (HttpRequest request) =>
            {
                AnalyticsHits.Enqueue(request.QueryString.Value);
                return Results.Ok();
            }).RequireHost("www.google-analytics.com");
        }
    }
}
