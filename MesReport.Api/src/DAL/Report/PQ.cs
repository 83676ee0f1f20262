/*
 * Returns the joined status, IV test values, defects, QC operator and first separator result for
 * each serial number, newest IV visit first. QueryData builds the optional serial filter with
 * ToInList, appends it to fixed SQL and reads the rows as dynamic objects through mesModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One;


namespace Warehouse.DAL.Report
{
    public  class PQ
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <returns></returns>

        public List<dynamic> QueryData(string serial)
        {
            using (var mdb = new mesModel())
            {
                string where = "";
                where += string.IsNullOrEmpty(serial) ? "" : " AND A.serial_nbr in (" + ToInList(serial) + ")";
                where += "order by A.wks_visit_date desc ";
                // Subquery A left joins everything onto assembly_status. A serial with no IV or
                // defect data still appears, with nulls. A serial with several defects or QC
                // visits repeats once per combination. B keeps only each serial's earliest
                // request_time row (rowNum = 1). ff is scaled by 100, so 0.78 shows as 78.
                string sql = @"select A.serial_nbr,A.[pmax] pmax,A.[ff]*100 ff,A.[voc] voc,A.[isc] isc ,A.[vpm] vpm,A.[ipm] 
,CONVERT(varchar(100),A.wks_visit_date, 120) as wks_visit_date,B.return_value --位置
,B.error_msg,A.serial_status,A.exterior_grade,A.el_grade,A.final_grade
,A.process_code_desc,A.defect_position,A.defect_type_desc,A.remark
,A.nickname,A.create_date
FROM(
select ast.serial_nbr,iv.[pmax] pmax,iv.[ff] ff,iv.[voc] voc,iv.[isc] isc ,iv.[vpm] vpm,iv.[ipm] 
,CONVERT(varchar(100),iv.wks_visit_date, 120) as wks_visit_date,ast.serial_status,ast.exterior_grade,ast.el_grade,ast.final_grade
,def.process_code_desc,def.defect_position,dg.defect_type_desc,def.remark
,us.nickname,qc.create_date
from [mes_main].[dbo].[assembly_status] ast
left join[mes_level2_iface].[dbo].[iv] iv
on ast.[serial_nbr]=iv.[serial_nbr]
left join [mes_main].[dbo].[defects] def
on ast.serial_nbr =def.serial_nbr
left join [mes_main].[dbo].[config_defect_type] dg
on def.defect_type_id=dg.defect_type_id
left join [mes_main].[dbo].[qc_visit] qc
on ast.serial_nbr = qc.serial_nbr
left join [mes_auth].[dbo].[df_user] us
on us.username=qc.operator
)A
left join  
(select * from(
select  return_value,error_msg,serial_nbr, 
ROW_NUMBER() OVER (PARTITION BY serial_nbr order by request_time
) AS rowNum
 from
[mes_level2_iface].[dbo].[separator_request_log] )kk
Where kk.rowNum = 1
)B
on A.serial_nbr =B.serial_nbr
where 1=1  " + where;
                return mdb.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Splits the list on commas, skipping whitespace between items, and returns quoted
        /// literals with inner quotes doubled. For example, a1, 'b''c' ,N'd' yields a1, b'c, d and
        /// returns 'a1','b''c','d'.
        /// </summary>
        private static string ToInList(string list)
        {
            var values = new List<string>();
            int i = 0;
            while (i < list.Length)
            {
                char c = list[i];
                if (c == ',' || char.IsWhiteSpace(c)) { i++; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < list.Length && list[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'')
                {
                    var value = new System.Text.StringBuilder();
                    i++;
                    while (i < list.Length)
                    {
                        if (list[i] == '\'')
                        {
                            // Inside quotes, '' stands for one quote and a single quote ends the
                            // item; without a closing quote the item runs to the end.
                            if (i + 1 < list.Length && list[i + 1] == '\'') { value.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        value.Append(list[i++]);
                    }
                    values.Add(value.ToString());
                }
                else
                {
                    // An unquoted item runs to the next comma and is trimmed, so inner spaces
                    // stay.
                    int end = list.IndexOf(',', i);
                    if (end < 0) end = list.Length;
                    values.Add(list.Substring(i, end - i).Trim());
                    i = end;
                }
            }
            return string.Join(",", values.Select(v => "'" + v.Replace("'", "''") + "'"));
        }
    }
}
