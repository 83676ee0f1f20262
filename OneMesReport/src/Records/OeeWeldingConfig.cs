/*
 * Maps oee_welding_config rows: a device code and its per-shift capacity in strings, on top of
 * OneRecord.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 串焊机 OEE 配置：设备编码（小写）对应的班次产能（串数）。
    /// </summary>
    [Serializable]
    [Table("oee_welding_config", "mes_report")]
    public class OeeWeldingConfig : OneRecord
    {
        /// <summary>
        /// This uses the same column name, _code, as OeeWeldingMachine.Code.
        /// </summary>
        [Column("_code", ColumnType.NVarChar191)]
        public string Code { get; set; }

        /// <summary>班次产能（串数）。</summary>
        [Column("_strip_capacity", ColumnType.Long)]
        public long StripCapacity { get; set; }
    }
}
