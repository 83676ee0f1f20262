/*
 * Reads lookup lists and a per-machine pass-rate report for workstations whose process code is
 * 'M10'. Each method builds one SQL string and runs it through a new mesModel. Text values are
 * spliced into quoted literals after EscapeSql doubles their single quotes, while integer values
 * go in unquoted. GetList first collects the matching workstation descriptions in a CTE. It then
 * takes, for each machine name, the reading with the largest TotalString inside the time window
 * and turns it into a good count and a rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models.DeviceModel;

namespace Warehouse.DAL.Report.DeviceDal
{
    /// <summary>
    /// 机台合格率
    /// </summary>
    public class ConformityRateDal
    {
        /// <summary>
        /// Doubles every single quote so the value can sit between quotes in a SQL literal; for
        /// example, a'b becomes a''b. Convert.ToString turns a null object into an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 机台名称
        /// </summary>
        /// <returns></returns>
        public List<object> GetDeviceNameList(string scheduleNbr, int shiftType)
        {
            // Only visits whose workstation row exists, is active and has process code 'M10' pass
            // the WHERE, so the LEFT JOIN keeps no unmatched visits. DISTINCT returns each
            // description once.
            string sql = $@"SELECT DISTINCT(cw.wks_desc)
                                 FROM mes_main.dbo.trace_workstation_visit twv WITH(NOLOCK)
                                      LEFT JOIN [mes_main].[dbo].[config_workstation] cw WITH(NOLOCK)
                                             ON twv.wks_id = cw.wks_id
                                WHERE cw.process_code = 'M10'
                                      AND cw.active_flag = 1
                                      AND twv.schedule_nbr = '{EscapeSql(scheduleNbr)}'
                                      AND twv.shift_type = {shiftType}";
            using (var mesMode = new mesModel())
            {
                // ToList runs inside the using block, so all rows are read before mesModel is
                // disposed; every method in this class ends the same way.
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 班次
        /// </summary>
        /// <returns></returns>
        public List<object> GetShiftList()
        {
            string sql = "SELECT * FROM mes_main.dbo.df_shift_type WITH(NOLOCK) WHERE active_flag = 1";
            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取区域
        /// </summary>
        /// <returns></returns>
        public List<object> GetAreaCode()
        {
            string sql = "SELECT * FROM mes_main.dbo.df_areas WITH(NOLOCK) WHERE active_flag = 1";
            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 排班
        /// </summary>
        /// <returns></returns>
        public List<object> GetScheduleList()
        {
            string sql = "SELECT * FROM mes_auth.dbo.df_user WITH(NOLOCK) WHERE station_code IN ('M10', '') AND IsActive = 1";
            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 合格率
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetList(SearchConformityRateModel model)
        {
            string sql = @"WITH tmp AS (
                                          SELECT DISTINCT
                                                   (cw.wks_desc)
                                            FROM mes_main.dbo.trace_workstation_visit twv WITH(NOLOCK)
                                                LEFT JOIN [mes_main].[dbo].[config_workstation] cw WITH(NOLOCK)
                                                    ON twv.wks_id = cw.wks_id
                                            WHERE cw.process_code = 'M10'
                                                  AND cw.active_flag = 1";

            // An empty or null ScheduleNbr leaves the operator unfiltered. When set, the value is
            // compared with twv.operator here, whereas GetDeviceNameList compares it with
            // twv.schedule_nbr.
            if (!string.IsNullOrEmpty(model.ScheduleNbr))
            {
                sql += $" AND twv.operator = '{EscapeSql(model.ScheduleNbr)}'";
            }

            // A ShiftType of zero or less means all shifts are kept.
            if (model.ShiftType > 0)
            {
                sql += $" AND twv.shift_type = {model.ShiftType}";
            }

            // ROW_NUMBER restarts for each Name and orders by TotalString descending, so rowNum =
            // 1 keeps the single reading with the highest total for each machine. Only readings in
            // the half-open window [BeginTime, EndTime) count. For example, TotalString 1000 and
            // BadNumber 25 give GoodNum 975.
            sql += @"  )
                                             select
                      Name,
                      TotalString AS TotalNum,
                      FLOOR(Round((TotalString - BadNumber) , 4)) AS GoodNum,
                      CAST((TotalString - BadNumber) / TotalString AS decimal(18,4)) Rate
                      From(
                      SELECT ROW_NUMBER() OVER (PARTITION BY Name ORDER BY TotalString desc) AS rowNum,
                      Name,
                      TotalString,
                      BadNumber
                                                            FROM EAPinformation.dbo.IIoT_XNStringerReadData WITH(NOLOCK)
                                                           WHERE Name IN (SELECT * FROM tmp)
                                                                 AND ReadTime >= '" + EscapeSql(model.BeginTime) + @"'
                                                                 AND ReadTime < '" + EscapeSql(model.EndTime) + "') aa where aa.rowNum = 1";

            using (var mesMode = new mesModel())
            {
                return mesMode.DynamicListFromSql(sql, null).ToList();
            }
        }
    }
}
