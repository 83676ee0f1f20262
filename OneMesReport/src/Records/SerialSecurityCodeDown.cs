/*
 * Maps a row of mes_report's serial_security_code_down table, holding one module serial number and
 * its created value.
 */
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 已下载防伪码的组件序列号，每个序列号一行。
    /// </summary>
    [Serializable]
    [Table("serial_security_code_down", "mes_report")]
    public class SerialSecurityCodeDown : OneRecord
    {
        [Column("serial_nbr", ColumnType.NVarChar191)]
        public string serial_nbr { get; set; }

        /// <summary>
        /// Created is stored as text, not as a date type.
        /// </summary>
        [Column("created", ColumnType.NVarChar191)]
        public string created { get; set; }
    }
}
