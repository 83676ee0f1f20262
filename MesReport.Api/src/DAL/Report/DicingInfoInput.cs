using Apewer.Source;
using System;

namespace Warehouse.DAL.Report
{
    /// <summary>划片机导入数据（mes_main.dicing_info_input）：各机台每班次的电池片投入与碎片数量，_flag 为 1 的行有效。</summary>
    [Serializable]
    [Table("dicing_info_input")]
    public class DicingInfoInput : Record
    {
        /// <summary>划片机台。</summary>
        [Column("wks_id", ColumnType.NVarChar, 191)]
        public string wks_id { get; set; }

        /// <summary>班次日期（yyyy-MM-dd）。</summary>
        [Column("shift_date", ColumnType.NVarChar, 191)]
        public string shift_date { get; set; }

        /// <summary>班次。</summary>
        [Column("class_type", ColumnType.NVarChar, 191)]
        public string class_type { get; set; }

        /// <summary>电池片供应商。</summary>
        [Column("cell_supplier", ColumnType.NVarChar, 191)]
        public string cell_supplier { get; set; }

        /// <summary>电池片投入数。</summary>
        [Column("cell_input", ColumnType.Long)]
        public long cell_input { get; set; }

        /// <summary>划片碎片数。</summary>
        [Column("fragment_qty", ColumnType.Long)]
        public long fragment_qty { get; set; }
    }
}
