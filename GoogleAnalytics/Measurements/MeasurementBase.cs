using System;

namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    /// <summary>
    /// The base class for all measurements
    /// </summary>
	public class MeasurementBase
	{
        /// <summary>
        /// Turns the hit type into a string 
        /// </summary>
        /// <returns>String representing hit type</returns>
        private string HitTypeDisplayName()
        {
            switch (HitType)
            {
                case HitTypes._event:
                    return "event";
                case HitTypes.appview:
                    return "appview";
                case HitTypes.exception:
                    return "exception";
                case HitTypes.item:
                    return "item";
                case HitTypes.pageview:
                    return "pageview";
                case HitTypes.social:
                    return "social";
                case HitTypes.timing:
                    return "timing";
                case HitTypes.transaction:
                    return "transaction";
                default:
                    return "";
            }
        }

        #region Propreties

        /// <summary>
        /// The current measurements hit type
        /// </summary>
        public HitTypes HitType { get; protected set; }

        /// <summary>
        /// Apllication Name
        /// </summary>
        public string ApplicationName { get; protected set; }
        public string ApplicationVersion { get; protected set; }
        #endregion
        /// <summary>
        /// Init the base class propreties
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="appVer"></param>
        public MeasurementBase(string appName, string appVer)
        {
            //init propreties
            ApplicationVersion = appVer;
            ApplicationName = appName;
        }

        /// <summary>
        /// representing the url information
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("t={0}&an={1}&av={2}", HitTypeDisplayName(), Escape(ApplicationName), Escape(ApplicationVersion));
        }

        /// <summary>
        /// escapes a value for the query string (null gives an empty value)
        /// </summary>
        protected static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
