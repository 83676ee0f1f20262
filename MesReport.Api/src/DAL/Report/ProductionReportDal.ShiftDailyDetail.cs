/*
 * Builds and runs a defect-detail query for one work order, grade and day, returning one row per
 * serial number, process, defect type and remark with its latest defect time. The window defaults
 * to 08:00 on model.date through 08:00 the next day. When a shift is given, that shift's start and
 * end times from the shift table replace both bounds, and its next-day flag decides whether the
 * end falls on the following date or the same date. The optional line filter is appended as text,
 * and each user value goes through EscapeSqlLiteral before concatenation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvaNor.DAL;
using Newtonsoft.Json;
using Warehouse.WebApi.Model;
using One.MesReport.Web;

namespace Warehouse.DAL.Report
{
    public partial class ProductionReportDal
    {
        //班次日产量各等级明细
        public List<object> GetShiftDailyProductLevelDetail(ZRShiftDailyProductDeatilModel model)
        {
            var serialStr = "";
            // The defaults pair with consecutive dates, so model.date of day D gives the window D
            // 08:00:00 to D+1 08:00:00.
            var bt = "08:00:00";
            var et = "08:00:00";
            var startDate = Convert.ToDateTime(model.date);
            var endDate = startDate.AddDays(1);
            string start = startDate.ToString("yyyy-MM-dd");
            string end = endDate.ToString("yyyy-MM-dd");

            using (var dao = new mesModel())
            {
                if (!string.IsNullOrEmpty(model.shiftid))
                {

                    var sql_shift = "SELECT top 1 * from mes_main.dbo.df_shift_type where shift_type ='" + EscapeSqlLiteral(model.shiftid) + "' and active_flag=1";
                    var data_shift = dao.DynamicListFromSql(sql_shift);
                    // Appending ":00" turns an hour-minute value into hh:mm:ss so it joins the
                    // date string as a full timestamp.
                    bt = data_shift[0].shift_time + ":00";
                    et = data_shift[0].end_time + ":00";
                    // A shift ending after midnight, such as 20:00 to 08:00, needs its end on the
                    // next date; otherwise both bounds share model.date.
                    if (data_shift[0].is_nextday)
                    {
                        end = endDate.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        end = start;
                    }
                }
                if (!string.IsNullOrEmpty(model.lineid))
                {
                    // The leading " and" lets this fragment be appended directly after the
                    // process-code condition.
                    serialStr = " and d.line_id='" + EscapeSqlLiteral(model.lineid) + "'";
                }

                // The window is half-open (>= start, < end), grade matches either final or
                // exterior grade, only the four listed process codes count, and Max(create_date)
                // keeps the latest time per grouped row.
                var sql = @"select distinct a.serial_nbr,a.process_code_desc,e.defect_type_desc,a.remark, Max(a.create_date)
	                        from mes_main.dbo.defects a
	                        left join mes_main.dbo.assembly_status b on b.serial_nbr = a.serial_nbr
	                        left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id
	                        left join mes_main.dbo.config_defect_type e on e.defect_type_id = a.defect_type_id
	                        where b.workorder ='" + EscapeSqlLiteral(model.workorder) + "' and a.create_date >='" + start +" "+ bt + "' and  a.create_date <'" + end + " " + et + 
	                        @"' 
	                        and (b.final_grade='" + EscapeSqlLiteral(model.grade) + "' or b.exterior_grade ='" + EscapeSqlLiteral(model.grade) + "' ) and d.process_code in ('N40','N60','HEL','BH') " + serialStr + " " +
	                        @"
	                        GROUP BY a.serial_nbr,a.process_code_desc,e.defect_type_desc,a.remark
	                        ORDER BY a.serial_nbr";
                return dao.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// A null input yields "" rather than null.
        /// </summary>
        public string dynamicToString(dynamic str)
        {
            var result = "";
            if (str != null)
            {
                result = str.ToString();
            }
            return result;

        }

        private static string EscapeSqlLiteral(string value)
        {
            // Null passes through unchanged; doubling each quote keeps a value containing ' inside
            // its string literal.
            return value == null ? null : value.Replace("'", "''");
        }
    }


}
