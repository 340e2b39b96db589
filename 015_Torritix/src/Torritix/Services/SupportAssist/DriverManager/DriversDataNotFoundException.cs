/*
 * Defines an exception signalling that the drivers and devices XML data is empty or invalid.
 */
using System;

namespace Torritix.Services.SupportAssist.DriverManager
{
    public class DriversDataNotFoundException : Exception
    {
        /// <summary>
        /// Same text the first two constructors pass to Exception, so callers can compare a caught
        /// exception's Message against it.
        /// </summary>
        public const string ExceptionMessage = "Drivers & Devices XML files are empty or Invalid!";

        public DriversDataNotFoundException() : base("Drivers & Devices XML files are empty or Invalid!")
        {

        }

        public DriversDataNotFoundException(Exception innerException) : base("Drivers & Devices XML files are empty or Invalid!", innerException)
        {

        }

        public DriversDataNotFoundException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
