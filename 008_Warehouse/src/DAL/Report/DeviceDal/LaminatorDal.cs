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
                // Single quotes are doubled so a quote in a time string stays inside the literal.
                // A null BeginTime or EndTime turns into an empty string, so the procedure
                // receives ''.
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

            // Joins the ids with "','" so the outer quotes below wrap the whole list, e.g. A and B
            // become 'A','B'. An empty list gives IN (''), which matches no real id.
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
            // BeginTime is always applied, but EndTime and the station filter are added only when
            // present. A null BeginTime becomes '' and so compares as an empty string.
            string sql = $@"SELECT Name, SUM(TotalTime) as TotalTime FROM [EAPinformation].[dbo].[StringerStatistics] WITH(NOLOCK) 
                                WHERE StatisticsTime >= '{model.BeginTime?.Replace("'", "''")}' 
                                      AND Status = {status}";

            if (!string.IsNullOrEmpty(model.EndTime))
            {
                sql += $" AND StatisticsTime <= '{model.EndTime.Replace("'", "''")}'";
            }

            // The station filter is skipped for an empty list, so the totals cover every stringer.
            // WksIdList must not be null, or Any throws.
            if (model.WksIdList.Any())
            {
                string wksIds = string.Join("','", model.WksIdList.Select(id => id?.Replace("'", "''")).ToList());
                sql += $" AND Name IN ('{wksIds}')";
            }

            // GROUP BY has to come last, after every optional WHERE clause has been appended.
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
                // AreaCode is placed without quotes, so it is compared as a number and an empty
                // value leaves the SQL without a right-hand side.
                string sql = $@"SELECT * 
                                     FROM [mes_main].[dbo].[config_workstation] WITH(NOLOCK) 
                                    WHERE process_code = '{model.ProcessCode?.Replace("'", "''")}'
                                          AND area_code = {model.AreaCode} 
                                          AND active_flag = 1";

                return db.DynamicListFromSql(sql).ToList();
            }
        }

        public List<dynamic> GetWelderStation(GetWelderStationModel model)
        {

            string station = "";

            // Maps the requesting table name to a process code. An unknown name leaves the code
            // empty, and the query then asks for process_code = ''.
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
    /// Holds one time period's OK and NG counts. Both counts are kept as strings.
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
