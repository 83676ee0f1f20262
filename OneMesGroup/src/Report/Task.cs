/*
 * Maps one row of _report_task and derives display values from its Begin and End stamps. Service
 * creates, dispatches and updates these rows, and Runner reads the key, template, condition and
 * Begin while running them. A zero Begin or End means not set, which the display properties turn
 * into null or a status word.
 */
using System;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report
{
    /// <summary>
    /// 报表任务。
    /// </summary>
    [Apewer.Caption("报表任务")]
    [Table("_report_task", "mes_group")]
    public class Task : RecordBase
    {
        /// <summary>
        /// 排序时间戳。
        /// </summary>
        [Apewer.Caption("排序时间戳")]
        [Column("_stamp", ColumnType.NVarChar191, 191)]
        public long Stamp { get; set; }

        /// <summary>
        /// 创建此任务的用户。
        /// </summary>
        [Apewer.Caption("创建此任务的用户")]
        [Column("_user", ColumnType.NVarChar191, 191)]
        public string UserKey { get; set; }

        /// <summary>
        /// 模板。
        /// </summary>
        [Apewer.Caption("模板")]
        [Column("_template", ColumnType.NVarChar191, 191)]
        public string Template { get; set; }

        /// <summary>
        /// 前端跳转路由。
        /// </summary>
        [Apewer.Caption("前端跳转路由")]
        [Column("_route", ColumnType.NVarChar191, 191)]
        public string route { get; set; }

        /// <summary>
        /// 任务模式（1 实时；2 队列）。
        /// </summary>
        [Apewer.Caption("任务模式（1 实时；2 队列）")]
        [Column("_mode", ColumnType.NVarChar191, 191)]
        public long Mode { get; set; }

        /// <summary>
        /// 查询条件。
        /// </summary>
        [Apewer.Caption("查询条件")]
        [Column("_condition", ColumnType.NText, 191)]
        public string Condition { get; set; }

        /// <summary>
        /// 任务状态（1 执行中；2 已完成；3 已取消；4 调试）。
        /// </summary>
        [Apewer.Caption("任务状态（1 执行中；2 已完成；3 已取消；4 调试）")]
        [Column("_status", ColumnType.NVarChar191, 191)]
        public long Status { get; set; }

        /// <summary>
        /// 产生的消息。
        /// </summary>
        [Apewer.Caption("产生的消息")]
        [Column("_message", ColumnType.NText, 191)]
        public string Message { get; set; }

        /// <summary>
        /// 任务执行开始的时间。
        /// </summary>
        [Apewer.Caption("任务执行开始的时间")]
        [Column("_begin", ColumnType.NVarChar191, 191)]
        public long Begin { get; set; }

        /// <summary>
        /// 任务执行结束的时间。
        /// </summary>
        [Apewer.Caption("任务执行结束的时间")]
        [Column("_end", ColumnType.NVarChar191, 191)]
        public long End { get; set; }

        /// <summary>
        /// 语言代码。
        /// </summary>
        [Apewer.Caption("语言代码")]
        [Column("_langs", ColumnType.NVarChar191, 191)]
        public string LanguageCodes { get; set; }

        /// <summary>
        /// 任务开始的本地时间。
        /// </summary>
        public string BeginLucid
        {
            get
            {
                // A zero Begin means the task has not started and gives null. Otherwise the stamp
                // becomes local date and time text through Lucid with all four flags set.
                if (Begin != 0L)
                {
                    return Extensions.Lucid(Extensions.DateTime(Begin), true, true, true, true);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 任务结束的本地时间。
        /// </summary>
        public string EndLucid
        {
            get
            {
                // Same rule as BeginLucid, applied to End.
                if (End != 0L)
                {
                    return Extensions.Lucid(Extensions.DateTime(End), true, true, true, true);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 任务执行的时长。
        /// </summary>
        public string Duration
        {
            get
            {
                return GetDuration(Begin, End);
            }
        }

        /// <summary>
        /// Carries no Column attribute. Service fills it from the file list in RecentTask, and in
        /// GetTask when withFiles is set.
        /// </summary>
        public File[] Files { get; set; }

        // 导航名称。
        public string RouteName { get; set; }

        #region Internal

        private static string GetDuration(long begin, long end)
        {
            if (begin == 0L)
            {
                // A zero begin means the task is still waiting in the queue.
                return "QUEUING";
            }
            // A running task has End 0, so its duration runs up to now. For example, begin 1000
            // and end 4500 give "3500 ms".
            var sec = (end == 0L ? Extensions.Stamp(DateTime.Now) : end) - begin;
            if (sec < 0)
            {
                // A begin later than the end, or later than now, gives STARTING instead of a
                // negative duration.
                return "STARTING";
            }
            return string.Format("{0} ms", sec);
        }

        #endregion
    }
}
