/*
 * Static holders for config and results. Each loads its object once through ExtConfigTools when
 * its class is first used, and SaveConfig replaces the in-memory space info before writing it out.
 */
using System.Collections.Concurrent;

namespace Us.Standard.Ext
{
    public class KCrpConfigTools
    {
        public static KNCrp_Config _crp2config = ExtConfigTools.KVCS_Config_KCrp();
    }

    public class KCrpConfigSizeTools
    {
        public static KNCrp_SpaceInfo _crpsizeconfig = ExtConfigTools.KVCS_Config_SpaceInfo();

        public static void SaveConfig(KNCrp_SpaceInfo config)
        {
            _crpsizeconfig = config;
            ExtConfigTools.KVCS_Config_SpaceInfo_Save(config);
        }
    }

    /// <summary>每个教室最近一次的人数结果</summary>
    public class KCrpCacheTools
    {
        private static readonly ConcurrentDictionary<string, KCrpEntity_Response> _data = new ConcurrentDictionary<string, KCrpEntity_Response>();

        public static void AddData(KCrpEntity_Response item)
        {
            // The indexer adds or replaces, so only the newest result per key is kept; a null key
            // throws ArgumentNullException.
            _data[item.key] = item;
        }
    }

    public class KVcsRtspService
    {
        public static KRtspServerConfig _config = ExtConfigTools.KVCS_Config_KVCS();
    }
}
