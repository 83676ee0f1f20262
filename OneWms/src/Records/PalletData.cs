/*
 * Gathers the fields of a pallet line: material and product codes, final grade, NCC department and
 * out type, unit ids and change rate, sale and work order, warehouse and supplier.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class PalletData
    {
        public string castunitid { get; set; }

        public string Code { get; set; }

        public string cunitid { get; set; }

        public string finalGrade { get; set; }

        public string materialCode { get; set; }

        public string nccDepartment { get; set; }

        public string nccOutType { get; set; }

        public string product_code { get; set; }

        /// <summary>
        /// qty and Count are two separate int fields, both 0 when unset.
        /// </summary>
        public int qty { get; set; }

        public string sale_order { get; set; }

        public string Supplier { get; set; }

        public string vchangerate { get; set; }

        public string warehouse_key { get; set; }

        public string workorder { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// isRepair and applyType are strings, not a bool or an enum.
        /// </summary>
        public string isRepair { get; set; }

        public string applyType { get; set; }
    }
}
