namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    /// <summary>
    /// Represent the <seealso cref="HitTypes.appview"/>-Page Hit
    /// </summary>
    public class AppViewPageMeasurement : AppViewMeasurement
    {
        #region Propreties
        /// <summary>
        /// content description (formerly known as "Screen Name")
        /// </summary>
        public string ContentDiscription { get; private set; }
        #endregion

        public AppViewPageMeasurement(string pageName, string appName, string version)
            : base(appName, version)
        {
            // our paramters
            ContentDiscription = pageName;

            // hit type
            HitType = HitTypes.appview;
        }

        /// <summary>
        /// return the current measurment as an url string suffix
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}&cd={1}", base.ToString(), Escape(ContentDiscription));

        }
    }
}
