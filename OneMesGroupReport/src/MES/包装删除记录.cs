/*
 * Lists pallet deletion history: filters from Condition become a WHERE fragment over the pallet
 * deletion history table, joined to the user table to show who deleted each record. Execute runs
 * one path through the inherited generic Standard helper, which passes a database client and the
 * Condition to the private query method, and results are filled into Row, newest deletion first.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    [Template("包装删除记录", "/report/mes/PackDelHistory")]
    public sealed partial class 包装删除记录 : TemplateBase
    {

        #region 数据类

        /// <summary>
        /// Every field is optional text; a null or empty field adds no condition.
        /// </summary>
        public sealed class Condition
        {
            /// <summary>
            /// 厂区ID
            /// </summary>
            public string Profile { get; set; }
            /// <summary>
            /// 托盘号
            /// </summary>
            public string Pallets { get; set; }
            /// <summary>
            ///工单
            /// </summary>
            public string WorkOrders { get; set; }
            /// <summary>
            ///条码
            /// </summary>
            public string Serials { get; set; }
            /// <summary>
            /// 开始时间
            /// </summary>
            public string BeginTime { get; set; }
            /// <summary>
            /// 结束时间
            /// </summary>
            public string EndTime { get; set; }

        }

        public class Row
        {
            /*工厂名称*/
            public string factory_alias { get; set; }         
            /*托盘编码*/
            public string pallet_nbr { get; set; }
            /*组件条码*/
            public string serial_nbr { get; set; }
            /*功率*/
            public string power_grade { get; set; }
            /*电流*/
            public string current_grade { get; set; }
            /*最终等级*/
            public string final_grade { get; set; }
            /*工单号*/
            public string workorder { get; set; }
            /*删除时间*/
            public string del_time { get; set; }
            /*删除人员*/
            public string worker { get; set; }

        }

        #endregion

        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {

            return Standard();
        }

        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        private static IEnumerable<string> Escape(IEnumerable<string> values)
        {
            return values.Select(v => v == null ? v : v.Replace("'", "''"));
        }

        /// <summary>
        /// Time bounds are both inclusive and apply to the deletion time; pallet, work-order and
        /// serial lists are escaped and matched with IN.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            string wheresql = string.Empty;
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                var d = ClockUtility.Parse(condition.BeginTime);
                if (d == null) throw new Exception(this.Lang.First(300167, "时间不存在"));
                // The fragment is appended after "where 1=1", and an unparsable time stops the
                // report with a localized message.
                wheresql += "and a.del_time >= '" + d.Sql() + "'";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var d = ClockUtility.Parse(condition.EndTime);
                if (d == null) throw new Exception(this.Lang.First(300167, "时间不存在"));
                wheresql += "and a.del_time <= '" + d.Sql() + "'";
            }
            if (!string.IsNullOrEmpty(condition.Pallets))
            {
                wheresql += " AND a.[pallet_nbr] In ('" + string.Join("','", Escape(condition.Pallets.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                wheresql += " AND a.[workorder] In ('" + string.Join("','", Escape(condition.WorkOrders.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.Serials))
            {
                wheresql += " AND a.[serial_nbr] In ('" + string.Join("','", Escape(condition.Serials.SplitValues())) + "')";
            }
            // del_time is converted with style 120, which gives year-first text, so the descending
            // text sort follows time order; worker is the user's nickname, and it is null when the
            // operator has no matching user record.
            string sql = $@"SELECT a.[pallet_nbr]/*托盘编码*/
				  ,a.serial_nbr
				  ,a.power_grade
				  ,a.current_grade
				  ,a.final_grade
				  ,a.workorder
                  ,CONVERT(varchar(100),a.del_time, 120) as del_time/*删除时间*/
                  ,b.nickname as worker/*删除人员*/
                  ,a.[machine_name]/*计算机名称*/
              FROM [mes_main].[dbo].[pallets_del_his] a
              left join [mes_auth].[dbo].[df_user] b
              on a.operator=b.username
              where 1=1 {wheresql}  order by del_time desc";
            // A failed query raises SqlException; otherwise the rows are copied into Row objects
            // before the result is disposed.
            using (var q = mesMain.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                return q.Fill<Row>().ToArray();
            }
        }
    }
}
