/*
 * Maps one pallet row for the Apewer.Source mapper, with no logic of its own: the Table attribute
 * names the pallet table with mes_factory as its second argument, and each Column attribute binds
 * one auto-property to a column by name, type and width. The class inherits FactoryRecord and is
 * marked Serializable.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>托盘：MES 中已包装托盘的工单、产品、机台、等级、数量、状态和包装时间。</summary>
    [Serializable]
    [Table("pallet", "mes_factory")]
    public class Pallet : FactoryRecord
    {

        /// <summary>
        /// pallet_nbr is declared 191 wide here, while Serial.pallet_nbr, with the same column
        /// name, is declared 128 wide, so a value that fits this column may not fit the one on
        /// Serial.
        /// </summary>
        [Column("pallet_nbr", ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }

        [Column("wo_code", ColumnType.NVarChar, 191)]
        public string wo_code { get; set; }

        [Column("prd_code", ColumnType.NVarChar, 191)]
        public string prd_code { get; set; }

        [Column("wks_id", ColumnType.NVarChar, 191)]
        public string wks_id { get; set; }

        [Column("wks_desc", ColumnType.NVarChar, 191)]
        public string wks_desc { get; set; }

        [Column("area_code", ColumnType.NVarChar, 191)]
        public string area_code { get; set; }

        [Column("area_desc", ColumnType.NVarChar, 191)]
        public string area_desc { get; set; }

        [Column("line_id", ColumnType.NVarChar, 191)]
        public string line_id { get; set; }

        [Column("line_desc", ColumnType.NVarChar, 191)]
        public string line_desc { get; set; }

        /// <summary>
        /// qty and status are Long columns; status is a number here, while Serial.serial_status and
        /// the audit_status columns of the check tables are text.
        /// </summary>
        [Column("qty", ColumnType.Long)]
        public long qty { get; set; }

        [Column("final_grade", ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column("power_grade", ColumnType.NVarChar, 191)]
        public string power_grade { get; set; }

        [Column("current_grade", ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column("cell_color", ColumnType.NVarChar, 191)]
        public string cell_color { get; set; }

        [Column("status", ColumnType.Long)]
        public long status { get; set; }

        [Column("mod_color", ColumnType.NVarChar, 191)]
        public string mod_color { get; set; }

        [Column("shift_type", ColumnType.NVarChar, 191)]
        public string shift_type { get; set; }

        [Column("shift_desc", ColumnType.NVarChar, 191)]
        public string shift_desc { get; set; }

        /// <summary>
        /// begin_dt and end_dt are nullable DateTime properties on columns declared NVarChar 191;
        /// each goes with a _stamp Long and a _lucid text column of the same prefix.
        /// </summary>
        [Column("begin_dt", ColumnType.NVarChar, 191)]
        public DateTime? begin_dt { get; set; }

        [Column("begin_stamp", ColumnType.Long)]
        public long begin_stamp { get; set; }

        [Column("begin_lucid", ColumnType.NVarChar, 191)]
        public string begin_lucid { get; set; }

        [Column("end_dt", ColumnType.NVarChar, 191)]
        public DateTime? end_dt { get; set; }

        [Column("end_stamp", ColumnType.Long)]
        public long end_stamp { get; set; }

        [Column("end_lucid", ColumnType.NVarChar, 191)]
        public string end_lucid { get; set; }

    }

}
