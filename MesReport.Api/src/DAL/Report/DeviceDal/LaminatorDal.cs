/*
 * Reads laminator, stringer and welder statistics, plus the workstation lists used to filter them.
 * Laminator and stringer figures come through EAPinformationModel, either from stored procedures
 * or from the StringerStatistics table. The welder reports query eap_app tables through mesModel.
 * WelderTable maps a report's TableName to its data table, and GetWelderStation maps it to the
 * process code of its stations. The welder queries send values as named parameters in a
 * dictionary, while the other methods put values into the SQL text with single quotes doubled.
 * WelderGroupByPeriod holds one hour's totals for the period report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models.DeviceModel;

namespace Warehouse.DAL.Report.DeviceDal
{
    public class LaminatorDal
    {
        /// <summary>
        /// 叠片统计
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<dynamic> GetLaminatorReport(SearchLaminatorReportModel model)
        {
            using (var db = new EAPinformationModel())
            {
                // Both times are passed to sp_laminator as quoted strings, and a null time becomes
                // the empty literal ''.
                string sql = "EXEC dbo.sp_laminator '" + model.BeginTime?.Replace("'", "''") + "', '" + model.EndTime?.Replace("'", "''") + "'";

                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 叠片工段站点
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<dynamic> GetLaminatorWKsReport(SearchLaminatorReportModel model)
        {

            // The ids are joined into a quoted list; for example, ["W1","W2"] gives in
            // ('W1','W2'), and an empty list gives in (''). The three-part table name means the
            // query reads mes_main even though the context is EAPinformationModel.
            string stationIds = string.Join("','", model.WksIdList.Select(id => id?.Replace("'", "''")));
            using (var db = new EAPinformationModel())
            {
                string sql = @"SELECT[scanner_id]
                 FROM [mes_main].[dbo].[df_laminate_config] where wks_id in ('" + stationIds + "')";
                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 串焊统计
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<dynamic> GetStringerReport(SearchLaminatorReportModel model)
        {
            using (var db = new EAPinformationModel())
            {
                string sql = "EXEC dbo.sp_stringer '" + model.BeginTime?.Replace("'", "''") + "', '" + model.EndTime?.Replace("'", "''") + "'";

                return db.DynamicListFromSql(sql).ToList();
            }
        }

        public List<dynamic> GetStringerReportNew(SearchLaminatorReportModel model, int status)
        {
            // status is an int, so it goes into the SQL without quotes. BeginTime is always
            // applied, while EndTime and the station list narrow the query only when they are
            // present.
            string sql = $@"SELECT Name, SUM(TotalTime) as TotalTime FROM [EAPinformation].[dbo].[StringerStatistics] WITH(NOLOCK) 
                                WHERE StatisticsTime >= '{model.BeginTime?.Replace("'", "''")}' 
                                      AND Status = {status}";

            if (!string.IsNullOrEmpty(model.EndTime))
            {
                sql += $" AND StatisticsTime <= '{model.EndTime.Replace("'", "''")}'";
            }

            // WksIdList must not be null, because Any is called on it. An empty list leaves the
            // query covering every Name.
            if (model.WksIdList.Any())
            {
                string wksIds = string.Join("','", model.WksIdList.Select(id => id?.Replace("'", "''")).ToList());
                sql += $" AND Name IN ('{wksIds}')";
            }

            // TotalTime is summed for each Name across all matching rows.
            sql += " Group BY Name";

            using (var db = new EAPinformationModel())
            {
                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 工段站点
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<dynamic> GetLaminatorOption(GetLaminatorOptionModel model)
        {
            using (var db = new mesModel())
            {
                // AreaCode is inserted without quotes, while ProcessCode is quoted and escaped.
                // Only active workstations are returned.
                string sql = $@"SELECT * 
                                     FROM [mes_main].[dbo].[config_workstation] WITH(NOLOCK) 
                                    WHERE process_code = '{model.ProcessCode?.Replace("'", "''")}'
                                          AND area_code = {model.AreaCode} 
                                          AND active_flag = 1";

                return db.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>焊接机数据表（EAP）：LineWelderRD、OverlapWelderRD、FramingRD 对应的表，其余为串焊机表。</summary>
        static string WelderTable(string tableName)
        {
            // Any TableName other than OverlapWelderRD or FramingRD, including LineWelderRD and
            // null, maps to DataLineWelder.
            switch (tableName)
            {
                case "OverlapWelderRD": return "eap_app.dbo.DataOverlapWelder";
                case "FramingRD": return "eap_app.dbo.DataFraming";
                default: return "eap_app.dbo.DataLineWelder";
            }
        }

        /// <summary>
        /// 焊接机按机台：时段内各机台（车间、线别的）的良品与不良数；Shift 为 day 或 night 时只算白班或夜班。
        /// </summary>
        public List<dynamic> GetWelderGroupByWksId(GetWelderGroupByWksIdModel model)
        {
            var ps = new Dictionary<string, object>();
            // Each helper call returns a fragment that is appended after "where 1=1" and works
            // with ps. ps is then passed to DynamicListFromSql together with the SQL.
            var where = ps.And("d.CreateTime", ">=", "bt", model.BeginTime) + ps.And("d.CreateTime", "<=", "et", model.EndTime) + ps.And("c.area_code", "=", "area", model.Area)
                + ps.AndIn("c.line_id", "line", model.LineIdList);
            // Shift "day" uses only DayShiftOkQty and "night" uses only NightShiftOkQty. Any other
            // value, including null, adds both with nulls counted as 0. The ng column follows the
            // same rule.
            var ok = model.Shift == "day" ? "d.DayShiftOkQty" : model.Shift == "night" ? "d.NightShiftOkQty" : "isnull(d.DayShiftOkQty, 0) + isnull(d.NightShiftOkQty, 0)";
            var ng = model.Shift == "day" ? "d.DayShiftNgQty" : model.Shift == "night" ? "d.NightShiftNgQty" : "isnull(d.DayShiftNgQty, 0) + isnull(d.NightShiftNgQty, 0)";
            // The left join keeps equipment with no workstation entry, and WksDesc then falls back
            // to EquipmentCode.
            var sql = @"select d.EquipmentCode as WksId, isnull(c.wks_desc, d.EquipmentCode) as WksDesc, sum(isnull(" + ok + @", 0)) as OkQty, sum(isnull(" + ng + @", 0)) as NgQty
from eap_app.dbo.DataLineWelder d
left join mes_main.dbo.config_workstation c on c.wks_id = d.EquipmentCode
where 1=1" + where + @"
group by d.EquipmentCode, c.wks_desc
order by d.EquipmentCode";
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>
        /// 焊接机按时段：某天各小时（白班 8 点至 20 点，夜班 20 点至次日 8 点）机台的良品（H0..H23）与不良（H0NG..H23NG）合计。
        /// </summary>
        public List<WelderGroupByPeriod> GetWelderGroupByPeriod(GetWelderGroupByPeriodModel model)
        {
            // Only the calendar day is kept. DateTime.Parse throws on text it cannot read.
            var day = DateTime.Parse(model.Datetime).Date;
            // Takes twelve hours from the shift start, wrapped by % 24. "night" gives 20, 21, 22,
            // 23, 0 … 7, and any other Shift gives 8 to 19.
            var hours = Enumerable.Range(model.Shift == "night" ? 20 : 8, 12).Select(h => h % 24).ToList();
            var ps = new Dictionary<string, object> { { "@day", day }, { "@next", day.AddDays(1) } };
            // Builds a pair of sums for each hour; for example, hour 8 gives sum(isnull(H8, 0)) as
            // ok8 and sum(isnull(H8NG, 0)) as ng8. Every hour, including night hours 0 to 7, is
            // summed from rows whose CreateTime falls on that one day.
            var sql = "select " + string.Join(", ", hours.Select(h => "sum(isnull(H" + h + ", 0)) as ok" + h + ", sum(isnull(H" + h + "NG, 0)) as ng" + h))
                + " from " + WelderTable(model.TableName) + " where CreateTime >= @day and CreateTime < @next" + ps.AndIn("EquipmentCode", "wks", model.WksIdList);
            using (var db = new mesModel())
            {
                // With no grouping the query yields a single row. Reading it as a dictionary lets
                // each ok{h} and ng{h} column be found by name. If there is no row at all, every
                // hour gets "0".
                var row = db.DynamicListFromSql(sql, ps).FirstOrDefault() as IDictionary<string, object>;
                // Results keep the shift's hour order, and labels wrap at midnight; for example, h
                // = 23 gives "23:00-0:00".
                return hours.Select(h => new WelderGroupByPeriod
                {
                    Times = h + ":00-" + (h + 1) % 24 + ":00",
                    OkQty = Convert.ToString(row?["ok" + h] ?? 0),
                    NgQty = Convert.ToString(row?["ng" + h] ?? 0)
                }).ToList();
            }
        }

        /// <summary>焊接机按日期：机台每天的良品与不良数（白班与夜班之和）。</summary>
        public List<dynamic> GetWelderGroupByDate(GetWelderGroupByDateModel model)
        {
            var ps = new Dictionary<string, object>();
            // Style 120 formats as yyyy-mm-dd hh:mi:ss, and varchar(10) keeps only the date part,
            // so each day's rows form one group. Ordering by that text is also chronological.
            var sql = @"select convert(varchar(10), CreateTime, 120) as Date, sum(isnull(DayShiftOkQty, 0) + isnull(NightShiftOkQty, 0)) as OkQty,
  sum(isnull(DayShiftNgQty, 0) + isnull(NightShiftNgQty, 0)) as NgQty
from " + WelderTable(model.TableName) + @"
where 1=1" + ps.AndIn("EquipmentCode", "wks", model.WksIdList) + @"
group by convert(varchar(10), CreateTime, 120)
order by Date";
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }

        public List<dynamic> GetWelderStation(GetWelderStationModel model)
        {

            string station = "";

            // An unknown TableName leaves station empty, so the query matches process_code = ''.
            switch (model.TableName)
            {
                case "LineWelderRD":
                    station = "CHJ";
                    break;
                case "OverlapWelderRD":
                    station = "M13";
                    break;
                case "FramingRD":
                    station = "FRAME";
                    break;
                default:
                    break;
            }

            using (var db = new mesModel())
            {
                string sql = $@"SELECT wks_id AS WksId,wks_desc AS WksDesc FROM [dbo].[config_workstation]
                        WHERE active_flag = 1 and process_code = '{station}'";

                return db.DynamicListFromSql(sql).ToList();
            }
        }
    }

    /// <summary>
    /// Holds one hour of the period report. The totals are strings, converted from the SQL sums in
    /// GetWelderGroupByPeriod.
    /// </summary>
    public  class WelderGroupByPeriod
    {
        /// <summary>
        /// 开始-结束时间
        /// </summary>
        public string Times { get; set; }
        public string OkQty { get; set; }
        public string NgQty { get; set; }
    }
}
