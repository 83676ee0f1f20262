/*
 * Gathers workorder numbers created in the last two months plus those with workstation visits
 * today. It then loads the matching wo_mfg rows with area and type descriptions and writes them to
 * the workorder table through PolyDB. The constructor runs SearchWorkorder, Fetch and Save in that
 * order inside Connect. The three methods share state through fields: SearchWorkorder fills
 * searchWorkorder, Fetch reads it and fills wos, and Save writes wos. Save updates a row when its
 * Key, the MD5 of the workorder number, already exists, and inserts it otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Apewer;
using Apewer.Source;

using One;
using One.MesFactory;

namespace One.MesSync
{
    [Cron(5 * 60)]
    public class 工单 : Base
    {
        /// <summary>
        /// Set only when Fetch reads at least one row. If Fetch returns early, Save sees whatever
        /// value the field already held.
        /// </summary>
        private Workorder[] wos;

        /// <summary>
        /// The constructor ignores SearchWorkorder's return value and passes this field to Fetch
        /// instead.
        /// </summary>
        private string[] searchWorkorder;

        public 工单()
        {
            Connect(() =>
            {
                SearchWorkorder();
                Fetch(searchWorkorder);
                Save();
            });
        }

        /// <summary>
        /// 查询近两个月或今日在生产的工单。
        /// </summary>
        /// <returns></returns>
        private string[] SearchWorkorder()
        {
            // Capturing now once gives both date filters the same moment. The first query keeps
            // rows whose create_date is on or after the same day two months earlier.
            DateTime now = DateTime.Now;
            string twoMonth = $@"select workorder from wo_mfg where create_date >= '{now.AddMonths(-2).ToString("yyyy-MM-dd")}'";
            using (var query = MesDB.Query(twoMonth))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                int rows = query.Rows;
                if (rows < 1)
                {
                    Logger.Write(this, "没有查询到两个月内的工单。");
                    // Returning here skips today's query, leaving the field at its prior value.
                    return searchWorkorder;
                }
                searchWorkorder = new string[rows];
                for (int row = 0; row < rows; row++)
                {
                    searchWorkorder[row] = query.Text(row, "workorder").ToTrim(false);
                }
            }
            string inTodays = $@"SELECT distinct schedule_nbr
              FROM [mes_main].[dbo].[trace_workstation_visit]
              where CONVERT(varchar(100), wks_visit_date, 23) = '{now.ToString("yyyy-MM-dd")}'";
            using (var query = MesDB.Query(inTodays))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                int rows = query.Rows;
                if (rows < 1)
                {
                    Logger.Write(this, "没有查询到今天在生产的工单。");
                    // With no visits today, the list stays the two-month list only.
                    return searchWorkorder;
                }
                string[] inTodayNos = new string[rows];
                for (int row = 0; row < rows; row++)
                {
                    inTodayNos[row] = query.Text(row, "schedule_nbr").ToTrim(false);
                }
                // Today's schedule numbers are merged in and duplicates dropped, so a workorder
                // both created recently and visited today appears once.
                searchWorkorder = TextUtility.Distinct(searchWorkorder.Concat(inTodayNos)).ToArray();
            }
            return searchWorkorder;
        }

        private void Fetch(string[] searchWorkorder)
        {
            Logger.Write(this, $"查询工单，数量：{searchWorkorder.Length}。");
            // The left join to orderdata keeps workorders whose sale order's factoryProfile is in
            // MatchedProfiles. It also keeps those with no matching order row, because
            // factoryProfile is then null.
            string sql = $@"
select wo.*, wt.descriptions as wo_type_desc, a.descriptions as area_desc
from wo_mfg wo
left join df_areas a on wo.area_code = a.area_code
left join df_wo_type wt on wo.workorder_type = wt.workorder_type
left join orderdata on orderdata.saleorder = wo.sale_order
where (orderdata.factoryProfile in ('{ MatchedProfiles.Join("', '") }') or orderdata.factoryProfile is null) ";
            // An empty list adds no workorder filter, so every wo_mfg row that passes the profile
            // filter is loaded.
            if (searchWorkorder.Count() > 0)
            {
                // Doubling single quotes keeps each number a single SQL string literal, so O'1
                // becomes 'O''1'. Null becomes ''.
                var wos = String.Join("', '", searchWorkorder.Select(x => (x ?? string.Empty).Replace("'", "''")));
                sql += $" and wo.workorder in ('{ wos }')"; // 仅查询近两个月或今日在生产的工单
            }
            List<Workorder> results = new List<Workorder>();
            using (var query = MesDB.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                int rows = query.Rows;
                if (rows < 1)
                {
                    Logger.Write(this, "没有查询到工单。");
                    return;
                }
                results.Capacity = rows;
                for (int row = 0; row < rows; row++)
                {
                    Workorder wo = new Workorder();
                    wo.wo_code = query.Text(row, "workorder").ToTrim(false);
                    wo.wo_status = query.Text(row, "wo_status").ToTrim(false);
                    wo.wo_area_code = query.Text(row, "area_code").ToTrim(false);
                    wo.wo_area_desc = query.Text(row, "area_desc").ToTrim(false);
                    wo.wo_type = query.Text(row, "workorder_type");
                    wo.wo_type_desc = query.Text(row, "wo_type_desc");
                    wo.wo_plan = query.Int64(row, "plan_qty");
                    wo.wo_warn = query.Int64(row, "warning_qty");
                    wo.wo_target = query.Int64(row, "target_qty");
                    wo.wo_ord_code = query.Text(row, "sale_order").ToTrim(false);
                    wo.wo_begin = query.DateTime(row, "create_date");
                    wo.wo_end = query.DateTime(row, "finish_time");
                    wo.wo_oem = query.Text(row, "OEMcustomer");
                    wo.wo_ord_type = query.Text(row, "Order_Type");
                    wo.wo_prd_code = query.Text(row, "product_code");

                    // 开始时间。
                    if (wo.wo_begin.HasValue)
                    {
                        wo.wo_begin_stamp = wo.wo_begin.Value.Stamp();
                        wo.wo_begin_lucid = wo.wo_begin.Value.Lucid(true, true, true, false);
                    }

                    // 结束时间。
                    if (wo.wo_end.HasValue)
                    {
                        wo.wo_end_stamp = wo.wo_end.Value.Stamp();
                        wo.wo_end_lucid = wo.wo_end.Value.Lucid(true, true, true, false);
                    }

                    // 追加。
                    if (wo.wo_code.NotEmpty())
                    {
                        // Rows with an empty workorder are dropped. The key is the MD5 of the
                        // workorder number, so the same workorder maps to the same key on every
                        // run, which is what Save's existence check relies on.
                        wo.Key = MD5(wo.wo_code);
                        wo.Flag = 1;
                        wo.Profile = Profile;
                        results.Add(wo);
                    }
                }
            }
            wos = results.ToArray();
        }

        /// <summary>
        /// 保存到数据库。
        /// </summary>
        private void Save()
        {
            // Nothing fetched means nothing is written.
            if (wos.IsEmpty())
            {
                return;
            }
            // All existing keys are read once before the loop. Each item is then checked against
            // this list, and the check decides between Update and Insert.
            List<string> exist = PolyDB.Column("select _key from workorder").ToList();
            int count = wos.Length;
            for (int i = 0; i < count; i++)
            {
                Workorder info = wos[i];
                if (exist.Contains(info.Key)) // 修改。
                {
                    string message1 = PolyDB.Update(info);
                    if (message1.NotEmpty())
                    {
                        // The first failed write throws, and the remaining items in wos are not
                        // attempted in this run.
                        throw new SqlException(message1);
                    }
                }
                else // 追加。
                {
                    string message2 = PolyDB.Insert(info);
                    if (message2.NotEmpty())
                    {
                        throw new SqlException(message2);
                    }
                }
            }
        }
    }
}
