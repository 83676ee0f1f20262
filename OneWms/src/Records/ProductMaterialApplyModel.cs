/*
 * Carries a production material application: bill number, work order, sale order, product and
 * project, picking departments and user, out type, area code and status, with one ApplyInfo per
 * requested material.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ProductMaterialApplyModel
    {
        public string areacode { get; set; }

        public string bill_no { get; set; }

        public string create_time { get; set; }

        public string key { get; set; }

        public List<ApplyInfo> materialApplyInfo { get; set; }

        public string OutType { get; set; }

        public string pick_department { get; set; }

        /// <summary>
        /// A second picking department field, separate from pick_department.
        /// </summary>
        public string pick_department_two { get; set; }

        public string pick_user { get; set; }

        public string ProductCode { get; set; }

        public string Project { get; set; }

        public string row_num { get; set; }

        public string SaleOrder { get; set; }

        /// <summary>
        /// status is the only int here; row_num and create_time are text.
        /// </summary>
        public int status { get; set; }

        public string WorkOrder { get; set; }

        /// <summary>申请领用的一种物料。</summary>
        public class ApplyInfo
        {
            public string bom_part_nbr { get; set; }

            public string cunitid { get; set; }

            public string castunitid { get; set; }

            public string vchangerate { get; set; }

            public string serial_requirement { get; set; }

            /// <summary>
            /// mainnumber and assistnumber are text, as are the unit ids and vchangerate, so any
            /// arithmetic needs parsing first.
            /// </summary>
            public string mainnumber { get; set; }

            public string assistnumber { get; set; }
        }
    }
}
