/*
 * Maps one row of mes_report device_status, which records a device side's current status value,
 * its previous value and the Begin and End stamps of the current status span. Created and Updated
 * meet the IRecordStamp contract, and GenerateStamp supplies a stamp from the local clock.
 * BeginLucid and EndLucid are worked out from Begin and End each time they are read rather than
 * stored on their own.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    [Caption("设备状态")]
    [Table("device_status", "mes_report")]
    public class DeviceStatus : OneRecord, IRecordStamp
    {
        /// <summary>
        /// Key is re-declared only to attach a 32-character CHAR column and the primary-key mark.
        /// Reads and writes pass straight through to the base property.
        /// </summary>
        [Column("_key", ColumnType.CHAR, 32)]
        [PrimaryKey]
        public override string Key { get => base.Key; set => base.Key = value; }

        [Column("_created", ColumnType.VARCHAR, 191)]
        [Caption("此记录的创建时间")]
        public long Created { get; set; }

        [Column("_updated", ColumnType.VARCHAR, 191)]
        [Caption("此记录的更新时间")]
        public long Updated { get; set; }

        [Column("_eqtype", ColumnType.VARCHAR, 191)]
        [Caption("设备类型")]
        public string Eqtype { get; set; }

        public long GenerateStamp()
        {
            // Uses DateTime.Now, the local clock, not UTC, so the stamps depend on the server's
            // time zone.
            return DateTime.Now.Stamp();
        }

        [Column("_factory", ColumnType.CHAR, 32)]
        [Caption("厂区")]
        public string Factory { get; set; }

        [Column("_store", ColumnType.CHAR, 32)]
        [Caption("数据库/设备类型")]
        public string Store { get; set; }

        [Column("_area", ColumnType.CHAR, 32)]
        [Caption("车间")]
        public string Area { get; set; }

        [Column("_id", ColumnType.VARCHAR, 191)]
        [Caption("源字段的标识符")]
        public long Id { get; set; }

        [Column("_code", ColumnType.VARCHAR, 191)]
        [Caption("设备代码")]
        public string Code { get; set; }

        [Column("_side", ColumnType.VARCHAR, 191)]
        [Caption("焊接机侧面/层压机腔体")]
        public string Side { get; set; }

        [Column("_previous", ColumnType.CHAR, 32)]
        [Caption("上一次的状态值")]
        public string Previous { get; set; }

        [Column("_status", ColumnType.CHAR, 32)]
        [Caption("状态值")]
        public string Status { get; set; }

        [Column("_status_code", ColumnType.CHAR, 32)]
        [Caption("状态代码")]
        public string StatusCode { get; set; }

        [Column("_status_name", ColumnType.CHAR, 32)]
        [Caption("状态名称")]
        public string StatusName { get; set; }

        [Column("_begin_lucid", ColumnType.VARCHAR, 191)]
        [Caption("此次状态的开始时间")]
        public string BeginLucid { get => Begin != 0 ? Begin.DateTime().Lucid() : null; set { } }
        [Column("_end_lucid", ColumnType.VARCHAR, 191)]
        [Caption("此次状态的结束时间")]
        public string EndLucid { get => End != 0 ? End.DateTime().Lucid() : null; set { } }

        [Column("_begin", ColumnType.VARCHAR, 191)]
        [Caption("此次状态的开始时间")]
        public long Begin { get; set; }
        [Column("_end", ColumnType.VARCHAR, 191)]
        [Caption("此次状态的结束时间")]
        public long End { get; set; }

        /// <summary>
        /// The only property here without a Column attribute.
        /// </summary>
        public int Changed { get; set; }
    }
}
