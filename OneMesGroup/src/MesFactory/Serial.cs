/*
 * Maps one wide serial row in mes_factory with no logic, only auto-properties bound by Column
 * attributes. The columns fall into groups keyed by prefix: seven process stations (m10, m15, n30,
 * n40, m45, n50, n60), twenty materials from abglue to solder, three EL groups (qel, mel, hel) and
 * one IV reading. A group's columns are not adjacent but spread across blocks, each block holding
 * one kind of column for every group, so adding, renaming or removing a group means touching every
 * block that holds one of its columns. The material groups are not uniform.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>组件：MES 中一个组件的状态、过站、层压、EL、IV、材料和人员信息，按组件编号汇总为一行。</summary>
    [Serializable]
    [Table("serial", "mes_factory")]
    public class Serial : FactoryRecord
    {

        /// <summary>
        /// serial_nbr, pallet_nbr, wo_code, ord_code and prd_code are the only columns declared 128
        /// wide; every other text column here is 191. Pallet.pallet_nbr and Product.prd_code are
        /// 191 wide, so a value that fits those may exceed its column here.
        /// </summary>
        [Column("serial_nbr", ColumnType.NVarChar, 128)]
        public string serial_nbr { get; set; }

        /// <summary>
        /// serial_trace is a Long, unlike the text identifiers around it.
        /// </summary>
        [Column("serial_trace", ColumnType.Long)]
        public long serial_trace { get; set; }

        /// <summary>
        /// pallet_nbr has the same column name as Pallet.pallet_nbr, the shown link between a
        /// serial row and a pallet row.
        /// </summary>
        [Column("pallet_nbr", ColumnType.NVarChar, 128)]
        public string pallet_nbr { get; set; }

        /// <summary>
        /// wo_code has the same column name as Pallet.wo_code, which is declared 191 wide against
        /// 128 here.
        /// </summary>
        [Column("wo_code", ColumnType.NVarChar, 128)]
        public string wo_code { get; set; }

        /// <summary>
        /// wo_code_ex is a column apart from wo_code and is declared 191 wide rather than 128.
        /// </summary>
        [Column("wo_code_ex", ColumnType.NVarChar, 191)]
        public string wo_code_ex { get; set; }

        [Column("ord_code", ColumnType.NVarChar, 128)]
        public string ord_code { get; set; }

        [Column("prd_code", ColumnType.NVarChar, 128)]
        public string prd_code { get; set; }

        /// <summary>
        /// serial_prefix, serial_suffix and serial_watercode are independent text columns; nothing
        /// in this class derives them from serial_nbr or joins them back into it.
        /// </summary>
        [Column("serial_prefix", ColumnType.NVarChar, 191)]
        public string serial_prefix { get; set; }

        [Column("serial_suffix", ColumnType.NVarChar, 191)]
        public string serial_suffix { get; set; }

        [Column("serial_watercode", ColumnType.NVarChar, 191)]
        public string serial_watercode { get; set; }

        /// <summary>
        /// serial_status is text, while Pallet.status is a Long, so the two cannot be compared
        /// without a conversion.
        /// </summary>
        [Column("serial_status", ColumnType.NVarChar, 191)]
        public string serial_status { get; set; }

        [Column("serial_color", ColumnType.NVarChar, 191)]
        public string serial_color { get; set; }

        /// <summary>
        /// serial_ny through serial_current are all text; serial_final, serial_power and
        /// serial_current share their suffixes with Pallet's final_grade, power_grade and
        /// current_grade, which are also text.
        /// </summary>
        [Column("serial_ny", ColumnType.NVarChar, 191)]
        public string serial_ny { get; set; }

        [Column("serial_exterior", ColumnType.NVarChar, 191)]
        public string serial_exterior { get; set; }

        /// <summary>
        /// serial_el is a single text column, apart from the three EL groups qel, mel and hel
        /// further down, each with its own grade column.
        /// </summary>
        [Column("serial_el", ColumnType.NVarChar, 191)]
        public string serial_el { get; set; }

        [Column("serial_final", ColumnType.NVarChar, 191)]
        public string serial_final { get; set; }

        [Column("serial_power", ColumnType.NVarChar, 191)]
        public string serial_power { get; set; }

        [Column("serial_current", ColumnType.NVarChar, 191)]
        public string serial_current { get; set; }

        /// <summary>
        /// serial_create is a nullable DateTime on a column declared NVarChar 191, the same
        /// arrangement every DateTime? property in this class uses; its companions serial_stamp and
        /// serial_lucid are declared after pro_req_num rather than here.
        /// </summary>
        [Column("serial_create", ColumnType.NVarChar, 191)]
        public DateTime? serial_create { get; set; }

        [Column("serial_proccode", ColumnType.NVarChar, 191)]
        public string serial_proccode { get; set; }

        /// <summary>
        /// serial_pack_date goes by prefix with serial_pack_stamp and serial_pack_lucid, declared
        /// after serial_lucid; serial_pack_seq is a Long kept beside the date.
        /// </summary>
        [Column("serial_pack_date", ColumnType.NVarChar, 191)]
        public DateTime? serial_pack_date { get; set; }

        [Column("serial_pack_seq", ColumnType.Long)]
        public long serial_pack_seq { get; set; }

        /// <summary>
        /// pro_req_num is text and has no companion columns.
        /// </summary>
        [Column("pro_req_num", ColumnType.NVarChar, 191)]
        public string pro_req_num { get; set; }

        /// <summary>
        /// serial_stamp is a Long and serial_lucid is text, the same _stamp and _lucid pair
        /// declared for each station, the EL and IV groups and seventeen of the materials.
        /// </summary>
        [Column("serial_stamp", ColumnType.Long)]
        public long serial_stamp { get; set; }

        [Column("serial_lucid", ColumnType.NVarChar, 191)]
        public string serial_lucid { get; set; }

        [Column("serial_pack_stamp", ColumnType.Long)]
        public long serial_pack_stamp { get; set; }

        [Column("serial_pack_lucid", ColumnType.NVarChar, 191)]
        public string serial_pack_lucid { get; set; }

        /// <summary>
        /// This block gives each of the seven stations four columns, in the order m10, m15, n30,
        /// n40, m45, n50, n60: a nullable visit time, a workstation id, a user name and a shift
        /// type. The same station order repeats in the stamp and lucid block, the wks_desc,
        /// area_code, area_desc, line_id and line_desc blocks, the nickname block and the
        /// shift_desc block, which makes thirteen columns per station.
        /// </summary>
        [Column("m10_visit", ColumnType.NVarChar, 191)]
        public DateTime? m10_visit { get; set; }

        [Column("m10_wks_id", ColumnType.NVarChar, 191)]
        public string m10_wks_id { get; set; }

        [Column("m10_username", ColumnType.NVarChar, 191)]
        public string m10_username { get; set; }

        [Column("m10_shift_type", ColumnType.NVarChar, 191)]
        public string m10_shift_type { get; set; }

        /// <summary>
        /// The station prefixes mix m and n letters, and every station block orders them by the
        /// number after the letter (10, 15, 30, 40, 45, 50, 60), not by the letter.
        /// </summary>
        [Column("m15_visit", ColumnType.NVarChar, 191)]
        public DateTime? m15_visit { get; set; }

        [Column("m15_wks_id", ColumnType.NVarChar, 191)]
        public string m15_wks_id { get; set; }

        [Column("m15_username", ColumnType.NVarChar, 191)]
        public string m15_username { get; set; }

        [Column("m15_shift_type", ColumnType.NVarChar, 191)]
        public string m15_shift_type { get; set; }

        /// <summary>
        /// n30 is the only station with process columns beyond the common thirteen; they start at
        /// n30_position.
        /// </summary>
        [Column("n30_visit", ColumnType.NVarChar, 191)]
        public DateTime? n30_visit { get; set; }

        [Column("n30_wks_id", ColumnType.NVarChar, 191)]
        public string n30_wks_id { get; set; }

        [Column("n30_username", ColumnType.NVarChar, 191)]
        public string n30_username { get; set; }

        [Column("n30_shift_type", ColumnType.NVarChar, 191)]
        public string n30_shift_type { get; set; }

        /// <summary>
        /// For example, a change to station n40 touches n40_visit, n40_wks_id, n40_username,
        /// n40_shift_type, n40_stamp, n40_lucid, n40_wks_desc, n40_area_code, n40_area_desc,
        /// n40_line_id, n40_line_desc, n40_nickname and n40_shift_desc, spread over nine blocks.
        /// </summary>
        [Column("n40_visit", ColumnType.NVarChar, 191)]
        public DateTime? n40_visit { get; set; }

        [Column("n40_wks_id", ColumnType.NVarChar, 191)]
        public string n40_wks_id { get; set; }

        [Column("n40_username", ColumnType.NVarChar, 191)]
        public string n40_username { get; set; }

        [Column("n40_shift_type", ColumnType.NVarChar, 191)]
        public string n40_shift_type { get; set; }

        [Column("m45_visit", ColumnType.NVarChar, 191)]
        public DateTime? m45_visit { get; set; }

        [Column("m45_wks_id", ColumnType.NVarChar, 191)]
        public string m45_wks_id { get; set; }

        [Column("m45_username", ColumnType.NVarChar, 191)]
        public string m45_username { get; set; }

        [Column("m45_shift_type", ColumnType.NVarChar, 191)]
        public string m45_shift_type { get; set; }

        [Column("n50_visit", ColumnType.NVarChar, 191)]
        public DateTime? n50_visit { get; set; }

        [Column("n50_wks_id", ColumnType.NVarChar, 191)]
        public string n50_wks_id { get; set; }

        [Column("n50_username", ColumnType.NVarChar, 191)]
        public string n50_username { get; set; }

        [Column("n50_shift_type", ColumnType.NVarChar, 191)]
        public string n50_shift_type { get; set; }

        /// <summary>
        /// n60 is the last station in every station block.
        /// </summary>
        [Column("n60_visit", ColumnType.NVarChar, 191)]
        public DateTime? n60_visit { get; set; }

        [Column("n60_wks_id", ColumnType.NVarChar, 191)]
        public string n60_wks_id { get; set; }

        [Column("n60_username", ColumnType.NVarChar, 191)]
        public string n60_username { get; set; }

        [Column("n60_shift_type", ColumnType.NVarChar, 191)]
        public string n60_shift_type { get; set; }

        /// <summary>
        /// Stamps and lucids for the seven stations, in the same order as the visit block; each
        /// pairs by prefix with that station's visit time, and the stamp is a Long while the time
        /// is a DateTime? on a text column.
        /// </summary>
        [Column("m10_stamp", ColumnType.Long)]
        public long m10_stamp { get; set; }

        [Column("m10_lucid", ColumnType.NVarChar, 191)]
        public string m10_lucid { get; set; }

        [Column("m15_stamp", ColumnType.Long)]
        public long m15_stamp { get; set; }

        [Column("m15_lucid", ColumnType.NVarChar, 191)]
        public string m15_lucid { get; set; }

        [Column("n30_stamp", ColumnType.Long)]
        public long n30_stamp { get; set; }

        [Column("n30_lucid", ColumnType.NVarChar, 191)]
        public string n30_lucid { get; set; }

        [Column("n40_stamp", ColumnType.Long)]
        public long n40_stamp { get; set; }

        [Column("n40_lucid", ColumnType.NVarChar, 191)]
        public string n40_lucid { get; set; }

        [Column("m45_stamp", ColumnType.Long)]
        public long m45_stamp { get; set; }

        [Column("m45_lucid", ColumnType.NVarChar, 191)]
        public string m45_lucid { get; set; }

        [Column("n50_stamp", ColumnType.Long)]
        public long n50_stamp { get; set; }

        [Column("n50_lucid", ColumnType.NVarChar, 191)]
        public string n50_lucid { get; set; }

        [Column("n60_stamp", ColumnType.Long)]
        public long n60_stamp { get; set; }

        [Column("n60_lucid", ColumnType.NVarChar, 191)]
        public string n60_lucid { get; set; }

        /// <summary>
        /// n30_position through n30_pressure3_value are twelve text columns, among them three
        /// pressure steps, each a delay and value pair numbered 1 to 3; being text, any numeric use
        /// needs parsing by the caller.
        /// </summary>
        [Column("n30_position", ColumnType.NVarChar, 191)]
        public string n30_position { get; set; }

        [Column("n30_temp", ColumnType.NVarChar, 191)]
        public string n30_temp { get; set; }

        [Column("n30_time", ColumnType.NVarChar, 191)]
        public string n30_time { get; set; }

        [Column("n30_aeratio_time", ColumnType.NVarChar, 191)]
        public string n30_aeratio_time { get; set; }

        [Column("n30_vacuum_time", ColumnType.NVarChar, 191)]
        public string n30_vacuum_time { get; set; }

        [Column("n30_up_vacuum_time", ColumnType.NVarChar, 191)]
        public string n30_up_vacuum_time { get; set; }

        [Column("n30_pressure1_delay", ColumnType.NVarChar, 191)]
        public string n30_pressure1_delay { get; set; }

        [Column("n30_pressure1_value", ColumnType.NVarChar, 191)]
        public string n30_pressure1_value { get; set; }

        [Column("n30_pressure2_delay", ColumnType.NVarChar, 191)]
        public string n30_pressure2_delay { get; set; }

        [Column("n30_pressure2_value", ColumnType.NVarChar, 191)]
        public string n30_pressure2_value { get; set; }

        [Column("n30_pressure3_delay", ColumnType.NVarChar, 191)]
        public string n30_pressure3_delay { get; set; }

        [Column("n30_pressure3_value", ColumnType.NVarChar, 191)]
        public string n30_pressure3_value { get; set; }

        /// <summary>
        /// The material groups begin here. Twenty prefixes appear in this block, in the order
        /// abglue, aglue, bglue, cell, glass, glass2, bksheet, huiliu, hulian, lframe, sframe, eva,
        /// eva2, eva3, eva4, eva5, jbox, jboxglue, frameglue, solder, and each has a lot, a part
        /// and a supcode column; visit, stamp, lucid, spec and other columns come in later blocks,
        /// but not for every prefix.
        /// </summary>
        [Column("abglue_lot", ColumnType.NVarChar, 191)]
        public string abglue_lot { get; set; }

        [Column("abglue_part", ColumnType.NVarChar, 191)]
        public string abglue_part { get; set; }

        /// <summary>
        /// abglue_visit is the material's nullable time; its stamp and lucid are in the block after
        /// solder_supcode.
        /// </summary>
        [Column("abglue_visit", ColumnType.NVarChar, 191)]
        public DateTime? abglue_visit { get; set; }

        [Column("abglue_supcode", ColumnType.NVarChar, 191)]
        public string abglue_supcode { get; set; }

        [Column("aglue_lot", ColumnType.NVarChar, 191)]
        public string aglue_lot { get; set; }

        [Column("aglue_part", ColumnType.NVarChar, 191)]
        public string aglue_part { get; set; }

        [Column("aglue_visit", ColumnType.NVarChar, 191)]
        public DateTime? aglue_visit { get; set; }

        [Column("aglue_supcode", ColumnType.NVarChar, 191)]
        public string aglue_supcode { get; set; }

        /// <summary>
        /// For example, bglue spans bglue_lot, bglue_part, bglue_visit, bglue_supcode, bglue_stamp,
        /// bglue_lucid, bglue_spec, bglue_supdesc and bglue_type, nine columns in five blocks;
        /// abglue and aglue have the same set.
        /// </summary>
        [Column("bglue_lot", ColumnType.NVarChar, 191)]
        public string bglue_lot { get; set; }

        [Column("bglue_part", ColumnType.NVarChar, 191)]
        public string bglue_part { get; set; }

        [Column("bglue_visit", ColumnType.NVarChar, 191)]
        public DateTime? bglue_visit { get; set; }

        [Column("bglue_supcode", ColumnType.NVarChar, 191)]
        public string bglue_supcode { get; set; }

        /// <summary>
        /// cell also has columns in the cell attribute block (eff, grade, large, size, type, uop,
        /// crys_type), plus cell_color, cell_spec and cell_supdesc.
        /// </summary>
        [Column("cell_lot", ColumnType.NVarChar, 191)]
        public string cell_lot { get; set; }

        [Column("cell_part", ColumnType.NVarChar, 191)]
        public string cell_part { get; set; }

        [Column("cell_visit", ColumnType.NVarChar, 191)]
        public DateTime? cell_visit { get; set; }

        [Column("cell_supcode", ColumnType.NVarChar, 191)]
        public string cell_supcode { get; set; }

        /// <summary>
        /// glass and glass2 each have size, thickness, type, width, spec, supdesc and a length
        /// column; the length columns sit in the final block, apart from the other dimensions.
        /// </summary>
        [Column("glass_lot", ColumnType.NVarChar, 191)]
        public string glass_lot { get; set; }

        [Column("glass_part", ColumnType.NVarChar, 191)]
        public string glass_part { get; set; }

        [Column("glass_visit", ColumnType.NVarChar, 191)]
        public DateTime? glass_visit { get; set; }

        [Column("glass_supcode", ColumnType.NVarChar, 191)]
        public string glass_supcode { get; set; }

        /// <summary>
        /// glass2 repeats the glass columns under its own prefix, including its own stamp, lucid,
        /// spec and supdesc.
        /// </summary>
        [Column("glass2_lot", ColumnType.NVarChar, 191)]
        public string glass2_lot { get; set; }

        [Column("glass2_part", ColumnType.NVarChar, 191)]
        public string glass2_part { get; set; }

        [Column("glass2_visit", ColumnType.NVarChar, 191)]
        public DateTime? glass2_visit { get; set; }

        [Column("glass2_supcode", ColumnType.NVarChar, 191)]
        public string glass2_supcode { get; set; }

        /// <summary>
        /// bksheet has length, width, thickness and bksheet_larghezza as separate text columns,
        /// plus spec, supdesc and bksheet_color; none of them is converted to a number in this
        /// class.
        /// </summary>
        [Column("bksheet_lot", ColumnType.NVarChar, 191)]
        public string bksheet_lot { get; set; }

        [Column("bksheet_part", ColumnType.NVarChar, 191)]
        public string bksheet_part { get; set; }

        [Column("bksheet_visit", ColumnType.NVarChar, 191)]
        public DateTime? bksheet_visit { get; set; }

        [Column("bksheet_supcode", ColumnType.NVarChar, 191)]
        public string bksheet_supcode { get; set; }

        /// <summary>
        /// huiliu and hulian each have lot, part, visit, supcode, stamp, lucid, spec, supdesc and
        /// type columns.
        /// </summary>
        [Column("huiliu_lot", ColumnType.NVarChar, 191)]
        public string huiliu_lot { get; set; }

        [Column("huiliu_part", ColumnType.NVarChar, 191)]
        public string huiliu_part { get; set; }

        [Column("huiliu_visit", ColumnType.NVarChar, 191)]
        public DateTime? huiliu_visit { get; set; }

        [Column("huiliu_supcode", ColumnType.NVarChar, 191)]
        public string huiliu_supcode { get; set; }

        [Column("hulian_lot", ColumnType.NVarChar, 191)]
        public string hulian_lot { get; set; }

        [Column("hulian_part", ColumnType.NVarChar, 191)]
        public string hulian_part { get; set; }

        [Column("hulian_visit", ColumnType.NVarChar, 191)]
        public DateTime? hulian_visit { get; set; }

        [Column("hulian_supcode", ColumnType.NVarChar, 191)]
        public string hulian_supcode { get; set; }

        /// <summary>
        /// lframe and sframe each add length, thickness, type and color columns besides spec and
        /// supdesc.
        /// </summary>
        [Column("lframe_lot", ColumnType.NVarChar, 191)]
        public string lframe_lot { get; set; }

        [Column("lframe_part", ColumnType.NVarChar, 191)]
        public string lframe_part { get; set; }

        [Column("lframe_visit", ColumnType.NVarChar, 191)]
        public DateTime? lframe_visit { get; set; }

        [Column("lframe_supcode", ColumnType.NVarChar, 191)]
        public string lframe_supcode { get; set; }

        [Column("sframe_lot", ColumnType.NVarChar, 191)]
        public string sframe_lot { get; set; }

        [Column("sframe_part", ColumnType.NVarChar, 191)]
        public string sframe_part { get; set; }

        [Column("sframe_visit", ColumnType.NVarChar, 191)]
        public DateTime? sframe_visit { get; set; }

        [Column("sframe_supcode", ColumnType.NVarChar, 191)]
        public string sframe_supcode { get; set; }

        /// <summary>
        /// eva and eva2 have length, thickness, width, spec and a larghezza column each; eva3, eva4
        /// and eva5 have none of these dimension columns, only spec and supdesc.
        /// </summary>
        [Column("eva_lot", ColumnType.NVarChar, 191)]
        public string eva_lot { get; set; }

        [Column("eva_part", ColumnType.NVarChar, 191)]
        public string eva_part { get; set; }

        [Column("eva_visit", ColumnType.NVarChar, 191)]
        public DateTime? eva_visit { get; set; }

        [Column("eva_supcode", ColumnType.NVarChar, 191)]
        public string eva_supcode { get; set; }

        /// <summary>
        /// eva2 has the same columns as eva under its own prefix, including stamp, lucid,
        /// dimensions and larghezza.
        /// </summary>
        [Column("eva2_lot", ColumnType.NVarChar, 191)]
        public string eva2_lot { get; set; }

        [Column("eva2_part", ColumnType.NVarChar, 191)]
        public string eva2_part { get; set; }

        [Column("eva2_visit", ColumnType.NVarChar, 191)]
        public DateTime? eva2_visit { get; set; }

        [Column("eva2_supcode", ColumnType.NVarChar, 191)]
        public string eva2_supcode { get; set; }

        /// <summary>
        /// eva3 has a visit column but, unlike eva and eva2, no stamp or lucid column in the stamp
        /// block.
        /// </summary>
        [Column("eva3_lot", ColumnType.NVarChar, 191)]
        public string eva3_lot { get; set; }

        [Column("eva3_part", ColumnType.NVarChar, 191)]
        public string eva3_part { get; set; }

        [Column("eva3_visit", ColumnType.NVarChar, 191)]
        public DateTime? eva3_visit { get; set; }

        [Column("eva3_supcode", ColumnType.NVarChar, 191)]
        public string eva3_supcode { get; set; }

        /// <summary>
        /// eva4 and eva5 have only lot, part and supcode in this block, with no visit column, and
        /// no stamp or lucid either; code that walks every material by prefix and expects _visit,
        /// _stamp or _lucid properties must allow these to be absent.
        /// </summary>
        [Column("eva4_lot", ColumnType.NVarChar, 191)]
        public string eva4_lot { get; set; }

        [Column("eva4_part", ColumnType.NVarChar, 191)]
        public string eva4_part { get; set; }

        [Column("eva4_supcode", ColumnType.NVarChar, 191)]
        public string eva4_supcode { get; set; }

        [Column("eva5_lot", ColumnType.NVarChar, 191)]
        public string eva5_lot { get; set; }

        [Column("eva5_part", ColumnType.NVarChar, 191)]
        public string eva5_part { get; set; }

        [Column("eva5_supcode", ColumnType.NVarChar, 191)]
        public string eva5_supcode { get; set; }

        /// <summary>
        /// jbox has the standard lot, part, visit and supcode columns here, with stamp, lucid,
        /// spec, supdesc and three attribute columns further down.
        /// </summary>
        [Column("jbox_lot", ColumnType.NVarChar, 191)]
        public string jbox_lot { get; set; }

        [Column("jbox_part", ColumnType.NVarChar, 191)]
        public string jbox_part { get; set; }

        [Column("jbox_visit", ColumnType.NVarChar, 191)]
        public DateTime? jbox_visit { get; set; }

        [Column("jbox_supcode", ColumnType.NVarChar, 191)]
        public string jbox_supcode { get; set; }

        /// <summary>
        /// jboxglue and frameglue each have a type column in the final block, as abglue, aglue and
        /// bglue do.
        /// </summary>
        [Column("jboxglue_lot", ColumnType.NVarChar, 191)]
        public string jboxglue_lot { get; set; }

        [Column("jboxglue_part", ColumnType.NVarChar, 191)]
        public string jboxglue_part { get; set; }

        [Column("jboxglue_visit", ColumnType.NVarChar, 191)]
        public DateTime? jboxglue_visit { get; set; }

        [Column("jboxglue_supcode", ColumnType.NVarChar, 191)]
        public string jboxglue_supcode { get; set; }

        [Column("frameglue_lot", ColumnType.NVarChar, 191)]
        public string frameglue_lot { get; set; }

        [Column("frameglue_part", ColumnType.NVarChar, 191)]
        public string frameglue_part { get; set; }

        [Column("frameglue_visit", ColumnType.NVarChar, 191)]
        public DateTime? frameglue_visit { get; set; }

        [Column("frameglue_supcode", ColumnType.NVarChar, 191)]
        public string frameglue_supcode { get; set; }

        /// <summary>
        /// solder is the last material in every material block.
        /// </summary>
        [Column("solder_lot", ColumnType.NVarChar, 191)]
        public string solder_lot { get; set; }

        [Column("solder_part", ColumnType.NVarChar, 191)]
        public string solder_part { get; set; }

        [Column("solder_visit", ColumnType.NVarChar, 191)]
        public DateTime? solder_visit { get; set; }

        [Column("solder_supcode", ColumnType.NVarChar, 191)]
        public string solder_supcode { get; set; }

        /// <summary>
        /// Stamps and lucids for the materials, in the same order as the lot block but without
        /// eva3, eva4 and eva5; seventeen prefixes appear here.
        /// </summary>
        [Column("abglue_stamp", ColumnType.Long)]
        public long abglue_stamp { get; set; }

        [Column("abglue_lucid", ColumnType.NVarChar, 191)]
        public string abglue_lucid { get; set; }

        [Column("aglue_stamp", ColumnType.Long)]
        public long aglue_stamp { get; set; }

        [Column("aglue_lucid", ColumnType.NVarChar, 191)]
        public string aglue_lucid { get; set; }

        [Column("bglue_stamp", ColumnType.Long)]
        public long bglue_stamp { get; set; }

        [Column("bglue_lucid", ColumnType.NVarChar, 191)]
        public string bglue_lucid { get; set; }

        [Column("cell_stamp", ColumnType.Long)]
        public long cell_stamp { get; set; }

        [Column("cell_lucid", ColumnType.NVarChar, 191)]
        public string cell_lucid { get; set; }

        [Column("glass_stamp", ColumnType.Long)]
        public long glass_stamp { get; set; }

        [Column("glass_lucid", ColumnType.NVarChar, 191)]
        public string glass_lucid { get; set; }

        [Column("glass2_stamp", ColumnType.Long)]
        public long glass2_stamp { get; set; }

        [Column("glass2_lucid", ColumnType.NVarChar, 191)]
        public string glass2_lucid { get; set; }

        [Column("bksheet_stamp", ColumnType.Long)]
        public long bksheet_stamp { get; set; }

        [Column("bksheet_lucid", ColumnType.NVarChar, 191)]
        public string bksheet_lucid { get; set; }

        [Column("huiliu_stamp", ColumnType.Long)]
        public long huiliu_stamp { get; set; }

        [Column("huiliu_lucid", ColumnType.NVarChar, 191)]
        public string huiliu_lucid { get; set; }

        [Column("hulian_stamp", ColumnType.Long)]
        public long hulian_stamp { get; set; }

        [Column("hulian_lucid", ColumnType.NVarChar, 191)]
        public string hulian_lucid { get; set; }

        [Column("lframe_stamp", ColumnType.Long)]
        public long lframe_stamp { get; set; }

        [Column("lframe_lucid", ColumnType.NVarChar, 191)]
        public string lframe_lucid { get; set; }

        [Column("sframe_stamp", ColumnType.Long)]
        public long sframe_stamp { get; set; }

        [Column("sframe_lucid", ColumnType.NVarChar, 191)]
        public string sframe_lucid { get; set; }

        [Column("eva_stamp", ColumnType.Long)]
        public long eva_stamp { get; set; }

        [Column("eva_lucid", ColumnType.NVarChar, 191)]
        public string eva_lucid { get; set; }

        [Column("eva2_stamp", ColumnType.Long)]
        public long eva2_stamp { get; set; }

        [Column("eva2_lucid", ColumnType.NVarChar, 191)]
        public string eva2_lucid { get; set; }

        [Column("jbox_stamp", ColumnType.Long)]
        public long jbox_stamp { get; set; }

        [Column("jbox_lucid", ColumnType.NVarChar, 191)]
        public string jbox_lucid { get; set; }

        [Column("jboxglue_stamp", ColumnType.Long)]
        public long jboxglue_stamp { get; set; }

        [Column("jboxglue_lucid", ColumnType.NVarChar, 191)]
        public string jboxglue_lucid { get; set; }

        [Column("frameglue_stamp", ColumnType.Long)]
        public long frameglue_stamp { get; set; }

        [Column("frameglue_lucid", ColumnType.NVarChar, 191)]
        public string frameglue_lucid { get; set; }

        [Column("solder_stamp", ColumnType.Long)]
        public long solder_stamp { get; set; }

        [Column("solder_lucid", ColumnType.NVarChar, 191)]
        public string solder_lucid { get; set; }

        /// <summary>
        /// The EL groups qel, mel and hel begin here with a nullable visit time, workstation id,
        /// user name and a text grade; each also has stamp and lucid, the five descriptor columns,
        /// and nickname, shift_type and shift_desc further down, fourteen columns per group.
        /// </summary>
        [Column("qel_visit", ColumnType.NVarChar, 191)]
        public DateTime? qel_visit { get; set; }

        [Column("qel_wks_id", ColumnType.NVarChar, 191)]
        public string qel_wks_id { get; set; }

        [Column("qel_username", ColumnType.NVarChar, 191)]
        public string qel_username { get; set; }

        /// <summary>
        /// qel_grade, mel_grade and hel_grade are text, and nothing in this class derives serial_el
        /// from them.
        /// </summary>
        [Column("qel_grade", ColumnType.NVarChar, 191)]
        public string qel_grade { get; set; }

        /// <summary>
        /// For example, mel spans mel_visit, mel_wks_id, mel_username, mel_grade, mel_stamp,
        /// mel_lucid, mel_wks_desc, mel_area_code, mel_area_desc, mel_line_id, mel_line_desc,
        /// mel_nickname, mel_shift_type and mel_shift_desc, in four blocks.
        /// </summary>
        [Column("mel_visit", ColumnType.NVarChar, 191)]
        public DateTime? mel_visit { get; set; }

        [Column("mel_wks_id", ColumnType.NVarChar, 191)]
        public string mel_wks_id { get; set; }

        [Column("mel_username", ColumnType.NVarChar, 191)]
        public string mel_username { get; set; }

        [Column("mel_grade", ColumnType.NVarChar, 191)]
        public string mel_grade { get; set; }

        [Column("hel_visit", ColumnType.NVarChar, 191)]
        public DateTime? hel_visit { get; set; }

        [Column("hel_wks_id", ColumnType.NVarChar, 191)]
        public string hel_wks_id { get; set; }

        [Column("hel_username", ColumnType.NVarChar, 191)]
        public string hel_username { get; set; }

        [Column("hel_grade", ColumnType.NVarChar, 191)]
        public string hel_grade { get; set; }

        /// <summary>
        /// Stamps and lucids for qel, mel and hel, in that order.
        /// </summary>
        [Column("qel_stamp", ColumnType.Long)]
        public long qel_stamp { get; set; }

        [Column("qel_lucid", ColumnType.NVarChar, 191)]
        public string qel_lucid { get; set; }

        [Column("mel_stamp", ColumnType.Long)]
        public long mel_stamp { get; set; }

        [Column("mel_lucid", ColumnType.NVarChar, 191)]
        public string mel_lucid { get; set; }

        [Column("hel_stamp", ColumnType.Long)]
        public long hel_stamp { get; set; }

        [Column("hel_lucid", ColumnType.NVarChar, 191)]
        public string hel_lucid { get; set; }

        /// <summary>
        /// The IV group starts here; its columns carry the same names and property types as the iv_
        /// columns of SampleIV, less iv_aiid and iv_serial_nbr, so one reading can be moved between
        /// the two classes by matching names. Its descriptors, nickname and shift columns come
        /// later, after the station line_desc block.
        /// </summary>
        [Column("iv_visit", ColumnType.NVarChar, 191)]
        public DateTime? iv_visit { get; set; }

        [Column("iv_wks_id", ColumnType.NVarChar, 191)]
        public string iv_wks_id { get; set; }

        /// <summary>
        /// Each IV measurement is a non-nullable double on a column declared NVarChar 191, so an
        /// object whose reading was never set holds 0 in every one of them, which looks the same as
        /// a measured zero.
        /// </summary>
        [Column("iv_pmax", ColumnType.NVarChar, 191)]
        public double iv_pmax { get; set; }

        [Column("iv_voc", ColumnType.NVarChar, 191)]
        public double iv_voc { get; set; }

        [Column("iv_isc", ColumnType.NVarChar, 191)]
        public double iv_isc { get; set; }

        [Column("iv_ipm", ColumnType.NVarChar, 191)]
        public double iv_ipm { get; set; }

        [Column("iv_vpm", ColumnType.NVarChar, 191)]
        public double iv_vpm { get; set; }

        [Column("iv_ff", ColumnType.NVarChar, 191)]
        public double iv_ff { get; set; }

        /// <summary>
        /// iv_eff, iv_rs, iv_rsh, iv_sun_ref and iv_std_isc have no counterpart among SampleIV's
        /// sample_ columns, only among its iv_ columns.
        /// </summary>
        [Column("iv_eff", ColumnType.NVarChar, 191)]
        public double iv_eff { get; set; }

        [Column("iv_rs", ColumnType.NVarChar, 191)]
        public double iv_rs { get; set; }

        [Column("iv_rsh", ColumnType.NVarChar, 191)]
        public double iv_rsh { get; set; }

        [Column("iv_sun_ref", ColumnType.NVarChar, 191)]
        public double iv_sun_ref { get; set; }

        [Column("iv_std_isc", ColumnType.NVarChar, 191)]
        public double iv_std_isc { get; set; }

        /// <summary>
        /// iv_env_temp is declared before iv_surf_temp here and after it in SampleIV; they remain
        /// separate columns with distinct names.
        /// </summary>
        [Column("iv_env_temp", ColumnType.NVarChar, 191)]
        public double iv_env_temp { get; set; }

        [Column("iv_surf_temp", ColumnType.NVarChar, 191)]
        public double iv_surf_temp { get; set; }

        /// <summary>
        /// iv_username, iv_stamp and iv_lucid close this block; iv_nickname, iv_shift_type and
        /// iv_shift_desc are declared much later, after the station nickname block.
        /// </summary>
        [Column("iv_username", ColumnType.NVarChar, 191)]
        public string iv_username { get; set; }

        [Column("iv_stamp", ColumnType.Long)]
        public long iv_stamp { get; set; }

        [Column("iv_lucid", ColumnType.NVarChar, 191)]
        public string iv_lucid { get; set; }

        /// <summary>
        /// cell_eff is text, while iv_eff above is a double, so the two _eff columns need a
        /// conversion before they can be compared.
        /// </summary>
        [Column("cell_eff", ColumnType.NVarChar, 191)]
        public string cell_eff { get; set; }

        [Column("cell_grade", ColumnType.NVarChar, 191)]
        public string cell_grade { get; set; }

        [Column("cell_large", ColumnType.NVarChar, 191)]
        public string cell_large { get; set; }

        [Column("cell_size", ColumnType.NVarChar, 191)]
        public string cell_size { get; set; }

        /// <summary>
        /// cell_type is in this block, not in the final block where the type columns of abglue,
        /// aglue, bglue, frameglue, huiliu, hulian, jbox and jboxglue sit.
        /// </summary>
        [Column("cell_type", ColumnType.NVarChar, 191)]
        public string cell_type { get; set; }

        [Column("cell_uop", ColumnType.NVarChar, 191)]
        public string cell_uop { get; set; }

        /// <summary>
        /// cell_crys_type is separate from cell_type, and Product keeps its own prd_crys column.
        /// </summary>
        [Column("cell_crys_type", ColumnType.NVarChar, 191)]
        public string cell_crys_type { get; set; }

        /// <summary>
        /// Material attribute columns for bksheet, eva, eva2, glass, glass2, lframe, jbox and
        /// sframe follow, all text; some of these materials have further length, larghezza, type or
        /// color columns in the final block.
        /// </summary>
        [Column("bksheet_length", ColumnType.NVarChar, 191)]
        public string bksheet_length { get; set; }

        [Column("bksheet_width", ColumnType.NVarChar, 191)]
        public string bksheet_width { get; set; }

        [Column("bksheet_thickness", ColumnType.NVarChar, 191)]
        public string bksheet_thickness { get; set; }

        /// <summary>
        /// bksheet_larghezza is a column distinct from bksheet_width; both exist, so code that
        /// writes one leaves the other unset.
        /// </summary>
        [Column("bksheet_larghezza", ColumnType.NVarChar, 191)]
        public string bksheet_larghezza { get; set; }

        [Column("eva_length", ColumnType.NVarChar, 191)]
        public string eva_length { get; set; }

        [Column("eva_thickness", ColumnType.NVarChar, 191)]
        public string eva_thickness { get; set; }

        [Column("eva_width", ColumnType.NVarChar, 191)]
        public string eva_width { get; set; }

        /// <summary>
        /// eva_spec and eva2_spec sit with their dimensions here rather than in the spec block
        /// below, which holds the spec column of every other material except solder.
        /// </summary>
        [Column("eva_spec", ColumnType.NVarChar, 191)]
        public string eva_spec { get; set; }

        [Column("eva2_length", ColumnType.NVarChar, 191)]
        public string eva2_length { get; set; }

        [Column("eva2_thickness", ColumnType.NVarChar, 191)]
        public string eva2_thickness { get; set; }

        [Column("eva2_width", ColumnType.NVarChar, 191)]
        public string eva2_width { get; set; }

        [Column("eva2_spec", ColumnType.NVarChar, 191)]
        public string eva2_spec { get; set; }

        [Column("glass_size", ColumnType.NVarChar, 191)]
        public string glass_size { get; set; }

        [Column("glass_thickness", ColumnType.NVarChar, 191)]
        public string glass_thickness { get; set; }

        [Column("glass_type", ColumnType.NVarChar, 191)]
        public string glass_type { get; set; }

        [Column("glass_width", ColumnType.NVarChar, 191)]
        public string glass_width { get; set; }

        [Column("glass2_size", ColumnType.NVarChar, 191)]
        public string glass2_size { get; set; }

        [Column("glass2_thickness", ColumnType.NVarChar, 191)]
        public string glass2_thickness { get; set; }

        [Column("glass2_type", ColumnType.NVarChar, 191)]
        public string glass2_type { get; set; }

        [Column("glass2_width", ColumnType.NVarChar, 191)]
        public string glass2_width { get; set; }

        /// <summary>
        /// lframe_length, lframe_thickness and lframe_type lie here while lframe_color lies in the
        /// final block; sframe follows the same split.
        /// </summary>
        [Column("lframe_length", ColumnType.NVarChar, 191)]
        public string lframe_length { get; set; }

        [Column("lframe_thickness", ColumnType.NVarChar, 191)]
        public string lframe_thickness { get; set; }

        [Column("lframe_type", ColumnType.NVarChar, 191)]
        public string lframe_type { get; set; }

        /// <summary>
        /// jbox_diodetype and jbox_wirelength are text; jbox_type lies in the final block.
        /// </summary>
        [Column("jbox_diodetype", ColumnType.NVarChar, 191)]
        public string jbox_diodetype { get; set; }

        [Column("jbox_wirelength", ColumnType.NVarChar, 191)]
        public string jbox_wirelength { get; set; }

        [Column("sframe_length", ColumnType.NVarChar, 191)]
        public string sframe_length { get; set; }

        [Column("sframe_thickness", ColumnType.NVarChar, 191)]
        public string sframe_thickness { get; set; }

        [Column("sframe_type", ColumnType.NVarChar, 191)]
        public string sframe_type { get; set; }

        /// <summary>
        /// cell_color has the same column name as Pallet.cell_color; both are text, 191 wide.
        /// </summary>
        [Column("cell_color", ColumnType.NVarChar, 191)]
        public string cell_color { get; set; }

        /// <summary>
        /// The spec block lists materials in alphabetical order rather than the order of the lot
        /// block, and the supdesc block after it does the same.
        /// </summary>
        [Column("abglue_spec", ColumnType.NVarChar, 191)]
        public string abglue_spec { get; set; }

        [Column("aglue_spec", ColumnType.NVarChar, 191)]
        public string aglue_spec { get; set; }

        [Column("bglue_spec", ColumnType.NVarChar, 191)]
        public string bglue_spec { get; set; }

        [Column("bksheet_spec", ColumnType.NVarChar, 191)]
        public string bksheet_spec { get; set; }

        /// <summary>
        /// cell_spec is separate from cell_type and cell_crys_type; all three are text.
        /// </summary>
        [Column("cell_spec", ColumnType.NVarChar, 191)]
        public string cell_spec { get; set; }

        [Column("eva3_spec", ColumnType.NVarChar, 191)]
        public string eva3_spec { get; set; }

        [Column("eva4_spec", ColumnType.NVarChar, 191)]
        public string eva4_spec { get; set; }

        [Column("eva5_spec", ColumnType.NVarChar, 191)]
        public string eva5_spec { get; set; }

        [Column("frameglue_spec", ColumnType.NVarChar, 191)]
        public string frameglue_spec { get; set; }

        [Column("glass_spec", ColumnType.NVarChar, 191)]
        public string glass_spec { get; set; }

        [Column("glass2_spec", ColumnType.NVarChar, 191)]
        public string glass2_spec { get; set; }

        [Column("huiliu_spec", ColumnType.NVarChar, 191)]
        public string huiliu_spec { get; set; }

        [Column("hulian_spec", ColumnType.NVarChar, 191)]
        public string hulian_spec { get; set; }

        [Column("jbox_spec", ColumnType.NVarChar, 191)]
        public string jbox_spec { get; set; }

        [Column("jboxglue_spec", ColumnType.NVarChar, 191)]
        public string jboxglue_spec { get; set; }

        [Column("lframe_spec", ColumnType.NVarChar, 191)]
        public string lframe_spec { get; set; }

        [Column("sframe_spec", ColumnType.NVarChar, 191)]
        public string sframe_spec { get; set; }

        /// <summary>
        /// solder_type sits in the spec block in solder's place; solder has no _spec column.
        /// </summary>
        [Column("solder_type", ColumnType.NVarChar, 191)]
        public string solder_type { get; set; }

        /// <summary>
        /// Like lot, part and supcode, supdesc exists for all twenty materials; it is text, kept
        /// apart from the supcode column of the lot block.
        /// </summary>
        [Column("abglue_supdesc", ColumnType.NVarChar, 191)]
        public string abglue_supdesc { get; set; }

        [Column("aglue_supdesc", ColumnType.NVarChar, 191)]
        public string aglue_supdesc { get; set; }

        [Column("bglue_supdesc", ColumnType.NVarChar, 191)]
        public string bglue_supdesc { get; set; }

        [Column("bksheet_supdesc", ColumnType.NVarChar, 191)]
        public string bksheet_supdesc { get; set; }

        [Column("cell_supdesc", ColumnType.NVarChar, 191)]
        public string cell_supdesc { get; set; }

        [Column("eva_supdesc", ColumnType.NVarChar, 191)]
        public string eva_supdesc { get; set; }

        [Column("eva2_supdesc", ColumnType.NVarChar, 191)]
        public string eva2_supdesc { get; set; }

        [Column("eva3_supdesc", ColumnType.NVarChar, 191)]
        public string eva3_supdesc { get; set; }

        [Column("eva4_supdesc", ColumnType.NVarChar, 191)]
        public string eva4_supdesc { get; set; }

        [Column("eva5_supdesc", ColumnType.NVarChar, 191)]
        public string eva5_supdesc { get; set; }

        [Column("frameglue_supdesc", ColumnType.NVarChar, 191)]
        public string frameglue_supdesc { get; set; }

        [Column("glass_supdesc", ColumnType.NVarChar, 191)]
        public string glass_supdesc { get; set; }

        [Column("glass2_supdesc", ColumnType.NVarChar, 191)]
        public string glass2_supdesc { get; set; }

        [Column("huiliu_supdesc", ColumnType.NVarChar, 191)]
        public string huiliu_supdesc { get; set; }

        [Column("hulian_supdesc", ColumnType.NVarChar, 191)]
        public string hulian_supdesc { get; set; }

        [Column("jbox_supdesc", ColumnType.NVarChar, 191)]
        public string jbox_supdesc { get; set; }

        [Column("jboxglue_supdesc", ColumnType.NVarChar, 191)]
        public string jboxglue_supdesc { get; set; }

        [Column("lframe_supdesc", ColumnType.NVarChar, 191)]
        public string lframe_supdesc { get; set; }

        [Column("sframe_supdesc", ColumnType.NVarChar, 191)]
        public string sframe_supdesc { get; set; }

        [Column("solder_supdesc", ColumnType.NVarChar, 191)]
        public string solder_supdesc { get; set; }

        /// <summary>
        /// Station descriptor blocks begin: wks_desc, then area_code, area_desc, line_id and
        /// line_desc, each listing the seven stations in the order of the visit block.
        /// </summary>
        [Column("m10_wks_desc", ColumnType.NVarChar, 191)]
        public string m10_wks_desc { get; set; }

        [Column("m15_wks_desc", ColumnType.NVarChar, 191)]
        public string m15_wks_desc { get; set; }

        [Column("n30_wks_desc", ColumnType.NVarChar, 191)]
        public string n30_wks_desc { get; set; }

        [Column("n40_wks_desc", ColumnType.NVarChar, 191)]
        public string n40_wks_desc { get; set; }

        [Column("m45_wks_desc", ColumnType.NVarChar, 191)]
        public string m45_wks_desc { get; set; }

        [Column("n50_wks_desc", ColumnType.NVarChar, 191)]
        public string n50_wks_desc { get; set; }

        [Column("n60_wks_desc", ColumnType.NVarChar, 191)]
        public string n60_wks_desc { get; set; }

        /// <summary>
        /// Area codes for the seven stations, in station order; their descriptions follow in the
        /// next block.
        /// </summary>
        [Column("m10_area_code", ColumnType.NVarChar, 191)]
        public string m10_area_code { get; set; }

        [Column("m15_area_code", ColumnType.NVarChar, 191)]
        public string m15_area_code { get; set; }

        [Column("n30_area_code", ColumnType.NVarChar, 191)]
        public string n30_area_code { get; set; }

        [Column("n40_area_code", ColumnType.NVarChar, 191)]
        public string n40_area_code { get; set; }

        [Column("m45_area_code", ColumnType.NVarChar, 191)]
        public string m45_area_code { get; set; }

        [Column("n50_area_code", ColumnType.NVarChar, 191)]
        public string n50_area_code { get; set; }

        [Column("n60_area_code", ColumnType.NVarChar, 191)]
        public string n60_area_code { get; set; }

        [Column("m10_area_desc", ColumnType.NVarChar, 191)]
        public string m10_area_desc { get; set; }

        [Column("m15_area_desc", ColumnType.NVarChar, 191)]
        public string m15_area_desc { get; set; }

        [Column("n30_area_desc", ColumnType.NVarChar, 191)]
        public string n30_area_desc { get; set; }

        [Column("n40_area_desc", ColumnType.NVarChar, 191)]
        public string n40_area_desc { get; set; }

        [Column("m45_area_desc", ColumnType.NVarChar, 191)]
        public string m45_area_desc { get; set; }

        [Column("n50_area_desc", ColumnType.NVarChar, 191)]
        public string n50_area_desc { get; set; }

        [Column("n60_area_desc", ColumnType.NVarChar, 191)]
        public string n60_area_desc { get; set; }

        /// <summary>
        /// Line ids and then line descriptions for the seven stations, again in station order.
        /// </summary>
        [Column("m10_line_id", ColumnType.NVarChar, 191)]
        public string m10_line_id { get; set; }

        [Column("m15_line_id", ColumnType.NVarChar, 191)]
        public string m15_line_id { get; set; }

        [Column("n30_line_id", ColumnType.NVarChar, 191)]
        public string n30_line_id { get; set; }

        [Column("n40_line_id", ColumnType.NVarChar, 191)]
        public string n40_line_id { get; set; }

        [Column("m45_line_id", ColumnType.NVarChar, 191)]
        public string m45_line_id { get; set; }

        [Column("n50_line_id", ColumnType.NVarChar, 191)]
        public string n50_line_id { get; set; }

        [Column("n60_line_id", ColumnType.NVarChar, 191)]
        public string n60_line_id { get; set; }

        [Column("m10_line_desc", ColumnType.NVarChar, 191)]
        public string m10_line_desc { get; set; }

        [Column("m15_line_desc", ColumnType.NVarChar, 191)]
        public string m15_line_desc { get; set; }

        [Column("n30_line_desc", ColumnType.NVarChar, 191)]
        public string n30_line_desc { get; set; }

        [Column("n40_line_desc", ColumnType.NVarChar, 191)]
        public string n40_line_desc { get; set; }

        [Column("m45_line_desc", ColumnType.NVarChar, 191)]
        public string m45_line_desc { get; set; }

        [Column("n50_line_desc", ColumnType.NVarChar, 191)]
        public string n50_line_desc { get; set; }

        [Column("n60_line_desc", ColumnType.NVarChar, 191)]
        public string n60_line_desc { get; set; }

        /// <summary>
        /// The IV descriptors sit here, between the station and EL descriptors, rather than beside
        /// iv_wks_id in the IV block.
        /// </summary>
        [Column("iv_wks_desc", ColumnType.NVarChar, 191)]
        public string iv_wks_desc { get; set; }

        [Column("iv_area_code", ColumnType.NVarChar, 191)]
        public string iv_area_code { get; set; }

        [Column("iv_area_desc", ColumnType.NVarChar, 191)]
        public string iv_area_desc { get; set; }

        [Column("iv_line_id", ColumnType.NVarChar, 191)]
        public string iv_line_id { get; set; }

        [Column("iv_line_desc", ColumnType.NVarChar, 191)]
        public string iv_line_desc { get; set; }

        /// <summary>
        /// EL descriptors for qel, mel and hel, five columns each, in the same wks_desc, area_code,
        /// area_desc, line_id, line_desc order as the stations.
        /// </summary>
        [Column("qel_wks_desc", ColumnType.NVarChar, 191)]
        public string qel_wks_desc { get; set; }

        [Column("qel_area_code", ColumnType.NVarChar, 191)]
        public string qel_area_code { get; set; }

        [Column("qel_area_desc", ColumnType.NVarChar, 191)]
        public string qel_area_desc { get; set; }

        [Column("qel_line_id", ColumnType.NVarChar, 191)]
        public string qel_line_id { get; set; }

        [Column("qel_line_desc", ColumnType.NVarChar, 191)]
        public string qel_line_desc { get; set; }

        [Column("mel_wks_desc", ColumnType.NVarChar, 191)]
        public string mel_wks_desc { get; set; }

        [Column("mel_area_code", ColumnType.NVarChar, 191)]
        public string mel_area_code { get; set; }

        [Column("mel_area_desc", ColumnType.NVarChar, 191)]
        public string mel_area_desc { get; set; }

        [Column("mel_line_id", ColumnType.NVarChar, 191)]
        public string mel_line_id { get; set; }

        [Column("mel_line_desc", ColumnType.NVarChar, 191)]
        public string mel_line_desc { get; set; }

        [Column("hel_wks_desc", ColumnType.NVarChar, 191)]
        public string hel_wks_desc { get; set; }

        [Column("hel_area_code", ColumnType.NVarChar, 191)]
        public string hel_area_code { get; set; }

        [Column("hel_area_desc", ColumnType.NVarChar, 191)]
        public string hel_area_desc { get; set; }

        [Column("hel_line_id", ColumnType.NVarChar, 191)]
        public string hel_line_id { get; set; }

        [Column("hel_line_desc", ColumnType.NVarChar, 191)]
        public string hel_line_desc { get; set; }

        /// <summary>
        /// Nicknames for the seven stations, apart from the _username columns of the visit block;
        /// both are text and this class does not fill one from the other.
        /// </summary>
        [Column("m10_nickname", ColumnType.NVarChar, 191)]
        public string m10_nickname { get; set; }

        [Column("m15_nickname", ColumnType.NVarChar, 191)]
        public string m15_nickname { get; set; }

        [Column("n30_nickname", ColumnType.NVarChar, 191)]
        public string n30_nickname { get; set; }

        [Column("n40_nickname", ColumnType.NVarChar, 191)]
        public string n40_nickname { get; set; }

        [Column("m45_nickname", ColumnType.NVarChar, 191)]
        public string m45_nickname { get; set; }

        [Column("n50_nickname", ColumnType.NVarChar, 191)]
        public string n50_nickname { get; set; }

        [Column("n60_nickname", ColumnType.NVarChar, 191)]
        public string n60_nickname { get; set; }

        /// <summary>
        /// IV nickname, shift type and shift description, then the same three for qel, mel and hel.
        /// </summary>
        [Column("iv_nickname", ColumnType.NVarChar, 191)]
        public string iv_nickname { get; set; }

        [Column("iv_shift_type", ColumnType.NVarChar, 191)]
        public string iv_shift_type { get; set; }

        [Column("iv_shift_desc", ColumnType.NVarChar, 191)]
        public string iv_shift_desc { get; set; }

        [Column("qel_nickname", ColumnType.NVarChar, 191)]
        public string qel_nickname { get; set; }

        [Column("qel_shift_type", ColumnType.NVarChar, 191)]
        public string qel_shift_type { get; set; }

        [Column("qel_shift_desc", ColumnType.NVarChar, 191)]
        public string qel_shift_desc { get; set; }

        [Column("mel_nickname", ColumnType.NVarChar, 191)]
        public string mel_nickname { get; set; }

        [Column("mel_shift_type", ColumnType.NVarChar, 191)]
        public string mel_shift_type { get; set; }

        [Column("mel_shift_desc", ColumnType.NVarChar, 191)]
        public string mel_shift_desc { get; set; }

        [Column("hel_nickname", ColumnType.NVarChar, 191)]
        public string hel_nickname { get; set; }

        [Column("hel_shift_type", ColumnType.NVarChar, 191)]
        public string hel_shift_type { get; set; }

        [Column("hel_shift_desc", ColumnType.NVarChar, 191)]
        public string hel_shift_desc { get; set; }

        /// <summary>
        /// Shift descriptions for the seven stations; their shift types are in the visit block, so
        /// the two parts of a station's shift data are far apart.
        /// </summary>
        [Column("m10_shift_desc", ColumnType.NVarChar, 191)]
        public string m10_shift_desc { get; set; }

        [Column("m15_shift_desc", ColumnType.NVarChar, 191)]
        public string m15_shift_desc { get; set; }

        [Column("n30_shift_desc", ColumnType.NVarChar, 191)]
        public string n30_shift_desc { get; set; }

        [Column("n40_shift_desc", ColumnType.NVarChar, 191)]
        public string n40_shift_desc { get; set; }

        [Column("m45_shift_desc", ColumnType.NVarChar, 191)]
        public string m45_shift_desc { get; set; }

        [Column("n50_shift_desc", ColumnType.NVarChar, 191)]
        public string n50_shift_desc { get; set; }

        [Column("n60_shift_desc", ColumnType.NVarChar, 191)]
        public string n60_shift_desc { get; set; }

        /// <summary>
        /// The final block mixes type, color, larghezza and length columns for several materials,
        /// ordered by column name rather than by kind.
        /// </summary>
        [Column("abglue_type", ColumnType.NVarChar, 191)]
        public string abglue_type { get; set; }

        [Column("aglue_type", ColumnType.NVarChar, 191)]
        public string aglue_type { get; set; }

        [Column("bglue_type", ColumnType.NVarChar, 191)]
        public string bglue_type { get; set; }

        [Column("bksheet_color", ColumnType.NVarChar, 191)]
        public string bksheet_color { get; set; }

        [Column("eva2_larghezza", ColumnType.NVarChar, 191)]
        public string eva2_larghezza { get; set; }

        [Column("eva_larghezza", ColumnType.NVarChar, 191)]
        public string eva_larghezza { get; set; }

        [Column("frameglue_type", ColumnType.NVarChar, 191)]
        public string frameglue_type { get; set; }

        /// <summary>
        /// glass2_length and glass_length complete the glass dimensions begun with glass_size and
        /// glass_width.
        /// </summary>
        [Column("glass2_length", ColumnType.NVarChar, 191)]
        public string glass2_length { get; set; }

        [Column("glass_length", ColumnType.NVarChar, 191)]
        public string glass_length { get; set; }

        [Column("huiliu_type", ColumnType.NVarChar, 191)]
        public string huiliu_type { get; set; }

        [Column("hulian_type", ColumnType.NVarChar, 191)]
        public string hulian_type { get; set; }

        [Column("jbox_type", ColumnType.NVarChar, 191)]
        public string jbox_type { get; set; }

        [Column("jboxglue_type", ColumnType.NVarChar, 191)]
        public string jboxglue_type { get; set; }

        /// <summary>
        /// lframe_color and sframe_color close the class; serial_color, cell_color and
        /// bksheet_color are the other color columns on this row.
        /// </summary>
        [Column("lframe_color", ColumnType.NVarChar, 191)]
        public string lframe_color { get; set; }

        [Column("sframe_color", ColumnType.NVarChar, 191)]
        public string sframe_color { get; set; }

    }

}
