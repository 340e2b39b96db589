using System.Collections.Generic;
namespace Torritix.Services.SupportAssist.DomainModel.CDM
{
    /// <summary>
    /// Hold the user related application settings.
    /// </summary>
    public class UserSettings
    {
        /// <summary>
        /// Gets or sets the Profile Id (Security Identifier of the Windows Account).
        /// </summary>
        /// <value>
        /// The Security Identifier of the Windows Account.
        /// </value>
        public string ProfileId { get; set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public List<UserGroupSettings> Settings { get; set; }
    }
}
