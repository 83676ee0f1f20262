/*
 * Lists production serials that are not yet on a pallet, with their workshop, work order, current
 * station, machine and the hours since a workstation visit. Execute gives the shared Standard
 * helper a profile selector and a callback. The callback builds a SQL filter from the Condition
 * fields, chooses one of two query texts by process code, runs the query on the supplied client
 * and fills Row objects from the result. Each filter is appended as an ' and ...' fragment after
 * 'WHERE 1=1', so any subset of conditions, or none, can be combined.
 */
namespace One.MesGroup.Report.MES
{
    using Apewer;
    using Apewer.Source;
    using One;
    using System;
    using System.Diagnostics.CodeAnalysis;

    [Template("在制品滞留", "/report/mes/ProductionStayComponent")]
    public sealed partial class 在制品滞留 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// Only the client and condition arguments of the callback are used; its third argument is
        /// ignored here.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Doubles every single quote so a value can sit inside the quoted SQL literals built
        /// below, e.g. a'b becomes a''b; null passes through as null.
        /// </summary>
        private static string Escape(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            // Starts empty; each filter appends a fragment beginning with 'and', which follows the
            // 'WHERE 1=1' (or the M15 test) in the query text.
            var where = string.Empty;
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                // A non-empty bound that ClockUtility.Parse cannot read raises an exception
                // instead of being skipped; the bound is inclusive on the visit timestamp.
                var time = ClockUtility.Parse(condition.BeginTime);
                if (time == null) throw new Exception("时间不存在");
                where = where + " and e.wks_visit_date >= '" + time.Sql() + "'  ";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var time = ClockUtility.Parse(condition.EndTime);
                if (time == null) throw new Exception("时间不存在");
                where = where + " and e.wks_visit_date <= '" + time.Sql() + "'  ";
            }
            // Compared as one value with '='; the text is not split into a list.
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                where = where + " and b.area_code  = '" + Escape(condition.AreaCodes) + "'  ";
            }
            // Escaping happens before SplitValues, so every value in the IN list already has its
            // quotes doubled; the parts are rejoined as 'v1','v2'.
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                where = where + " and a.workorder IN ('" + string.Join("','", Escape(condition.WorkOrders).SplitValues()) + "')  ";
            }
            if (!string.IsNullOrEmpty(condition.ProcessCode))
            {
                // For N30 the process filter targets the visited workstation's process (f),
                // because the N30 query lists every visit of serials currently at M15; any other
                // code filters on the serial's current process (a).
                if (condition.ProcessCode == "N30")
                {
                    where = where + " and f.process_code = '" + Escape(condition.ProcessCode) + "'  ";
                }
                else
                {
                    where = where + " and a.process_code = '" + Escape(condition.ProcessCode) + "'  ";
                }
            }
            if (!string.IsNullOrEmpty(condition.Serials))
            {
                where = where + " and a.serial_nbr in ('" + string.Join("','", Escape(condition.Serials).SplitValues()) + "')  ";
            }
            // Time picks a stay bucket counted as hour boundaries crossed by SQL Server DATEDIFF
            // since the visit: '0' is 0 to 6, '1' above 6 up to 12, '2' 12 or more; any other
            // value adds nothing. E.g. a count of 8 matches only '1'.
            if (!string.IsNullOrEmpty(condition.Time) && condition.Time == "0")
            {
                where += "and DATEDIFF(HOUR, e.wks_visit_date, GETDATE()) >= 0 and DATEDIFF(HOUR, e.wks_visit_date, GETDATE())<=6 ";
            }
            if (!string.IsNullOrEmpty(condition.Time) && condition.Time == "1")
            {
                where += "and DATEDIFF(HOUR, e.wks_visit_date, GETDATE()) >6 and DATEDIFF(HOUR, e.wks_visit_date, GETDATE())<=12 ";
            }
            if (!string.IsNullOrEmpty(condition.Time) && condition.Time == "2")
            {
                where += "and DATEDIFF(HOUR, e.wks_visit_date, GETDATE()) >= 12 ";
            }
           
            var querysql = string.Empty;
            // The N30 text fixes the current process to M15 and joins all workstation visits of
            // each serial, so one serial can return one row per visit.
            if (condition.ProcessCode == "N30")
            {
                querysql = @" --车间|工单号|序列号|组件当前站点|机台号|滞留时间 
                    SELECT a.serial_nbr,b.workorder,a.final_grade,c.descriptions area_desc,d.descriptions station_desc,f.wks_desc,DATEDIFF(HOUR, e.wks_visit_date, GETDATE()) as Serial_Stay_Time, e.wks_visit_date,s.descriptions
                    FROM mes_main.dbo.assembly_status a
                    LEFT JOIN mes_main.dbo.wo_mfg b
                    ON a.workorder=b.workorder
                    LEFT JOIN mes_main.dbo.df_areas c
                    ON b.area_code=c.area_code
                    LEFT JOIN mes_main.dbo.df_processes d
                    ON a.process_code=d.process_code
                    LEFT JOIN mes_main.dbo.trace_workstation_visit e
                    ON a.serial_nbr=e.serial_nbr
                    LEFT JOIN mes_main.dbo.config_workstation f
                    ON e.wks_id=f.wks_id
                    left join df_serial_status s on a.serial_status=s.serial_status
                    WHERE 1=1 and a.process_code = 'M15'
                    --a.workorder='100014312' --通过工单号去查
                    --and a.process_code='N50' --通过站点查（去掉生码站点）
                    --and a.serial_nbr='' --通过序列号去查
                    --and DATEDIFF(HOUR, e.wks_visit_date, GETDATE())>40 --通过滞留时间去查询
                    " + where + " and a.pallet_nbr is NULL   ORDER BY e.wks_visit_date";
            }
            else
            {
                // Here the visit join keeps only visits to workstations whose process equals the
                // serial's current process, so the stay time reflects the current station. Because
                // of the LEFT JOIN, serials with no such visit still appear with null visit fields
                // unless a time filter is set.
                querysql = @" --车间|工单号|序列号|组件当前站点|机台号|滞留时间 
                    SELECT a.serial_nbr,b.workorder,a.final_grade,c.descriptions area_desc,d.descriptions station_desc,f.wks_desc,DATEDIFF(HOUR, e.wks_visit_date, GETDATE()) as Serial_Stay_Time, e.wks_visit_date,s.descriptions
                    FROM mes_main.dbo.assembly_status a
                    LEFT JOIN mes_main.dbo.wo_mfg b
                    ON a.workorder=b.workorder
                    LEFT JOIN mes_main.dbo.df_areas c
                    ON b.area_code=c.area_code
                    LEFT JOIN mes_main.dbo.df_processes d
                    ON a.process_code=d.process_code
                    LEFT JOIN mes_main.dbo.trace_workstation_visit e
                    ON a.serial_nbr=e.serial_nbr AND a.process_code=(select process_code from mes_main.dbo.config_workstation where wks_id=e.wks_id)
                    LEFT JOIN mes_main.dbo.config_workstation f
                    ON e.wks_id=f.wks_id
                    left join df_serial_status s on a.serial_status=s.serial_status
                    WHERE 1=1
                    --a.workorder='100014312' --通过工单号去查
                    --and a.process_code='N50' --通过站点查（去掉生码站点）
                    --and a.serial_nbr='' --通过序列号去查
                    --and DATEDIFF(HOUR, e.wks_visit_date, GETDATE())>40 --通过滞留时间去查询
                    " + where + " and a.pallet_nbr is NULL   ORDER BY e.wks_visit_date";
            }

            // Both query texts drop serials that have a pallet number and sort by visit date
            // ascending, so the oldest visits come first (null dates sort before them in SQL
            // Server). A failed query raises SqlException; otherwise the rows are filled from the
            // result.
            using (var query = mesMain.Query(querysql))
            {
                if (!query.Success) throw new SqlException(query, null);
                return query.Fill<Row>();
            }
        }

        /// <summary>
        /// Filter input; every property is optional text, and an empty or null value leaves its
        /// filter out. Profile is read only by the selector passed to Standard.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }

            public string AreaCodes { get; set; }

            public string WorkOrders { get; set; }

            public string ProcessCode { get; set; }

            public string Serials { get; set; }

            public string Time { get; set; }

            public string BeginTime { get; set; }

            public string EndTime { get; set; }
        }

        #region Model

        #region Row
        /// <summary>
        /// Property names mirror the selected column aliases such as area_desc, station_desc and
        /// Serial_Stay_Time.
        /// </summary>
        public class Row
        {
            /// <summary>获取或设置 生产基地。</summary>
            public string factory_alias { get; set; }

            /// <summary>获取或设置 车间。</summary>
            public string area_desc { get; set; }

            /// <summary>获取或设置 工单。</summary>
            public string workorder { get; set; }

            /// <summary>获取或设置 序列号。</summary>
            public string serial_nbr { get; set; }

            /// <summary>获取或设置 A/B级。</summary>
            public string final_grade { get; set; }

            /// <summary>获取或设置 组件当前站点。</summary>
            public string station_desc { get; set; }

            /// <summary>获取或设置 机台号。</summary>
            public string wks_desc { get; set; }

            /// <summary>获取或设置 滞留时间。</summary>
            public string Serial_Stay_Time { get; set; }

            /// <summary>
            /// Holds the serial status description selected as s.descriptions from
            /// df_serial_status.
            /// </summary>
            public string descriptions { get; set; }

            public string wksVisitDate { get; set; }

            public string wks_visit_date { get; set; }
        }
        #endregion

        #endregion

    }
}
