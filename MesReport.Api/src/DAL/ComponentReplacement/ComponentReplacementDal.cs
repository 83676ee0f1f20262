/*
 * Lists pallet module replacements for a report. One SQL query pairs each replaced module's
 * original and new serial numbers with the original's work order and with IV readings for both
 * serials. Optional filters on pallet, work order, serial list and creation-date range are then
 * appended as literal text, and the rows come back newest first. Each filter value has its single
 * quotes doubled before it is spliced in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Data;
using System.Web;
using System.Data.Entity;
using Newtonsoft.Json;
using One;
using System.Data.SqlClient;
using System.Data.Entity.Validation;
using Warehouse.WebApi.Model;

namespace Warehouse.DAL.ComponentReplacement
{
    public class ComponentReplacementDal
    {
        public List<dynamic> QueryInfonew(ComponentReplacementModel model)
        {
            // The context is disposed at the end of this block, so ToList runs inside it to read
            // every row first.
            using (mesModel dao = new mesModel())

            {
                // The iv table is read twice: alias iv matches the original serial and alias iv2
                // matches the new one, with its columns suffixed 2, and each value is cast to
                // decimal(18,6). Left joins keep replacements that lack readings, and 1=1 lets
                // every later filter start with AND.
                string sql = @"select  a.pallet_nbr , a.ori_serial_nbr, a.new_serial_nbr,a.create_date, 
ass.workorder ,
iv.voc,iv.isc,iv.pmax,iv.vpm,iv.ipm,iv.ff,
iv2.voc2,iv2.isc2,iv2.pmax2,iv2.vpm2,iv2.ipm2,iv2.ff2
from mes_main.dbo.pallets_module_replace a

left join mes_main.dbo.assembly_status ass on a.ori_serial_nbr = ass.serial_nbr

left join (
select 
serial_nbr,Convert(decimal(18,6),voc) as voc,Convert(decimal(18,6),isc) as isc,Convert(decimal(18,6),pmax) as pmax,
Convert(decimal(18,6),vpm) as vpm,Convert(decimal(18,6),ipm) as ipm,Convert(decimal(18,6),ff) as ff
from mes_level2_iface.dbo.iv 
)iv 
on a.ori_serial_nbr = iv.serial_nbr 

left join (
select 
serial_nbr,Convert(decimal(18,6),voc) as voc2,Convert(decimal(18,6),isc) as isc2,Convert(decimal(18,6),pmax) as pmax2,
Convert(decimal(18,6),vpm) as vpm2,Convert(decimal(18,6),ipm) as ipm2,Convert(decimal(18,6),ff) as ff2
from mes_level2_iface.dbo.iv 
)iv2 
on a.new_serial_nbr = iv2.serial_nbr 
where 1=1";
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    sql += " AND a.[pallet_nbr]='" + model.PalletNum.Replace("'", "''") + "'";
                }
                if (model.WorkOrder.Any())
                {
                    // Null entries become empty strings; for example, W1 and O'X give the clause
                    // In ('W1','O''X').
                    string temp = string.Join("','", model.WorkOrder.Select(w => (w ?? string.Empty).Replace("'", "''")));
                    sql += " AND ass.[workorder] In ('" + temp + "')";
                }
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Splits a comma-separated list, trims spaces and surrounding quotes from each
                    // part, then requotes it, so A1, 'B2' becomes 'A1','B2'.
                    string serials = string.Join(",", model.SerialNum.Split(',').Select(s => "'" + s.Trim().Trim('\'').Replace("'", "''") + "'"));
                    sql += " AND a.[ori_serial_nbr] In (" + serials + ")";
                }
                if (!string.IsNullOrEmpty(model.begintime))
                {
                    sql += "and a.create_date >= '" + model.begintime.Replace("'", "''") + "'";
                }
                if (!string.IsNullOrEmpty(model.endtime))
                {
                    sql += "and a.create_date <= '" + model.endtime.Replace("'", "''") + "'";
                }
                sql += "order by create_date desc";
                return dao.DynamicListFromSql(sql).ToList();
            }

        }
    }
}
