/*
 * Produces a raw-material stock age report for one factory profile as of a chosen date. Execute
 * hands the work to the generic Standard helper and passes it three lambdas. One picks the profile
 * from the parsed Condition, one runs the per-database query, and one opens the factory's
 * warehouse connection, or yields null when no warehouse database is set. The query works out each
 * material's stock at the cutoff from inbound and outbound records and splits it into six age
 * bands by warehousing date. The rows are then stamped with the factory alias and given a
 * converted quantity.
 */
using Apewer;
using Apewer.Source;
using One;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace One.MesGroup.Report.WH
{
    [Template("原材料库龄分析历史报表", "/rm/report/rm-material-stock-duration")]
    public partial class 原材料库龄分析历史报表 : TemplateBase{

        /// <summary>
        /// The report is offered unconditionally.
        /// </summary>
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias), f => f.WhDB.IsEmpty() ? null : Poly.GetSource(f.WhDB).Connect());
        /// <summary>
        /// Request parameters: Profile selects the factory, and Date is the cutoff for both the age
        /// bands and the movement timestamps.
        /// </summary>
        sealed class Condition {
            public string Profile { get; set; }
            public string Date { get; set; }
        }
        /// <summary>
        /// Property names match the SQL column aliases. castStockQty and the three alias fields
        /// have no column and are filled after the query. stockqty_lv1 to lv6 are the age bands
        /// that split stockQty for batches that have a warehousing time.
        /// </summary>
        sealed class Row {
            public string profile { get; set; }
            public string factoryAlias { get; set; }
            public string location { get; set; }
            public string materialCode { get; set; }
            public string matDesc { get; set; }
            public string matSpec { get; set; }
            public string cunit { get; set; }
            public string castunit { get; set; }
            public string vchangerate { get; set; }
            public double stockQty { get; set; }
            public double castStockQty { get; set; }
            public double? stockqty_lv1 { get; set; }
            public double? stockqty_lv2 { get; set; }
            public double? stockqty_lv3 { get; set; }
            public double? stockqty_lv4 { get; set; }
            public double? stockqty_lv5 { get; set; }
            public double? stockqty_lv6 { get; set; }
            public string stockname { get; set; }

        }

        private List<Row> Standard(IDbClient wh, Condition condition, string factoryAlias)
        {
            // The same Date is used two ways: as a stamp compared with _created on movement
            // records, and as text passed to DATEDIFF for ages.
            long endTime = ClockUtility.DateTime(condition.Date).Stamp();
            var dateText = ClockUtility.DateTime(condition.Date).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
           
            // Ages are whole days from WarehousingTime to the cutoff, in bands of up to 30, 31–60,
            // 61–90, 91–120, 121–180 and over 180. A batch warehoused 45 days earlier lands in
            // stockqty_lv2, while one dated after the cutoff gives a negative difference and lands
            // in stockqty_lv1. Batches with no WarehousingTime count only toward stockQty. Only
            // {0} to {9} appear here; the stamps at {10} to {13} are also passed so both fragments
            // share one argument list.
            var sql = string.Format(@"SELECT DISTINCT batch.MaterialCode as materialCode,b.Description as matDesc,b.Specification as matSpec,r1.Remark as cunit,r2.Remark as castunit,b.vchangerate,
                            sum(ISNULL(W1.inQty, 0) - ISNULL(W2.outQty, 0)) as stockQty,
                            sum(
                            case when batch.WarehousingTime is not null and DATEDIFF(DAY, batch.WarehousingTime, '{0}') <= 30 then ISNULL(W1.inQty, 0) - ISNULL(W2.outQty, 0) else 0 end ) as stockqty_lv1,
                            sum(
                            case when batch.WarehousingTime is not null and DATEDIFF(DAY, batch.WarehousingTime, '{1}') > 30 and DATEDIFF(DAY, batch.WarehousingTime, '{2}')  <= 60 then ISNULL(W1.inQty, 0) - ISNULL(W2.outQty, 0) else 0 end ) as stockqty_lv2,
                            sum(
                            case when batch.WarehousingTime is not null and DATEDIFF(DAY, batch.WarehousingTime, '{3}') > 60 and DATEDIFF(DAY, batch.WarehousingTime, '{4}')  <= 90 then ISNULL(W1.inQty, 0) - ISNULL(W2.outQty, 0) else 0 end ) as stockqty_lv3,
                            sum(
                            case when batch.WarehousingTime is not null and DATEDIFF(DAY, batch.WarehousingTime, '{5}') > 90 and DATEDIFF(DAY, batch.WarehousingTime, '{6}')  <= 120 then ISNULL(W1.inQty, 0) - ISNULL(W2.outQty, 0) else 0 end ) as stockqty_lv4,
                            sum(
                            case when batch.WarehousingTime is not null and DATEDIFF(DAY, batch.WarehousingTime, '{7}') > 120 and DATEDIFF(DAY, batch.WarehousingTime, '{8}') <= 180 then ISNULL(W1.inQty, 0) - ISNULL(W2.outQty, 0) else 0 end  ) as stockqty_lv5,
                            sum( case when batch.WarehousingTime is not null and DATEDIFF(DAY, batch.WarehousingTime, '{9}') > 180 then ISNULL(W1.inQty, 0) - ISNULL(W2.outQty, 0) else 0 end ) as stockqty_lv6,
                            s.Name as stockname", dateText, dateText, dateText, dateText, dateText, dateText, dateText, dateText, dateText, dateText, endTime, endTime, endTime, endTime);
            // W1 sums inbound quantities per batch from the stock-in log, joined by batch key, and
            // from other stock-in entries, joined by batch number. W2 does the same for outbound.
            // Both count only records with _flag = 1 created before the cutoff stamp. The where
            // clause keeps batches with any movement before the cutoff, and grouping gives one row
            // per material, units, rate and warehouse name.
            sql += string.Format(@"
                            from rm_material_batch batch
                            LEFT JOIN (
	                            SELECT
	                            a._key as BatchId,
	                            SUM ( ISNULL( CAST ( c1.number AS FLOAT ), 0 ) ) AS inQty 
	                            FROM rm_material_batch a
	                            LEFT JOIN rm_stock_in_log c1 ON c1.BatchId = a._key  AND c1._flag = 1 
	                            WHERE c1._key IS NOT NULL AND c1._created < {10}  
	                            GROUP BY a._key
	                            UNION
	                            SELECT
	                            a._key as BatchId,
	                            SUM ( ISNULL( c2.stockin_qty, 0 ) ) AS inQty 
	                            FROM rm_material_batch a
	                            LEFT JOIN rm_other_stockin_entry c2 ON c2.batch_no = a.Number  AND c2._flag = 1 
	                            WHERE c2._key IS NOT NULL  AND c2._created < {11} 
	                            GROUP BY a._key ) W1 on W1.BatchId = batch._key
                            LEFT JOIN (
	                            SELECT a._key as BatchId,
	                            SUM ( ISNULL( r1.StockOutQty, 0 ) ) AS outQty 
	                            FROM rm_material_batch a
	                            LEFT JOIN rm_stock_out_log r1 ON r1.BatchId = a._key  AND r1._flag = 1 
	                            WHERE r1._key IS NOT NULL  AND r1._created < {12}   
	                            GROUP BY a._key
	                            UNION
	                            SELECT a._key as BatchId,
	                            SUM ( ISNULL( r2.stockout_qty, 0 ) ) AS inQty 
	                            FROM rm_material_batch a
	                            LEFT JOIN rm_other_stockout_entry r2 ON r2.batch_no = a.Number  AND r2._flag = 1 
	                            WHERE r2._key IS NOT NULL  AND r2._created < {13}  
	                            GROUP BY a._key ) W2 ON W2.BatchId = batch._key
                            left join rm_material b on b.Code = batch.MaterialCode 
                            left join rm_options r1 on r1.Code=b.cunitid and r1._flag = 1 
                            left join rm_options r2 on r2.Code=b.castunitid and r2._flag = 1
                            LEFT JOIN rm_stock s ON s._key = batch.StockId
                            where W1.inQty is not null or W2.outQty is not null
                             GROUP BY batch.MaterialCode,b.Description,b.Specification,b.vchangerate,r1.Remark,r2.Remark,s.Name
                             ORDER BY batch.MaterialCode", dateText, dateText, dateText, dateText, dateText, dateText, dateText, dateText, dateText, dateText, endTime, endTime, endTime, endTime);
            var array = default(Row[]);
            using (var q = wh.Query(sql))
            {
                // A failed query throws SqlException instead of returning an empty list.
                if (!q.Success)
                    throw new SqlException(q);

                array = q.Fill<Row>();
                array.Round(6);
            }
            foreach (var row in array)
            {
                // The SQL returns no factory columns, so all three fields are set to the alias
                // passed in.
                row.profile = factoryAlias;
                row.factoryAlias = factoryAlias;
                row.location = factoryAlias;
                // vchangerate is read as "a/b", and the converted quantity is stockQty * b / a.
                // With "1000/1" and stockQty 2500, castStockQty is 2.5. A value with no '/',
                // non-numeric parts or a zero first part, like an empty rate, leaves castStockQty
                // at 0.
                if (row.vchangerate.IsRate())
                {
                    var changeList = row.vchangerate.Split('/');
                    var num = double.Parse(changeList[0]);
                    var num_2 = double.Parse(changeList[1]);
                    row.castStockQty = row.stockQty * num_2 / num;
                }
                // Rounding keeps six decimals, e.g. rate 3/1 with stockQty 1 gives 0.333333.
                row.castStockQty = Math.Round(row.castStockQty, 6);
            }
            return array.ToList();
        }
    }
}
