/*
 * Extends the base location data with id, type, code, name, status, creation stamp and creator
 * name, a rule string, FullNumber as a long and Numb as an int.
 */
using System;

namespace One.Wms
{
    /// <summary>原料仓库位与其仓库（rm_stock_location、rm_stock），库位名和仓库见基类。</summary>
    public class RLocationPageModel : MesGroup.Velvetor.LocationData
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int Status { get; set; }

        public long created { get; set; }

        public string CreateUserName { get; set; }

        /// <summary>
        /// FullNumber is a long here, while LocationInfo holds it as an int.
        /// </summary>
        public long FullNumber { get; set; }

        public int Numb { get; set; }

        public string RuleString { get; set; }
    }
}
