using System;

namespace Common.Core.Exceptions
{
    /// <summary>
    /// An error that a server reported with its own code.
    /// </summary>
    public class ErrorCodeException : Exception
    {
        public ErrorCodeException(int errorCode)
            : base("The server reported error " + errorCode + ".")
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
