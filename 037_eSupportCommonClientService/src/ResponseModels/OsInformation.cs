/*
 * Keeps one lazily created shared instance whose settable OsInfo property carries an OSInfoModel
 * between callers.
 */
namespace eSupport.Common.Client.Service.ResponseModels
{
    public class OsInformation
    {
        private static OsInformation _instance;

        public static OsInformation Instance
        {
            get
            {
                return _instance ?? (_instance = new OsInformation());
            }
        }
        /// <summary>
        /// Stays null until some caller assigns it.
        /// </summary>
        public Common.Client.OSInformation.OSInfoModel OsInfo { get; set; }
    }
}
