using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// When doRegistrationEvenUserIsDeregistered is true, a deregistered user is registered again
    /// and control logic is not called, whatever shouldCheckControlLogic says.
    /// </summary>
    public interface IAnonymousRegistration
    {
        /// <summary>
        /// Anonymous Registration
        /// </summary>
        /// <param name="shouldCheckControlLogic">true if Anonymous Regn has to go through control logic check.</param>
        /// <param name="doRegistrationEvenUserIsDeregistered">Re-register in case the user has unregistered already. This flag will not call control logic if true.</param>
        /// <returns></returns>
        bool DoAnonymousRegistration(bool shouldCheckControlLogic,bool doRegistrationEvenUserIsDeregistered = false);

        CustomerContact GetAnonymousContact();
    }
}
