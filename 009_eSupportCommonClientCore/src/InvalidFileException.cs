/*
 * Exception type with a public constant default message used by two constructors; the third
 * constructor takes the caller's own message alongside the inner exception.
 */
using System;

namespace eSupport.Common.Client.Core
{
    public class InvalidFileException : Exception
    {
        public const string ExceptionMessage = "Unable to process";
        public InvalidFileException() : base(ExceptionMessage)
        { 
        }
        public InvalidFileException(Exception innerException) : base(ExceptionMessage, innerException)
        { 
        }
        public InvalidFileException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
