namespace Torritix.Services.SupportAssist.DomainModel
{
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
    using System;

    /// <summary>
    /// Domain model class for holding diagnostic details
    /// </summary>
    [Serializable]
    public class RecommendationDetails
    {
        /// <summary>
        /// Gets or sets the odedia gnostic id.
        /// </summary>
        public string ODEDiagnosticId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the recommendation id.
        /// </summary>
        public string RecommendationId
        {
            // Recommendation and diagnostic ids are text.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public ERecommendationStatus Status
        {
            // Status uses the ERecommendationStatus enum.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the service type for resolution.
        /// </summary>
        public Nullable<EServiceType> RecommendedServiceType
        {
            // Null means no recommended service type was given.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the service type for auto.
        /// </summary>
        public Nullable<EServiceType> ServiceType
        {
            // Null means no automatic service type was given.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the replaceble unit.
        /// </summary>
        public Nullable<EReplacebleUnitType> ReplacebleUnit
        {
            // Null means no replaceable unit was named.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is process retry required.
        /// </summary>
        public bool IsProcessRetryRequired
        {
            // False by default.
            get;
            set;
        }
    }
}
