/*
 * Maps one IV test result from MES to table iv of the mes_factory schema, along with its iv_wks,
 * area, line and user fields. Service.SaveIv sets Profile on each record and derives its key from
 * the profile and aiid before saving, so each test gets one row per profile. Service.GetMaxIvAiid
 * reads the highest aiid for a profile. Profile, key and flag come from FactoryRecord.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>IV 测试：MES 中一次 IV 测试的结果和机台信息，aiid 为其在 MES 中的序号。</summary>
    [Serializable]
    [Table("iv", "mes_factory")]
    public class Iv : FactoryRecord
    {

        /// <summary>
        /// Together with the profile, aiid decides the row key, so uploading the same test again
        /// updates that row instead of adding one.
        /// </summary>
        [Column("aiid", ColumnType.Long)]
        public long aiid { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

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

        [Column("iv_create_type", ColumnType.NVarChar, 191)]
        public string iv_create_type { get; set; }

        /// <summary>
        /// From here to the end, the measured readings are held as double values on the record.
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

        [Column("iv_env_temp", ColumnType.NVarChar, 191)]
        public double iv_env_temp { get; set; }

        [Column("iv_surf_temp", ColumnType.NVarChar, 191)]
        public double iv_surf_temp { get; set; }

    }

}
