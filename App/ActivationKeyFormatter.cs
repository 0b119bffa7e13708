using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Common.Core.Exceptions;
using Common.Core.Helpers;
using Common.Core.Serialization;

namespace App
{
    /// <summary>
    /// The licence work of the program: activation keys, the licence server and the stored licence.
    /// Activation and trial requests are posted as a form to <see cref="LicenseServerUrl"/>; the server answers a
    /// form as well: <c>result=activated|already&amp;product=ID&amp;expires=DATE&amp;signature=BASE64</c>,
    /// <c>result=sent</c> (trial), <c>result=invalid|expired|blocked|limit|wrongproduct</c> or
    /// <c>result=error&amp;code=N</c>. A licence is accepted, and stored through <see cref="SettingsSaver"/>, only if
    /// its signature (RSA, PKCS#1, SHA-256 over <c>key|product|expires|host</c>) verifies with <see cref="KeyProvider"/>;
    /// the stored licence is read and checked once a run, and again on a refresh or once a licence is stored.
    /// </summary>
    public abstract class ActivationKeyFormatter
    {
        #region Fields
        private const int KeyGroupLength = 5;
        private const int KeyGroupCount = 4;
        private LicenseInfo licenseInfo;
        #endregion

        public abstract PublicKeyProviderBase KeyProvider { get; }
        public abstract string LicenseServerUrl { get; }
        public abstract string ProductHost { get; }
        public abstract SettingsSaverBase SettingsSaver { get; }
        public abstract Version AppVersion { get; }

        public event Common.Core.Action<ActivationKeyFormatter, ActivationResult> ActivationCompleted;

        /// <summary>Raised with (has failed, the server's error code or -1).</summary>
        public event Common.Core.Action<bool, int> TrialRequestCompleted;

        /// <summary>The kind of licence a product id stands for.</summary>
        protected abstract LicenseKind GetLicenseKind(string productId);

        protected abstract void CheckExpiration(DateTime expirationDate, out bool isExpired, out int daysRemaining, out bool tooManyOfflineLaunches);

        /// <summary>
        /// The key in its one form, XXXXX-XXXXX-XXXXX-XXXXX (letters and digits, upper case, other characters
        /// dropped). An ill-formed key gives an empty string, or with <paramref name="partial"/> the groups there are.
        /// </summary>
        public static string Format(string key, bool partial)
        {
            var result = new StringBuilder();
            int count = 0;
            foreach (char c in key ?? string.Empty)
            {
                if (!char.IsAsciiLetterOrDigit(c))
                    continue;
                if (count == KeyGroupLength * KeyGroupCount)
                    return partial ? result.ToString() : string.Empty;
                if (count > 0 && count % KeyGroupLength == 0)
                    result.Append('-');
                result.Append(char.ToUpperInvariant(c));
                count++;
            }
            return partial || count == KeyGroupLength * KeyGroupCount ? result.ToString() : string.Empty;
        }

        /// <summary>Activates the key at the licence server and raises <see cref="ActivationCompleted"/>.</summary>
        public void Activate(string key, object state)
        {
            var result = new ActivationResult { ActivationKey = key };
            NameValueCollection answer;
            if (string.IsNullOrEmpty(key) || Format(key, false) != key)
                result.IsKeyInvalid = true;
            else if ((answer = Post("activate", "key", key)) == null)
                result.IsServerUnavailable = true;
            else
            {
                switch (answer["result"])
                {
                    case "activated":
                    case "already":
                        var license = new StoredLicense { Key = key, ProductId = answer["product"], Expires = answer["expires"], Signature = answer["signature"] };
                        if (!IsGenuine(license))
                            result.Error = new CryptographicException("The licence is not signed by the licence server.");
                        else if (SettingsSaver == null || !SettingsSaver.SaveSettings(license, null))
                            result.Error = new IOException("The licence cannot be saved.");
                        else if (answer["result"] == "already")
                            result.IsAlreadyActivated = true;
                        else
                            result.IsActivated = true;
                        break;
                    case "invalid": result.IsKeyInvalid = true; break;
                    case "expired": result.IsKeyExpired = true; break;
                    case "blocked": result.IsKeyBlocked = true; break;
                    case "limit": result.IsLimitReached = true; break;
                    case "wrongproduct": result.IsWrongProduct = true; break;
                    case "error": result.Error = new ErrorCodeException(ParseCode(answer)); break;
                    default: result.Error = new FormatException("The licence server's answer cannot be read."); break;
                }
            }
            if (result.IsActivated || result.IsAlreadyActivated)
                licenseInfo = null;
            ActivationCompleted?.Invoke(this, result);
        }

