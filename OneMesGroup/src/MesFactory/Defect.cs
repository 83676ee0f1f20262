/*
 * Maps defect rows in mes_factory, one per defect logged against a module serial number. Each row
 * carries both the ids and the descriptions for process, area, line, wks, defect group and type.
 * It also records the user and shift who logged the defect and those who mended it, so a row
 * stands on its own without lookups. Time is kept three ways: def_create, def_stamp and def_lucid.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>不良项：MES 中登记的一条组件不良，及其站点、不良分类、人员和返修信息。</summary>
    [Serializable]
    [Table("defect", "mes_factory")]
    public class Defect : FactoryRecord
    {

        /// <summary>
        /// A numeric column separate from the inherited key.
        /// </summary>
        [Column("aiid", ColumnType.Long)]
        public long aiid { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        /// <summary>
        /// A nullable DateTime held in a text column; null when unset.
        /// </summary>
        [Column("def_create", ColumnType.NVarChar, 191)]
        public DateTime? def_create { get; set; }

        /// <summary>
        /// def_stamp is numeric, while def_create and def_lucid are text columns.
        /// </summary>
        [Column("def_stamp", ColumnType.Long)]
        public long def_stamp { get; set; }

        [Column("def_lucid", ColumnType.NVarChar, 191)]
        public string def_lucid { get; set; }

        [Column("def_wks_id", ColumnType.NVarChar, 191)]
        public string def_wks_id { get; set; }

        [Column("def_wks_desc", ColumnType.NVarChar, 191)]
        public string def_wks_desc { get; set; }

        [Column("def_area_code", ColumnType.NVarChar, 191)]
        public string def_area_code { get; set; }

        [Column("def_area_desc", ColumnType.NVarChar, 191)]
        public string def_area_desc { get; set; }

        [Column("def_line_id", ColumnType.NVarChar, 191)]
        public string def_line_id { get; set; }

        [Column("def_line_desc", ColumnType.NVarChar, 191)]
        public string def_line_desc { get; set; }

        [Column("def_unique_id", ColumnType.NVarChar, 191)]
        public string def_unique_id { get; set; }

        [Column("def_process_code", ColumnType.NVarChar, 191)]
        public string def_process_code { get; set; }

        [Column("def_process_desc", ColumnType.NVarChar, 191)]
        public string def_process_desc { get; set; }

        /// <summary>
        /// Stored as text here, while DefectGroup and DefectType store GroupId and TypeId as Long,
        /// so matching them needs a conversion.
        /// </summary>
        [Column("def_group_id", ColumnType.NVarChar, 191)]
        public string def_group_id { get; set; }

        [Column("def_group_desc", ColumnType.NVarChar, 191)]
        public string def_group_desc { get; set; }

        [Column("def_type_id", ColumnType.NVarChar, 191)]
        public string def_type_id { get; set; }

        [Column("def_type_desc", ColumnType.NVarChar, 191)]
        public string def_type_desc { get; set; }

        [Column("def_position", ColumnType.NVarChar, 191)]
        public string def_position { get; set; }

        [Column("def_remark", ColumnType.NVarChar, 191)]
        public string def_remark { get; set; }

        /// <summary>
        /// The EX and EL grades are both kept as text.
        /// </summary>
        [Column("def_ex_grade", ColumnType.NVarChar, 191)]
        public string def_ex_grade { get; set; }

        [Column("def_el_grade", ColumnType.NVarChar, 191)]
        public string def_el_grade { get; set; }

        [Column("def_username", ColumnType.NVarChar, 191)]
        public string def_username { get; set; }

        [Column("def_nickname", ColumnType.NVarChar, 191)]
        public string def_nickname { get; set; }

        [Column("def_shift_desc", ColumnType.NVarChar, 191)]
        public string def_shift_desc { get; set; }

        /// <summary>
        /// The mend fields are distinct from the def_username pair above, which names whoever
        /// logged the defect.
        /// </summary>
        [Column("def_mend_username", ColumnType.NVarChar, 191)]
        public string def_mend_username { get; set; }

        [Column("def_mend_nickname", ColumnType.NVarChar, 191)]
        public string def_mend_nickname { get; set; }

        [Column("def_mend_shift_desc", ColumnType.NVarChar, 191)]
        public string def_mend_shift_desc { get; set; }

    }

}
