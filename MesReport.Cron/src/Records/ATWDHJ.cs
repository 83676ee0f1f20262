/*
 * Defines one hourly row of an overlap welder for the atwdhj table in mes_report. The underscored
 * columns (_code through _yield) are the report's own fields: the device-and-hour key, the picked
 * reading, the status text and the derived yield. The columns from Id to Remark keep the source's
 * own names. The class holds no logic, and each property is bound to its column only through its
 * Column attribute.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 奥特维叠焊机每小时的状态和产量：每台设备每小时一行，取 EAP（OverWelder）该小时内最后一次读数（_read 为 0 表示该小时没有读数）；产量为累计产量与之前最近一次读数之差。
    /// </summary>
    [Serializable]
    [Table("atwdhj", "mes_report")]
    public class ATWDHJ : OneRecord
    {
        /// <summary>
        /// Code, Year, Month, Day and Hour together form the row's key, so two rows with the same
        /// five values would describe the same device hour twice.
        /// </summary>
        [Column("_code", ColumnType.NVarChar191)]
        public string Code { get; set; }

        [Column("_year", ColumnType.Integer)]
        public int Year { get; set; }

        [Column("_month", ColumnType.Integer)]
        public int Month { get; set; }

        [Column("_day", ColumnType.Integer)]
        public int Day { get; set; }

        /// <summary>
        /// The hour of day, from 0 to 23, taken with Year, Month and Day to place the row in one
        /// hourly slot.
        /// </summary>
        [Column("_hour", ColumnType.Integer)]
        public int Hour { get; set; }

        [Column("_name", ColumnType.NVarChar191)]
        public string Name { get; set; }

        [Column("_read", ColumnType.Long)]
        public long Read { get; set; }

        [Column("_read_lucid", ColumnType.NVarChar191)]
        public string ReadLucid { get; set; }

        /// <summary>
        /// An unassigned DateTime keeps its default value, so check Read before relying on this
        /// time.
        /// </summary>
        [Column("_read_dt")]
        public DateTime ReadDT { get; set; }

        [Column("_status_name", ColumnType.NVarChar191)]
        public string StatusName { get; set; }

        /// <summary>
        /// Worked example of the difference the summary describes: if the last reading this hour
        /// shows a cumulative count of 1250 and the latest earlier reading shows 1180, Yield is
        /// 1250 − 1180 = 70.
        /// </summary>
        [Column("_yield", ColumnType.Long)]
        public long Yield { get; set; }

        /// <summary>
        /// The source-side columns start here, and their names carry no underscore prefix.
        /// </summary>
        [Column("Id", ColumnType.Long)]
        public long Id { get; set; }

        [Column("MachineState", ColumnType.Integer)]
        public int MachineState { get; set; }

        [Column("ProductionRate", ColumnType.Integer)]
        public int ProductionRate { get; set; }

        [Column("CycleTime", ColumnType.Integer)]
        public int CycleTime { get; set; }

        [Column("OkRate", ColumnType.Integer)]
        public int OkRate { get; set; }

        /// <summary>
        /// These durations are plain integers, and this class fixes no unit for them.
        /// </summary>
        [Column("RunTime", ColumnType.Integer)]
        public int RunTime { get; set; }

        [Column("ManualTime", ColumnType.Integer)]
        public int ManualTime { get; set; }

        [Column("ErrorTime", ColumnType.Integer)]
        public int ErrorTime { get; set; }

        [Column("BlockMaterialTime", ColumnType.Integer)]
        public int BlockMaterialTime { get; set; }

        [Column("WaitMaterialTime", ColumnType.Integer)]
        public int WaitMaterialTime { get; set; }

        [Column("ChangeMaterialTime", ColumnType.Integer)]
        public int ChangeMaterialTime { get; set; }

        [Column("DeviceId", ColumnType.Integer)]
        public int DeviceId { get; set; }

        [Column("EquipmentCode", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column("CreateTime")]
        public DateTime CreateTime { get; set; }

        [Column("UpdateTime")]
        public DateTime UpdateTime { get; set; }

        [Column("CreateUserId", ColumnType.Integer)]
        public int CreateUserId { get; set; }

        [Column("UpdateUserId", ColumnType.Integer)]
        public int UpdateUserId { get; set; }

        /// <summary>
        /// The flag is stored as an integer column rather than a boolean.
        /// </summary>
        [Column("IsDelete", ColumnType.Integer)]
        public int IsDelete { get; set; }

        [Column("Sort", ColumnType.Integer)]
        public int Sort { get; set; }

        [Column("Remark", ColumnType.NVarChar191)]
        public string Remark { get; set; }
    }
}
