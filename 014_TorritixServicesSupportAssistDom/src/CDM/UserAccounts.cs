namespace Torritix.Services.SupportAssist.DomainModel.CDM
{
    /// <summary>
    /// Holds the Windows Account Information.
    /// </summary>
    public class UserAccounts 
    {
        /// <summary>
        /// Gets or sets the Profile Id (Security Identifier of the Windows Account).
        /// </summary>
        /// <value>
        /// The Security Identifier of the Windows Account.
        /// </value>
        public string ProfileId { get; set; }

        /// <summary>
        /// Gets or sets the displayed user name.
        /// </summary>
        /// <value>
        /// The name of the displayed user.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the account picture.
        /// </summary>
        /// <value>
        /// The account picture.
        /// </value>
        public string AccountPicture { get; set; }

        /// <summary>
        /// Gets or sets the user's default home location.
        /// </summary>
        /// <value>
        /// The user home path.
        /// </value>
        public string UserHomeLocation { get; set; }

        /// <summary>
        /// Flag to indicate whether the user is the logged-in user or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is loggged in user; otherwise, <c>false</c>.
        /// </value>
        public bool LoggedInUser { get; set; }

        /// <summary>
        /// Account name kept apart from DisplayName, so code should not assume the two match.
        /// </summary>
        public string UserName { get; set; }
    }
}
