using System;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.DomainModel
{
    /// <summary>
    /// Class holds takeover notification
    /// </summary>
    public class TakeOverNotification : ScanResultBase
    {
        #region Properties

        /// <summary>
        /// Id wil be auto updated
        /// </summary>
        public Int64 Id { get; protected set; }

        /// <summary>
        /// notification id that is generated from takeover BAK
        /// </summary>
        public string NotificationID { get; set; }

        /// <summary>
        /// App title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// app description
        /// </summary>
        public string ShortText { get; set; }

        /// <summary>
        /// App criticality level
        /// </summary>
        public ETakeoverNotificationCriticality Criticality { get; set; }

        /// <summary>
        /// notification expirey time
        /// </summary>
        public DateTime TriggerTime { get; set; }

        /// <summary>
        /// type of problem faced by the user
        /// DUMP Tags liked Bugcheck,ExceptionInSupportAssitProcess for dump tag and
        ///  DRIVE_LESS_THAN_2GB,FAILED_INSTALLED_FILE_EXCEED for download tag,
        /// plan/solution for OS issue.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// file name that triggered notifications, stores:
        /// DMP(i.e dump file name) for dump tag,
        /// CTM(driver name) for drive tag
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// type of action user has taken
        /// </summary>
        public EActionTaken ActionTaken { get; set; }

        /// <summary>
        /// type of notification action user has taken
        /// Applicable for support assist action taken notifications
        /// </summary>
        public ETakeOverNotification Category { get; set; }

        /// <summary>
        /// notification modified time
        /// </summary>
        public DateTime ModifiedTime { get; set; }

        #endregion

    }
}
