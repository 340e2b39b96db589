/*
 * Exception type whose first two constructors reuse the public constant message, with or without
 * an inner cause; the third constructor replaces that text with a message the caller supplies.
 */
using System;

namespace eSupport.Common.Client.Core
{
    public class DriversDataNotFoundException : Exception
    {
        public const string ExceptionMessage = "Drivers & Devices XML files are empty or Invalid!";
        public DriversDataNotFoundException() : base(ExceptionMessage)
        { 
        }
        public DriversDataNotFoundException(Exception innerException) : base(ExceptionMessage, innerException)
        { 
        }
        public DriversDataNotFoundException(string message, Exception innerException) : base(message, innerException)
        { 
        }
    }
}
