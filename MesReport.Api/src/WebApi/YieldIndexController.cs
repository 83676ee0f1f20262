/*
 * Serves a yield dashboard by building SQL text in the controller and running it through the
 * shared YieldIndex object's GetYieldConfig. The config endpoint pivots each production line's
 * saved target into one row, and SaveConfig replaces every saved target with the values in a
 * posted JSON table. The search endpoint builds a table with a target row and a row of six counts
 * for each line, then two total rows. The counts come from ordinary, text and box, each narrowed
 * to a shift window read through dfshifttype, and createTable fixes the column order that
 * SearchData fills by index.
 */
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Warehouse.DAL.YieldIndex;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 良率指標
    /// </summary>
    public class YieldIndexController : BaseController
    {
        /// <summary>
        /// Created with the controller and used by every method here to run the SQL strings they
        /// build.
        /// </summary>
        YieldIndex yieldIndex = new YieldIndex();

        [Route("api/YieldIndex/config"), HttpPost]
        public string GetYieldConfig()
        {
            // The pivot query from sqlStrRow gives one row whose columns are named after the
            // lines, so the client gets every line's target in a single object.
            return Apewer.Json.From((IList)this.yieldIndex.GetYieldConfig(sqlStrRow()), false, -1, false).ToString();
        }

        /// <summary>
        /// 获取所有段位拼接字符串
        /// </summary>
        public string sqlStrRow()
        {
            // Builds one max(case ...) column per line so each line's LineValue becomes its own
            // column. With lines L1 and L2 the text reads "select max(case descriptions when 'L1'
            // then LineValue else '' end) as L1, max(... 'L2' ...) as L2 from ...". The comma is
            // left off after the last column.
            StringBuilder sb = new StringBuilder();
            var list = this.yieldIndex.GetLineInfo();
            // With no lines nothing is appended, and the method returns an empty string.
            if(list.Count > 0)
            {
                sb.Append("select ");
                for(int i = 0; i < list.Count; i++)
                {

                    if (i == list.Count - 1)
                    {
                        sb.Append("max(case descriptions when '" + list[i].descriptions + "' then LineValue else '' end) as " + list[i].descriptions);
                    }
                    else
                    {
                        sb.Append("max(case descriptions when '" + list[i].descriptions + "' then LineValue else '' end) as " + list[i].descriptions + ", ");
                    }

                }
                sb.Append(" from (select A.descriptions, B.LineValue from mes_main.dbo.df_lines A ");
                sb.Append("left join mes_main.dbo.config_yield B on A.descriptions = B.LineName) C");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Unlike sqlStrRow, this keeps one row per line with its id, name and target, and
        /// SearchData walks those rows in order.
        /// </summary>
        public string sqlStrColumn()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select line_id, descriptions, LineValue");
            sb.Append(" from (select A.descriptions, A.line_id, B.LineValue from mes_main.dbo.df_lines A ");
            sb.Append("left join mes_main.dbo.config_yield B on A.descriptions = B.LineName) C");

            return sb.ToString();
        }


        /// <summary>
        /// 保存配置
        /// </summary>
        [Route("api/YieldIndex/Saveconfig"), HttpPost]
        public IHttpActionResult SaveConfig(string list)
        {
            try
            {
                // Each column name is taken as a line name and each cell as that line's target.
                var dt = (DataTable)JsonConvert.DeserializeObject(list, typeof(DataTable));
                // The delete runs before any insert, so a posted null table clears all targets,
                // and the inserts rebuild the config from scratch.
                this.yieldIndex.DelConfigYield();
                if (dt != null)
                {
                    for (int a = 0; a < dt.Rows.Count; a++)
                    {
                        for (int b = 0; b < dt.Columns.Count; b++)
                        {
                            // Every cell of every row is inserted, so several rows store several
                            // values under the same line name. A zero return from the insert stops
                            // the loop with an error, and the rows inserted before it are not
                            // undone here.
                            if (this.yieldIndex.InsertConfigYield(dt.Columns[b].ColumnName, dt.Rows[a][b].ToString()) == 0)
                            {
                                return this.Json(new DataContent<string>("error"));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return this.Json(new DataContent<string>("error"));
            }
            return this.Json(new DataContent<string>("success"));
        }

        /// <summary>
        /// 依条件搜寻
        /// </summary>
        [Route("api/YieldIndex/SearchYildIndex"), HttpPost]
        public string GetSearchYildIndex(string day, string time)
        {
            // Json.NET writes the DataTable as an array of row objects keyed by the column names
            // from createTable.
            string s = JsonConvert.SerializeObject(SearchData(day, time));
            return s;
        }

        public DataTable SearchData(string day, string time)
        {
            // Columns 1 to 6 are filled by position, so their order must match createTable: M10,
            // M15, N30, M45, the IV table and the packing count.
            DataTable dt = createTable();
            DataRow dr;
            var list = this.yieldIndex.GetYieldConfig(sqlStrColumn());
            int total = 0;
            int total1 = 0;
            int total2 = 0;
            int total3 = 0;
            int total4 = 0;
            int total5 = 0;
            int total6 = 0;
            // Each line adds two rows, its target repeated in all six columns and then its six
            // actual counts. Every count costs two queries, one for the shifts and one for the
            // count, so each line runs twelve.
            for (int a = 0; a < list.Count; a++)
            {
                dr = dt.NewRow();
                dr[0] = "目标";
                for (int i = 1; i < 7; i++)
                {
                    dr[i] = list[a].LineValue;
                }
                // A line without a saved target (null, or "" as the config answers it) adds none.
                total6 += string.IsNullOrEmpty(list[a].LineValue) ? 0 : int.Parse(list[a].LineValue);
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = list[a].descriptions;
                // The caller's day fills the date parameter of ordinary, and time fills its shift
                // type. int.Parse on the count throws if the query returns something that is not
                // an integer.
                dr[1] = this.yieldIndex.GetYieldConfig(ordinary(list[a].line_id, day, time, "M10"))[0].total;
                total += int.Parse(dr[1].ToString());
                dr[2] = this.yieldIndex.GetYieldConfig(ordinary(list[a].line_id, day, time, "M15"))[0].total;
                total1 += int.Parse(dr[2].ToString());
                dr[3] = this.yieldIndex.GetYieldConfig(ordinary(list[a].line_id, day, time, "N30"))[0].total;
                total2 += int.Parse(dr[3].ToString());
                dr[4] = this.yieldIndex.GetYieldConfig(ordinary(list[a].line_id, day, time, "M45"))[0].total;
                total3 += int.Parse(dr[4].ToString());
                dr[5] = this.yieldIndex.GetYieldConfig(text(list[a].line_id, day, time))[0].total;
                total4 += int.Parse(dr[5].ToString());
                dr[6] = this.yieldIndex.GetYieldConfig(box(list[a].line_id, day, time))[0].total;
                total5 += int.Parse(dr[6].ToString());

                dt.Rows.Add(dr);
            }

            // The summed target goes into all six columns, so with line targets 100 and 50 every
            // column reads 150.
            dr = dt.NewRow();
            for (int i = 1; i < 7; i++)
            {
                dr[0] = "目标";
                dr[i] = total6;
            }
            dt.Rows.Add(dr);

            // The actual row holds each column's count summed over all lines.
            dr = dt.NewRow();
            dr[0] = "实际";
            dr[1] = total;
            dr[2] = total1;
            dr[3] = total2;
            dr[4] = total3;
            dr[5] = total4;
            dr[6] = total5;

            dt.Rows.Add(dr);

            return dt;
        }

        /// <summary>
        /// Counts visits for one line and process code, narrowed to the active shifts whose
        /// shift_type equals type. type must parse as an integer or int.Parse throws. If no shift
        /// matches, no time filter is added and the count covers every date.
        /// </summary>
        public string ordinary(string id, string time, string type, string work)
        {
            // Quotes in the date are doubled so the value stays inside its SQL literal.
            time = time?.Replace("'", "''");
            var list = this.yieldIndex.GetYieldConfig(dfshifttype());
            StringBuilder sb = new StringBuilder();
            sb.Append("select count(*) total ");
            sb.Append("from mes_main.dbo.trace_workstation_visit a ");
            sb.Append("left join mes_main.dbo.config_workstation b on a.wks_id = b.wks_id ");
            sb.Append("where b.line_id = '" + id + "' and b.process_code = '" + work + "' ");
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].shift_type == int.Parse(type))
                {
                    // Type 1 keeps a single range on the given date. For any other type the window
                    // wraps midnight. With start 20:00 and end 08:00 on date D, the filter reads
                    // (D 20:00 to D 23:59:59) or (D 00:00 to D 08:00).
                    if (type.Equals("1"))
                    {
                        sb.Append("and a.wks_visit_date >= '" + time + " " + list[i].shift_time + "' and a.wks_visit_date <= '" + time + " " + list[i].end_time + "'");
                    }
                    else
                    {
                        sb.Append("and ((a.wks_visit_date >= '" + time + " " + list[i].shift_time + "' and a.wks_visit_date <= '" + time + " 23:59:59') " + " or");
                        sb.Append(" (a.wks_visit_date >= '" + time + " 00:00' and a.wks_visit_date <= '" + time + " " + list[i].end_time + "')) ");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the same shift-window filter as ordinary but counts rows in the IV interface
        /// table under process code IV, with that code fixed in the query.
        /// </summary>
        public string text(string id, string time, string type)
        {
            time = time?.Replace("'", "''");
            var list = this.yieldIndex.GetYieldConfig(dfshifttype());
            StringBuilder sb = new StringBuilder();
            sb.Append("select count(*) total ");
            sb.Append("from mes_level2_iface.dbo.iv a ");
            sb.Append("left join mes_main.dbo.config_workstation b on a.wks_id = b.wks_id ");
            sb.Append("where b.line_id = '" + id + "' and b.process_code = 'IV' ");
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].shift_type == int.Parse(type))
                {
                    if (type.Equals("1"))
                    {
                        sb.Append("and a.wks_visit_date >= '" + time + " " + list[i].shift_time + "' and a.wks_visit_date <= '" + time + " " + list[i].end_time + "'");
                    }
                    else
                    {
                        sb.Append("and ((a.wks_visit_date >= '" + time + " " + list[i].shift_time + "' and a.wks_visit_date <= '" + time + " 23:59:59') " + " or");
                        sb.Append(" (a.wks_visit_date >= '" + time + " 00:00' and a.wks_visit_date <= '" + time + " " + list[i].end_time + "')) ");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Counts packed assemblies that have a pallet number, joining through the pallet to find
        /// the line. The shift window is applied to pack_date rather than the visit date.
        /// </summary>
        public string box(string id, string time, string type)
        {
            time = time?.Replace("'", "''");
            var list = this.yieldIndex.GetYieldConfig(dfshifttype());
            StringBuilder sb = new StringBuilder();
            sb.Append("select count(*) total ");
            sb.Append("from mes_main.dbo.assembly_status a ");
            sb.Append("left join mes_main.dbo.pack_pallets c on a.pallet_nbr = c.pallet_nbr ");
            sb.Append("left join mes_main.dbo.config_workstation b on c.wks_id = b.wks_id ");
            sb.Append("where b.line_id = '" + id + "' and a.pallet_nbr is not null ");
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].shift_type == int.Parse(type))
                {
                    if (type.Equals("1"))
                    {
                        sb.Append("and a.pack_date >= '" + time + " " + list[i].shift_time + "' and a.pack_date <= '" + time + " " + list[i].end_time + "'");
                    }
                    else
                    {
                        sb.Append("and ((a.pack_date >= '" + time + " " + list[i].shift_time + "' and a.pack_date <= '" + time + " 23:59:59') " + " or");
                        sb.Append(" (a.pack_date >= '" + time + " 00:00' and a.pack_date <= '" + time + " " + list[i].end_time + "')) ");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only shifts with active_flag 1 are returned, and each query builder runs this again on
        /// every call.
        /// </summary>
        public string dfshifttype()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select * ");
            sb.Append("from mes_main.dbo.df_shift_type ");
            sb.Append("where active_flag = 1 ");
            return sb.ToString();
        }

        public DataTable createTable()
        {
            // Adding columns by name alone makes them string columns, so the numbers SearchData
            // stores are kept as text.
            var dt = new DataTable
            {
                Columns = { "KPI", "串焊", "组板", "层压", "打框", "测试", "装箱" }
            };
            return dt;
        }
    }
}
