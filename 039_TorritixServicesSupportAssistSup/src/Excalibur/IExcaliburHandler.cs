using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.Excalibur;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Excalibur
{
    /// <summary>
    /// Interface to handle Excalibur operations
    /// </summary>
    public interface IExcaliburHandler
    {
        /// <summary>
        /// Get free space in the given drive
        /// </summary>
        /// <param name="request"></param>
        void SpaceCheck(BaseModel request);

        /// <summary>
        /// Excalibur troubleshooting
        /// </summary>
        /// <param name="request"></param>
        void Troublshooting(BaseModel request);

        /// <summary>
        /// Apply Selected snapshot
        /// </summary>
        /// <param name="request"></param>
        void ApplySnapShot(BaseModel request);

        /// <summary>
        /// Method to set the snapshots space quota
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void SetSnapshotsSpaceQuota(BaseModel excaliburResponseReceived);

        /// <summary>
        /// Request Excalibur for Handshake
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void ExcaliburHandShake(BaseModel excaliburResponseReceived);

        /// <summary>
        /// Method to empower SA to request Excalibur for Init when user click Enable button
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void ExcaliburInitialization(BaseModel excaliburResponseReceived);

        /// <summary>
        /// Get available Space of drive
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void ExcaliburGetSpaceQuota(BaseModel excaliburResponseReceived);

        /// <summary>
        /// Get snapshot results
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void ExcaliburGetSnapshotResult(BaseModel excaliburResponseReceived);

        /// <summary>
        /// Request to Save Setting for Excalibur
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void ExcaliburSaveSettings(BaseModel excaliburResponseReceived);

        /// <summary>
        /// Request Excalibur to apply snapshot
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void ExcaliburApplySnapshot(BaseModel excaliburResponseReceived);

        /// <summary>
        /// Request for Excalibur Troubleshooting
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void ExcaliburTroubleShoot(BaseModel excaliburResponseReceived);

        /// <summary>
        /// Migrate Excalibur user selection to UI
        /// </summary>
        /// <returns></returns>
        ExcaliburUserSelectedSettings IntializationResponseToUI();

        /// <summary>
        /// Save Excalibur user selected settings to settings file
        /// </summary>
        /// <param name="saveSettings"></param>
        void SaveExcaliburSettings(ExcaliburSaveSettings saveSettings);

        /// <summary>
        /// Request to Excalibur about given drive has any backup created
        /// </summary>
        /// <param name="excaliburResponseReceived"></param>
        void ExcaliburHasBackupCreated(BaseModel excaliburResponseReceived);

    }
}
