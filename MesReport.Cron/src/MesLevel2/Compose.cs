/*
 * Maps the compose table, with mes_level2_iface as the second Table argument, to one row per
 * virtual ID recording the device and time of its last reading. The class derives from OneRecord.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesLevel2
{
    /// <summary>
    /// 排版机的组件虚拟码（唯一），每个虚拟码一行，记录最后一次读数的时间和设备。
    /// </summary>
    [Serializable]
    [Table("compose", "mes_level2_iface")]
    public class Compose : OneRecord
    {
        [Column("virtual_id", ColumnType.NVarChar191)]
        public string VirtualId { get; set; }

        [Column("device_code", ColumnType.NVarChar191)]
        public string DeviceCode { get; set; }

        /// <summary>
        /// The time is kept twice, as a long stamp and a lucid string, the same pairing as the
        /// readtime columns in ComposeHistory and DataBarCode.
        /// </summary>
        [Column("stamp", ColumnType.Long)]
        public long Stamp { get; set; }

        [Column("lucid", ColumnType.NVarChar191)]
        public string Lucid { get; set; }
    }
}
