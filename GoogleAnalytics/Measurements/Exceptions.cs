using System;

namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    /// <summary>
    /// Represent the <seealso cref="HitTypes.exception"/> Hit
    /// </summary>
    public class Exceptions : MeasurementBase, IMeasurement
    {
        #region Propreties
        /// <summary>
        /// Description of the stackTrace
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Was the Exception fatal 
        /// </summary>
        public bool IsFatal { get; private set; }
        #endregion
        public Exceptions(string description, bool isFatal, string appName, string affectedVersion)
            : base(appName, affectedVersion)
        {
            //exceptions parameters
            Description = description;
            IsFatal = isFatal;

            //hit type
            HitType = HitTypes.exception;
        }

        /// <summary>
        /// return the current measurment as an url string suffix
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("&{0}&exd={1}&exf={2}", base.ToString(),
                  Escape(Description), IsFatal ? "1" : "0");
        }
    }
}
