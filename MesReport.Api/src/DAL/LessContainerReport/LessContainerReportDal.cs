/*
 * Lists the pallets loaded into containers, with grades, quantity and work order from the MES
 * pallet table and a half or full container label from the container state. QueryInfo appends
 * optional filters to a fixed query, using QuoteList for the comma-separated container and pallet
 * lists, and returns the rows.
 */
using Apewer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.LessContainerReport
{
    public class LessContainerReportDal
    {
        /// <summary>
        /// 获取数据
        /// </summary>
        public List<dynamic> QueryInfo(string bt, string et, string container, string pallet, string workorder)
        {
            using (mesModel mesDb = new mesModel())
            {
                // states is null for container states other than doing and complete; less_date is
                // createtime formatted with style 120.
                string sqlParam = @"
                    select a.containerno,a.palletno
                    ,c.workorder
                    ,c.power_grade,c.current_grade,c.final_grade,c.pallet_qty
                    ,a.subid
                    ,CONVERT(varchar(100), a.createtime, 120) as less_date
                    ,case when b.state = 'doing' then '半柜'
	                    when b.state = 'complete' then '满柜'
                    end states
                    from [wh].[dbo].[tcontainerpallet] a
                    left join wh.dbo.tcontainer b
                    on a.containerno = b.containerno
                    left join mes_main.dbo.pack_pallets c
                    on a.palletno = c.pallet_nbr
                      where 1 = 1 
                ";
                // A filter is skipped when its value is null, empty or exactly two single quotes;
                // both time bounds are inclusive.
                sqlParam += (string.IsNullOrEmpty(bt) | bt == "''") ? "" : " AND a.createtime >= " + "'" + Escape(bt) + "'";
                sqlParam += (string.IsNullOrEmpty(et) | et == "''") ? "" : " AND a.createtime <= " + "'" + Escape(et) + "'";
                sqlParam += (string.IsNullOrEmpty(container) | container == "''") ? "" : " and b.containerno in ( " + QuoteList(container) + " )";
                sqlParam += (string.IsNullOrEmpty(pallet) | pallet == "''") ? "" : " and a.palletno in ( " + QuoteList(pallet) + " ) ";
                sqlParam += (string.IsNullOrEmpty(workorder) | workorder == "''") ? "" : " AND c.workorder = " + "'" + Escape(workorder) + "'";

                return mesDb.DynamicListFromSql(sqlParam).ToList();

            }
            }

        private static string Escape(string value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma list into SQL string literals: "A1, 'B2'" splits and trims to A1 and 'B2',
        /// the outer quotes of the second are stripped, and the result is 'A1','B2'. Inner quotes
        /// are doubled, so O'K becomes 'O''K'.
        /// </summary>
        private static string QuoteList(string value)
        {
            var items = Convert.ToString(value).Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i].Trim();
                if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
                {
                    item = item.Substring(1, item.Length - 2);
                }
                items[i] = "'" + item.Replace("'", "''") + "'";
            }
            return string.Join(",", items);
        }
    }
}
