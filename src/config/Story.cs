/*
 * Config row for Story: nested JSON objects map to time_ (year, month, day) and tip_ (text, img),
 * tips holds an array of tip_, and CfgManager fills dicts.
 */
using System.Collections.Generic;

namespace config
{
    public class Story : BaseCfg
    {
        public int id { get; set; }
        public sealed class time_
        {
            public int year { get; set; }
            public int month { get; set; }
            public int day { get; set; }
        }

        public time_ time { get; set; }
        public sealed class tip_
        {
            public string text { get; set; }
            public string img { get; set; }
        }

        public tip_[] tips { get; set; }
        public string nextTip { get; set; }
        public static new Dictionary<int, Story> dicts;
    }
}
