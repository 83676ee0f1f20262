/*
 * Lists assembly serials that have no pallet number, with final grade, area, current process,
 * workstation, serial status and hours since the workstation visit. Standard first turns the
 * Condition into a string of AND clauses. It then picks one of two SQL texts depending on whether
 * ProcessCode is "N30", appends the clauses, runs the query on the client and fills Row objects
 * from the result. Rows are ordered by visit date.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    [Template("组件最终等级报表", "/report/mes/SerialFinalLevel")]
    public sealed partial class 组件最终等级报表 : TemplateBase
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
        /// Passes the profile selector and the report callback to the generic helper; the callback
        /// ignores the factory argument.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Doubles single quotes for use inside '...' literals; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Every fragment added to conditionString starts with " and ", because it is appended
        /// after "WHERE 1=1" and the fixed clauses in the SQL text.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            string conditionString = string.Empty;
            // The begin filter is added only when AsDateTime yields a value, and it is inclusive.
            // The end filter uses <, so a range from one midnight to the next covers exactly one
            // day.
            DateTime? beginTime = condition.BeginTime.AsDateTime();
            if (beginTime.HasValue)
            {
                conditionString += " and e.wks_visit_date >= '" + beginTime.Sql() + "'  ";
            }
            DateTime? endTime = condition.EndTime.AsDateTime();
            if (endTime.HasValue)
            {
                conditionString += " and e.wks_visit_date < '" + endTime.Sql() + "'  ";
            }
            // Escaping happens before splitting, so each area code already has its quotes doubled
            // when joined into the IN list.
            string[] AreaCodes = EscapeSql(condition.AreaCodes).SplitValues();
            if (AreaCodes.NotEmpty())
            {
                conditionString += " and b.area_code in ('" + AreaCodes.Join("', '") + "') ";
            }
            string[] WorkOrders = EscapeSql(condition.WorkOrders).SplitValues();
            if (WorkOrders.NotEmpty())
            {
                conditionString += " and a.workorder IN ('" + WorkOrders.Join("','") + "')  ";
            }
            // For N30 the code is matched against the workstation's process (f.process_code). Any
            // other code is matched against the assembly's current process (a.process_code).
            if (condition.ProcessCode.NotEmpty())
            {
                if (condition.ProcessCode == "N30")
                {
                    conditionString += " and f.process_code = '" + EscapeSql(condition.ProcessCode) + "'  ";

                }
                else
                {
                    conditionString += " and a.process_code = '" + EscapeSql(condition.ProcessCode) + "'  ";
                }
            }

            string[] Serials = EscapeSql(condition.Serials).SplitValues();
            if (Serials.NotEmpty())
            {
                conditionString += " and a.serial_nbr in ('" + Serials.Join("','") + "')  ";
            }

            // Buckets the hours since the visit: "0" is 0 to 6, "1" is above 6 up to 12, and "2"
            // is 12 or more. Any other value adds no time clause.
            string Time = condition.Time;
            switch (Time)
            {
                case "0":
                    conditionString += " and DATEDIFF(HOUR, e.wks_visit_date, GETDATE()) >= 0 and DATEDIFF(HOUR, e.wks_visit_date, GETDATE())<=6 ";
                    break;
                case "1":
                    conditionString += " and DATEDIFF(HOUR, e.wks_visit_date, GETDATE()) >6 and DATEDIFF(HOUR, e.wks_visit_date, GETDATE())<=12 ";
                    break;
                case "2":
                    conditionString += " and DATEDIFF(HOUR, e.wks_visit_date, GETDATE()) >= 12 ";
                    break;
            }

            string sql = string.Empty;
            // The N30 text fixes a.process_code to 'M15' and joins every workstation visit of the
            // serial. The other text joins only visits whose workstation's process equals the
            // assembly's current process. Both keep only rows with a null pallet_nbr.
            if (condition.ProcessCode == "N30")
            {
                sql = @" --车间|工单号|序列号|组件当前站点|机台号|滞留时间 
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
                    " + conditionString + " and a.pallet_nbr is NULL   ORDER BY e.wks_visit_date";
            }
            else
            {
                sql = @" --车间|工单号|序列号|组件当前站点|机台号|滞留时间 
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
                    " + conditionString + " and a.pallet_nbr is NULL   ORDER BY e.wks_visit_date";
            }
            // A failed query throws SqlException. Otherwise Fill builds one Row per result record.
            using (IQuery query = mesMain.Query(sql))
            {
                if (query.Success == false)
                {
                    throw new SqlException(query);
                }

                return query.Fill<Row>();
            }
        }
        /// <summary>
        /// Filter input. Empty or unparsable dates and unrecognized Time values add no clause.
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
        /// <summary>
        /// Property names match the selected column aliases so Fill can map them. factory_alias and
        /// wksVisitDate have no matching column in either query.
        /// </summary>
        public class Row
        {
            public string factory_alias { get; set; }
            public string area_desc { get; set; }
            public string workorder { get; set; }
            public string serial_nbr { get; set; }
            public string final_grade { get; set; }
            public string station_desc { get; set; }
            public string wks_desc { get; set; }
            public string Serial_Stay_Time { get; set; }
            public string descriptions { get; set; }
            public string wksVisitDate { get; set; }
            public string wks_visit_date { get; set; }
        }
    }
}
