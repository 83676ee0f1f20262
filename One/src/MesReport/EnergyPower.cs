/*
 * Maps one row of mes_report energy_power: the minimum and maximum power, with its unit, for one
 * piece of equipment. The row is placed in time by a date string and an hour string. It also holds
 * Created and Updated, with GenerateStamp reading the local clock.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    [Caption("电表数据")]
    [Table("energy_power", "mes_report")]
    public class EnergyPower : OneRecord, IRecordStamp
    {
        [Caption("设备名称")]
        [Column("equipmentcode", ColumnType.VARCHAR, 191)]
        public string EquipmentCode { get; set; }

        /// <summary>
        /// Date1 and Time1 are plain strings, so no date parsing or range check happens here.
        /// </summary>
        [Caption("nianyueri")]
        [Column("date1", ColumnType.VARCHAR, 191)]
        public string Date1 { get; set; }

        [Caption("时间HH")]
        [Column("time1", ColumnType.VARCHAR, 191)]
        public string Time1 { get; set; }

        [Caption("功率最小")]
        [Column("minpower", ColumnType.VARCHAR, 191)]
        public double MinPower { get; set; }

        /// <summary>
        /// MinPower and MaxPower are doubles in VARCHAR columns, and nothing checks that the
        /// minimum is at or below the maximum.
        /// </summary>
        [Caption("功率最大")]
        [Column("maxpower", ColumnType.VARCHAR, 191)]
        public double MaxPower { get; set; }

        [Caption("单位")]
        [Column("powerunit", ColumnType.VARCHAR, 191)]
        public string PowerUnit { get; set; }

        [Column("_created", ColumnType.VARCHAR, 191)]
        [Caption("创建时间")]
        public long Created { get; set; }

        [Column("_updated", ColumnType.VARCHAR, 191)]
        [Caption("最后一次更新时间")]
        public long Updated { get; set; }

        public long GenerateStamp()
        {
            return DateTime.Now.Stamp();
        }
    }
}
