// STAND-IN: the licence server. It always refuses: every activation with error 7 (wrong serial number),
// every trial request with error 5 (too many trial requests). It signs nothing and holds no key.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    public static partial class StubServer
    {
        private static void MapLicense(WebApplication app)
        {
            app.MapPost("/license-inapp.php", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                return Results.Text(form["action"] == "trial" ? "result=error&code=5" : "result=error&code=7");
            }).RequireHost("licensing.example");
        }
    }
}
