using System;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DriverManager
{
    /// <summary>
    /// Class To handle Service Response
    /// </summary>
    public class ServiceResponse
    {
        #region Constructor

        /// <summary>
        /// Constructor to initilize members
        /// </summary>
        public ServiceResponse()
        {
            // Exception is created up front so the SetResponseException methods can write its
            // fields without checking for null.
            Exception = new ServiceException();
        }

        #endregion Constructor

        #region General

        /// <summary>
        /// Contains Information source which client is using for driver scan event
        /// </summary>
        public string ICsource { get; set; }

        /// <summary>
        /// This Property contains the health of client. Whether it is Alive or not(Used to check communication)
        /// </summary>
        public bool isAlive { get; set; }
        /// <summary>
        /// Property to hold driver client version
        /// </summary>
        public string clientVersion { get; set; }
        /// <summary>
        /// Unlike the other general properties, GetServiceResponse never sets this one, so it stays
        /// null unless a caller assigns it.
        /// </summary>
        public string requiredVersion { get; set; }
        /// <summary>
        /// Property to hold status of the service Call
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// Gathers Download products basic details and Attributes
        /// </summary>
        public object data { get; set; }
        /// <summary>
        /// Gets current local time
        /// </summary>
        public int localTime { get; set; }
        /// <summary>
        /// Gets whether response sending to SA or SRM
        /// </summary>
        public bool FinalResponse { get; set; }

        #endregion General

        #region Exceptions

        /// <summary>
        /// Gathers Service Exception
        /// </summary>
        public ServiceException Exception { get; set; }

        #endregion Exceptions

        #region Driver Manager

        /// <summary>
        /// This property gets hold of how many files are downloading, failed, where downloaded and how it will be installed(only manual installation)
        /// </summary>
        public DriverOverallProgress OverallProgress { get; set; }

        #endregion Driver Manager

        #region Nested Types

        /// <summary>
        /// Holds the details of an exception raised during a service call
        /// </summary>
        public class ServiceException
        {
            /// <summary>
            /// Holds one of the short codes from ResponseMethods, such as SVCMTDFLD or WMIFLD.
            /// </summary>
            public string Code { get; set; }
            public string Message { get; set; }
            public string Type { get; set; }
        }

        #endregion Nested Types
    }
}
