/*
 * Maps one row of the table named Qc, written with a capital letter unlike the other tables in
 * these files, which matters where table names are case-sensitive. Its qc_-prefixed columns follow
 * the station layout that Serial uses for its process steps: a nullable time with a stamp and
 * lucid pair, workstation, area and line codes with descriptions, and user name, nickname and
 * shift description.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>品管记录：MES 中一次品质管控过站，及其站点、等级和人员信息。</summary>
    [Serializable]
    [Table("Qc", "mes_factory")]
    public class Qc : FactoryRecord
    {

        /// <summary>
        /// aiid is a Long; SampleIV has a column of the same type named iv_aiid.
        /// </summary>
        [Column("aiid", ColumnType.Long)]
        public long aiid { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        [Column("qc_unique_id", ColumnType.NVarChar, 191)]
        public string qc_unique_id { get; set; }

        /// <summary>
        /// qc_create is a nullable DateTime on a column declared NVarChar 191, the same arrangement
        /// as the time columns on Serial.
        /// </summary>
        [Column("qc_create", ColumnType.NVarChar, 191)]
        public DateTime? qc_create { get; set; }

        [Column("qc_stamp", ColumnType.Long)]
        public long qc_stamp { get; set; }

        [Column("qc_lucid", ColumnType.NVarChar, 191)]
        public string qc_lucid { get; set; }

        [Column("qc_visit_type", ColumnType.NVarChar, 191)]
        public string qc_visit_type { get; set; }

        [Column("qc_visit_type_desc", ColumnType.NVarChar, 191)]
        public string qc_visit_type_desc { get; set; }

        [Column("qc_username", ColumnType.NVarChar, 191)]
        public string qc_username { get; set; }

        [Column("qc_nickname", ColumnType.NVarChar, 191)]
        public string qc_nickname { get; set; }

        /// <summary>
        /// Qc has qc_shift_desc but no qc_shift_type column, while the station groups on Serial and
        /// the IV group on SampleIV carry both.
        /// </summary>
        [Column("qc_shift_desc", ColumnType.NVarChar, 191)]
        public string qc_shift_desc { get; set; }

        [Column("qc_wks_id", ColumnType.NVarChar, 191)]
        public string qc_wks_id { get; set; }

        [Column("qc_wks_desc", ColumnType.NVarChar, 191)]
        public string qc_wks_desc { get; set; }

        [Column("qc_area_code", ColumnType.NVarChar, 191)]
        public string qc_area_code { get; set; }

        [Column("qc_area_desc", ColumnType.NVarChar, 191)]
        public string qc_area_desc { get; set; }

        [Column("qc_line_id", ColumnType.NVarChar, 191)]
        public string qc_line_id { get; set; }

        [Column("qc_line_desc", ColumnType.NVarChar, 191)]
        public string qc_line_desc { get; set; }

        [Column("qc_ex_grade", ColumnType.NVarChar, 191)]
        public string qc_ex_grade { get; set; }

        [Column("qc_el_grade", ColumnType.NVarChar, 191)]
        public string qc_el_grade { get; set; }

        [Column("qc_change_numer", ColumnType.Long)]
        public long qc_change_numer { get; set; }

        [Column("qc_change_lot", ColumnType.NVarChar, 191)]
        public string qc_change_lot { get; set; }

        [Column("qc_menders", ColumnType.NVarChar, 191)]
        public string qc_menders { get; set; }

    }

}
