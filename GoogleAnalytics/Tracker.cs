using System.Collections.Generic;
using System.Text;
using Common.Core.Helpers;
using Common.Core.Logging;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace GoogleAnalytics.MeasurementProtocol
{
    public class Tracker
    {
        #region Fields
        private readonly Queue<IMeasurement> _measurements;
        private readonly IMeasurement _generalMeasurements = null;
        #endregion

        /// <summary>
        /// initialize measurements and general data
        /// </summary>
        /// <param name="baseData"></param>
        public Tracker(GeneralMeasurements baseData)
        {
            //assign the general measurment to the tracker
            _generalMeasurements = baseData;

            //init the measurment queue
            _measurements = new Queue<IMeasurement>();
        }

        public void Clean()
        {
            Logger.Log(string.Format("Clean called"));
            try
            {
                _measurements.Clear();
            }
            catch { }
        }

        /// <summary>
        /// Send a message as an Ansyc GET request. 
        /// <para>Don't care about response(if there is something wrong)</para>
        /// </summary>
        /// <returns>return true if the data sent successfully. false otherwise</returns>
        public bool Track()
        {
            Logger.Log(string.Format("Track called"));

            try
            {
                StringBuilder uri = BuildUri();
                InternetHelper helper = new InternetHelper();
                helper.SendGETRequestAsync(uri.ToString(), true);
                Logger.Log(string.Format("Track sent: {0}", uri));
                return true;
            }
            catch (System.Exception e)
            {
                // Log the exception here
                Logger.Log(string.Format("Failed to send track \n {0}",e.Message));
                return false;
            }
            finally
            {
                Clean();
            }
        }

        /// <summary>
        /// adding a general measurement 
        /// </summary>
        /// <param name="value"></param>
        public bool AddMeasurement(IMeasurement value)
        {
            Logger.Log(string.Format("AddMeasurement called"));

            lock (_measurements)
                if (value != null && !_measurements.Contains(value))
                {
                    _measurements.Enqueue(value);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Removing the next measurment 
        /// </summary>
        /// <returns>The first <seealso cref="IMeasurement"/> in the queue</returns>
        public IMeasurement DequeMeasurement()
        {
            Logger.Log(string.Format("DequeMeasurement called"));

            lock (_measurements)
            {
                return _measurements.Dequeue();
            }
        }

        /// <summary>
        /// Building the url to be send
        /// </summary>
        /// <returns></returns>
        private StringBuilder BuildUri()
        {
            Logger.Log(string.Format("BuildUri called"));

            lock (_measurements)
            {
                var queryString = new StringBuilder();
                lock (_generalMeasurements)
                    queryString.Append(_generalMeasurements);

                // add the query strings.
                while (_measurements.Count > 0)
                {
                    var measurement = _measurements.Dequeue();
                    if (measurement != null)
                        queryString.Append(measurement);
                }
                Logger.Log(string.Format("builded URI : {0}", queryString));

                return queryString;
            }
        }
    }
}
