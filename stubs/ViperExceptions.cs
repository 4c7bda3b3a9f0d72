// Stand-in for the programmer host's exception library: the error code and exception the driver throws.
using System;

namespace ViperExceptions
{
    public enum ErrorCodes
    {
        DriverFailure
    }

    public class ViperException : Exception
    {
        public ViperException(ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodes ErrorCode { get; }
    }
}
