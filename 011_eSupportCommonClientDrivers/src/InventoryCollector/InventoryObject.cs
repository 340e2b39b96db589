/*
 * Gives devices and packages a shared shape: name, ID, type, match kind and object-typed Existing
 * and Newest slots. Devices add a compatible ID and packages add an upgrade ID.
 */
using System;

namespace eSupport.Common.Client.Drivers.InventoryCollector
{
    [Serializable]
    public class InventoryObject
    {
        public enum MATCH_TYPE
        {
            NONE = 0,
            MATCH_INF_PNP = 1,
            MATCH_PKG_PNP = 2,
            MATCH_PKG_MSII = 3,
            MATCH_PKG_MSIU = 4,
        };

        public enum TYPE
        {
            NONE = 0,
            PNP = 1,
            MSI = 2,
            REG = 3
        };

        public string Name;
        public string ID;
        /// <summary>
        /// InternalIC stores an InventoryDriver here, so readers must cast from object.
        /// </summary>
        public object Existing;
        public object Newest;
        public MATCH_TYPE MatchType;
        public TYPE Type;
    }

    public class InventoryDevice: InventoryObject
    {
        public string CompatibleID;
    }

    public class InventoryPackage: InventoryObject
    {
        public string UpgradeID;
    }
}
