/*
 * Maps one overlap_hourly_yield row, identified by Store, AreaNo and EquipmentCode; its snake_case
 * column names lack the underscore prefix that the other hourly records use.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 叠焊机每小时产量：每台设备每小时一行，记录该小时最后一次读数和由读数差得到的产量。
    /// </summary>
    [Serializable]
    [Table("overlap_hourly_yield", "mes_report")]
    public class OverlapHourlyYield : OneRecord
    {
        [Column("store", ColumnType.NVarChar191)]
        public string Store { get; set; }

        [Column("area_no", ColumnType.Integer)]
        public int AreaNo { get; set; }

        [Column("equipment_code", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column("latest_id", ColumnType.Long)]
        public long LatestId { get; set; }

        /// <summary>
        /// LatestCreateTime is DateTime?, so it can stay null when there is no reading, unlike
        /// FirstCreateTime in OverlapMinuteYield.
        /// </summary>
        [Column("latest_create_time")]
        public DateTime? LatestCreateTime { get; set; }

        [Column("latest_ok_qty", ColumnType.Long)]
        public long LatestOkQty { get; set; }

        [Column("latest_ng_qty", ColumnType.Long)]
        public long LatestNgQty { get; set; }

        [Column("stamp", ColumnType.Long)]
        public long Stamp { get; set; }

        [Column("lucid", ColumnType.NVarChar191)]
        public string Lucid { get; set; }

        /// <summary>
        /// YieldOk and YieldNg are stored beside the latest counts, and nothing in this type
        /// derives them.
        /// </summary>
        [Column("yield_ok", ColumnType.Long)]
        public long YieldOk { get; set; }

        [Column("yield_ng", ColumnType.Long)]
        public long YieldNg { get; set; }
    }
}
