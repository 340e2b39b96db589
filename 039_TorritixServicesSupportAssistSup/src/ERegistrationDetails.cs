/*
 * Names the 29 registration fields, valued 0 to 28 in declaration order.
 */
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// Enum for the reggistration message
    /// </summary>
    public enum ERegistrationDetails
    {
        PrimaryFirstName,
        PrimaryLasName,
        PrimaryEmail1,
        PrimaryEmail2,
        PrimaryPhone1,
        PrimaryPhone2,
        /// <summary>
        /// The secondary contact keys mirror the six primary ones in the same order, so
        /// SecondaryFirstName is PrimaryFirstName plus 6.
        /// </summary>
        SecondaryFirstName,
        SecondaryLastName,
        SecondaryEmail1,
        SecondaryEmail2,
        SecondaryPhone1,
        SecondaryPhone2,
        Country,
        Address1,
        Address2,
        Address3,
        State,
        StateDescription,
        City,
        Zipcode,
        PreferredMethod,
        PreferredTime,
        PreferredLanguage,
        TimeZone,
        RegistrationID,
        AccessToken,
        autoCaseCreateChecked,
        showPreferredContact,
        showAutoCaseCreateCheckBox
    }
}
