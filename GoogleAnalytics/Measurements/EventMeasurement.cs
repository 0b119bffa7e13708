/*
 * Builds the query-string fragment for an event hit. The constructor stores the category, action,
 * label and value and sets the event hit type. ToString then appends escaped ec, ea and el fields
 * after the base t, an and av fields.
 */
using System.Text;

namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    /// <summary>
    /// Represent the <seealso cref="HitTypes._event"/> with all his measurements
    /// </summary>
    public class EventMeasurement : MeasurementBase, IMeasurement
    {
        #region Propreties
        public string EventCategory { get; private set; }
        public string EventAction { get; private set; }
        public string EventLabel { get; private set; }
        public uint EventValue { get; private set; }

        #endregion

        public EventMeasurement(string appName, string category, string eventAction, string label, string affectedVersion, uint value = 0)
            : base(appName, affectedVersion)
        {
            //our parameters
            EventCategory = category;
            EventLabel = label;
            EventValue = value;
            EventAction = eventAction;
            // hit type
            HitType = HitTypes._event;
        }

        /// <summary>
        /// return the current measurment as an url string suffix
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder(
                string.Format("&{0}&ec={1}&ea={2}&el={3}", base.ToString(),
                  Escape(EventCategory), Escape(EventAction), Escape(EventLabel)));
            // A value of zero counts as absent, so no ev field is written. For example, value 5
            // adds "&ev=5", while the default 0 adds nothing.
            if (EventValue != 0)
                str.Append(string.Format("&ev={0}", EventValue));

            return str.ToString();
        }
    }
}
