/*
 * Supplies the app's licensing singleton, which gives its base formatter a key provider, server
 * address, settings store and version. It judges expiry by network time instead of the local
 * clock. CheckExpiration first asks public NTP servers for the time. On success it resets the
 * stored offline-launch count and computes the days left. Otherwise it starts the online license
 * checker, whose result arrives through OnLicenseChecked and StatusChanged, and it raises a
 * persisted offline-launch count that is flagged once it passes four. Activation outcomes can also
 * be packed into one integer, and PublicKeyProvider supplies the PEM key returned through
 * KeyProvider.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Common.Core.Serialization;
using Common.WinInterop.Helpers;
using Common.WinInterop.Serialization;
using Microsoft.Win32;

namespace App
{
    /// <summary>
    /// The class is sealed and its constructor protected, so the static _instance created at type
    /// initialization is the only object.
    /// </summary>
    public sealed class LicenseManager : ActivationKeyFormatter
    {
        private readonly LicenseChecker _licenseChecker;

        protected LicenseManager()
        {
            // One checker serves the instance, and CheckExpiration subscribes to its
            // CheckCompleted again each time it falls back to the online path.
            _licenseChecker = new LicenseChecker(LicenseCheckMode.Online);
        }
        private static readonly LicenseManager _instance = new LicenseManager();
        public static LicenseManager Instance  {
            get { return _instance; }
        }
        public override PublicKeyProviderBase KeyProvider
        {
            // A new provider is built on every read; it holds only a constant key.
            get { return new PublicKeyProvider(); }
        }
        public override string LicenseServerUrl { get { return "http://licensing.example/license-inapp.php"; } }
        public override string ProductHost { get { return "waltr.win"; } }

        public event Action<bool> StatusChanged;

        /// <summary>
        /// The saver is created once with the instance and shared by every read of SettingsSaver.
        /// </summary>
        private readonly XmlFileSettingsSaver _settingsSaver = PathResolver.CreateSettingsSaver("license.dat");
        public override SettingsSaverBase SettingsSaver
        {
            get { return _settingsSaver; }
        }

        public override Version AppVersion  { get { return SettingsController.Instance.GetProgramVersion(); } }

        /// <summary>
        /// The outputs start as not expired, -1 days and no offline flag, and -1 survives only on
        /// the offline path. Example: with expiry 2 hours ahead, Days is 0 and the fraction is
        /// positive, so daysRemaining is 1. With expiry 2 hours past, Days is 0 and TotalDays % 1
        /// is negative, so the value stays 0 and the license is expired.
        /// </summary>
        protected override void CheckExpiration(DateTime expirationDate, out bool isExpired, out int daysRemaining, out bool tooManyOfflineLaunches)
        {
            tooManyOfflineLaunches = false;
            daysRemaining = -1;
            isExpired = false;
            var networkTime = GetNtpTime();
            // GetNtpTime returns 1 Jan 1900 when no server answered, so a later year means network
            // time was obtained.
            if (networkTime.Year > 1900)
            {
                // Reaching network time resets the persisted offline-launch count to zero.
                var bolOffLine = SaveOfflineLaunches(00);
                int intDaysRemaining = (int)(expirationDate - networkTime).Days;
                double dblTotalDays = (expirationDate - networkTime).TotalDays;
                // This rounds a partial positive day up, so 10.5 days left reports 11.
                if (dblTotalDays % 1 > 0)
                {
                    intDaysRemaining = intDaysRemaining + 01;
                }
                if (intDaysRemaining <= 0) //outdated
                {
                    isExpired = true;
                }
                // A negative day count is clamped to zero.
                daysRemaining = (intDaysRemaining >= 0) ? intDaysRemaining : 00;
                return;
            }
            
            // The outcome of this check is not written to the outputs; it comes back later through
            // OnLicenseChecked.
            _licenseChecker.CheckCompleted += new Action<bool>(OnLicenseChecked);
            _licenseChecker.Start(TimeSpan.FromSeconds(10));

            // More than four earlier offline launches sets the flag, and the count still increases
            // afterwards. Example: a stored 4 is not flagged and is saved as 5, so the next
            // offline launch is flagged.
            var failedTrials = GetOfflineLaunches();
            if (failedTrials > 04)
            {
                tooManyOfflineLaunches = true;
            }
            // A stored -1 becomes 1; any other value is incremented.
            failedTrials = (failedTrials == -01) ? 01 : failedTrials + 01;
            
            var bolOnLine = SaveOfflineLaunches(failedTrials);
        }

        private void OnLicenseChecked(bool isValid)
        {
            // Removing a new delegate for the same instance method works because delegate equality
            // compares target and method. Unhooking first means each subscription handles one
            // result.
            _licenseChecker.CheckCompleted -= new Action<bool>(OnLicenseChecked);

            if (isValid)
            {
                // Only a valid result stops the checker and calls GetLicense. StatusChanged is
                // raised for both outcomes.
                _licenseChecker.Stop();
                GetLicense(true); // online again: the kept licence read is checked anew before the state is shown
            }

            OnStatusChanged(isValid);
        }

        /// <summary>
        /// Ids are matched exactly and case-sensitively. Null, empty or unlisted ids give None2,
        /// the trial id gives Trial, and every other listed id gives Full.
        /// </summary>
        protected override LicenseKind GetLicenseKind(string productId)
        {
            LicenseKind result = LicenseKind.None2;
            if (string.IsNullOrEmpty(productId))
                return result;

            switch (productId)
            {
                #region new versions of ids
                case "WLTRWIN-TRIAL" : return LicenseKind.Trial;
                case "WLTRWIN-SINGLE" : return LicenseKind.Full;
                case "WLTRWIN-NFR100ACT" : return LicenseKind.Full;
                case "WLTRWIN-FAMILY" : return LicenseKind.Full;
                case "WLTRWIN-DOUBLE" : return LicenseKind.Full;
                case "WLTRWIN-BULK100" : return LicenseKind.Full;
                #endregion
            }

            return result;
        }

        /// <summary>
        /// The category code 1–10 goes into the top byte, and the low bits carry a server error
        /// code only for category 6. The first flag that matches, in the order listed, wins, and no
        /// flag gives 0. Example: HasError with ErrorCode 42 gives (6 &lt;&lt; 24) + 42 =
        /// 100663338.
        /// </summary>
        public int EncodeActivationResult(ActivationResult activationResult)
        {
            int valueType;
            int result = 00;

            if (activationResult.IsActivated)
                valueType = 01;
            else if (activationResult.IsAlreadyActivated)
                valueType = 02;
            else if (activationResult.IsKeyInvalid)
                valueType = 03;
            else if (activationResult.IsKeyExpired)
                valueType = 04;
            else if (activationResult.IsKeyBlocked)
                valueType = 05;
            else if (activationResult.HasError)
            {
                valueType = 06;
                // Only an ErrorCodeException contributes a code; other errors leave the low part
                // at 0.
                var errCodeEx = activationResult.Error as Common.Core.Exceptions.ErrorCodeException;
                if (errCodeEx != null)
                    result = errCodeEx.ErrorCode;
            }
            else if (activationResult.IsLimitReached)
                valueType = 07;
            else if (activationResult.IsWrongProduct)
                valueType = 08;
            else if (activationResult.IsServerUnavailable)
                valueType = 09;
            else if (activationResult.IsCancelled)
                valueType = 10;
            else valueType = 0;

            return (valueType << 24) + result;
        }

        private int GetOfflineLaunches()
        {
            try
            {
                return SettingsController.Instance.GetOfflineLaunchesCount();
            }
            catch
            {
                // An unreadable count yields 6, which is above CheckExpiration's threshold of
                // four, so it counts as too many offline launches.
                return 06;
            }
        }

        private bool SaveOfflineLaunches(int count)
        {
            try
            {
                SettingsController.Instance.SetOfflineLaunchesCount(count);
                return true;
            }
            catch
            {
                // A write failure is reported as false instead of thrown.
                return false;                
            }
        }

        /// <summary>
        /// Reads a per-user registry counter and creates the key and a zero value when they are
        /// absent. It returns -1 when the key can't be opened or created, when the value was just
        /// created (then created is true), or on any exception.
        /// </summary>
        private int GetFailedConnectionsCount(out bool created)
        {
            int failCount = -01;
            created = false;
            try
            {
                var key = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, @"SOFTWARE\ADFHAJDS3242ADKJSFHAL\");
                if (key == null)
                {
                    var parentKey = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, @"SOFTWARE", true);
                    var applicationKey = RegistryHelper.SafeCreateSubKey(parentKey, "ADFHAJDS3242ADKJSFHAL");
                    if (applicationKey != null)
                        key = applicationKey;
                }

                if (key != null)
                {
                    object safeValue = RegistryHelper.SafeGetValue(key, "failedConnectionsCount");
                    if (safeValue != null)
                    {
                        failCount = Convert.ToInt32(safeValue);
                    }
                    else
                    {
                        RegistryHelper.SafeSetValue(key, "failedConnectionsCount", 0);
                        created = true;
                    }
                }
            }
            catch (Exception)
            { }

            return failCount;
        }

        /// <summary>
        /// The value is written only if the key already exists; this method doesn't create it, and
        /// errors are swallowed.
        /// </summary>
        private void SetFailedConnectionsCount(int count)
        {
            try
            {
                var key = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, @"SOFTWARE\ADFHAJDS3242ADKJSFHAL\", true);
                if (key != null)
                    RegistryHelper.SafeSetValue(key, "failedConnectionsCount", count);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Servers are tried in order, and the first reply dated after 1900 wins. DNS, socket and
        /// timeout errors move on to the next server, and if every server fails the result is 1 Jan
        /// 1900.
        /// </summary>
        public static DateTime GetNtpTime()
        {
            DateTime result = new DateTime(1900, 1, 1);

            string[] servers = new string[] { "pool.ntp.org", "time.windows.com", "time-a.nist.gov", "time-b.nist.gov", "time-a.timefreq.bldrdoc.gov",
                "time-b.timefreq.bldrdoc.gov", "time-c.timefreq.bldrdoc.gov", "utcnist.colorado.edu", "time.nist.gov", "time-nw.nist.gov" };

            foreach (var ntpServer in servers)
            {
                try
                {
                    var ntpData = new byte[48];
                    // 0x1B marks the request as an NTP version 3 client query.
                    ntpData[0] = 0x1B;

                    var addresses = System.Net.Dns.GetHostEntry(ntpServer).AddressList;

                    // Only the first resolved address is used, on NTP port 123.
                    var ipEndPoint = new IPEndPoint(addresses[0], 123);

                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    socket.Connect(ipEndPoint);
                    socket.ReceiveTimeout = 3000;

                    var bs = socket.Send(ntpData);
                    var br = socket.Receive(ntpData);

                    socket.Close();

                    // Bytes 40–47 hold the transmit timestamp in big-endian order: whole seconds
                    // since 1900, then a 32-bit fraction. For example, a fraction of 0x80000000
                    // adds 500 ms.
                    ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
                    ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];

                    var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
                    var dateTimeuODAY = new DateTime(1900, 1, 1).AddMilliseconds((double)milliseconds);

                    if (dateTimeuODAY.Year > 1900)
                    {
                        result = dateTimeuODAY;
                        break;
                    }                    
                }
                catch (Exception)
                { }
            }

            return result;
        }

        /// <summary>
        /// A single-server variant with no retry and no catch, so DNS, socket or timeout errors
        /// reach the caller. The result is marked UTC.
        /// </summary>
        public static DateTime GetWindowsTime()
        {
            const string ntpServer = "time.windows.com";
            var ntpData = new byte[48];
            ntpData[0] = 0x1B;

            var addresses = System.Net.Dns.GetHostEntry(ntpServer).AddressList;

            var ipEndPoint = new IPEndPoint(addresses[0], 123);
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect(ipEndPoint);
            socket.ReceiveTimeout = 3000;
            socket.Send(ntpData);
            socket.Receive(ntpData);
            socket.Close();

            // BitConverter reads in machine byte order. The swap reverses the bytes, which gives
            // the big-endian wire value on little-endian machines.
            ulong intPart = BitConverter.ToUInt32(ntpData, 40);
            ulong fractPart = BitConverter.ToUInt32(ntpData, 44);


            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
            var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((double)milliseconds);
            return networkDateTime;
        }

        /// <summary>
        /// Reverses the low four bytes, so 0x11223344 becomes 0x44332211; any higher bits are
        /// dropped.
        /// </summary>
        private static uint SwapEndianness(ulong value)
        {
            return (uint)((value & 0x000000FF) << 24) + (uint)((value & 0x0000FF00) << 8) +
                ((uint)(value & 0x00FF0000) >> 8) + ((uint)(value & 0xFF000000) >> 24);
        }

        private static DateTime GetDefaultTime()
        {
            // 1 Jan 1000 marks "no time obtained" for GetNistTime, separate from GetNtpTime's 1900
            // value.
            DateTime result = new DateTime(1000, 1, 1);
            return result;
        }

        /// <summary>
        /// Makes up to five attempts at randomly chosen servers, where repeats are possible,
        /// reading a daytime reply over TCP port 13. A reply is accepted only if it is longer than
        /// 47 characters and has UTC(NIST) at offset 38.
        /// </summary>
        public static DateTime GetNistTime()
        {
            var curTime = DateTime.Now;
            // The seed is the current millisecond, so calls made within the same millisecond pick
            // the same servers.
            var rnd = new Random(curTime.Millisecond);

            DateTime result = GetDefaultTime();
            string result2 = String.Empty;
            string[] servers = { "nist1-ny.ustiming.org", "time-a.nist.gov", "nist1-chi.ustiming.org", "time.nist.gov", "ntp-nist.ldsbc.edu", "nist1-la.ustiming.org" };

            for (int i = 0; i < 5; i++ )
            {
                try
                {
                    var objSocket = new TcpClient(servers[rnd.Next(0, servers.Length)], 13);
                    var objReader = new StreamReader(objSocket.GetStream());
                    result2 = objReader.ReadToEnd();
                    objReader.Close();

                    if (result2.Length > 47 && result2.Substring(38, 9).Equals("UTC(NIST)"))
                    {
                        // Fields are read at fixed offsets, and a parse failure falls into the
                        // catch so the next attempt runs.
                        var mjd = int.Parse(result2.Substring(1, 5));

                        var year = int.Parse(result2.Substring(7, 2));
                        var month = int.Parse(result2.Substring(10, 2));
                        var day = int.Parse(result2.Substring(13, 2));
                        var hh = int.Parse(result2.Substring(16, 2));
                        var mm = int.Parse(result2.Substring(19, 2));
                        var ss = int.Parse(result2.Substring(22, 2));
                        // The year arrives as two digits, and the modified Julian day chooses
                        // whether 2000 or 1999 is added.
                        if (mjd > 51544)
                            year += 2000;
                        else
                            year += 1999;
                        result = new DateTime(year, month, day, hh, mm, ss);
                        break;
                    }
                }
                catch (Exception)
                { }
            }
            return result;
        }

        private void OnStatusChanged(bool isValid)
        {
            // Copying the handler first means an unsubscribe between the check and the call can't
            // cause a null invoke.
            var h = StatusChanged;
            if (h != null)
                h(isValid);
        }
    }
}
namespace App
{
    /// <summary>
    /// Returns a fixed PEM-encoded public key, the same literal on every read.
    /// </summary>
    public sealed class PublicKeyProvider : PublicKeyProviderBase
    {
        public override string PublicKeyPem
        {
            get { return "-----BEGIN PUBLIC KEY-----\r\n" +
                "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAzaYQ8qjXcQNGWYUrMgKO\r\n" +
                "8a9Ml5wzgrbzVFuA2YsIpRPjjg8Jza2ui7hDDuvOG1D6rNSBKqc8/ezd88mAbCsF\r\n" +
                "DtLJDlJSCE23TbD9MaBOV+qm0PLh9+ahID0CPhijWO5VhdEAp/tcLjr0BxcZWHUO\r\n" +
                "eXvvB96GHkEyrc5Pk7R+gp0ZKdaBCrDWVT5PeQ/xeyl/2/rxWqlYIbsjYFVuEoA1\r\n" +
                "wsGgIOi1SF4u3ZlOMxyNrXUfyxAlhDYkd/BpUC7b5kq/LrKxmon9JC3/j4t1M+xd\r\n" +
                "/K4m8Sr5RKUN570njlVG9ouD9rWzIwsFUvulvsFwVcyI8xQbMYiCG2paGHsbtUD8\r\n" +
                "iwIDAQAB\r\n" +
                "-----END PUBLIC KEY----- "; }
        }
    }
}
