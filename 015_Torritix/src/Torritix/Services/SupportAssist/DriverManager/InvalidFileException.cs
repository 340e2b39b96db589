/*
 * Defines an exception for input that cannot be processed, with either a fixed default message or
 * one the caller supplies.
 */
using System;

namespace Torritix.Services.SupportAssist.DriverManager
{
    public class InvalidFileException : Exception
    {
        public const string ExceptionMessage = "Unable to process";

        public InvalidFileException() : base("Unable to process")
        {

        }

        public InvalidFileException(Exception innerException) : base("Unable to process", innerException)
        {

        }

        /// <summary>
        /// Only this constructor replaces the default message text.
        /// </summary>
        public InvalidFileException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
