using Torritix.Services.SupportAssist.SupportAssistUtilities;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// Class to hold all scan flow data for a client session.
    /// </summary>
    public class ScanFlowInformation : IScanFlowInformation
    {
        private readonly IBaseScnFlowInfo _baseInfo;
        private readonly IDataMigrationInfo _iDataMigrationInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public ScanFlowInformation()
        {
            // Both parts are created once here and the properties only return them, so callers
            // share these instances for the life of the session object.
            _baseInfo = new BaseScnFlowInfo();
            _iDataMigrationInfo = new DataMigrationInfo();
        }

        /// <summary>
        /// The object containing the base object for a client session. 
        /// </summary>
        public IBaseScnFlowInfo BaseInfo
        {
            // No setter exists, so the base info can never be replaced, only changed through its
            // own members.
            get
            {
                return _baseInfo;
            }
        }

        /// <summary>
        /// The data migration status.
        /// </summary>
        public IDataMigrationInfo MigrationData
        {
            get
            {
                return _iDataMigrationInfo;
            }
        }
    }
}
