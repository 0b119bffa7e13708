/*
 * Abstract base for app-view hits: the constructor sets the hit type to appview, and ToString
 * prepends "&" to the base t, an and av fields.
 */
namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    public abstract class AppViewMeasurement : MeasurementBase, IMeasurement
    {
        /// <summary>
        /// init the <seealso cref="HitType"/>
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="appVersion"></param>
        protected AppViewMeasurement(string appName, string appVersion)
            : base(appName, appVersion)
        {
            HitType = HitTypes.appview;
        }

        public override string ToString()
        {
            // The leading "&" lets this fragment follow another query string directly.
            return string.Format("&{0}", base.ToString());
        }

    }
}
