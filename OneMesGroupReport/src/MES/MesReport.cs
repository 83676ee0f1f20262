/*
 * Builds a throughput report that counts serial numbers per production line, per time period and
 * per process from MES tables. Request conditions become SQL filter fragments for one T-SQL query,
 * which numbers each period from the begin time in steps of the interval. The C# side rebuilds the
 * same list of periods as text labels and matches query rows to them by that period index, so both
 * sides must use the same begin minutes and interval. Execute goes through the generic Standard
 * helper, which supplies the database client, the condition and the factory alias.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using One.MesReport;
using NPOI.SS.UserModel;

namespace One.MesGroup.Report.MES
{

    [Template("各站点产能报表", "/report/mes/WorkshopSiteCapacity")]
    public partial class 各站点产能报表 : TemplateBase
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
        /// The generic helper gets a selector for Profile and a callback. The callback receives a
        /// database client, the parsed condition and an object whose Alias becomes each row's
        /// FactoryAlias.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>
        /// Doubles single quotes so a value can sit inside the quoted SQL literals built below. A
        /// null value stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds separate filter fragments because the query branches read different tables and
        /// aliases, and each branch receives only the fragments that fit it.
        /// </summary>
        private List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            List<Row> list = new List<Row>();
            // Filters the innermost trace_workstation_visit scan (alias v) before the latest visit
            // per serial and process is picked.
            string hourSql = string.Empty;
            // Used by the packing branch, which filters on pack_date instead of the visit date and
            // applies the area and process filters itself.
            string tableHourSql = string.Empty;
            // Visit-date and area filters shared by the station, EL and IV branches.
            string whereSql = string.Empty;
            // Applied to the union result T, so the process filter covers every branch at once.
            string paramSql = string.Empty;
            // Line and work-order filters, appended to all four branches.
            string inClassSql = string.Empty;
            // Begin time as minutes after midnight. The 600 is replaced whenever a begin time is
            // given, and the check below requires one.
            int beginHoursMinutes = 600;
            // Period length in minutes, defaulting to one hour.
            int intervalMinute = 60;
            // The periods of the report run from the begin time to the end time, so both are needed.
            if (condition.BeginTime.IsEmpty() || condition.EndTime.IsEmpty()) throw new ArgumentException(Lang.First(300638, "未指定时间范围。"));

            if (condition.BeginTime.NotEmpty())
            {
                whereSql += " and o.wks_visit_date >= '" + Escape(condition.BeginTime) + "'";
                tableHourSql += " and o.pack_date >= '" + Escape(condition.BeginTime) + "'";
                hourSql += " and v.wks_visit_date >= '" + Escape(condition.BeginTime) + "' ";
                // For example, a begin time of 08:30 gives 8 * 60 + 30 = 510.
                beginHoursMinutes = System.DateTime.Parse(condition.BeginTime).Hour * 60 + System.DateTime.Parse(condition.BeginTime).Minute;
            }

            if (condition.EndTime.NotEmpty())
            {
                whereSql += " and o.wks_visit_date < '" + Escape(condition.EndTime) + "'";
                tableHourSql += " and o.pack_date < '" + Escape(condition.EndTime) + "'";
                hourSql += " and v.wks_visit_date < '" + Escape(condition.EndTime) + "' ";
            }

            if (condition.Interval.NotEmpty())
            {
                // Interval is given in hours, so "2" gives 120 minutes. A non-numeric value makes
                // Convert throw.
                intervalMinute = Convert.ToInt32(condition.Interval) * 60;
            }

            if (condition.AreaCodes.NotEmpty())
            {
                // The values from SplitValues are escaped one by one and joined into a list such
                // as in ('A','B').
                whereSql += " and b.[area_code] in ('" + string.Join("','", condition.AreaCodes.SplitValues().Select(a => Escape(a))) + "')";
                tableHourSql += " and b.[area_code] in ('" + string.Join("','", condition.AreaCodes.SplitValues().Select(a => Escape(a))) + "')";
            }

            // "ALL" means no process filter.
            if (condition.ProcessCode.NotEmpty() && condition.ProcessCode !="ALL")
            {
                paramSql += " and T.process_code = '" + Escape(condition.ProcessCode) + "'";
                // Narrows the packing branch directly as well as through paramSql on T.
                tableHourSql += " and b.process_code = '" + Escape(condition.ProcessCode) + "'";
            }

            if (condition.LineIds.NotEmpty())
            {
                inClassSql += " and b.line_id in ('" + string.Join("','", condition.LineIds.SplitValues().Select(a => Escape(a))) + "')";
            }

            if (condition.WorkOrders.NotEmpty())
            {
                inClassSql += " and asData.workorder in ('" + string.Join("','", condition.WorkOrders.SplitValues().Select(a => Escape(a))) + "')";
            }

            // Each branch yields serial numbers with a period index, groupid. It takes the visit's
            // minutes after midnight, subtracts the begin minutes, adds 1440 for each midnight
            // between begin and visit, and integer-divides by the interval. With begin 08:00 (480)
            // and 60-minute periods, 10:30 the same day gives (630 - 480) / 60 = 2, and 01:15 the
            // next day gives (75 - 480 + 1440) / 60 = 17. The per-line, per-period, per-process
            // counts are then pivoted into one column per process code.
            string selectSql = string.Format(@"SELECT lineName,line_id,groupid,
    max(CASE process_code WHEN 'M10' THEN number ELSE 0 end) M10,
    max(CASE process_code WHEN 'M15' THEN number ELSE 0 end) M15,
    max(CASE process_code WHEN 'N30' THEN number ELSE 0 end) N30,
    max(CASE process_code WHEN 'N40' THEN number ELSE 0 end) N40,
    max(CASE process_code WHEN 'M45' THEN number ELSE 0 end) M45,
    max(CASE process_code WHEN 'N50' THEN number ELSE 0 end) N50,
    max(CASE process_code WHEN 'N60' THEN number ELSE 0 end) N60,
    max(CASE process_code WHEN 'QEL' THEN number ELSE 0 end) QEL,
    max(CASE process_code WHEN 'HEL' THEN number ELSE 0 end) HEL,
    max(CASE process_code WHEN 'P100' THEN number WHEN 'P101' then number ELSE 0 end) P100,
    max(CASE process_code WHEN 'IV' THEN number ELSE 0 end) IV
FROM (

    select T.groupid,T.lineName,T.line_id,T.process_code,count(T.wks_visit_date) as number 
    from
    (
        (
            select
                serial_nbr, lineName, line_id, process_code, wks_visit_date, groupid
            from (
                select
                    ROW_NUMBER() over(partition by o.serial_nbr,b.process_code order by o.wks_visit_date desc) as idd,
                    o.serial_nbr,
                    line.descriptions lineName,
                    b.line_id,
                    b.process_code,
                    o.wks_visit_date,
                    ((datename(hh,o.wks_visit_date)*60+datename(mi,o.wks_visit_date)) - ({0} - DATEDIFF(DAY, '{1}', o.wks_visit_date) * 24 * 60) ) / {2} as groupid
                from (
                    select v.*
                    from (
                        select v.serial_nbr, w.process_code, max(aiid) as aiid
                        from trace_workstation_visit v
                        left join config_workstation w on v.wks_id = w.wks_id
                        where w.process_code <> 'P100' and w.process_code <> 'P101' {3}
                        group by v.serial_nbr, w.process_code
                    ) x
                    left join trace_workstation_visit v on v.aiid = x.aiid
                ) as o 
                LEFT JOIN mes_main.dbo.config_workstation b
                on o.wks_id = b.wks_id
                left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
                where b.process_code in ('M10','M15','N30', 'N40', 'M45', 'N50', 'N60') and asData.serial_nbr is not null
                    {4}
                    {5}
            ) a
            where a.idd='1'
        )
        UNION ALL
        (
            select
                o.serial_nbr,
                line.descriptions lineName,
                b.line_id,
                b.process_code,
                max(o.wks_visit_date) as wks_visit_date,
                max(((datename(hh,o.wks_visit_date)*60 + datename(mi,o.wks_visit_date)) - ({6} - DATEDIFF(DAY, '{7}', o.wks_visit_date) * 24 * 60))/{8}) as groupid 
            from mes_level2_iface.dbo.el o 
                LEFT JOIN mes_main.dbo.config_workstation b on o.wks_id = b.wks_id
                left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
                left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
            where b.process_code in ('QEL','HEL') and asData.serial_nbr is not null
                {9}
                {10}
            GROUP BY o.serial_nbr,line.descriptions,b.line_id,b.process_code
        )
        UNION ALL
        (
            select
                o.serial_nbr,
                line.descriptions lineName, b.line_id,
                b.process_code,
                max(o.wks_visit_date) as wks_visit_date,
                max(((datename(hh,o.wks_visit_date)*60 + datename(mi,o.wks_visit_date)) - ({11} - DATEDIFF(DAY, '{12}', o.wks_visit_date) * 24 * 60))/{13}) as groupid 
            from mes_level2_iface.dbo.iv as o 
            LEFT JOIN mes_main.dbo.config_workstation b on o.wks_id = b.wks_id
            left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
            left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
            where b.process_code in ('IV') and asData.serial_nbr is not null
                {14}
                {15}
            GROUP BY o.serial_nbr,line.descriptions,b.line_id,b.process_code
        )
        UNION ALL
        (
            select
                o.serial_nbr,
                line.descriptions lineName, b.line_id,
                b.process_code,
                max(o.pack_date) as pack_date,
                max(((datename(hh,o.pack_date)*60 + datename(mi,o.pack_date)) - ({16} - DATEDIFF(DAY, '{17}', o.pack_date) * 24 * 60))/{18}) as groupid 
            from mes_main.dbo.assembly_status as o 
            left join mes_main.dbo.pack_pallets p on o.pallet_nbr = p.pallet_nbr
            LEFT JOIN mes_main.dbo.config_workstation b on p.wks_id = b.wks_id
            left Join mes_main.dbo.df_lines line on b.line_id = line.line_id
            left join mes_main.dbo.assembly_status asData on asData.serial_nbr = o.serial_nbr
            where b.process_code in ('P100','P101') and ISNULL(o.pallet_nbr, '') <> ''
                {19}
                {20}
            GROUP BY o.serial_nbr,line.descriptions,b.line_id,b.process_code
        )
    ) as T
    where ISNULL(T.lineName, '') <> '' {21}
    group by T.groupid,T.process_code,T.lineName,T.line_id
) x
GROUP BY line_id,groupid, lineName
order by line_id,groupid, lineName", beginHoursMinutes, Escape(condition.BeginTime), intervalMinute, hourSql, whereSql, inClassSql,
beginHoursMinutes, Escape(condition.BeginTime) ?? "", intervalMinute, whereSql, inClassSql,
beginHoursMinutes, Escape(condition.BeginTime) ?? "", intervalMinute, whereSql, inClassSql,
beginHoursMinutes, Escape(condition.BeginTime) ?? "", intervalMinute, tableHourSql, inClassSql, paramSql);

            // The using block disposes the query whether the method returns or throws.
            using (IQuery query = mesMain.Query(selectSql))
            {
                if (!query.Success)
                {
                    // A failed query throws, carrying the query object, rather than returning an
                    // empty report.
                    throw new SqlException(query);
                }

                // The property names of DataModel match the query's column aliases.
                IEnumerable<DataModel> models = query.Fill<DataModel>();
                // Gives the line names found in the results. Rows with an empty line name were
                // already removed by the SQL.
                string[] lines = TextUtility.Distinct(from a in models select a.lineName);

                // Period boundaries as text, starting with the begin time.
                List<string> listTime = new List<string>();

                // Maps each period index to its label. The keys line up with groupid from the SQL.
                Dictionary<int, string> dic = new Dictionary<int, string>();

                string beginTime = condition.BeginTime;
                string endTime = condition.EndTime;
                DateTime dtStr = DateTime.Parse(beginTime);
                listTime.Add(dtStr.ToString("yyyy-MM-dd HH:mm"));

                DateTime dtEnd = DateTime.Parse(endTime);
                TimeSpan ts = dtEnd.Subtract(dtStr);
                double dateDiff = ts.TotalHours;
                // Periods of the interval the SQL groups by (an hour where the condition gives none).
                double count = dateDiff / (intervalMinute / 60);
                // The hours left over after the whole periods. When this is nonzero, a shorter
                // last period is added that ends at the end time.
                double remainder = dateDiff % (intervalMinute / 60);
                DateTime dtT = DateTime.Parse(beginTime.ToString());
                // For example, 08:00 to 12:30 with a 2-hour interval is 4.5 hours, so count is
                // 2.25 and adds boundaries at 10:00 and 12:00. The remainder of 0.5 then adds
                // 12:30, which gives periods 0 to 2.
                for (int i = 0; i < (int)count; i++)
                {
                    dtT = dtT.AddHours(intervalMinute / 60);
                    listTime.Add(dtT.ToString("yyyy-MM-dd HH:mm"));
                }

                if (remainder != 0)
                {
                    listTime.Add(dtEnd.ToString("yyyy-MM-dd HH:mm"));
                }

                for (int i = 0; i < listTime.Count - 1; i++)
                {
                    // Each pair of adjacent boundaries becomes one period, so n boundaries give n
                    // - 1 periods labelled "start-end".
                    dic.Add(i, listTime[i] + "-" + listTime[i + 1]);
                }

                // Every line gets one row for every period, so the output holds lines times
                // periods rows, ordered by line and then by period.
                foreach (string line in lines)
                {
                    foreach (KeyValuePair<int, string> item in dic)
                    {
                        // Takes the model with the same period index and line name. A groupid with
                        // no matching dictionary key never produces a row.
                        DataModel dataModel = models.Find(a => a.groupid == item.Key && a.lineName == line);

                        if (dataModel.NotNull())
                        {
                            // Maps process columns onto Row fields: M10 to Weld, M15 to Laminate,
                            // N30 to Lamination, M45 to Frame, N50 to Clear, N40 to CheckAfterLam,
                            // N60 to Check and P100 to Pack.
                            list.Add(new Row
                            {
                                FactoryAlias = factoryAlias,
                                Line = dataModel.lineName,
                                Timeout = item.Value,
                                Weld = dataModel.M10,
                                Laminate = dataModel.M15,
                                Lamination = dataModel.N30,
                                Frame = dataModel.M45,
                                Clear = dataModel.N50,
                                QEL = dataModel.QEL,
                                CheckAfterLam = dataModel.N40,
                                HEL = dataModel.HEL,
                                Check = dataModel.N60,
                                Pack = dataModel.P100,
                                IV = dataModel.IV
                            });
                        }
                        else
                        {
                            // A period with no data for this line is still reported, with zero
                            // counts.
                            list.Add(new Row
                            {
                                FactoryAlias = factoryAlias,
                                Line = line,
                                Timeout = item.Value,
                                Weld = 0,
                                Laminate = 0,
                                Lamination = 0,
                                Frame = 0,
                                Clear = 0,
                                QEL = 0,
                                CheckAfterLam = 0,
                                HEL = 0,
                                Check = 0,
                                Pack = 0,
                                IV = 0
                            });
                        }
                    }
                }

                return list;
            }
        }


        // Data.Model
        private class DataModel
        {
            /// <summary>
            /// The line's descriptions text from df_lines, used to match rows to lines.
            /// </summary>
            public string lineName { get; set; }
            public string line_id { get; set; }
            /// <summary>
            /// Period index computed in the SQL, matched against the keys of the label dictionary.
            /// </summary>
            public int groupid { get; set; }
            public int M10 { get; set; }
            public int M15 { get; set; }
            public int N30 { get; set; }
            public int N40 { get; set; }
            public int M45 { get; set; }
            public int N50 { get; set; }
            public int N60 { get; set; }
            public int QEL { get; set; }
            public int HEL { get; set; }
            /// <summary>
            /// Holds the larger of the P100 and P101 counts for the period, because the pivot takes
            /// the max across both codes rather than their sum.
            /// </summary>
            public int P100 { get; set; }
            public int IV { get; set; }
        }

        // Request.Model
        private sealed class Condition
        {
            public string Profile { get; set; }
            public string AreaCodes { get; set; }
            public string LineIds { get; set; }
            public string WorkOrders { get; set; }
            public string ProcessCode { get; set; }
            public string Date { get; set; }
            /// <summary>
            /// Parsed with DateTime.Parse for the period labels and also embedded in the SQL as
            /// literals.
            /// </summary>
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            /// <summary>
            /// Whole hours as text, converted to minutes for the period length.
            /// </summary>
            public string Interval { get; set; }
        }

        // Response.Model
        private sealed class Row
        {
            /// <summary>
            /// Taken from the helper's Alias and the same on every row.
            /// </summary>
            public string FactoryAlias { get; set; }
            // 产线名
            public string Line { get; set; }
            /// <summary>
            /// Period label in the form "yyyy-MM-dd HH:mm-yyyy-MM-dd HH:mm".
            /// </summary>
            public string Timeout { get; set; }
            /// <summary>
            /// The int counts from DataModel are widened to long here.
            /// </summary>
            public long Weld { get; set; }
            public long Laminate { get; set; }
            public long Lamination { get; set; }
            public long Frame { get; set; }
            public long Clear { get; set; }
            public long QEL { get; set; }
            public long CheckAfterLam { get; set; }
            public long HEL { get; set; }
            public long Check { get; set; }
            public long Pack { get; set; }
            public long IV { get; set; }
        }

    }
}
