/*
 * Builds the material lot-merge report from the merge log, filtered by the optional fields of
 * Condition. The public Standard() hands the generic Standard helper a Profile selector and a
 * callback that runs the private overload against the database client it is given. That overload
 * builds a WHERE fragment, joins the log to user nicknames and to pack material lots, and returns
 * the rows newest first. An unparseable time or a failed query throws instead of returning rows.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    #region 模版注册

    [Template("材料合批表", "/report/mes/Mergelot")]
    public sealed partial class 材料合批表 : TemplateBase
    {
        public override bool Available() => true;

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The callback ignores its third argument and passes only the database client and the
        /// condition to the overload below.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {

            // Every filter appends its own " and …" clause after "WHERE 1=1", so an empty
            // condition returns the whole log. Single quotes in the values are doubled: a
            // MainBatch of A'1 becomes a.[Main_Batch] = 'A''1'.
            string where = string.Empty;

            if (!string.IsNullOrEmpty(condition.MainBatch))
            {
                where += " and a.[Main_Batch]  = '" + condition.MainBatch.Replace("'", "''") + "'  ";
            }
            if (!string.IsNullOrEmpty(condition.PassiveBatch))
            {
                where += " and a.[Passive_Batch] = '" + condition.PassiveBatch.Replace("'", "''") + "'  ";
            }
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                // A time that cannot be parsed comes back as null and stops the report with an
                // exception rather than dropping the filter. Both time bounds are inclusive.
                var beginTime= ClockUtility.Parse(condition.BeginTime);
               
                if (beginTime == null)
                {
                    throw new Exception("时间不存在");
                }
                where += " and a.[Create_Date] >= '" + beginTime.Sql() + "'  ";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var endTime = ClockUtility.Parse(condition.EndTime);

                if (endTime == null)
                {
                    throw new Exception("时间不存在");
                }
                where += " and a.[Create_Date] <= '" + endTime.Sql() + "'  ";
            }
            // Each value from SplitValues has its quotes doubled, and the values are joined into
            // one IN list: values W1 and W2 become IN ('W1','W2').
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                
                where += " and c.workorder IN ('"+ string .Join("','",  One.OneExtensions.SplitValues(condition.WorkOrders).Select(x => x?.Replace("'", "''")))+"')";
            }
            // This is a substring match on the part number, so % or _ in MaterialType also act as
            // LIKE wildcards.
            if (!string.IsNullOrEmpty(condition.MaterialType))
            {
                
                where += " and c.part_nbr like '%" + condition.MaterialType.Replace("'", "''") + "%'";
            }
          // Style 120 turns Create_Date into yyyy-mm-dd hh:mi:ss text, which fits the string-typed
          // Row properties.
          string  dataSql = " SELECT " +
                    "\r\n      a.[Username] username,"+
                    "\r\n      b.nickname" +
                 "\r\n      ,CONVERT(varchar(100),a.[Create_Date], 120) as Create_Date" +
                    "\r\n      ,a.[Main_Batch]" +
                    "\r\n      ,a.[Passive_Batch]" +
                    "\r\n      ,a.[Lot_Qty]" +
                    "\r\n  FROM [MergeLot_Log] a"+
                    "\r\n  left join [mes_auth].[dbo].[df_user] b"+
                    "\r\n  on a.Username=b.username" +
                    "\r\n  left join mes_main.dbo.pack_material_lot c"+
                    "\r\n  on a.Main_Batch = c.lot_nbr\r\n" +
                    " WHERE 1=1 "+ where+" \r\n" +
                    "order by a.[Create_Date] desc \r\n";

            // The query result is disposed when the method returns, after Fill has copied it into
            // Row objects.
            using var dt = mesMain.Query(dataSql);
            if (!dt.Success)
            {
                throw new SqlException(dt);
            }
            return dt.Fill<Row>();
        }                                                                                
        /// <summary>
        /// Every field is a string, and a null or empty field adds no filter.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }

            public string BeginTime { get; set; }

            public string EndTime { get; set; }

            public string MainBatch { get; set; }

            public string PassiveBatch { get; set; }

            public string WorkOrders { get; set; }

            public string MaterialType { get; set; }

        }

        public class Row
        {
            public string factory_alias { get; set; }

            public string username { get; set; }

            public string nickname { get; set; }

            public string Create_Date { get; set; }

            public string Main_Batch { get; set; }

            public string Passive_Batch { get; set; }

            public string Lot_Qty { get; set; }

        }
    }

    #endregion
}
