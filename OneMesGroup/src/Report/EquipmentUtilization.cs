using System;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report
{
    /// <summary>
    /// 设备利用率-表头模型
    /// </summary>
    [Caption("设备利用率看板")]
    [Table("_utilization_kanban", "mes_group")]
    public class EquipmentUtilization : RecordBase
    {
        /// <summary>
        /// 统计设备唯一编码code
        /// </summary>
        [Caption("设备编码")]
        [Column("_equ_code", ColumnType.String, 191)] public string code { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        [Caption("设备名称")]
        [Column("_equ_name", ColumnType.String, 191)] public string EquName { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [Caption("设备类型")]
        [Column("_equ_type", ColumnType.String, 191)] public string equType { get; set; }

        /// <summary>
        /// 厂区
        /// </summary>
        [Caption("厂区")]
        [Column("_factory", ColumnType.String, 191)] public string factory { get; set; }

        /// <summary>
        /// 厂区
        /// </summary>
        [Caption("厂区key")]
        [Column("_factorykey", ColumnType.String, 191)] public string factoryKey { get; set; }

        /// <summary>
        /// 统计开始时间
        /// </summary>
        [Caption("统计开始时间")]
        [Column("_start_time", ColumnType.String, 191)] public string starttime { get; set; }

        /// <summary>
        /// 统计结束时间
        /// </summary>
        [Caption("统计结束时间")]
        [Column("_end_time", ColumnType.String, 191)] public string endtime { get; set; }

        /// <summary>
        /// 未知状态
        /// </summary>
        [Caption("未知时间")]
        [Column("_init_time", ColumnType.String, 191)] public long initTime { get; set; }

        /// <summary>
        ///  运行
        /// </summary>
        [Caption("RUN 运行")]
        [Column("_run_time", ColumnType.String, 191)] public long runTime { get; set; }

        /// <summary>
        /// 手动状态
        /// </summary>
        [Caption("手动时间")]
        [Column("_pm_time", ColumnType.String, 191)] public long pmTime { get; set; }

        /// <summary>
        /// 故障
        /// </summary>
        [Caption("DOWN 故障")] 
        [Column("_down_time", ColumnType.String, 191)] public long downTime { get; set; }

        /// <summary>
        /// 急停
        /// </summary>
        [Caption("STOP 急停")]
        [Column("_stop_time", ColumnType.String, 191)] public long stopTime { get; set; }

        /// <summary>
        /// 空闲
        /// </summary>
        [Caption("IDLE 空闲")]
        [Column("_idle_time", ColumnType.String, 191)] public long idleTime { get; set; }
    }
}
