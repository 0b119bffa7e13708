using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Common.Core.Helpers;
using Common.Core.Logging;

namespace App
{
    /// <summary>
    /// The sender of <see cref="UpdateCore.CheckCompleted"/>.
    /// </summary>
    public abstract class EventSource
    {
    }

    /// <summary>
    /// Reads the appcast feed, compares its newest version with the installed one, downloads that version's
    /// installer into the temp directory and lets it run only when its DSA signature verifies with the key
    /// of <see cref="UpdaterEnvironmentBase.KeyProvider"/>. The feed is RSS with one &lt;item&gt; a version:
    /// <code>
    /// &lt;rss xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle"&gt;&lt;channel&gt;
    ///   &lt;item&gt;&lt;enclosure url="http://.../setup.exe" sparkle:version="1.2.3.0" sparkle:dsaSignature="..."/&gt;&lt;/item&gt;
    /// &lt;/channel&gt;&lt;/rss&gt;
    /// </code>
    /// The signature is the base64 DER DSA signature of the installer with SHA-1
    /// (<c>openssl dgst -sha1 -sign key.pem setup.exe | openssl base64 -A</c>).
    /// The events are raised, in order, on the synchronization context of the thread that created the core
    /// (the UI thread in the program), or on the worker when there is none.
    /// </summary>
    public sealed class UpdateCore : EventSource
    {
        #region Fields
        private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly AppcastSettingsBase _settings;
        private readonly UpdaterEnvironmentBase _environment;
        private readonly Action<string, LogMessageLevel> _log;
        private readonly object _syncRoot = new object();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        /// <summary>The enclosure of the update that the last check found, until it is downloaded or dropped.</summary>
        private XElement _update;
        private InternetHelper _download;
        #endregion

        #region Events
        /// <summary>The download of the installer has started.</summary>
        public event EventHandler<DownloadStartedEventArgs> Progress;

        /// <summary>Part of the installer has been downloaded.</summary>
        public event EventHandler<DownloadProgressEventArgs> UpdateFound;

        /// <summary>The download has ended; Error is null when it was not the download that failed.</summary>
        public event EventHandler<DownloadCompletedArgs> DownloadCompleted;

        public event Action<EventSource, UpdateCheckArgs> CheckCompleted;

        /// <summary>A check found a newer version.</summary>
        public event EventHandler<EventArgs> Available;

        /// <summary>The downloaded installer was checked: IsAvailable when its signature verified.</summary>
        public event EventHandler<UpdateAvailableArgs> BusyChanged;
        #endregion

        public UpdateCore(AppcastSettingsBase settings, UpdaterEnvironmentBase environment, Action<string, LogMessageLevel> log)
        {
            _settings = settings;
            _environment = environment;
            _log = log;
        }

        /// <summary>
        /// Reads the feed in the background and reports through <see cref="CheckCompleted"/>.
        /// </summary>
        /// <param name="useTestFeed">read <see cref="AppcastSettingsBase.TestFeedUrl"/></param>
        /// <param name="force">report the feed's newest version even when it is not newer than the installed one</param>
        public void Check(bool useTestFeed, bool force)
        {
            string url = useTestFeed ? _settings.TestFeedUrl : _settings.FeedUrl;
            Task.Run(() => RunCheck(url, force));
        }

        /// <summary>
        /// Holds the program for the update found: downloads its installer in the background and checks it.
        /// </summary>
        public void Pause()
        {
            XElement update;
            lock (_syncRoot)
            {
                update = _update;
                _update = null;
            }
            if (update != null)
                Task.Run(() => RunDownload(update));
        }

        /// <summary>
        /// Carries on with the installed version: drops the update found and cancels its download.
        /// </summary>
        public void Continue()
        {
            lock (_syncRoot)
            {
                _update = null;
                _download?.CancelDownload();
            }
        }

