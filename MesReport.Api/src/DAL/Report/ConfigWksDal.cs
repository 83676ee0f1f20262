/*
 * Lists workstation descriptions from mes_main.dbo.config_workstation, optionally for one area
 * code. Both methods build the same filtered query and differ only in the columns they return.
 * Each call opens and disposes its own mesModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class ConfigWksDal
    {
        public List<Object> ConfigWks(string area_code)
        {
            using (mesModel dao = new mesModel())
            {
                string conString = string.Empty;
                // A null or empty area_code adds no condition, so workstations of every area are
                // returned. Otherwise single quotes are doubled before the value goes into the
                // quoted literal after where 1=1.
                if (!string.IsNullOrEmpty(area_code))
                {
                    conString += " and area_code =  '" + area_code.Replace("'", "''") + "'  ";
                }

                string sqlCount = @"SELECT [wks_desc]
                              FROM mes_main.dbo.config_workstation
                              where 1=1 " + conString;
                return dao.DynamicListFromSql(sqlCount).ToList();
            }
        }
        public List<dynamic> ConfigWksNew(string area_code)
        {
            using (mesModel dao = new mesModel())
            {
                string conString = string.Empty;
                if (!string.IsNullOrEmpty(area_code))
                {
                    conString += " and area_code =  '" + area_code.Replace("'", "''") + "'  ";
                }

                // Uses the same area filter as ConfigWks, but each row also carries wks_id next to
                // wks_desc.
                string sqlCount = @"SELECT [wks_id], [wks_desc]
                              FROM mes_main.dbo.config_workstation
                              where 1=1 " + conString;
                return dao.DynamicListFromSql(sqlCount).ToList();
            }
        }
    }
}
