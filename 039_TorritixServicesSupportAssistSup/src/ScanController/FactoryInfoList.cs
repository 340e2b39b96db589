using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController
{
    /// <summary>
    /// interface for factory info list handling class.
    /// </summary>
    public interface IScanFactoryInfoList
    {
        /// <summary>
        /// operation to add entry to factory list.
        /// </summary>
        void Add(ScanFactoryInfo factoryInfo);

        /// <summary>
        /// operation to remove factory info from factory list
        /// </summary>
        void Remove(ScanFactoryType type);

        /// <summary>
        /// operation to get current scan factory info
        /// </summary>
        ScanFactoryInfo GetCurrentScanFactoryInfo();

        /// <summary>
        /// scan factory list
        /// </summary>
        List<ScanFactoryInfo> List { get; set; }
    }

    /// <summary>
    /// Typed list for scan fcatory info handling.
    /// </summary>
    public class FactoryInfoList : IScanFactoryInfoList
    {
        #region member variable
        /// <summary>
        /// The lock object is static, so every FactoryInfoList instance serializes through one
        /// shared lock.
        /// </summary>
        private static object _syncListObject = new object();
        private List<ScanFactoryInfo> _scanFactoryList = new List<ScanFactoryInfo>();
        #endregion

        /// <summary>
        /// operation to add entry to factory list.
        /// </summary>
        public void Add(ScanFactoryInfo factoryInfo)
        {
            lock (_syncListObject)
            {
                // Only one entry per factory type is kept; adding a duplicate type is silently
                // ignored and the first entry stays.
                if (null == _scanFactoryList.Find(x => x.FactyorType == factoryInfo.FactyorType))
                {
                    _scanFactoryList.Add(factoryInfo);
                }
            }
        }

        /// <summary>
        /// operation to remove factory info from factory list
        /// </summary>
        public void Remove(ScanFactoryType factoryType)
        {
            lock (_syncListObject)
            {
                if (null != _scanFactoryList.Find(x => x.FactyorType == factoryType))
                {
                    // Removes only the first match, which is the only one, since Add never stores
                    // duplicates.
                    _scanFactoryList.Remove(_scanFactoryList.Find(x => x.FactyorType == factoryType));
                }
            }
        }

        /// <summary>
        /// operation to get current scan factory info
        /// </summary>
        public ScanFactoryInfo GetCurrentScanFactoryInfo()
        {
            lock (_syncListObject)
            {
                // The current factory is the earliest added entry still present; an empty list
                // yields null.
                return _scanFactoryList.Count > 0 ? _scanFactoryList[0] : null;
            }
        }

        /// <summary>
        /// scan factory list
        /// </summary>
        public List<ScanFactoryInfo> List
        {
            get
            {
                lock (_syncListObject)
                {
                    // Guards against a null assigned through the setter, so the getter never
                    // returns null.
                    if (null == _scanFactoryList)
                    {
                        _scanFactoryList = new List<ScanFactoryInfo>();
                    }
                    return _scanFactoryList;
                }

            }
            set
            {
                lock (_syncListObject)
                {
                    // The setter replaces the list without a duplicate check, so an assigned list
                    // may hold several entries of one type.
                    _scanFactoryList = value;
                }
            }
        }
    }
}
