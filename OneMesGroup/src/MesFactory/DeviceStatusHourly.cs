/*
 * Adds a Profile column to the inherited hourly device status fields.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>设备状态每小时统计：MesGroup.Cron 的设备状态时长按厂区写入聚合库，字段同报表库的设备状态每小时统计。</summary>
    [Serializable]
    [Table("device_status_hourly", "mes_factory")]
    public class DeviceStatusHourly : MesReport.DeviceStatusHourly
    {
        /// <summary>
        /// Declared as VARCHAR here, while FactoryRecord declares _profile as NVarChar.
        /// </summary>
        [Column("_profile", ColumnType.VARCHAR, 191)]
        public string Profile { get; set; }
    }

}