        private void RunCheck(string url, bool force)
        {
            var args = new UpdateCheckArgs { Reason = UpdateCheckArgs.Result.Failed };
            try
            {
                var feed = new MemoryStream();
                args.Error = Get(new InternetHelper(), url, feed);
                if (args.Error == null)
                {
                    feed.Position = 0;
                    XElement item = XDocument.Load(feed).Descendants("item").Where(i => i.Element("enclosure") != null)
                        .OrderByDescending(ItemVersion).FirstOrDefault();
                    args.Reason = UpdateCheckArgs.Result.DataUpdated;
                    if (item != null && (force || ItemVersion(item) > _settings.GetInstalledVersion()))
                    {
                        lock (_syncRoot)
                            _update = item.Element("enclosure");
                        args.Reason = UpdateCheckArgs.Result.RemoteInfoReceived;
                        args.FinalUpdateRss = item;
                    }
                }
            }
            catch (Exception ex)
            {
                args.Reason = UpdateCheckArgs.Result.Failed;
                args.Error = ex;
            }

            if (args.Error != null)
                _log("Update check failed: " + args.Error.Message, LogMessageLevel.Warning);
            if (args.FinalUpdateRss != null)
                Raise(() => Available?.Invoke(this, EventArgs.Empty));
            Raise(() => CheckCompleted?.Invoke(this, args));
        }

        private void RunDownload(XElement enclosure)
        {
            string path = Path.Combine(_environment.TempDirectory, _environment.TempExecutableName);
            var http = new InternetHelper();
            http.DownloadProgressChanged += (s, e) =>
            {
                if (e.TotalSize > 0)
                    Raise(() => UpdateFound?.Invoke(this, new DownloadProgressEventArgs((double)e.DownloadedSize / e.TotalSize)));
            };
            lock (_syncRoot)
                _download = http;

            Exception error;
            try
            {
                Raise(() => Progress?.Invoke(this, new DownloadStartedEventArgs()));
                Directory.CreateDirectory(_environment.TempDirectory);
                using (FileStream file = File.Create(path))
                    error = Get(http, (string)enclosure.Attribute("url"), file);
                if (error == null && !http.IsDownloadCanceled)
                {
                    bool verified = Verify(path, (string)enclosure.Attribute(Sparkle + "dsaSignature"));
                    Raise(() => BusyChanged?.Invoke(this, new UpdateAvailableArgs(verified)));
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            lock (_syncRoot)
                _download = null;
            if (error != null)
                _log("Update download failed: " + error.Message, LogMessageLevel.Warning);
            Raise(() => DownloadCompleted?.Invoke(this, new DownloadCompletedArgs(error)));
        }

        private void Raise(Action raise)
        {
            if (_context != null)
                _context.Post(_ => raise(), null);
            else
                raise();
        }

        /// <summary>
        /// True when <paramref name="signature"/> is the DSA signature of the file with the updater's key.
        /// </summary>
        private bool Verify(string path, string signature)
        {
            try
            {
                using (DSA dsa = DSA.Create())
                using (FileStream file = File.OpenRead(path))
                {
                    dsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(_environment.KeyProvider.PublicKey), out _);
                    return dsa.VerifyData(file, Convert.FromBase64String(signature ?? ""), HashAlgorithmName.SHA1, DSASignatureFormat.Rfc3279DerSequence);
                }
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                _log("Update signature not verified: " + ex.Message, LogMessageLevel.Warning);
                return false;
            }
        }

        /// <summary>
        /// Writes the answer to a GET into <paramref name="target"/>; returns the error, or null.
        /// </summary>
        private static Exception Get(InternetHelper http, string url, Stream target)
        {
            Exception error = null;
            http.RequestCompleted += (s, e) => error = e.Error;
            http.SendGETRequestWithResponseAsync(url, target, false);
            return error;
        }

        private static Version ItemVersion(XElement item)
        {
            return Version.Parse((string)item.Element("enclosure").Attribute(Sparkle + "version"));
        }
    }
}
