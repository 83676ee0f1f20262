/*
 * Builds and runs the EL station analysis query. Optional filters on EL test time, workshop, line,
 * station and grade are collected as literal clauses and appended to a fixed query over EL test
 * records. Each returned row is an EL-tested serial with its work order, a label for the EL
 * station, and its EL workstation, grade and time. It also carries the serial's workstation visits
 * at processes M10, M15 and N30. Filter values have single quotes doubled before being spliced
 * into the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Web;
using System.Data.Entity;
using Newtonsoft.Json;
using One;
using System.Data.SqlClient;
using System.Data.Entity.Validation;
using Warehouse.WebApi.Model;
using One.MesReport.Web;

namespace Warehouse.DAL.ELStationDataAnalyst
{
    public class ELStationDataAnalystDal
    {
        public List<dynamic> ELStationDataAnalystNew(ELStationDataAnalystNew para)
        {
            using (mesModel model = new mesModel())
            {
                // Collects every active filter as a clause that begins with and, concatenated
                // after the fixed WHERE conditions.
                string SaleWorkorderAndWorkShopAndLineAndProcessCode = string.Empty;
                string strSql = string.Empty;

                // Time filtering applies only when both ends are given, forming a half-open range
                // in which the begin time is inclusive and the end time exclusive.
                if (!string.IsNullOrEmpty(para.TestTimeBegin.ToString())&& !string.IsNullOrEmpty(para.TestTimeEnd.ToString()))
                {
                    string a = para.TestTimeBegin.ToString();
                    string b = para.TestTimeEnd.ToString();
                    SaleWorkorderAndWorkShopAndLineAndProcessCode += "and a.wks_visit_date >= '" + Convert.ToString(a).Replace("'", "''") + "'";
                    SaleWorkorderAndWorkShopAndLineAndProcessCode += "and a.wks_visit_date < '" + Convert.ToString(b).Replace("'", "''") + "'";
                }
              
                if (!string.IsNullOrEmpty(para.WorkShop.ToString()))
                {
                    SaleWorkorderAndWorkShopAndLineAndProcessCode += " and b.area_code = '" + Convert.ToString(para.WorkShop).Replace("'", "''") + "'";
                }
                if (!string.IsNullOrEmpty(para.Line.ToString()))
                {
                    SaleWorkorderAndWorkShopAndLineAndProcessCode += " AND b.line_id = '" + Convert.ToString(para.Line).Replace("'", "''") + "'";
                }
                // The value ALL, like an empty value, skips this filter; the grade filter below
                // works the same way.
                if (!string.IsNullOrEmpty(para.Station.ToString())&&para.Station.ToString()!= "ALL")
                {
                    SaleWorkorderAndWorkShopAndLineAndProcessCode += " AND b.process_code = '" + Convert.ToString(para.Station).Replace("'", "''") + "'";
                }
               
               
                if (!string.IsNullOrEmpty(para.Grade.ToString())&& para.Grade.ToString() != "ALL")
                {
                    SaleWorkorderAndWorkShopAndLineAndProcessCode += " AND a.el_grade = '" + Convert.ToString(para.Grade).Replace("'", "''") + "'";
                }

                // trace_workstation_visit is joined three times, and each visit is matched to its
                // workstation config and required to be at M10, M15 or N30 respectively. A serial
                // is therefore returned only if it has visits at all three processes and also an
                // assembly_status row. Several visits at one process give several rows, which
                // distinct does not merge when their dates differ. Process codes other than QEL,
                // CYHEL and HEL leave elstation null.
                strSql = @"
                    SELECT distinct a.serial_nbr
	                  ,c.workorder
					  ,case when b.process_code = 'QEL' then '前EL'
						   when b.process_code = 'CYHEL' then '层压后EL'
						   when b.process_code = 'HEL' then '后EL'
					  end elstation
                      ,a.wks_id elwks_id
					  ,a.el_grade
                      ,a.wks_visit_date eldate
                      ,d.wks_id hjwks_id
					  ,d.wks_visit_date hjdate
					  ,f.wks_id dcwks_id
					  ,f.wks_visit_date dcdate
					  ,h.wks_id cywks_id
					  ,h.wks_visit_date cydate
                  FROM [mes_level2_iface].[dbo].[el] a
                  left join mes_main.dbo.config_workstation b
                  on a.wks_id = b.wks_id
                  left join mes_main.dbo.assembly_status c
                  on a.serial_nbr = c.serial_nbr
				  left join mes_main.dbo.trace_workstation_visit d
				  on a.serial_nbr = d.serial_nbr
				  left join mes_main.dbo.config_workstation e
				  on d.wks_id = e.wks_id 
				  left join mes_main.dbo.trace_workstation_visit f
				  on a.serial_nbr = f.serial_nbr
				  left join mes_main.dbo.config_workstation g
				  on f.wks_id = g.wks_id 
				  left join mes_main.dbo.trace_workstation_visit h
				  on a.serial_nbr = h.serial_nbr
				  left join mes_main.dbo.config_workstation i
				  on h.wks_id = i.wks_id 
                  where c.serial_nbr is not null and e.process_code = 'M10' and g.process_code = 'M15' and i.process_code = 'N30' " + SaleWorkorderAndWorkShopAndLineAndProcessCode ;


                
                // Rows are read into a list while the context is still open.
                List<dynamic> dy = model.DynamicListFromSql(strSql).ToList();
                return dy;
            }
        }
    }
}
