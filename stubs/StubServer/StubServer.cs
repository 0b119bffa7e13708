// STAND-IN: not the real services. One small server that plays the outside servers the programs call
// (analytics collector, ...), listening on 127.0.0.1 only. The programs keep their own URLs and reach it
// as their HTTP proxy: HTTP_PROXY=http://127.0.0.1:PORT, and HTTPS_PROXY=http://127.0.0.1:PORT+1 for https URLs
// (StubServer.Https.cs). Each endpoint is routed by the host the URL names.
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Stubs
{
    public static partial class StubServer
    {
        public const int DefaultPort = 18080;

        public static WebApplication Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            X509Certificate2 certificate = CreateCertificate(port);
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, port);
                // the HTTPS side (StubServer.Https.cs): CONNECT answered, then TLS, then the same endpoints
                kestrel.Listen(IPAddress.Loopback, port + 1, listen =>
                {
                    listen.Use(next => async connection =>
                    {
                        await AnswerConnect(connection);
                        await next(connection);
                    });
                    listen.UseHttps(certificate);
                });
            });
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();

            // one service a file (StubServer.<Service>.cs), each mapped here
            MapAnalytics(app);
            MapCrashReports(app);
            MapDrivers(app);
            MapUpdates(app);
            MapLicense(app);

            app.Start();
            return app;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            WebApplication app = Start(port);
            Console.WriteLine("Stand-in server on http://127.0.0.1:{0}; set HTTP_PROXY=http://127.0.0.1:{0}, HTTPS_PROXY=http://127.0.0.1:{1} and SSL_CERT_FILE={2}", port, port + 1, CertificateFile(port));
            app.WaitForShutdown();
        }
    }
}
