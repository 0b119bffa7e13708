namespace GoogleAnalytics.MeasurementProtocol
{
    /// <summary>
    /// Representing the types of hits available on the gogle analytics
    /// </summary>
    public enum HitTypes
    {
        pageview,
        appview,
        _event, //event is reserved !
        transaction,
        item,
        social,
        exception,
        timing
    }
}
