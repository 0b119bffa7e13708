// STAND-IN: the proxy's HTTPS side. A client that reaches an https:// URL through the proxy (HTTPS_PROXY) asks
// with CONNECT host:443; this listener answers it, ends TLS itself with a certificate of its own for the host it
// serves over HTTPS, and hands the request on to the same endpoints, routed by host as over HTTP. A client
// trusts that certificate only where it is told to (SSL_CERT_FILE names the file it is written to).
using System;
using System.Buffers;
using System.IO;
using System.IO.Pipelines;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Connections;

namespace Stubs
{
    public static partial class StubServer
    {
        /// <summary>The host served over HTTPS.</summary>
        private const string HttpsHost = "updates.example";

        /// <summary>The PEM file of the certificate the HTTPS side of the server on this port answers with; written by Start.</summary>
        public static string CertificateFile(int port)
        {
            return Path.Combine(Path.GetTempPath(), "stub-server-" + port + ".pem");
        }

        private static X509Certificate2 CreateCertificate(int port)
        {
            using RSA key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + HttpsHost, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(HttpsHost);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));

            File.WriteAllText(CertificateFile(port), certificate.ExportCertificatePem());
            return certificate;
        }

        /// <summary>Reads the CONNECT request up to its blank line and answers that the tunnel is open.</summary>
        private static async Task AnswerConnect(ConnectionContext connection)
        {
            PipeReader input = connection.Transport.Input;
            while (true)
            {
                ReadResult result = await input.ReadAsync();
                ReadOnlySequence<byte> buffer = result.Buffer;
                int end = Encoding.ASCII.GetString(buffer).IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (end >= 0)
                {
                    input.AdvanceTo(buffer.GetPosition(end + 4));
                    break;
                }
                if (result.IsCompleted)
                    throw new IOException("the proxy request ended before its headers");
                input.AdvanceTo(buffer.Start, buffer.End);
            }
            await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
        }
    }
}
