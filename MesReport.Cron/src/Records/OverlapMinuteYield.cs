/*
 * Maps one overlap_minute_yield row through Table and Column attributes. It uses the same Store,
 * AreaNo and EquipmentCode columns as OverlapHourlyYield, followed by first_-prefixed id, time and
 * counts.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 叠焊机每分钟产量：每台设备每分钟的第一次读数。
    /// </summary>
    [Serializable]
    [Table("overlap_minute_yield", "mes_report")]
    public class OverlapMinuteYield : OneRecord
    {
        [Column("store", ColumnType.NVarChar191)]
        public string Store { get; set; }

        [Column("area_no", ColumnType.Integer)]
        public int AreaNo { get; set; }

        [Column("equipment_code", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column("first_id", ColumnType.Long)]
        public long FirstId { get; set; }

        /// <summary>
        /// FirstCreateTime is non-nullable, so unlike the hourly type it cannot hold null.
        /// </summary>
        [Column("first_create_time")]
        public DateTime FirstCreateTime { get; set; }

        [Column("first_ok_qty", ColumnType.Long)]
        public long FirstOkQty { get; set; }

        [Column("first_ng_qty", ColumnType.Long)]
        public long FirstNgQty { get; set; }
    }
}
