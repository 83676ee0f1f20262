/*
 * Runs a filtered query over the laminate history table and returns each row as a dynamic object.
 * The optional time bounds, lot numbers and equipment codes each append an AND condition after the
 * "where 1=1" base. Single quotes in each value are doubled by SqlText before the value is placed
 * in the SQL text. A new mesModel context is opened for each call and disposed once the list is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models.SearchModel;

namespace Warehouse.DAL.Report
{
    public class LaminateHistDal
    {
        public List<object> QueryLaminateHist(string lotNumber,string equipmentCode, string startTime, string endTime)
        {
            using (var db = new mesModel())
            {
                string sqlwhere = "";
                // The end bound is nested under the start check, so an end time given without a
                // start time is ignored.
                if (!string.IsNullOrEmpty(startTime))
                {
                    sqlwhere = sqlwhere + "and [PhaseTime] >= '" + SqlText(Convert.ToString(startTime)) + "'";
                    if (!string.IsNullOrEmpty(endTime))
                        sqlwhere = sqlwhere + "and [PhaseTime] <= '" + SqlText(Convert.ToString(endTime)) + "'";
                }
                // A null or empty lot filter adds no condition, so all lots are returned.
                if (lotNumber != null && lotNumber != "")
                {
                    // Comma-separated values become separate quoted items of the IN clause.
                    string sn = string.Join("','", SqlText(lotNumber).Split(','));
                    // Example: "L1,L2" becomes IN ('L1','L2'). Spaces are not trimmed, so "L1, L2"
                    // looks for " L2".
                    sqlwhere = sqlwhere + " AND [LotNumber] IN ('" + sn + "')";
                }
                if (equipmentCode != null && equipmentCode != "")
                {
                    string sn = string.Join("','", SqlText(equipmentCode).Split(','));
                    sqlwhere = sqlwhere + " AND [EquipmentCode] IN ('" + sn + "')";
                }
                // AverageTemperature is cast to float and then to DECIMAL(10,2), so it comes back
                // rounded to two decimals. The other columns come back as stored, and "1=1" lets
                // every filter start with AND.
                var sql = $@"
                SELECT 
                       [AreaNo]
                      ,[LotNumber]
                      ,[EquipmentCode]
                      ,[LaminatePhase]
                      ,[Status]
                      ,[PhaseTime]
                      ,[HotFurnaceTemperature]
                      ,[AerationTimeValue]
                      ,CONVERT(DECIMAL(10,2),CONVERT(float,[AverageTemperature])) AverageTemperature
                      ,[Cavity]
                      ,[CompleteTime]
                      ,[CreateTime]
                      ,[Creator]
                      ,[DownVacuumPSGValue]
                      ,[DownVacuumValue]
                      ,[Editor]
                      ,[EditTime]
                      ,[LaminateTimeValue]
                      ,[Line]
                      ,[LoadTime]
                      ,[Position]
                      ,[Pressure1DelayValue]
                      ,[Pressure1SettingValue]
                      ,[Pressure2DelayValue]
                      ,[Pressure2SettingValue]
                      ,[Pressure3DelayValue]
                      ,[Pressure3SettingValue]
                      ,[ProductSize]
                      ,[RouteOperationName]
                      ,[TemperatureSettingValue]
                      ,[TemperatureValue]
                      ,[TemperatureValue2]
                      ,[TemperatureValue3]
                      ,[TemperatureValue4]
                      ,[TemperatureValue5]
                      ,[TemperatureValue6]
                      ,[TemperatureValue7]
                      ,[TemperatureValue8]
                      ,[TemperatureValue9]
                      ,[ThimbleTimeValue]
                      ,[UpPressureValue]
                      ,[UpVacuumDelayTime]
                      ,[UpVacuumValue]
                      ,[VacuumTimeValue]
                      ,[Count]
                 FROM [mes_level2_iface].[dbo].[laminate_hist]
                    where 1=1 " + sqlwhere+"";
                var a = db.DynamicListFromSql(sql);
                // The list is built before the using block disposes the context, so callers never
                // touch a disposed connection.
                return a.ToList();
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal; for example,
        /// O'Neil becomes O''Neil. A null value is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
