/*
 * Produces the transfer-work-order report by handing the shared Standard helper a Profile selector
 * and a callback that queries serial_transwo_log. The query adds the assembly status and the
 * product codes of both the new and the original work order, then applies optional filters for
 * create-date range, original work order and serial. Rows come back newest first and are filled
 * into Row by column name.
 */
using System;
using Apewer;
using Apewer.Source;
using One.Excel;

namespace One.MesGroup.Report.MES
{
    [Template("转工单记录", "/report/mes/transWo")]
    public sealed partial class 转工单记录 : TemplateBase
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
        /// The callback's third argument is not passed on here, and the SELECT lists no
        /// factory_alias column.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        Row[] Standard(IDbClient mesMain, Condition condition)
        {
            // Every filter appends an " and ..." fragment after the fixed "where 1=1", so any
            // combination of filters, including none, still forms a valid WHERE clause.
            var where = string.Empty;
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                // A non-empty BeginTime that ClockUtility.Parse cannot read throws instead of
                // being skipped; both time bounds are inclusive.
                var dateStart = ClockUtility.Parse(condition.BeginTime);
                if (dateStart == null) throw new Exception("时间不存在");
                where += " and stl.create_date >= '" + dateStart.Sql() + "'";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var dateEnd = ClockUtility.Parse(condition.EndTime);
                if (dateEnd == null) throw new Exception("时间不存在");
                where += " and stl.create_date <= '" + dateEnd.Sql() + "'";
            }
            // Quotes are doubled before splitting, and the values are joined with "','" inside the
            // quotes: if SplitValues yields A1 and B2, the clause becomes IN ('A1','B2').
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                where += " AND stl.[original_ex_wo] In ('" +
                         string.Join("','", Escape(condition.WorkOrders).SplitValues()) + "')";
            }

            if (!string.IsNullOrEmpty(condition.Serials))
            {
                where += " and stl.serial_nbr IN ('" +
                         string.Join("','", Escape(condition.Serials).SplitValues()) + "')";
            }


            // Left joins keep every log row even when there is no assembly status or work order
            // match; the missing columns come back null.
            var resultSql = $@"select stl.serial_nbr,stl.new_ex_wo,stl.original_ex_wo,ass.pallet_nbr,ass.power_grade,ass.final_grade,ass.current_grade,wo.product_code as newproduct,wo2.product_code as oldproduct_code,stl.username,stl.create_date
              from mes_main.dbo.serial_transwo_log stl
              left join assembly_status ass on stl.serial_nbr = ass.serial_nbr
              left join wo_mfg wo on stl.new_ex_wo = wo.workorder
              left join wo_mfg wo2 on stl.original_ex_wo = wo2.workorder
              where 1=1 {where}
              order by stl.create_date desc";
            using (var query = mesMain.Query(resultSql))
            {
                if (!query.Success) throw new SqlException(query);

                return SourceUtility.Fill<Row>(query);
            }
        }

        static string Escape(string text)
        {
            // Null stays null, and each single quote is doubled so the value stays inside its SQL
            // literal, e.g. O'Neil becomes O''Neil.
            return text == null ? null : text.Replace("'", "''");
        }

        public sealed class Condition
        {
            public string Profile { get; set; }
            public string WorkOrders { get; set; }
            public string Serials { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
        }

        public class Row
        {
            public string factory_alias { get; set; }           //工厂
            public string serial_nbr { get; set; }           //组件条码
            public string original_ex_wo { get; set; }          //工单号
            public string new_ex_wo { get; set; }               //目标工单号
            public string newproduct { get; set; }              //目标产品型号
            public string oldproduct_code { get; set; }         //当前产品型号
            public string pallet_nbr { get; set; }           //入库托盘号
            public string power_grade { get; set; }           //功率档
            public string current_grade { get; set; }           //电流档
            public string final_grade { get; set; }           //外观等级

            public string create_date { get; set; }            //转工单日期
            public string username { get; set; }         //处理人

        }
    }
}
