namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    /// <summary>
    /// Represent a measurment attribute
    /// </summary>
    public interface IMeasurement
    {
        /// <summary>
        /// return the current measurment as an Url
        /// </summary>
        /// <returns></returns>
        string ToString();
    }
}
