using Torritix.Services.SupportAssist.DomainModel;
using System.Collections.Generic;
using System.ComponentModel;
using Torritix.Services.SupportAssist.SupportAssistUtilities;
using System.Threading;
using Torritix.Services.SupportAssist.DomainModel.CDM.MigrationReportSummary;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// State for a single data migration job between an old and a new computer. It is reached
    /// through IScanFlowInformation.MigrationData and shared with the migration steps of the flow.
    /// Reset clears the migration properties so that a later job does not start from the values of
    /// an earlier one; call it before a new pairing or migration run begins. StopAckReceivedSignal
    /// is a ManualResetEvent, so unlike an auto reset event it stays signalled after Set until
    /// someone resets it. If it is not reset between jobs, a later wait for the remote stop
    /// acknowledgement returns at once, before the other computer has actually answered.
    /// </summary>
    public interface IDataMigrationInfo
    {
        /// <summary>
        /// Gets or sets value representing given device is old or new
        /// </summary>
        bool IsNewPCForDataMigration { get; set; }

        /// <summary>
        /// Gets or sets ComponentType migration is running
        /// </summary>
        ECDMComponent Component { get; set; }

        /// <summary>
        /// Gets or sets current CDM JobID
        /// </summary>
        string JobID { get; set; }

        /// <summary>
        /// Gets or sets PreCheckDetails, It contains warning and condition check data
        /// </summary>
        PreCheckDetails PreCheckDetails { get; set; }

        /// <summary>
        /// Gets or sets warning details
        /// </summary>
        List<ECDMErrorCategory> WarningList { get; set; }

        /// <summary>
        /// Gets or sets Software Compatibility Status
        /// </summary>
        CompatibilityStatusDetails CompatibilityStatusDetails { get; set; }

        /// <summary>
        /// Gets or sets Network and Battery Status
        /// </summary>
        NetworkBatteryStatusDetails NetworkBatteryStatusDetails { get; set; }

        /// <summary>
        /// Gets or sets Report summary of the user settings
        /// </summary>
        UserSettings ReportUserSettingsSummary { get; set; }

        /// <summary>
        /// Gets or sets Report summary of the common files
        /// </summary>
        CommonFolder ReportCommonFolderSummary { get; set; }

        /// <summary>
        /// Gets or sets Value representing current category remote migration in progess
        /// </summary>
        int CurrentCategoryForMigration { get; set; }

        /// <summary>
        /// Gets or sets the name of data migration network
        /// </summary>
        string DataMigrationNetworkName { get; set; }


        /// <summary>
        /// Gets or sets the logged user information results.
        /// </summary>
        LoggedUserInfoResult LoggedUserInfoResults { get; set; }

        /// <summary>
        /// Gets or sets value representing stop confirmation recieved from CDM, used for waiting remote machine stop need ackknowldegement
        /// </summary>
        ManualResetEvent StopAckReceivedSignal { get; set; }

        /// <summary>
        /// Gets or sets the migration ID
        /// </summary>
        string MigrationId { get; set; }

        /// <summary>
        /// Gets or sets the Source PC Service Tag
        /// </summary>
        string SourcePC { get; set; }

        /// <summary>
        /// Gets or sets the Source PC Model
        /// </summary>
        string SourcePCModel { get; set; }

        /// <summary>
        /// Indicates the current CDM migration status
        /// </summary>
        ECDMMigrationStatus CurrentMigrationState { get; set; }

        /// <summary>
        /// Indicates ComaptibaleStage is in progress
        /// </summary>
        bool ISCompatabiltyStage { get; set; }

        /// <summary>
        /// Flag asking for the pairing initialisation to be run again. Keep it consistent with
        /// IsPairingStarted and CurrentMigrationState, since all three describe where the pairing
        /// stage stands and steps may read any of them.
        /// </summary>
        bool RestartPairingInit { get; set; }

        /// <summary>
        /// Reset the migration properties.
        /// </summary>
        void Reset();

        /// <summary>
        /// Indicates the CDM pairing state, value will updated once Pairing stage is started
        /// </summary>
        bool IsPairingStarted { get; set; }

        /// <summary>
        /// Indicates the PreCheck Cancelled in CDM UI.
        /// </summary>
        bool IsPreCheckCancelledInUI { get; set; }
    }
}
