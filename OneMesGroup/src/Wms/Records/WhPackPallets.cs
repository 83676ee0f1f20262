/*
 * Maps one row of wh_pack_pallets: a packed pallet with its work order, product, cell and frame
 * attributes, grades, check_* inspection state, warehouse location, stacking and bonded flags.
 * Most columns are text of up to 191 characters, including quantity-like ones such as cell_qty.
 * CrKey and CrossRegionKey cover one value across two columns: reading CrossRegionKey returns
 * CrKey, and writing it updates CrKey unless the value is null.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_pack_pallets; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_pack_pallets", "wh")]
    public class WhPackPallets : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string applyId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string applyKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bonded_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string cell_crys_type_id { get; set; }

        /// <summary>
        /// cell_qty is stored as text, whereas pallet_qty and FullNumber are ints.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string cell_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string check_create_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string check_nbr { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string check_nickname { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string check_status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string check_status_desc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string combine_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string container_nbr { get; set; }

        /// <summary>
        /// Column cr_key; CrossRegionKey below exposes column CrKey through this same property, its
        /// getter returning CrKey and its setter ignoring null, so loading a null CrKey column
        /// cannot clear a cr_key value already set.
        /// </summary>
        [Column("cr_key", ColumnType.NVarChar, 191)]
        public string CrKey { get; set; }

        /// <summary>cr_key 的另一列，与 CrKey 相同；托盘都按 cr_key 读取。</summary>
        [Column("CrKey", ColumnType.NVarChar, 191)]
        public string CrossRegionKey { get { return CrKey; } set { if (value != null) CrKey = value; } }

        [Column(ColumnType.NVarChar, 191)]
        public string crys_type_desc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string current_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string customer { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string customerdesc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string DocLineID { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string end_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string family_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string frame_length_desc { get; set; }

        /// <summary>
        /// FullNumber is an int, separate from pallet_qty; nothing here relates the two.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int FullNumber { get; set; }

        /// <summary>
        /// is_bond is an int with a bare Column attribute; bonded_code is a separate text column.
        /// </summary>
        [Column]
        public int is_bond { get; set; }

        [Column(ColumnType.Integer)]
        public int is_DownGradePack { get; set; }

        /// <summary>
        /// is_DownshiftPack is a bool declared with ColumnType.Integer, while the neighbouring
        /// is_DownGradePack is an int.
        /// </summary>
        [Column(ColumnType.Integer)]
        public bool is_DownshiftPack { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string jbox_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string location_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string mark_label { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string mod_color { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string mod_spec_value { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string oba_spot_check { get; set; }

        /// <summary>
        /// Operators is a single text column, not a list.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Operators { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ord_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pack_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string packrule_string { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_nbr { get; set; }

        /// <summary>
        /// pallet_qty is an int here, but a long in WhOtherStockOutEntry.
        /// </summary>
        [Column]
        public int pallet_qty { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pallet_station { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string pitch_hole { get; set; }

        /// <summary>
        /// power_grade and power_grade_group_id are ints; other records keep power_grade as text or
        /// a long.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int power_grade { get; set; }

        [Column(ColumnType.Integer)]
        public int power_grade_group_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string product_code { get; set; }

        /// <summary>
        /// product_code_original and workorder_original sit beside product_code and workorder as
        /// separate text columns; this class copies nothing between them.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string product_code_original { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string product_desc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string shelve_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stack_pallet_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string stack_pallet_no { get; set; }

        [Column]
        public int status { get; set; }

        /// <summary>
        /// stock_in_stamp is a long, unlike the text-typed pack_date, end_time and
        /// check_create_date.
        /// </summary>
        [Column]
        public long stock_in_stamp { get; set; }

        [Column]
        public int tpt_type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string userName { get; set; }

        /// <summary>
        /// Property UserNick is stored in column user_nick; userName above keeps its own name.
        /// </summary>
        [Column("user_nick", ColumnType.NVarChar, 191)]
        public string UserNick { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string warehouse_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string warehouse_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string wks_id { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workorder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workorder_original { get; set; }

        /// <summary>
        /// DocLineNum is text, like DocLineID above.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string DocLineNum { get; set; }
    }
}