        /// <summary>Asks the licence server to send a trial key to the address and raises <see cref="TrialRequestCompleted"/>.</summary>
        public void RequestTrial(string email)
        {
            NameValueCollection answer = Post("trial", "email", email);
            bool sent = answer != null && answer["result"] == "sent";
            TrialRequestCompleted?.Invoke(!sent, sent ? 0 : ParseCode(answer));
        }

        /// <summary>
        /// The stored licence; a missing or altered one gives <see cref="LicenseKind.None2"/>. It is read and its
        /// expiration checked at the first call, and again only with <paramref name="refresh"/> or once a licence is stored.
        /// </summary>
        public LicenseInfo GetLicense(bool refresh)
        {
            if (!refresh && licenseInfo != null)
                return licenseInfo;
            var info = new LicenseInfo { LicenseType = LicenseKind.None2 };
            var license = SettingsSaver == null ? null : SettingsSaver.LoadSettings(typeof(StoredLicense), null) as StoredLicense;
            if (license == null || !IsGenuine(license))
                return licenseInfo = info;

            info.RawLicenseType = license.ProductId;
            info.LicenseType = GetLicenseKind(license.ProductId);
            DateTime expires;
            if (DateTime.TryParse(license.Expires, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out expires))
            {
                bool isExpired, tooManyOfflineLaunches;
                int daysRemaining;
                CheckExpiration(expires, out isExpired, out daysRemaining, out tooManyOfflineLaunches);
                info.ExpirationData = expires;
                info.HasAlreadyExpiredByTime = isExpired;
                info.DaysLeft = daysRemaining;
                info.MaxRunCountWithoutConnectionReached = tooManyOfflineLaunches;
            }
            return licenseInfo = info;
        }

        public string GetLicenseLabel(bool refresh)
        {
            return GetLicense(refresh).LicenseType.ToString();
        }

        private bool IsGenuine(StoredLicense license)
        {
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportFromPem(KeyProvider.PublicKeyPem);
                    byte[] data = Encoding.UTF8.GetBytes(string.Join("|", license.Key, license.ProductId, license.Expires, ProductHost));
                    return rsa.VerifyData(data, Convert.FromBase64String(license.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Posts the request to the licence server; its answer, or null if there was none.</summary>
        private NameValueCollection Post(string action, string name, string value)
        {
            string form = string.Format("action={0}&{1}={2}&host={3}&version={4}", action, name,
                Uri.EscapeDataString(value ?? string.Empty), Uri.EscapeDataString(ProductHost), AppVersion);
            var request = new InternetHelper();
            RequestCompletedEventArgs completed = null;
            request.RequestCompleted += (sender, e) => completed = e;
            request.SendPOSTRequestWithResponseAsync(LicenseServerUrl, Encoding.UTF8.GetBytes(form), false);
            if (completed == null || !completed.Successful)
                return null;
            return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(((MemoryStream)completed.Data).ToArray()));
        }

        private static int ParseCode(NameValueCollection answer)
        {
            int code;
            return answer != null && int.TryParse(answer["code"], out code) ? code : -1;
        }
    }

    /// <summary>
    /// The licence as the licence server signed it, kept in the licence file.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("License")]
    public sealed class StoredLicense
    {
        public string Key { get; set; }
        public string ProductId { get; set; }
        public string Expires { get; set; }
        public string Signature { get; set; }
    }
}
