/*
 * Builds ServiceResponse objects and fills in their error details. GetServiceResponse resolves the
 * data-access layer from DriverManagerUnityResolver's static container, reads the product
 * identification source setting and returns a response marked successful and alive. The
 * SetResponseException overloads later overwrite that response's Exception part with the runtime
 * type name, a short code taken from the string properties here and the message returned by
 * ErrorLog.WriteLog. The container has to be assigned before the first GetServiceResponse call.
 */
using System;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using eSupport.Common.Client.Core;
using eSupport.Common.Client.Drivers.Scan.Exceptions;
using eSupport.Common.Client.DownloadManager.Exceptions;
using Torritix.Services.SupportAssist.Persistence.Helpers;

namespace Torritix.Services.SupportAssist.DriverManager
{
    public class ResponseMethods
    {
        #region Members

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ResponseMethods));

        /// <summary>
        /// Replaced with a newly resolved instance on every GetServiceResponse call, so a value
        /// assigned elsewhere does not last past that call.
        /// </summary>
        public static IDataAccess DataAccess { get; set; }

        #endregion Members

        #region Properties

        /// <summary>
        /// These getters return fixed code strings that SetResponseException writes into
        /// ServiceException.Code; InvalidOperation returns a readable phrase rather than a short
        /// code.
        /// </summary>
        public static string ServiceMethodCallFailed
        {
            get
            {
                return "SVCMTDFLD";
            }
        }
        public static string WMICallFailed
        {
            get
            {
                return "WMIFLD";
            }
        }

        public static string DownloadCancelled
        {
            get
            {
                return "DWNLDCLD";
            }
        }

        public static string InvalidOperation
        {
            get
            {
                return "Invalid Operation Exception";
            }
        }

        public static string InvalidFile
        {
            get
            {
                return "INVFILE";
            }
        }
        public static string DriverDataEmpty
        {
            get
            {
                return "DRVDATAEMT";
            }
        }

        #endregion Properties

        #region Public Method

        /// <summary>
        /// Overloads are chosen at compile time by the declared type of ex: a WMIFailureException
        /// held in an Exception variable lands here and gets ServiceMethodCallFailed. Each overload
        /// changes only the Exception sub-object; success and the other fields keep their values.
        /// </summary>
        public static void SetResponseException(ServiceResponse serviceResponse, Exception ex, bool isTriggeredBySA)
        {
            serviceResponse.Exception.Type = ex.GetType().ToString();
            serviceResponse.Exception.Code = ServiceMethodCallFailed;
            // The message is whatever ErrorLog.WriteLog returns for the exception, with the
            // isTriggeredBySA flag passed along.
            serviceResponse.Exception.Message = ErrorLog.WriteLog(ex, string.Empty, null, isTriggeredBySA);
            Logger.Error(string.Format("An Exception occured while executing SetResponse with ServiceResponseException type {0}, code {1}, message {2}",
                serviceResponse.Exception.Type, serviceResponse.Exception.Code, serviceResponse.Exception.Message));
        }

        /// <summary>
        /// Method to Set Response on WMI Exception occurs
        /// </summary>
        public static void SetResponseException(ServiceResponse serviceResponse, WMIFailureException ex, bool isTriggeredBySA)
        {
            serviceResponse.Exception.Type = ex.GetType().ToString();
            serviceResponse.Exception.Code = WMICallFailed;
            serviceResponse.Exception.Message = ErrorLog.WriteLog(ex, string.Empty, null, isTriggeredBySA);
            Logger.Error(string.Format("An WMIFailureException occured while executing SetResponse with ServiceResponseException type {0}, code {1}, message {2}",
                serviceResponse.Exception.Type, serviceResponse.Exception.Code, serviceResponse.Exception.Message));
        }

        /// <summary>
        /// Method to Set Response on Download cancelled Exception occurs
        /// </summary>
        public static void SetResponseException(ServiceResponse serviceResponse, DownloadCancelledByUser ex, bool isTriggeredBySA)
        {
            serviceResponse.Exception.Type = ex.GetType().ToString();
            serviceResponse.Exception.Code = DownloadCancelled;
            serviceResponse.Exception.Message = ErrorLog.WriteLog(ex, string.Empty, null, isTriggeredBySA);
            Logger.Error(
                string.Format(
                    "An DownloadCancelledByUser occured while executing SetResponse with ServiceResponseException type {0}, code {1}, message {2}",
                    serviceResponse.Exception.Type, serviceResponse.Exception.Code, serviceResponse.Exception.Message));
        }

        /// <summary>
        /// Method to Set Response on Invalid File  Exception occurs
        /// </summary>
        public static void SetResponseException(ServiceResponse serviceResponse, InvalidFileException ex, bool isTriggeredBySA)
        {
            serviceResponse.Exception.Type = ex.GetType().ToString();
            serviceResponse.Exception.Code = InvalidFile;
            serviceResponse.Exception.Message = ErrorLog.WriteLog(ex, string.Empty, null, isTriggeredBySA);
            Logger.Error(
                string.Format(
                    "An InvalidFileException occured while executing SetResponse with ServiceResponseException type {0}, code {1}, message {2}",
                    serviceResponse.Exception.Type, serviceResponse.Exception.Code, serviceResponse.Exception.Message));
        }

        /// <summary>
        /// Same steps as the other overloads, differing only in the DriverDataEmpty code and the
        /// log text.
        /// </summary>
        public static void SetResponseException(ServiceResponse serviceResponse, DriversDataNotFoundException ex, bool isTriggeredBySA)
        {
            serviceResponse.Exception.Type = ex.GetType().ToString();
            serviceResponse.Exception.Code = DriverDataEmpty;
            serviceResponse.Exception.Message = ErrorLog.WriteLog(ex, string.Empty, null, isTriggeredBySA);
            Logger.Error(
                string.Format(
                    "An DriversDataNotFoundException occured while executing SetResponse with ServiceResponseException type {0}, code {1}, message {2}",
                    serviceResponse.Exception.Type, serviceResponse.Exception.Code, serviceResponse.Exception.Message));
        }

        public static ServiceResponse GetServiceResponse()
        {
            // Throws NullReferenceException if UnityContainer has not been assigned yet; the
            // resolve runs on every call.
            DataAccess = DriverManagerUnityResolver.UnityContainer.Resolve<IDataAccess>();
            var productIdentificationSource = DataAccess.GetAppSettingValue(EAppSetting.ICSource);
            // A setting equal to the BDB name maps to the handler's BDB name and DND likewise; any
            // other value, null included, yields the UPDATECLIENT name, and the comparison is
            // case-sensitive, so "bdb" also falls to UPDATECLIENT. localTime is whole seconds
            // since the Unix epoch taken from UtcNow and truncated by the int cast: 86400.5
            // seconds after the epoch gives 86400.
            return new ServiceResponse()
            {
                ICsource = productIdentificationSource == EDriverScanSupport.BDB.ToString() ? EDriverScanHandler.BDB.ToString()
                : productIdentificationSource == EDriverScanSupport.DND.ToString() ? EDriverScanHandler.DND.ToString()
                : EDriverScanSupport.UPDATECLIENT.ToString(),
                isAlive = true,
                clientVersion = ApplicationConstant.AssemblyVersion.ToString(),
                success = true,
                localTime = (int)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds)
            };
        }
        #endregion Public Method
    }
}
