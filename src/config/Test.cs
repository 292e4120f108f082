/*
 * Config row covering nested JSON shapes: a string array, a nested object, arrays of objects and
 * an object holding an array, all deserialized by CfgManager.Read.
 */
using System.Collections.Generic;

namespace config
{
    public class Test : BaseCfg
    {
        public int id { get; set; }
        public string[] names { get; set; }
        /// <summary>
        /// The nested classes receive JSON objects, and testDicts and testArrays hold arrays of
        /// them.
        /// </summary>
        public class testDict_
        {
            public int x { get; set; }
            public string y { get; set; }
        }

        public testDict_ testDict { get; set; }

        public testDict_[] testDicts { get; set; }
        public class testArray_
        {
            public int[] x { get; set; }
            public string y { get; set; }
        }

        public testArray_ testArray { get; set; }

        public testArray_[] testArrays { get; set; }
        public static new Dictionary<int, Test> dicts;
    }
}
