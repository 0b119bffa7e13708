namespace Common.Core.Logging
{
    public enum LogMessageLevel
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error
    }
}
