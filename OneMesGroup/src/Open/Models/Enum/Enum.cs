/*
 * Each Function pairs a name with request and response Data, where Data holds a type name and an
 * example object of any type.
 */
using System;

namespace One.MesGroup.Open.Models.Enum
{
    public class Data {
        /// <summary>
        /// 类型名称。
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 模型样例。
        /// </summary>
        public object  Example { get; set; }
    }

    public class Function {

        public string Name { get; set; }

        public Data RequestData { get; set; }

        public Data ResponseData { get; set; }

    }
}
