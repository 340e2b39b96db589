/*
 * Thrown by storage code when a stored value, or a value to be stored, does not fit the expected
 * registry shape.
 */
using System;


namespace Torritix.Obviria.Configuration.Storage
{
    public class StorageIntegrityException : ConfigurationException
    {
        public StorageIntegrityException() : base() { }
        public StorageIntegrityException(string message) : base(message) { }
        public StorageIntegrityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
