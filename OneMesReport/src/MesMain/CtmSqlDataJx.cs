/*
 * Holds one IV test row, with the test values as decimals, the cell count as an int, and
 * identifiers and descriptions as strings.
 */
using System;

namespace One.MesMain
{
    /// <summary>
    /// 一次 IV 测试及其工单、产线和电池片属性，按列名从 CTM 查询填充。
    /// </summary>
    [Serializable]
    public class CtmSqlDataJx
    {
        public string area_code { get; set; }

        public string line_id { get; set; }

        public string descriptions { get; set; }

        public string workorder { get; set; }

        public string serial_nbr { get; set; }

        public decimal pmax { get; set; }

        public decimal effVal { get; set; }

        public decimal powerVal { get; set; }

        /// <summary>
        /// This is an int, unlike the string CellQtyValue on CtmResponsejx.
        /// </summary>
        public int cell_qty_value { get; set; }

        public string busbar_type_desc { get; set; }
    }
}
