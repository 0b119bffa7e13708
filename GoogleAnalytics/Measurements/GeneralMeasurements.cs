using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Common.Core.Helpers;
using Common.Core.Logging;
using Common.WinInterop.Helpers;
using Microsoft.Win32;

namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    /// <summary>
    /// Represent all the general measurement
    /// </summary>
    public class GeneralMeasurements : IMeasurement
    {
        private static readonly Regex AccountIdMatch = new Regex(@"^UA-\d+-\d+$");
        private const string BaseUri = "http://www.google-analytics.com/collect?";
        #region Propreties
        /// <summary>
        /// The Protocol version, default is always 1 we will use it as default.
        /// </summary>
        public string ProtocolVersion { get; private set; }

        /// <summary>
        /// The Unique tracking id
        /// </summary>
        public string TrackingId { get; private set; }

        /// <summary>
        /// The unique user Id (will be user instalation guid
        /// </summary>
        public string UserId { get; private set; }

        /// <summary>
        /// The install key path in the registry
        /// </summary>
        public string InstallKeyPath { get; private set; }

        /// <summary>
        /// simple way to hold the culture of the current user&computer
        /// </summary>
        public CultureInfo CultureInfo { get; private set; }
        #endregion

        /// <summary>
        /// Init all of the general measurement propreties
        /// </summary>
        /// <param name="trackingId"></param>
        /// <param name="protocol"></param>
        public GeneralMeasurements(string trackingId, string protocol, string installKeyPath)
        {
            //init the installerkeyPath
            InstallKeyPath = installKeyPath;

            // set default tracking id
            TrackingId = trackingId;

            // validate format is correct for tracking id
            if (!AccountIdMatch.IsMatch(TrackingId))
                throw new ArgumentException("accountID must be in the format UA-XXXX-Y.");

            ProtocolVersion = protocol;

            // user culture
            CultureInfo = CultureInfo.CurrentCulture;

            //user id
            UserId = GetInstallatinGuid();
        }

        /// <summary>
        /// implementing the base url for the hits 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var str = new StringBuilder(string.Format("{0}v={1}&tid={2}&cid={3}", BaseUri, Uri.EscapeDataString(ProtocolVersion ?? ""), Uri.EscapeDataString(TrackingId), Uri.EscapeDataString(UserId ?? "")));


            if (CultureInfo != null) //user language
                str.Append(string.Format("&ul={0}", Uri.EscapeDataString(CultureInfo.CurrentCulture.Name)));

            return str.ToString();
        }

        #region Private Methods
        private string GetInstallatinGuid()
        {
            Logger.Log(string.Format("GetInstallatinGuid called"));

            try
            {
                RegistryKey app = RegistryHelper.SafeOpenSubKey(Microsoft.Win32.Registry.LocalMachine, InstallKeyPath, false);
                if (app != null)
                {
                    return Convert.ToString(RegistryHelper.SafeGetValue(app, "InstallKey", null, RegistryValueOptions.None));
                }
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("GetInstallatinGuid failed : \n {0} \n", e.Message));
            }

            return string.Empty;
        }

        #endregion
    }
}
