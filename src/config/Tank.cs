/*
 * Config row for a tank type, keyed by id in dicts and cached by BaseTank.Init through
 * CfgManager.Get.
 */
using System.Collections.Generic;

namespace config
{
    public class Tank : BaseCfg
    {
        public int id { get; set; }
        public string name { get; set; }
        public int[] attack { get; set; }
        public int[] maxHp { get; set; }
        public int[] reloadTime { get; set; }
        public int[] moveSpeed { get; set; }
        public int rotateSpeed { get; set; }
        public int turretSpeed { get; set; }
        /// <summary>
        /// Read as pitch limits: BaseTank.GunSteerTo passes elements 0 and 1 to
        /// AnglesUtils.ClampAngle.
        /// </summary>
        public int[] gunPitch { get; set; }
        public static new Dictionary<int, Tank> dicts;
    }
}
