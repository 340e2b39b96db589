/*
 * Processes the CDM replies to a compatibility-migration check and stores the outcome in the
 * shared DiagnosticsScanManager.ScanningInfo.MigrationData. Migration acknowledges a message when
 * asked and passes it to UpdateJobID. MigrationResponse cancels the Migration timeout,
 * acknowledges, and lets ErrorHandlerApi screen the reply. It then rebuilds
 * CompatibilityStatusDetails: CompatibilityStatusDetailsObjectConstruction reads the raw message
 * dictionary into a CompatibilityMigrationResponseCDM, and GetCompatibilityErrorDetails turns
 * failed locale and profile checks into a numbered error list. The resulting status response is
 * stored on that shared object, where other CDM handlers read it, and failures in the two public
 * methods are logged and passed to HandleCDMException.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    using Torritix.Services.SupportAssist.DataAccessLayer;
    using Torritix.Services.SupportAssist.DomainModel;
    using Torritix.Services.SupportAssist.DomainModel.CDM;
    using Torritix.Services.SupportAssist.Logger;
    using Torritix.Services.SupportAssist.Persistence.Helpers;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.WorkflowEngine;
    using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
    using Unity;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
    using Torritix.Services.SupportAssist.SupportAssistUtilities;

    /// <summary>
    /// Implements inbound message handler methods for Compatibility Migration..
    /// </summary>
    public class CompatibilityHandler : IRequestHandler
    {
        /// <summary>
        /// Holds the instance of ILogger.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CompatibilityHandler));

        /// <summary>
        /// Gets or sets the WorkflowEngineManager. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        /// <summary>
        /// Gets or sets the DiagnosticsManager. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IDiagnosticsManager DiagnosticsScanManager { get; set; }

        /// <summary>
        /// Gets or sets CompatibilityHandlerApi.. Initialized by the DI.
        /// </summary>
        [Dependency]
        public ICompatibilityHandlerApi CompatibilityHandlerApi { get; set; }

        /// <summary>
        /// Error handler API
        /// </summary>
        [Dependency]
        public IErrorHandlerApi ErrorHandlerApi { get; set; }

        /// <summary>
        /// Gets or sets the MessageTracker. Initialized by the DI.
        /// </summary>
        [Dependency]
        public IMessageTracker MessageTracker { get; set; }

        /// <summary>
        /// constructs the CompatibilityStatusDetails from json objects.
        /// </summary>
        /// <param name="request">object containing message body</param>
        private void CompatibilityStatusDetailsObjectConstruction(BaseModel request)
        {
            // The whole request is written to the debug log before any parsing, so a reply that
            // fails below can still be inspected.
            Logger.Info("Compatibility Migration response From CDM: ");
            Logger.Debug(request.ToString());

            try
            {
                // A reply with no message body is ignored here and the shared
                // CompatibilityStatusDetails stays unchanged, but MigrationResponse still goes on
                // to send the stored status to the UI.
                if (request.MessageHeader.Message == null)
                {
                    return;
                }
                // Convert.ToBoolean accepts bool values or strings such as "true" and gives false
                // for a null entry, while JobID and Component are converted with ToString and so
                // need a non-null value; any failure here reaches the catch before the shared
                // details are touched.
                CompatibilityMigrationResponseCDM compatibilityMigrationRes = new CompatibilityMigrationResponseCDM
                {
                    CompatibilityStatus = Convert.ToBoolean(request.MessageHeader.Message[ECDMCompatibility.CompatibilityStatus.ToString()]),
                    NewPC = Convert.ToBoolean(request.MessageHeader.Message[ECDMRequestMessage.NewPC.ToString()]),
                    JobID = request.MessageHeader.Message[ECDMRequestMessage.JobID.ToString()].ToString(),
                    Component = request.MessageHeader.Message[ECDMRequestMessage.Component.ToString()].ToString()
                };

                ProfileCompatibility compatibilityProfile = null;
                // This test checks the stored value itself, so a null entry leaves the profile
                // unassigned.
                if (request.MessageHeader.Message[ECDMCompatibility.ProfileCompatibility.ToString()] != null)
                {
                    // The nested profile object is turned back into JSON text with ToString and
                    // then deserialized into the typed ProfileCompatibility model.
                    compatibilityProfile = JsonConvert.DeserializeObject<ProfileCompatibility>(request.MessageHeader.Message[ECDMCompatibility.ProfileCompatibility.ToString()].ToString());
                    compatibilityMigrationRes.ProfileCompatibility = compatibilityProfile;
                }

                // Unlike the profile entry, the locale entry has no null check, so a null locale
                // value throws on ToString, ends in the catch, and no error list is built.
                LocaleCompatibility compatibilityLocale = JsonConvert.DeserializeObject<LocaleCompatibility>(request.MessageHeader.Message[ECDMCompatibility.LocaleCompatibility.ToString()].ToString());
                compatibilityMigrationRes.LocaleCompatibility = compatibilityLocale;

                // Error entries are built only after both the profile and locale parts have been
                // read, so a parse failure never leaves a half-built error list.
                SupportAssistUtilities.CompatibilityStatusDetails compatibilityStatusDetails = this.GetCompatibilityErrorDetails(compatibilityMigrationRes);
                this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails = compatibilityStatusDetails;
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged and the exception is not rethrown, so
                // MigrationResponse carries on and sends whatever status the shared object holds.
                Logger.Error("Failed to send Compatibility Error Details from Core to UI: " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Get the compatibility error details
        /// </summary>
        /// <param name="compatibilityMigrationResponseCDM"> Compatibility Migration Response CDM </param>
        /// <returns></returns>
        private SupportAssistUtilities.CompatibilityStatusDetails GetCompatibilityErrorDetails(CompatibilityMigrationResponseCDM compatibilityMigrationResponseCDM)
        {
            // Works on the shared instance instead of a new one: the fields below are overwritten
            // in place and the same reference is returned, so the caller stores back the object
            // read here.
            SupportAssistUtilities.CompatibilityStatusDetails compatibilityStatusDetails = this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails;
            compatibilityStatusDetails.IsCompatibilityStatusSuccess = compatibilityMigrationResponseCDM.CompatibilityStatus;
            compatibilityStatusDetails.JobID = compatibilityMigrationResponseCDM.JobID;
            compatibilityStatusDetails.Component = compatibilityMigrationResponseCDM.Component;
            // The error list is replaced on each call, so errors from an earlier reply do not
            // carry over into this one.
            compatibilityStatusDetails.CompatibilityErrorList = new List<CompatibilityErrorList>();

            // PriorityNo counts up in check order, so a locale error, when present, always comes
            // first. Example: both checks fail gives locale 1 and profile 2; only the profile
            // check fails gives profile 1.
            int priorityNo = 0;
            bool isLocaleCompatibilityStatus = SADataMigrationUtilities.CheckLocaleCompatibility(compatibilityMigrationResponseCDM);
            if (!isLocaleCompatibilityStatus)
            {
                priorityNo++;
                Logger.Error("Locale Compatibility Error found in Compatibility Check.");
                // A locale mismatch is recorded as a Dialog error carrying both machines' locales
                // and the failure code taken from the reply.
                compatibilityStatusDetails.CompatibilityErrorList.Add(new CompatibilityErrorList
                {
                    NewPC = compatibilityMigrationResponseCDM.NewPC,
                    ErrorCategory = ECDMErrorCategory.LocaleMismatch.ToString(),
                    ErrorType = EErrorType.Dialog,
                    PriorityNo = priorityNo,
                    DisplayStatus = ECDMDisplayStatus.Actual,
                    FailureCode = compatibilityMigrationResponseCDM.LocaleCompatibility.FailureCode,
                    OldPCLocale = compatibilityMigrationResponseCDM.LocaleCompatibility.OldPCLocale,
                    NewPCLocale = compatibilityMigrationResponseCDM.LocaleCompatibility.NewPCLocale
                });
            }
            // When profile compatibility was left null during construction, CheckProfileCompatibility
            // reports it as incompatible, and the lookups below then give empty names and no code.
            bool isProfileCompatibilityStatus = SADataMigrationUtilities.CheckProfileCompatibility(compatibilityMigrationResponseCDM);
            if (!isProfileCompatibilityStatus)
            {
                priorityNo++;
                Logger.Error("Profile Comptibility Error Found in Compatibility Check.");
                // Only the first account flagged LoggedInUser on each machine is named; with no
                // such account the display name below is left empty.
                var requiredOldUser = compatibilityMigrationResponseCDM.ProfileCompatibility?.OldPCUserAccounts.Where(i => i.LoggedInUser == true).FirstOrDefault();
                var requiredNewUser = compatibilityMigrationResponseCDM.ProfileCompatibility?.NewPCUserAccounts.Where(i => i.LoggedInUser == true).FirstOrDefault();
                // A profile mismatch is recorded as a Page error, in contrast to the Dialog type
                // used for a locale mismatch.
                compatibilityStatusDetails.CompatibilityErrorList.Add(new CompatibilityErrorList
                {
                    NewPC = compatibilityMigrationResponseCDM.NewPC,
                    ErrorCategory = ECDMErrorCategory.UserProfileMismatch.ToString(),
                    ErrorType = EErrorType.Page,
                    PriorityNo = priorityNo,
                    DisplayStatus = ECDMDisplayStatus.Actual,
                    FailureCode = compatibilityMigrationResponseCDM.ProfileCompatibility?.FailureCode,
                    OldPCUserDisplayName = requiredOldUser != null ? requiredOldUser.DisplayName : string.Empty,
                    NewPCUserDisplayName = requiredNewUser!=null ? requiredNewUser.DisplayName : string.Empty
                });
                
            }
            return compatibilityStatusDetails;
        }

        /// <summary>
        /// Handles compatibility migration.
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void Migration(BaseModel request)
        {
            try
            {
                // An acknowledgement goes back only when the sender asked for one; the job ID is
                // updated either way.
                if (request.MetaData.AckRequired == true)
                {
                    this.WorkflowEngineManager.SendAcknowledgementAsync(request);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }
                this.CompatibilityHandlerApi.UpdateJobID(request);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Unable to get Migration Response {0}", ex.Message));
                // Any failure, including one from the acknowledgement, is handed to the shared CDM
                // error path instead of being rethrown.
                this.ErrorHandlerApi.HandleCDMException();
            }
        }

        /// <summary>
        /// Handles Compatibility migration check response.
        /// </summary>
        /// <param name="request">request of type BaseModel.</param>
        public void MigrationResponse(BaseModel request)
        {
            try
            {
                // Cancels the Migration timeout that CompatibilityUIHandler registers when it
                // sends the check request; doing this first clears the timeout even if a later
                // step here fails.
                MessageTracker.UnRegister(MessageTrackerTimeOutKey.Migration);

                if (request.MetaData.AckRequired == true)
                {
                    // Here the acknowledgement is a separately built
                    // CompatibilityMigrationResponse ack message sent through SendResponse, unlike
                    // Migration, which uses SendAcknowledgementAsync.
                    BaseModel ackCompatibilityResponse = CompatibilityHandlerApi.GetAckMessage(SupportAssistUtilities.Utilities.CommandTable.CompatibilityMigrationResponse);
                    this.WorkflowEngineManager.SendResponse(ackCompatibilityResponse);
                    Logger.Info(string.Format("Acknowledge send for Message: {0} and Command: {1}", request.MessageHeader.MessageID, request.MessageHeader.Command));
                }

                // When ProcessErrorDetails returns false, this method goes no further, leaving the
                // job ID, error list and status response as they were.
                if (!ErrorHandlerApi.ProcessErrorDetails(request, true))
                {
                    return;
                }

                this.CompatibilityHandlerApi.UpdateJobID(request);

                // Resetting CompatibilityStatus before getting new object some sites got multiple response
                this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityStatusResponse = null;
                // Between the reset above and the assignment below, the shared
                // CompatibilityStatusResponse is null, so
                // MigrationEventUIHandler.ContinueEventStatus, which resends only a non-null
                // response, has nothing to resend. Construction catches its own exceptions, so the
                // next line runs even when parsing failed.
                this.CompatibilityStatusDetailsObjectConstruction(request);
                // The value returned by SendCompatibilityStatusDetailsToUI is kept as the status
                // response that ContinueEventStatus later resends to the UI.
                this.DiagnosticsScanManager.ScanningInfo.MigrationData.CompatibilityStatusDetails.CompatibilityStatusResponse = CompatibilityHandlerApi.SendCompatibilityStatusDetailsToUI();

                Logger.Info("Sucessfully processed Compatibility MigrationResponse message");
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to get Compatibility Response: " + ex.Message);
                this.ErrorHandlerApi.HandleCDMException();
            }
        }
    }
}
