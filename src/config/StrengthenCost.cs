/*
 * Config row mapping an id to a cost, loaded through CfgManager.
 */
using System.Collections.Generic;

namespace config
{
    public class StrengthenCost : BaseCfg
    {
        public int id { get; set; }
        public int cost { get; set; }
        public static new Dictionary<int, StrengthenCost> dicts;
    }
}
