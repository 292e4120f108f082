/*
 * Config row whose dicts CfgManager.Read fills and CfgManager.Get reads.
 */
using System.Collections.Generic;

namespace config
{
    public class RobotName : BaseCfg
    {
        public int id { get; set; }
        public static new Dictionary<int, RobotName> dicts;
    }
}
