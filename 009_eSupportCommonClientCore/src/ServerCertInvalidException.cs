/*
 * Exception type with no default text: both constructors require the caller's message, and one
 * also keeps the inner exception.
 */
using System;

namespace eSupport.Common.Client.Core
{
    public class ServerCertInvalidException : Exception
    {
        public ServerCertInvalidException(string message) : base(message) { }
        public ServerCertInvalidException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
