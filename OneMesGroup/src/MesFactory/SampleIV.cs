/*
 * Maps one sample_iv row that pairs stored sample values (the sample_ columns) with one IV reading
 * (the iv_ columns). The iv_ columns use the same names and property types as the iv_ columns on
 * Serial, plus iv_aiid and iv_serial_nbr, so code that copies a reading between the two classes
 * can match them by name. Every measurement is a double property on a column declared NVarChar
 * 191.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>标准组件的 IV 测试：标准组件的标称值和它的一次 IV 测试结果。</summary>
    [Serializable]
    [Table("sample_iv", "mes_factory")]
    public class SampleIV : FactoryRecord
    {

        /// <summary>
        /// sample_id is a Long and sample_sn is text; the six sample_ values below share their
        /// suffixes with six iv_ columns: pmax, voc, isc, vpm, ipm and ff.
        /// </summary>
        [Column("sample_id", ColumnType.Long)]
        public long sample_id { get; set; }

        [Column("sample_sn", ColumnType.NVarChar, 191)]
        public string sample_sn { get; set; }

        /// <summary>
        /// The sample_ and iv_ measurements are non-nullable doubles, so an object whose values
        /// were never set holds 0 in each, which looks the same as a measured zero.
        /// </summary>
        [Column("sample_pmax", ColumnType.NVarChar, 191)]
        public double sample_pmax { get; set; }

        [Column("sample_voc", ColumnType.NVarChar, 191)]
        public double sample_voc { get; set; }

        [Column("sample_isc", ColumnType.NVarChar, 191)]
        public double sample_isc { get; set; }

        [Column("sample_vpm", ColumnType.NVarChar, 191)]
        public double sample_vpm { get; set; }

        [Column("sample_ipm", ColumnType.NVarChar, 191)]
        public double sample_ipm { get; set; }

        [Column("sample_ff", ColumnType.NVarChar, 191)]
        public double sample_ff { get; set; }

        /// <summary>
        /// iv_aiid is a Long, like Qc.aiid.
        /// </summary>
        [Column("iv_aiid", ColumnType.Long)]
        public long iv_aiid { get; set; }

        [Column("iv_serial_nbr", ColumnType.NVarChar, 191)]
        public string iv_serial_nbr { get; set; }

        /// <summary>
        /// iv_visit is the only nullable value type in the class, a DateTime? on an NVarChar 191
        /// column, and goes by prefix with iv_stamp and iv_lucid.
        /// </summary>
        [Column("iv_visit", ColumnType.NVarChar, 191)]
        public DateTime? iv_visit { get; set; }

        [Column("iv_stamp", ColumnType.Long)]
        public long iv_stamp { get; set; }

        [Column("iv_lucid", ColumnType.NVarChar, 191)]
        public string iv_lucid { get; set; }

        [Column("iv_wks_id", ColumnType.NVarChar, 191)]
        public string iv_wks_id { get; set; }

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

        [Column("iv_username", ColumnType.NVarChar, 191)]
        public string iv_username { get; set; }

        [Column("iv_nickname", ColumnType.NVarChar, 191)]
        public string iv_nickname { get; set; }

        [Column("iv_shift_type", ColumnType.NVarChar, 191)]
        public string iv_shift_type { get; set; }

        [Column("iv_shift_desc", ColumnType.NVarChar, 191)]
        public string iv_shift_desc { get; set; }

        [Column("iv_pmax", ColumnType.NVarChar, 191)]
        public double iv_pmax { get; set; }

        [Column("iv_voc", ColumnType.NVarChar, 191)]
        public double iv_voc { get; set; }

        [Column("iv_isc", ColumnType.NVarChar, 191)]
        public double iv_isc { get; set; }

        [Column("iv_vpm", ColumnType.NVarChar, 191)]
        public double iv_vpm { get; set; }

        [Column("iv_ipm", ColumnType.NVarChar, 191)]
        public double iv_ipm { get; set; }

        [Column("iv_ff", ColumnType.NVarChar, 191)]
        public double iv_ff { get; set; }

        /// <summary>
        /// iv_eff, iv_rs, iv_rsh, iv_sun_ref, iv_std_isc and the two temperatures have no sample_
        /// counterpart; only the six values listed above are kept for the sample itself.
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

        [Column("iv_surf_temp", ColumnType.NVarChar, 191)]
        public double iv_surf_temp { get; set; }

        [Column("iv_env_temp", ColumnType.NVarChar, 191)]
        public double iv_env_temp { get; set; }

    }

}
