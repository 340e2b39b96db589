namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.Collections.Generic;
    using Torritix.Services.SupportAssist.DomainModel.CDM;

    /// <summary>
    /// The migration tool's answer to the compatibility check between the old and the new PC.
    /// </summary>
    public class CompatibilityMigrationResponseCDM
    {
        public bool CompatibilityStatus { get; set; }

        public bool NewPC { get; set; }

        public string JobID { get; set; }

        public string Component { get; set; }

        /// <summary>
        /// Null when the tool sent no profile section.
        /// </summary>
        public ProfileCompatibility ProfileCompatibility { get; set; }

        public LocaleCompatibility LocaleCompatibility { get; set; }
    }

    /// <summary>
    /// Whether the user profiles of the two PCs fit, with the accounts of each.
    /// </summary>
    public class ProfileCompatibility
    {
        public bool ProfileCompatibilityStatus { get; set; }

        public string FailureCode { get; set; }

        public List<UserAccounts> OldPCUserAccounts { get; set; }

        public List<UserAccounts> NewPCUserAccounts { get; set; }
    }

    /// <summary>
    /// Whether the locales of the two PCs fit.
    /// </summary>
    public class LocaleCompatibility
    {
        public bool LocaleCompatibilityStatus { get; set; }

        public string FailureCode { get; set; }

        public string OldPCLocale { get; set; }

        public string NewPCLocale { get; set; }
    }
}
