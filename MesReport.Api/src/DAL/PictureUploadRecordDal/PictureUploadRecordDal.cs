/*
 * Reads EL records joined to their pallet numbers from the assembly status table. Each non-empty
 * argument adds one condition to a SQL string, and single quotes in the values are doubled. The
 * query runs through mesModel, which is disposed afterwards, and each row comes back as a dynamic
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Apewer;

namespace Warehouse.DAL.PictureUploadRecordDal
{
    public class PictureUploadRecordDal
    {
        //根据查询条件查询符合查询条件的数据
        public List<dynamic> QueryData(string lot, string bt, string et, string pallet_nbr, string Wksid,string GradeType)
        {
            using (var md = new mesModel())
            {
                string sqlDate = "";
                // The visit-date bounds are added only when bt is non-empty, the upper one only when et is too.
                if (!string.IsNullOrEmpty(bt))
                {
                    sqlDate += "and el.wks_visit_date >= '" + Quote(Convert.ToString(bt)) + "'";
                    sqlDate += string.IsNullOrEmpty(et) ? "" : "and el.wks_visit_date <= '" + Quote(Convert.ToString(et)) + "'";
                }
                // lot and pallet_nbr are comma-separated lists, so "A1, 'B2'" becomes 'A1','B2'
                // inside the IN clause.
                sqlDate += string.IsNullOrEmpty(lot) ? "" : " AND el.serial_nbr in (" + QuoteList(Convert.ToString(lot)) + ")";
                sqlDate += string.IsNullOrEmpty(pallet_nbr) ? "" : " AND ast.pallet_nbr in (" + QuoteList(Convert.ToString(pallet_nbr)) + ")";
                sqlDate += string.IsNullOrEmpty(Wksid) ? "" : " and el.process_code =  '" + Quote(Convert.ToString(Wksid)) + "'";
                sqlDate += string.IsNullOrEmpty(GradeType) ? "" : " and el.el_grade =  '" + Quote(Convert.ToString(GradeType)) + "'";
                // The "1=1" lets each appended fragment begin with AND whether or not earlier
                // filters were added.
                string sql = @"select el.*,ast.pallet_nbr from [mes_level2_iface].[dbo].[el] el
								left join mes_main.dbo.assembly_status ast
								on el.serial_nbr = ast.serial_nbr
							where 1=1 " + sqlDate;

                return md.DynamicListFromSql(sql, null).ToList<dynamic>();
            }

        }

        private static string Quote(string value)
        {
            // A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string QuoteList(string value)
        {
            var items = value.Split(',')
                .Select(s => s.Trim())
                .Select(s => s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2).Replace("''", "'") : s)
                .Select(s => "'" + Quote(s) + "'");
            return string.Join(",", items);
        }
    }
}
