/*
 * Exports barcode distribution log rows to an Excel file. Execute always forwards to
 * ExecuteJALVIRIO. That method turns the optional serials, work orders and time range into a WHERE
 * clause and queries the profile's subscribed MES database. It then saves the rows under a
 * localized report title.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    #region 模板注册

    // 条码下发记录
    [Template("条码下发记录", "/mes/report/tracing-detail")]
    public class 条码下发记录 : TemplateBase<条码下发记录.Condition>
    {
        #region 数据结构
        public sealed class Row
        {
            [Width(300)]
            [Lang(300039, "序列号")]
            public string serial_nbr { get; set; }

            [Width(200)]
            [Lang(300003, "工单号")]
            public string workorder { get; set; }

            [Width(200)]
            [Lang(300727, "下发时间")]
            public string request_time { get; set; }
        }

        /// <summary>
        /// Condition holds the query parameters. Profile selects the database, and every other
        /// member is an optional filter.
        /// </summary>
        public sealed class Condition
        {
            [ConditionProfile]
            [Lang(300001, "生产基地")]
            public string Profile { get; set; }

            [Lang(300066, "开始时间")]
            public DateTime? Begin { get; set; }

            [Lang(300067, "结束时间")]
            public DateTime? End { get; set; }

            [Lang(300003, "工单号")]
            [ConditionOption("selectwos", "workorder", "workorder")]
            public string[] Workorders { get; set; }

            [Lang(300039, "序列号")]
            public string[] Serials { get; set; }
        }
        #endregion


        /// <summary> 模板执行体（逻辑实现部分）
        /// </summary>
        /// <param name="condition"> 用于与前端交互的数据结构（查询参数、数据源等）
        /// </param>
        public override void Execute(条码下发记录.Condition condition)
        { 
           // Only the JALVIRIO query path is run for every profile.
           ExecuteJALVIRIO(condition);
        }

        private void ExecuteJALVIRIO(条码下发记录.Condition condition)
        {
            // A clause is added only when its filter is set, and the clauses are joined with " and
            // ". If none are set, no WHERE is emitted and the whole log table is read.
            var wheres = new List<string>();

            if (condition.Serials?.Any() == true)
            {
                // Each serial is quoted with its quotes doubled: ["S1","O'K"] gives serial_nbr IN
                // ('S1','O''K'). A null element becomes ''.
                wheres.Add($"serial_nbr IN ({string.Join(",",condition.Serials.Select(x => $"'{x?.Replace("'", "''")}'"))})");
            }

            if (condition.Workorders?.Any() == true)
            {
                wheres.Add($"workorder IN ({string.Join(",", condition.Workorders.Select(x => $"'{x?.Replace("'", "''")}'"))})");
            }

            // Begin is inclusive and End is exclusive, so consecutive ranges do not overlap. Both
            // are written to the millisecond.
            if(condition.Begin != null)
            {
                //卡时间段
                wheres.Add(string.Format("request_time >= '{0:yyyy-MM-dd HH:mm:ss.fff}'", condition.Begin.Value));
            }
            if (condition.End != null)
            {
                //卡时间段
                wheres.Add(string.Format("request_time < '{0:yyyy-MM-dd HH:mm:ss.fff}'", condition.End.Value));
            }

            var where = wheres.IsEmpty() ? "" : "where " + wheres.Join(" and ");
            
            var sql = $@"SELECT serial_nbr,
                        workorder,
                        request_time
                    FROM mes_main.dbo.serial_Distribute_log
                    {where}";

            条码下发记录.Row[] rows = null;
            // The client is opened for the chosen profile and disposed right after the query. The
            // rows stay in the local variable.
            using (var dbclient = this.Poly.MesSubscribedDB(condition.Profile))
            {
                rows = dbclient.Query<条码下发记录.Row>(sql);
            }

            // The file name is the localized text for id 300726, with 条码下发记录 given as the default,
            // plus ".xlsx".
            this.SaveFile(rows, Lang.First(300726L, "条码下发记录") + ".xlsx");
        }
    }

    #endregion
}
