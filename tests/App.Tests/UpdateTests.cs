using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Common.Core.Logging;
using Stubs;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The update check as UpdateManager builds it: UpdateCore over AppcastSource and UpdateHost, the feed and
    /// installer served by the stand-in update server.
    /// </summary>
    [Collection("stub server")]
    public class UpdateTests
    {
        private static readonly Version Installed = new Version(2, 1, 0, 0);
        private static readonly byte[] Installer = { 0x4D, 0x5A, 1, 2, 3, 4, 5, 6, 7, 8 };

        [Fact]
        public async Task NewerVersionIsFoundDownloadedWithProgressAndTheUnsignedInstallerRefused()
        {
            using DSA otherKey = DSA.Create(1024);
            Serve("2.2.0.0", Sign(otherKey));
            var host = new UpdateHost();
            var log = new ConcurrentQueue<string>();
            UpdateCore core = await NewCore(host, (m, l) => log.Enqueue(m));

            UpdateCheckArgs check = await Check(core);
            Assert.Equal(UpdateCheckArgs.Result.RemoteInfoReceived, check.Reason);
            Assert.NotNull(check.FinalUpdateRss);

            var started = false;
            var progress = new ConcurrentQueue<double>();
            core.Progress += (s, e) => started = true;
            core.UpdateFound += (s, e) => progress.Enqueue(e.ProgressPercentage);
            Assert.False(await Download(core));
            Assert.True(started);
            Assert.Equal(1.0, Assert.Single(progress));
            Assert.Equal(Installer, File.ReadAllBytes(Path.Combine(host.TempDirectory, host.TempExecutableName)));
            Assert.Empty(log); // the key and the signature were read: the signature does not match
        }

        [Fact]
        public async Task InstallerSignedWithTheUpdaterKeyIsAccepted()
        {
            using DSA key = DSA.Create(1024);
            Serve("2.2.0.0", Sign(key));
            UpdateCore core = await NewCore(new KeyHost(Convert.ToBase64String(key.ExportSubjectPublicKeyInfo())), (m, l) => { });
            Assert.Equal(UpdateCheckArgs.Result.RemoteInfoReceived, (await Check(core)).Reason);
            Assert.True(await Download(core));
        }

        [Fact]
        public async Task InstalledVersionReportsNoUpdateAndNoServerReportsFailure()
        {
            Serve(Installed.ToString(), "");
            UpdateCore core = await NewCore(new UpdateHost(), (m, l) => { });
            UpdateCheckArgs check = await Check(core);
            Assert.Equal(UpdateCheckArgs.Result.DataUpdated, check.Reason);
            Assert.Null(check.FinalUpdateRss);

            StubServer.UpdatesFolder = null;
            check = await Check(core);
            Assert.Equal(UpdateCheckArgs.Result.Failed, check.Reason);
            Assert.NotNull(check.Error);
        }

        private static void Serve(string version, string signature)
        {
            Assert.True(SettingsController.Instance.SetProgramVersion(Installed));
            string folder = Directory.CreateDirectory(UpdateFolders.GetFullPath("UpdateServer")).FullName;
            File.WriteAllBytes(Path.Combine(folder, "setup.exe"), Installer);
            File.WriteAllText(Path.Combine(folder, "appcast.xml"),
                "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>" +
                "<item><title>old</title><enclosure url=\"http://updates.example/waw/old.exe\" sparkle:version=\"1.0\"/></item>" +
                "<item><title>new</title><enclosure url=\"http://updates.example/waw/setup.exe\" sparkle:version=\"" + version +
                "\" sparkle:dsaSignature=\"" + signature + "\"/></item></channel></rss>");
            StubServer.UpdatesFolder = folder;
        }

        /// <summary>
        /// The core as UpdateManager builds it, created where there is no synchronization context (the program has
        /// the UI thread's), so that its events are raised in order on its worker.
        /// </summary>
        private static Task<UpdateCore> NewCore(UpdaterEnvironmentBase host, Action<string, LogMessageLevel> log)
        {
            return Task.Run(() => new UpdateCore(new AppcastSource(), host, log));
        }

        private static string Sign(DSA key)
        {
            return Convert.ToBase64String(key.SignData(Installer, HashAlgorithmName.SHA1, DSASignatureFormat.Rfc3279DerSequence));
        }

        /// <summary>Downloads the update found; returns whether the installer may run.</summary>
        private static async Task<bool?> Download(UpdateCore core)
        {
            bool? available = null;
            var completed = new TaskCompletionSource<DownloadCompletedArgs>();
            core.BusyChanged += (s, e) => available = e.IsAvailable;
            core.DownloadCompleted += (s, e) => completed.TrySetResult(e);
            core.Pause();
            Assert.Null((await completed.Task.WaitAsync(TimeSpan.FromSeconds(20))).Error);
            return available;
        }

        private static async Task<UpdateCheckArgs> Check(UpdateCore core)
        {
            var done = new TaskCompletionSource<UpdateCheckArgs>();
            Action<EventSource, UpdateCheckArgs> handler = (s, e) => done.TrySetResult(e);
            core.CheckCompleted += handler;
            core.Check(false, false);
            UpdateCheckArgs result = await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
            core.CheckCompleted -= handler;
            return result;
        }
    
        /// <summary>UpdateHost with a key that the test can sign with.</summary>
        private sealed class KeyHost : UpdaterEnvironmentBase
        {
            private readonly UpdateHost _host = new UpdateHost();
            private readonly string _key;

            public KeyHost(string key)
            {
                _key = key;
            }

            public override string TempDirectory => _host.TempDirectory;
            public override string TempExecutableName => _host.TempExecutableName;
            public override void LaunchInstaller(string temporaryPath) { }
            public override KeyProviderBase KeyProvider => new Key(_key);
        }

        private sealed class Key : KeyProviderBase
        {
            public Key(string key)
            {
                PublicKey = key;
            }

            public override string PublicKey { get; }
        }
    }
}
