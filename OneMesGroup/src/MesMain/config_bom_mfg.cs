/*
 * Maps a work-order BOM line onto the config_bom_mfg table in the mes_group schema through Apewer
 * attributes on a RecordBase subclass. It holds every config_bom field plus workorder,
 * supplier_code and orig_batch_nbr. pack_material_lot shares the workorder and orig_batch_nbr
 * names.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    [Table("config_bom_mfg", "mes_group")]
    public class config_bom_mfg : RecordBase
    {
        [Column("bom_id", ColumnType.NVarChar, 191)]
        public string bom_id { get; set; }

        [Column("bom_part_nbr", ColumnType.NVarChar, 191)]
        public string bom_part_nbr { get; set; }

        /// <summary>
        /// is_primary carries no Column attribute, unlike every other property of this class.
        /// </summary>
        public byte is_primary { get; set; }

        /// <summary>
        /// The column is declared NVarChar(191) while the property is decimal; serial_requirement
        /// is declared the same way.
        /// </summary>
        [Column("lost_ratio", ColumnType.NVarChar, 191)]
        public decimal lost_ratio { get; set; }

        [Column("orig_batch_nbr", ColumnType.NVarChar, 191)]
        public string orig_batch_nbr { get; set; }

        [Column("part_type", ColumnType.NVarChar, 191)]
        public string part_type { get; set; }

        [Column("part_type_desc", ColumnType.NVarChar, 191)]
        public string part_type_desc { get; set; }

        [Column("primary_part", ColumnType.NVarChar, 191)]
        public string primary_part { get; set; }

        [Column("process_code", ColumnType.NVarChar, 191)]
        public string process_code { get; set; }

        [Column("product_code", ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        [Column("serial_requirement", ColumnType.NVarChar, 191)]
        public decimal serial_requirement { get; set; }

        [Column("supplier_code", ColumnType.NVarChar, 191)]
        public string supplier_code { get; set; }

        [Column("uom", ColumnType.NVarChar, 191)]
        public string uom { get; set; }

        [Column("workorder", ColumnType.NVarChar, 191)]
        public string workorder { get; set; }

        /// <summary>
        /// Lets a record be tested directly in a condition: the result is true for any instance and
        /// false for null.
        /// </summary>
        public static implicit operator bool(config_bom_mfg record) => record != null;
    }

}
