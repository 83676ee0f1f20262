/*
 * Maps one row of wh_assembly_status, one module serial (serial_key, serial_nbr) with its pallet,
 * container and combine placement, work orders, grades (current, final, EL, exterior, power), pack
 * sequence and flags. Unlike the other records, it redeclares Created and Updated with new as the
 * text columns _created and _updated, so code that reads them through this type gets strings. Most
 * columns are text, including status; iswy and pack_seq are ints, and Migrated and power_grade are
 * longs.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_assembly_status; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_assembly_status", "wh")]
    public class assembly_status : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string applyId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string castunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string combine_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string combine_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string container_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string container_nbr { get; set; }

        /// <summary>
        /// create_date and last_update are text columns distinct from the redeclared Created and
        /// Updated.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string create_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cunitid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string el_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ex_workorder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string exterior_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.Integer)]
        public int iswy { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string jbox_status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string labID { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string last_update { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        /// <summary>
        /// Migrated is a long with a bare Column attribute, separate from OldID inherited from
        /// WhRecord.
        /// </summary>
        [Column]
        public long Migrated { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Module_Color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string msg { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ny_result { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OriginKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pack_date { get; set; }

        /// <summary>
        /// pack_seq is an int, so ordering by it is numeric, unlike the text pack_date.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int pack_seq { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pack_workorder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string packrule_string { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pass_flag { get; set; }

        /// <summary>
        /// power_grade is a long with a bare Column attribute, unlike the text current_grade and
        /// final_grade beside it.
        /// </summary>
        [Column]
        public long power_grade { get; set; }

        /// <summary>
        /// prefix and suffix are separate text columns; nothing here joins them with serial_nbr.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string prefix { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string sale_order { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string schedule_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string serial_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        /// <summary>
        /// status is text here, whereas the other warehouse records that have a status keep it as
        /// an int.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string suffix { get; set; }

        /// <summary>
        /// unavailableKeys is one text column of up to 191 characters, so any list of keys kept in
        /// it must fit that length.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string unavailableKeys { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string vid { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string waterCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workorder { get; set; }

        /// <summary>创建时间：写入时间戳的文本。</summary>
        [Column("_created", ColumnType.NVarChar, 191)]
        public new string Created { get; set; }

        /// <summary>更新时间：写入时间戳的文本。</summary>
        [Column("_updated", ColumnType.NVarChar, 191)]
        public new string Updated { get; set; }

        /// <summary>
        /// isRepair names its column explicitly with the same text and holds text rather than a
        /// bool.
        /// </summary>
        [Column("isRepair", ColumnType.NVarChar, 191)]
        public string isRepair { get; set; }
    }
}
