namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using XmlSchemaDefinition.Generated;

    /// <summary>
    /// Case record built on ScanResultBase. CreatedOn, ClosedOn and LastUpdated are plain strings,
    /// so no date format is enforced here. The text Status and SubStatus sit alongside the
    /// CaseStatus enum, and nothing in this class keeps them in step; the same holds for
    /// DispatchStatus. Unset enum properties such as ServiceRequestType, CaseStatus and
    /// WarrantyStatus hold their zero value. The bool flags default to false, so a fresh instance
    /// reads as not closed by the user and needing no retry.
    /// </summary>
    [Serializable]
    public class CaseDetails : ScanResultBase
    {
        /// <summary>
        /// Gets or sets Case ID of the Support assist
        /// </summary>
        public string CaseId { get; set; }

        /// <summary>
        /// Gets or sets Title of the Case opened
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets ServiceTag of the PC
        /// </summary>
        public string ServiceTag { get; set; }

        /// <summary>
        /// Gets or sets Status Description of the case
        /// </summary>
        /// <value>The status.</value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets Substatus of the case
        /// </summary>
        public string SubStatus { get; set; }

        /// <summary>
        /// Gets or sets Severivty of the case
        /// </summary>
        public string Severity { get; set; }

        /// <summary>
        /// Gets or sets Case source of the case, where it is from Sales force case or Web Form case
        /// </summary>
        public string CaseSource { get; set; }

        /// <summary>
        /// Gets or sets CreatedOn of the case
        /// </summary>
        public string CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets ClosedOn of the case
        /// </summary>
        public string ClosedOn { get; set; }

        /// <summary>
        /// Gets or sets LastUpdated of the case
        /// </summary>
        public string LastUpdated { get; set; }

        /// <summary>
        /// Gets or sets service type of the case
        /// </summary>
        public EServiceRequestType ServiceRequestType { get; set; }

        /// <summary>
        /// Gets or sets dispatch number of the case
        /// </summary>
        public string DispatchNumber { get; set; }

        /// <summary>
        /// Gets or sets dispatch status of the case
        /// </summary>
        public string DispatchStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user has closed the case
        /// </summary>
        public bool IsClosedByUser { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether FRU Mail is to be shown
        /// </summary>
        public bool IsFRUMail { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notification has to be refreshed
        /// </summary>
        public bool IsProcessRetryRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the case status
        /// </summary>
        public ECaseStatus CaseStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the warranty status
        /// </summary>
        public EWarrantyStatus WarrantyStatus { get; set; }

        /// <summary>
        /// Gets or sets the event id
        /// </summary>
        public string EventId { get; set; }

        /// <summary>
        /// Gets or sets the trap id
        /// </summary>
        public string TrapId { get; set; }
    }
}
