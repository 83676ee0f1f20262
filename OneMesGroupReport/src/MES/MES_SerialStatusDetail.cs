/*
 * Builds a per-module status report from the MES database. The parameterless Standard hands the
 * template helper a Condition and a callback; the helper supplies a database client and a factory
 * object. The private Standard turns each non-empty filter into an " and ..." fragment and appends
 * them all to one WHERE 1=1 query over assembly status, work order, IV, serial-status and process
 * tables. Each result row becomes a Row stamped with the factory alias, and a failed query throws
 * SqlException.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    [Template(@"组件状态明细", @"/mes/report/SerialStatusDetail")]
    public partial class 组件状态明细 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// Only the factory's Alias reaches the query method, which writes it into FactoryAlias on
        /// every Row it returns.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>
        /// Doubling single quotes keeps a value inside its '...' literal, so ab'c becomes ab''c; a
        /// null value comes back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 组件状态明细--默认方法
        /// </summary>
        /// <returns></returns>
        List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // Every fragment starts with " and ", so any mix of filters chains after where 1=1;
            // with no filters the WHERE matches every row.
            var cont = string.Empty;
            if (condition.Serials.NotEmpty())
            {
                // Serials are trimmed and deduplicated before going into the IN list; work orders
                // and sale orders get no trim or dedup.
                var serialNbrs = TextUtility.Distinct(EscapeSql(condition.Serials).SplitValues().Select(a => a.Trim()));
                cont += " and a.serial_nbr in ('" + string.Join("','", serialNbrs) + "')";
            }
            if (condition.WorkOrders.NotEmpty())
            {
                cont += " and a.workorder IN ('" + string.Join("','", EscapeSql(condition.WorkOrders).SplitValues()) + "')";
            }
            if (condition.SaleOrders.NotEmpty())
            {
                cont += " and b.sale_order in ('" + string.Join("','", EscapeSql(condition.SaleOrders).SplitValues()) + "')";
            }

            if (condition.BeginTime.NotEmpty())
            {
                // Begin and end times are put into SQL as escaped text, so the server has to read
                // the string format as a date; both ends are inclusive.
                cont += " and wks_visit_date  >= '" + EscapeSql(condition.BeginTime) + "'";
            }
            if (condition.EndTime.NotEmpty())
            {
                cont += " and wks_visit_date  <= '" + EscapeSql(condition.EndTime) + "'";
            }

            // A module with a pallet number shows 已包装 in place of its process description,
            // whatever process_code holds.
            var sql = @"select distinct a.serial_nbr,a.workorder,b.sale_order,convert(varchar(100), a.last_update,120) wks_visit_date
,s.descriptions,a.exterior_grade,a.el_grade,a.final_grade,d.pmax,
case when ISNULL(a.pallet_nbr, '') <> '' then '已包装'
else e.descriptions end as process_code
from mes_main.dbo.assembly_status a 
left join mes_main.dbo.wo_mfg b on a.workorder = b.workorder
left join [mes_level2_iface].[dbo].[iv] d on a.serial_nbr = d.serial_nbr
left join  mes_main.dbo.df_serial_status s on s.serial_status =a.serial_status
left join [mes_main].[dbo].[df_processes] e on a.process_code = e.process_code 
where 1=1 " + cont + @"
order by wks_visit_date desc";
            // The using block disposes the query only after all rows have been copied into the
            // list.
            using (IQuery query = mesMain.Query(sql))
            {
                // Throwing here means an empty list always stands for no matching modules, never a
                // failed query.
                if (query.Success == false)
                {
                    throw new SqlException(query);
                }
                var result = new List<Row>();
                // Columns are read by name, so renaming a SELECT alias needs the same change here.
                for (var i = 0; i < query.Rows; i++)
                {
                    // Because a is the only inner table, work-order, IV, status and process
                    // columns can be empty for a module with no match. DISTINCT drops only fully
                    // identical rows, so a serial with two IV rows of different pmax appears
                    // twice.
                    result.Add(new Row
                    {
                        FactoryAlias = factoryAlias,
                        WorkOrder = query.Text(i, "workorder"),
                        SaleOrder = query.Text(i, "sale_order"),
                        SerialNbr = query.Text(i, "serial_nbr"),
                        Descriptions = query.Text(i, "descriptions"),
                        WksVisitDate = query.Text(i, "wks_visit_date"),
                        ExteriorGrade = query.Text(i, "exterior_grade"),
                        ElGrade = query.Text(i, "el_grade"),
                        FinalGrade = query.Text(i, "final_grade"),
                        Pmax = query.Text(i, "pmax"),
                        ProcessCode = query.Text(i, "process_code")
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// Every filter is optional text; Serials, WorkOrders and SaleOrders may hold several
        /// values, which SplitValues breaks apart.
        /// </summary>
        sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string SaleOrders { get; set; }
            public string WorkOrders { get; set; }
            public string Serials { get; set; }
        }
        /// <summary>
        /// All fields are strings. WksVisitDate holds last_update converted with style 120, which
        /// gives yyyy-mm-dd hh:mi:ss text rather than a date.
        /// </summary>
        class Row
        {
            public string FactoryAlias { get; set; }
            public string WorkOrder { get; set; }
            public string SaleOrder { get; set; }
            public string SerialNbr { get; set; }
            public string Descriptions { get; set; }
            public string WksVisitDate { get; set; }
            public string ProcessCode { get; set; }
            public string ExteriorGrade { get; set; }
            public string ElGrade { get; set; }
            public string FinalGrade { get; set; }
            public string Pmax { get; set; }
        }
    }
}
