using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.TechDirectServer.TechDirectServiceReference;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// The TechDirect service, asked on behalf of the signed-in MyAccount user.
    /// </summary>
    public interface ITechDirectServer
    {
        /// <summary>
        /// Whether the user of the access token has a TechDirect account; false when it can't be told.
        /// </summary>
        bool IsTechDirectUser(string accessToken);

        /// <summary>
        /// The TechDirect cases of the device; null when the call failed.
        /// </summary>
        IEnumerable<CaseDetails> CaseQuery(string accessToken, DeviceDetails deviceDetails);
    }
}

namespace Torritix.Services.SupportAssist.TechDirectServer
{
    /// <summary>
    /// SOAP client of the TechDirect service at AppSettings.TechDirectServer. Dependencies arrive
    /// through Unity [Dependency] properties. Each call checks the address first; failures are logged.
    /// </summary>
    public class TechDirectServer : ITechDirectServer
    {
        /// <summary>
        /// Case source of the cases this service reports (as the data layer names it).
        /// </summary>
        private const string CaseSource = "TECHDIRECT";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ITechDirectServer), "");

        [Dependency]
        public IAppSettings AppSettings { get; set; }

        [Dependency]
        public IBindingProvider BindingProvider { get; set; }

        [Dependency]
        public IWebServiceChannelFactory WebServiceChannelFactory { get; set; }

        public bool IsTechDirectUser(string accessToken)
        {
            try
            {
                return Call(service => service.IsTechDirectUser(accessToken));
            }
            catch (Exception exception)
            {
                Logger.Error("TechDirect user check failed", exception);
            }

            return false;
        }

        public IEnumerable<CaseDetails> CaseQuery(string accessToken, DeviceDetails deviceDetails)
        {
            try
            {
                string serviceTag = deviceDetails?.ServiceTag;
                SupportAssistCaseInfo[] cases = Call(service => service.GetCases(accessToken, serviceTag)) ?? new SupportAssistCaseInfo[0];
                return cases.Select(info => new CaseDetails
                {
                    CaseId = info.CaseId,
                    Title = info.Title,
                    Status = info.Status,
                    Severity = info.Severity,
                    CreatedOn = info.CreatedOn,
                    LastUpdated = info.LastUpdatedOn,
                    DispatchNumber = info.DispatchNumber,
                    ServiceTag = serviceTag,
                    CaseSource = CaseSource
                }).ToList();
            }
            catch (Exception exception)
            {
                Logger.Error("TechDirect case query failed", exception);
            }

            return null;
        }

        /// <summary>
        /// Asks for a parts/technician dispatch; the service's answer (its work order code when made),
        /// null when the call failed.
        /// </summary>
        public SupportAssistCreateDispatchResult CreateDispatch(SupportAssistDispatchInfo dispatchInfo)
        {
            try
            {
                return Call(service => service.SupportAssistCreateDispatch(dispatchInfo));
            }
            catch (Exception exception)
            {
                Logger.Error("TechDirect dispatch failed", exception);
            }

            return null;
        }

        /// <summary>
        /// Opens a technical support case; the service's answer, null when the call failed.
        /// </summary>
        public SupportAssistCreateDispatchResult CreateTechSupportCase(SupportAssistCreateTechSupportCaseRequest caseRequest)
        {
            try
            {
                return Call(service => service.SupportAssistCreateTechSupportCase(caseRequest));
            }
            catch (Exception exception)
            {
                Logger.Error("TechDirect support case failed", exception);
            }

            return null;
        }

        private T Call<T>(Func<TechDirectServiceSoap, T> operation)
        {
            string url = AppSettings.TechDirectServer;
            if (!SecurityHelper.ValidateDomain(url))
            {
                throw new InvalidOperationException("Invalid Domain");
            }

            TechDirectServiceSoap service = WebServiceChannelFactory.CreateChannel<TechDirectServiceSoap>(BindingProvider.GetBinding(url), url);
            var channel = (IClientChannel)service;
            try
            {
                T result = operation(service);
                channel.Close();
                return result;
            }
            catch
            {
                channel.Abort();
                throw;
            }
        }
    }
}
