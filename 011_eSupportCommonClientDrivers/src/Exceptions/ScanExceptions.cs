using System;

namespace eSupport.Common.Client.Drivers.Exceptions
{
    /// <summary>The catalog does not enable the driver scan for this model.</summary>
    public class ScanningException : Exception
    {
        public ScanningException(string message) : base(message)
        {
        }
    }

    /// <summary>The catalog entry of this system ID has no product ID.</summary>
    public class BiosIdMappingException : Exception
    {
        public BiosIdMappingException(string systemId)
            : base(string.Format("No product is mapped to the system ID {0}", systemId))
        {
            SystemId = systemId;
        }

        public string SystemId { get; private set; }
    }

    /// <summary>A catalog (data source) of the scan could not be read.</summary>
    public class DataAdapterException : Exception
    {
        public DataAdapterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace eSupport.Common.Client.Drivers.Scan.Exceptions
{
    /// <summary>A WMI query of the inventory failed.</summary>
    public class WMIFailureException : Exception
    {
        public WMIFailureException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
