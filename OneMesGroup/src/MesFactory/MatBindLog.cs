/*
 * Maps material binding rows in mes_factory. For a work order and product, each row records which
 * lot and part were bound or changed at which process, plus when, where and in which shift, with
 * change_type. The lowercase id property has no Column attribute and reads and writes ID.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>材料绑定日志：MES 中工单的材料批次在工序上绑定或更换的记录。</summary>
    [Serializable]
    [Table("mat_bind_log", "mes_factory")]
    public class MatBindLog : FactoryRecord
    {

        /// <summary>
        /// A numeric column separate from the inherited key.
        /// </summary>
        [Column("id", ColumnType.Long)]
        public long ID { get; set; }

        [Column("wo_code", ColumnType.NVarChar, 191)]
        public string wo_code { get; set; }

        [Column("prd_code", ColumnType.NVarChar, 191)]
        public string prd_code { get; set; }

        /// <summary>
        /// prd_process is a separate field from process_code and process_desc below.
        /// </summary>
        [Column("prd_process", ColumnType.NVarChar, 191)]
        public string prd_process { get; set; }

        [Column("lot_nbr", ColumnType.NVarChar, 191)]
        public string lot_nbr { get; set; }

        [Column("part_type", ColumnType.NVarChar, 191)]
        public string part_type { get; set; }

        [Column("part_detail", ColumnType.NVarChar, 191)]
        public string part_detail { get; set; }

        [Column("process_code", ColumnType.NVarChar, 191)]
        public string process_code { get; set; }

        [Column("process_desc", ColumnType.NVarChar, 191)]
        public string process_desc { get; set; }

        /// <summary>
        /// The time is kept as a number here and as text in log_date and log_time.
        /// </summary>
        [Column("log_stamp", ColumnType.Long)]
        public long log_stamp { get; set; }

        [Column("log_date", ColumnType.NVarChar, 191)]
        public string log_date { get; set; }

        [Column("log_time", ColumnType.NVarChar, 191)]
        public string log_time { get; set; }

        [Column("area_code", ColumnType.NVarChar, 191)]
        public string area_code { get; set; }

        [Column("area_desc", ColumnType.NVarChar, 191)]
        public string area_desc { get; set; }

        [Column("line_id", ColumnType.NVarChar, 191)]
        public string line_id { get; set; }

        [Column("line_desc", ColumnType.NVarChar, 191)]
        public string line_desc { get; set; }

        /// <summary>
        /// Numeric here, while FragmentImport keeps shift_type as text.
        /// </summary>
        [Column("shift_type", ColumnType.Long)]
        public long shift_type { get; set; }

        [Column("shift_desc", ColumnType.NVarChar, 191)]
        public string shift_desc { get; set; }

        /// <summary>
        /// A numeric code; this class defines no values for it.
        /// </summary>
        [Column("change_type", ColumnType.Long)]
        public long change_type { get; set; }

        /// <summary>同 ID。</summary>
        public long id { get => ID; set => ID = value; }

    }

}
