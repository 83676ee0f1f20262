/*
 * Carries one row of the stock-in application list and has no table mapping. It holds the
 * application and its pallet, grades, NCC stock-in code and time, pallet quantity, type, material
 * and remark. It also holds the product, warehouse and person details filled in afterward, and
 * paging values.
 */
using System;

namespace One.Wms
{
    /// <summary>入库申请单列表的一行：申请单、其托盘按状态的数量与总数（TotalRows），以及补充的产品、仓库和人员信息。</summary>
    public class applyData
    {
        public string applyKey { get; set; }

        public string applyId { get; set; }

        public string Areacode { get; set; }

        public string _profile { get; set; }

        public string userName { get; set; }

        public string customerdesc { get; set; }

        public string power_grade { get; set; }

        public string current_grade { get; set; }

        public string final_grade { get; set; }

        public string pallect_nbr { get; set; }

        /// <summary>
        /// _created and _updated are long stamps, while stockinTime is kept as text.
        /// </summary>
        public long _created { get; set; }

        public long _updated { get; set; }

        /// <summary>
        /// apphou, inhou, pdainhou and status are plain ints, filled from the query's columns of
        /// the same names.
        /// </summary>
        public int apphou { get; set; }

        public int inhou { get; set; }

        public int pdainhou { get; set; }

        public int status { get; set; }

        public string nccStorageInCode { get; set; }

        public string stockinTime { get; set; }

        public int palletqty { get; set; }

        public string applyType { get; set; }

        public string materialCode { get; set; }

        public string remark { get; set; }

        public string project { get; set; }

        /// <summary>
        /// The total count is carried on every row, beside that row's own row_number.
        /// </summary>
        public int TotalRows { get; set; }

        public long row_number { get; set; }

        public string product_code { get; set; }

        public string warehouse_name { get; set; }

        public string department { get; set; }

        public string description { get; set; }
    }
}
