namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    using SupportAssist.CommunicationPipe;
    using SupportAssist.Persistence.Helpers;
    /// <summary>
    /// Consumer Communication module
    /// </summary>
    public class ConsumerCommunication : CommunicationBase
    {
        /// <summary>
        /// Update registration details if communication status is unplugged.
        /// </summary>
        internal override void UpdateRegistrationDetails()
        {
            // Registration state is cleared in two places, the stored details first and then the
            // registry, so both are wiped whenever this runs.
            ResetRegistrationDetails();
            ResetRegistry();
        }

        /// <summary>
        /// Save the application registration to backend DB
        /// </summary>
        /// <param name="regId"> Registration Id</param>
        internal override void SaveRegistrationId(string regId)
        {
            // The third argument is passed as true here, unlike most other saves of app settings
            // in these files.
            DataAccess.SaveAppSettingValue(EAppSetting.RegId, regId, true);
        }

        /// <summary>
        /// Do TriggerAutoUpdate
        /// </summary>
        public override void TriggerAutoUpdate()
        {
            // Callers must not invoke this on the consumer edition, because it always throws.
            throw new System.NotImplementedException("TriggerAutoUpdate functionality is not available in Consumer");
        }

        /// <summary>
        /// Do RenewRefreshToken
        /// </summary>
        public override bool RenewRefreshToken()
        {
            // This always throws on the consumer edition, so it never returns a value.
            throw new System.NotImplementedException("RenewRefreshToken functionality is not available in Consumer");
        }
    }
}
