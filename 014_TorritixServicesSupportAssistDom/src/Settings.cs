namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Checksum of a downloaded catalogue or hash file, by type.
    /// </summary>
    public class CheckSumDetails
    {
        public string Type { get; set; }
        public string CheckSumValue { get; set; }
        public DateTime ModifiedTime { get; set; }
    }

    /// <summary>
    /// The data-vault collector's performance mode: on, for how many weeks from when it was set.
    /// </summary>
    public class DDVPerfSettings
    {
        public bool PerformanceModeEnabled { get; set; }
        public sbyte PeriodInWeek { get; set; }
        public DateTime SettingUpdatedOn { get; set; }
        public DateTime LastSummaryFileUploaded { get; set; }
        public long ApplyTime { get; set; }
    }

    /// <summary>
    /// The features shown on each UI page, by feature name.
    /// </summary>
    public class FeatureMappingInfo
    {
        public Dictionary<string, object> TabSettings { get; set; }
        public Dictionary<string, object> History { get; set; }
        public Dictionary<string, object> Settings { get; set; }
        public Dictionary<string, object> GetSupport { get; set; }
        public Dictionary<string, object> About { get; set; }
    }

    /// <summary>
    /// One click-feed record (what the user clicked, where, in which session).
    /// </summary>
    public class ClickFeedLogs
    {
        public string page { get; set; }
        public string pageSection { get; set; }
        public string details1 { get; set; }
        public string details2 { get; set; }
        public string sessionid { get; set; }
    }

    /// <summary>
    /// The arguments the UI is started with.
    /// </summary>
    public class CommandLineArgs
    {
        public string Action { get; set; }
        public string Mode { get; set; }
        public string Language { get; set; }
        public bool Notification { get; set; }
        public string SessionId { get; set; }
    }

    /// <summary>
    /// The user signed in on the old PC, as the migration tool reports it.
    /// </summary>
    public class LoggedUserInfoResult
    {
        public string ProfileName { get; set; }
        public string AccountPicture { get; set; }
    }
}
