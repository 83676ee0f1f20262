/*
 * Reads laminator process records from mes_level2_iface.dbo.laminate, filtered by a time window,
 * lot numbers and equipment codes. Each filter is inlined as SQL text with single quotes doubled
 * and appended after where 1=1, so each optional clause can be added on its own.
 * AverageTemperature and DownVacuumPSGValue are converted through float to decimal(10,2), so they
 * come back with two decimal places.
 */
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class LaminateDal
    {
        public List<Object> QueryLaminate(string lotNumber, string equipmentCode, string startTime,string endTime)
        {
            using (mesModel dao = new mesModel())
            {
                string sqlWhere="";
                // The end bound sits inside the start check, so endTime applies only when
                // startTime is also given; an end time alone adds no time filter. Both bounds on
                // PhaseTime are inclusive.
                if (!string.IsNullOrEmpty(startTime))
                {
                    sqlWhere += "and [PhaseTime] >= '" + Convert.ToString(startTime).Replace("'", "''") + "'";
                    if (!string.IsNullOrEmpty(endTime))
                        sqlWhere += "and [PhaseTime] <= '" + Convert.ToString(endTime)?.Replace("'", "''") + "'";
                }
                if (lotNumber != null && lotNumber != "")
                {
                    // lotNumber is a comma-separated list turned into an IN list: "L1,L2" becomes
                    // IN ('L1','L2'). Items are not trimmed, so "L1, L2" looks for " L2" with its
                    // leading space.
                    string cells = string.Join("','", lotNumber.Replace("'", "''").Split(','));
                    sqlWhere += " AND [LotNumber] IN ('" + cells + "')";
                }
                if (equipmentCode != null && equipmentCode != "")
                {
                    // equipmentCode follows the same comma-list rule, so "E1,E2" is matched with
                    // IN ('E1','E2').
                    string cells = string.Join("','", equipmentCode.Replace("'", "''").Split(','));
                    sqlWhere += " AND [EquipmentCode] IN ('" + cells + "')"; ;
                }
                // There is no order by, so rows come back in whatever order the database returns
                // them.
                string sql = $@"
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
                      ,CONVERT(DECIMAL(10,2),CONVERT(float,[DownVacuumPSGValue])) DownVacuumPSGValue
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
                 FROM [mes_level2_iface].[dbo].[laminate]
                    where 1=1 {sqlWhere}";
                return dao.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
