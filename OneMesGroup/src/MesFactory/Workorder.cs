/*
 * Maps one row of the workorder table in mes_factory. Each property's spelling matches its column
 * name, but the Column attribute alone fixes the mapping, so a property can be renamed without
 * changing the column.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>工单：MES 中的工单、类型、数量和起止时间。</summary>
    [Serializable]
    [Table("workorder", "mes_factory")]
    public class Workorder : FactoryRecord
    {

        [Column("wo_code", ColumnType.NVarChar, 191)]
        public string wo_code { get; set; }

        [Column("wo_status", ColumnType.NVarChar, 191)]
        public string wo_status { get; set; }

        [Column("wo_type", ColumnType.NVarChar, 191)]
        public string wo_type { get; set; }

        [Column("wo_type_desc", ColumnType.NVarChar, 191)]
        public string wo_type_desc { get; set; }

        [Column("wo_area_code", ColumnType.NVarChar, 191)]
        public string wo_area_code { get; set; }

        [Column("wo_area_desc", ColumnType.NVarChar, 191)]
        public string wo_area_desc { get; set; }

        [Column("wo_ord_code", ColumnType.NVarChar, 191)]
        public string wo_ord_code { get; set; }

        [Column("wo_ord_type", ColumnType.NVarChar, 191)]
        public string wo_ord_type { get; set; }

        [Column("wo_prd_code", ColumnType.NVarChar, 191)]
        public string wo_prd_code { get; set; }

        [Column("wo_oem", ColumnType.NVarChar, 191)]
        public string wo_oem { get; set; }

        /// <summary>
        /// Plan, warn and target are Long columns, and this class neither relates them to each
        /// other nor checks their ranges.
        /// </summary>
        [Column("wo_plan", ColumnType.Long)]
        public long wo_plan { get; set; }

        [Column("wo_warn", ColumnType.Long)]
        public long wo_warn { get; set; }

        [Column("wo_target", ColumnType.Long)]
        public long wo_target { get; set; }

        /// <summary>
        /// The column is NVarChar while the property is a nullable DateTime, so the mapping layer
        /// has to convert between text and DateTime. Null is allowed.
        /// </summary>
        [Column("wo_begin", ColumnType.NVarChar, 191)]
        public DateTime? wo_begin { get; set; }

        /// <summary>
        /// The begin time is held three ways: this DateTime, a Long stamp and a text form. Nothing
        /// here keeps them consistent, so code that changes one has to set the others too.
        /// </summary>
        [Column("wo_begin_stamp", ColumnType.Long)]
        public long wo_begin_stamp { get; set; }

        [Column("wo_begin_lucid", ColumnType.NVarChar, 191)]
        public string wo_begin_lucid { get; set; }

        /// <summary>
        /// Same pairing as wo_begin: a text column on a nullable DateTime property, with a separate
        /// stamp and text form below.
        /// </summary>
        [Column("wo_end", ColumnType.NVarChar, 191)]
        public DateTime? wo_end { get; set; }

        [Column("wo_end_stamp", ColumnType.Long)]
        public long wo_end_stamp { get; set; }

        [Column("wo_end_lucid", ColumnType.NVarChar, 191)]
        public string wo_end_lucid { get; set; }

    }

}
