namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// This interface defines the contract for scan flow information
    /// </summary>
    public interface IScanFlowInformation
    {
        /// <summary>
        /// Gets the base information.
        /// </summary>
        /// <value>
        /// The base information.
        /// </value>
        IBaseScnFlowInfo BaseInfo { get; }

        /// <summary>
        /// Gets the migration data.
        /// </summary>
        /// <value>
        /// The migration data.
        /// </value>
        IDataMigrationInfo MigrationData { get; }
    }
}
