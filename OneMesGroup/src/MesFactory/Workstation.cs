/*
 * Maps one row of the workstation table in mes_factory. Each station carries code and description
 * pairs for its process, line and area, so a single row is enough to label it without further
 * lookups.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>机台：MES 中的工作站及其工序、产线和车间。</summary>
    [Serializable]
    [Table("workstation", "mes_factory")]
    public class Workstation : FactoryRecord
    {

        [Column("wks_id", ColumnType.NVarChar, 191)]
        public string wks_id { get; set; }

        [Column("wks_desc", ColumnType.NVarChar, 191)]
        public string wks_desc { get; set; }

        [Column("process_code", ColumnType.NVarChar, 191)]
        public string process_code { get; set; }

        [Column("process_desc", ColumnType.NVarChar, 191)]
        public string process_desc { get; set; }

        [Column("line_id", ColumnType.NVarChar, 191)]
        public string line_id { get; set; }

        [Column("line_desc", ColumnType.NVarChar, 191)]
        public string line_desc { get; set; }

        [Column("area_code", ColumnType.NVarChar, 191)]
        public string area_code { get; set; }

        [Column("area_desc", ColumnType.NVarChar, 191)]
        public string area_desc { get; set; }

        /// <summary>
        /// active_flag is a Long column here, while df_part_attr keeps its own active_flag as int,
        /// so comparisons across the two need a conversion.
        /// </summary>
        [Column("active_flag", ColumnType.Long)]
        public long active_flag { get; set; }

    }

}
