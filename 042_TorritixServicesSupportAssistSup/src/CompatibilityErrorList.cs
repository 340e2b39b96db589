/*
 * Holds one compatibility finding for a migration job, with its priority, display status, error
 * type, and the profile names and locales of both PCs. SendCompatibilityResponseToUI chooses among
 * these findings using PriorityNo and DisplayStatus.
 */
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SupportAssistUtilities
{
    /// <summary>
    /// One compatibility problem; only the LocaleMismatch and UserProfileMismatch categories produce a message for the
    /// screen.
    /// </summary>
    public class CompatibilityErrorList
    {
        public bool NewPC { get; set; }

        public string JobID { get; set; }

        /// <summary>
        /// Kept as a string, so it must match an ECDMErrorCategory name, ignoring case, when it is
        /// parsed for the screen.
        /// </summary>
        public string ErrorCategory { get; set; }

        public  int PriorityNo { get; set; }

        public ECDMDisplayStatus DisplayStatus { get; set; }

        public EErrorType ErrorType { get; set; }

        public string FailureCode { get; set; }

        public string Details { get; set; }

        public string OldPCUserDisplayName { get; set; }

        public string NewPCUserDisplayName { get; set; }

        public string OldPCLocale { get; set; }

        public string NewPCLocale { get; set; }
    }
}
