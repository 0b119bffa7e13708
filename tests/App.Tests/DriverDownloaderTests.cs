using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Downloads;
using DriversInstaller;
using Stubs;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The drivers installer's download step against the stand-in package mirror, set up as
    /// DriversInstallationManager sets it up.
    /// </summary>
    [Collection("stub server")]
    public class DriverDownloaderTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        private readonly string _cacheDir = Path.Combine(Path.GetTempPath(), "drivers-" + Guid.NewGuid().ToString("N"));
        private readonly InstallJobContext _context;
        private readonly DriverDownloader _downloader;
        private readonly ManualResetEventSlim _completed = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _canceled = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _failed = new ManualResetEventSlim();
        private List<Error> _errors;
        private bool _showSendReport, _showTryAgain;

        public DriverDownloaderTests()
        {
            Directory.CreateDirectory(_cacheDir);
            _context = new InstallJobContext
            {
                ErrorsHolder = new ErrorCollection(),
                DriversInstallCacheDir = _cacheDir,
                TempDriverName = Path.Combine(_cacheDir, ConstStrings.DriversTempFileName),
                LoadedDriverName = Path.Combine(_cacheDir, ConstStrings.LoadedDriverName),
            };
            _downloader = new DriverDownloader(_context) { DownloadUri = new Uri("http://bddc.updatestar.com/iTunes/itune1603.asp?oslang=1033") };
            _downloader.Completed += (s, e) => _completed.Set();
            _downloader.DownloadCanceled += (s, e) => _canceled.Set();
            _downloader.ExceptionOccurs += (errors, exception, showSendReport, showTryAgain) =>
            {
                _errors = errors;
                _showSendReport = showSendReport;
                _showTryAgain = showTryAgain;
                _failed.Set();
            };
        }

        private byte[] ServePackage(int size)
        {
            var package = new byte[size];
            new Random(size).NextBytes(package);
            string path = Path.Combine(_cacheDir, "served.bin");
            File.WriteAllBytes(path, package);
            StubServer.DriversPackagePath = path;
            return package;
        }

        [Fact]
        public void PackageDownloadsIntoCacheWithProgressAndIsMovedToItsName()
        {
            byte[] package = ServePackage(300000);
            ulong lastReceived = 0, lastTotal = 0;
            _downloader.ProgressChanged += (received, total) => { lastReceived = received; lastTotal = total; };

            _downloader.StartDownload();

            Assert.True(_completed.Wait(Timeout));
            Assert.Equal((ulong)package.Length, lastReceived);
            Assert.Equal((ulong)package.Length, lastTotal);
            Assert.Equal(package, File.ReadAllBytes(_context.LoadedDriverName));
            Assert.False(File.Exists(_context.TempDriverName));
        }

        [Fact]
        public void CanceledDownloadRaisesCancelAndLeavesNoPackage()
        {
            ServePackage(4000000);
            // as the window's close does (ForceCancel), while the package is coming in
            _downloader.ProgressChanged += (received, total) => _downloader.StopDownload();

            _downloader.StartDownload();

            Assert.True(_canceled.Wait(Timeout));
            Assert.False(_completed.IsSet);
            Assert.False(_failed.IsSet);
            Assert.False(File.Exists(_context.LoadedDriverName));
        }

        [Fact]
        public void ServerErrorRaisesDownloadFailedWithTryAgain()
        {
            StubServer.DriversPackagePath = null;

            _downloader.StartDownload();

            Assert.True(_failed.Wait(Timeout));
            Assert.Same(_context.ErrorsHolder[0], Assert.Single(_errors));
            Assert.False(_showSendReport);
            Assert.True(_showTryAgain);
            Assert.False(_completed.IsSet);
            Assert.False(File.Exists(_context.LoadedDriverName));
        }
    }
}
