using System;
using Apewer;
using Apewer.Source;

namespace One.MesReport
{
    /// <summary>
    /// Abstract base for the per-shift daily tables; every subclass inherits these columns and must
    /// not redeclare _year, _month, _day or _shift.
    /// </summary>
    public abstract class DailyRecordBase : OneRecord, IRecordStamp
    {

        #region 系统字段

        /// <summary>
        /// 创建时间。
        /// </summary>
        [Column("_created", ColumnType.NVarChar, 191)]
        public new long Created { get; set; }

        /// <summary>
        /// 创建时间（格式化）。
        /// </summary>
        public string CreatedLucid => Extensions.DateTime(Created).Lucid(true, true, true, true);

        /// <summary>
        /// 修改时间。
        /// </summary>
        [Column("_updated", ColumnType.NVarChar, 191)]
        public new long Updated { get; set; }

        /// <summary>
        /// 修改时间（格式化）。
        /// </summary>
        public string UpdatedLucid => Extensions.DateTime(Updated).Lucid(true, true, true, true);

        /// <summary>
        /// 生成版本号。
        /// </summary>
        public new long GenerateStamp() => DateTime.Now.Stamp();

        #endregion

        #region 时间坐标

        /// <summary>
        /// 日期（统计时间）- 年。
        /// </summary>
        [Column("_year", ColumnType.NVarChar, 191)]
        public int Year { get; set; }

        /// <summary>
        /// 日期（统计时间）- 月。
        /// </summary>
        [Column("_month", ColumnType.NVarChar, 191)]
        public int Month { get; set; }

        /// <summary>
        /// 日期（统计时间）- 日。
        /// </summary>
        [Column("_day", ColumnType.NVarChar, 191)]
        public int Day { get; set; }

        /// <summary>
        /// 日期（统计时间）- 班次。
        /// </summary>
        [Column("_shift", ColumnType.NVarChar, 191)]
        public int Shift { get; set; }

        /// <summary>
        /// 日期（统计时间）- 班次的中文文本。
        /// </summary>
        [Column("_shift_caption", ColumnType.NVarChar, 191)]
        public string ShiftCaption { get; set; }

        /// <summary>
        /// 日期（统计时间）- 开始。
        /// </summary>
        [Column("_shift_begin", ColumnType.NVarChar, 191)]
        public long ShiftBeginStamp { get; set; }

        /// <summary>
        /// 日期（统计时间）- 结束。
        /// </summary>
        [Column("_shift_end", ColumnType.NVarChar, 191)]
        public long ShiftEndStamp { get; set; }

        #endregion

        #region 到位情况

        /// <summary>
        /// 到位情况 (1:有到位时间,0:无到位时间)
        /// </summary>
        [Column("_finished", ColumnType.NVarChar, 191)]
        public int Finished { get; set; }

        #endregion

    }
}
