/*
 * Maps one board row of mes_report.salesOrderInfo on top of OneRecord. The identity columns
 * (order, area, line and shift bounds) and the timestamps are all text. The counts are longs in
 * eight pairs, each *All field next to a same-named shift field. The Saved flag exists only on the
 * object.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 车间作业实时看板：每个车间、产线、销售订单和班次一行，记录各工序的累计数量（*All）和本班次数量。Saved 表示需要新增（不是列）。
    /// </summary>
    [Serializable]
    [Table("salesOrderInfo", "mes_report")]
    public class salesOrderInfo : OneRecord
    {
        public bool Saved { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string saleOrder { get; set; }

        /// <summary>
        /// saleOrder and saleTotalNum have the same shape as SaleOrders.SaleOrder and TotalNum: a
        /// string and a long.
        /// </summary>
        [Column(ColumnType.Long)]
        public long saleTotalNum { get; set; }

        /// <summary>
        /// areaCode and areaDesc hold the same two texts as areaInfo.area_code and descriptions.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string areaCode { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string areaDesc { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string lineCode { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string lineDesc { get; set; }

        /// <summary>
        /// classBegin, classEnd, creat_time and updateTime are NVarChar191 text, not DateTime.
        /// Comparing or sorting them compares strings, which orders correctly only with a
        /// fixed-width format.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string classBegin { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string classEnd { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string creat_time { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string updateTime { get; set; }

        /// <summary>
        /// The eight *All longs run from M10All to inhouseNumAll and match, in order, the eight
        /// shift fields from M10 to inhouseNum below.
        /// </summary>
        [Column(ColumnType.Long)]
        public long M10All { get; set; }

        [Column(ColumnType.Long)]
        public long M15All { get; set; }

        [Column(ColumnType.Long)]
        public long N30All { get; set; }

        [Column(ColumnType.Long)]
        public long HELAll { get; set; }

        [Column(ColumnType.Long)]
        public long M45All { get; set; }

        [Column(ColumnType.Long)]
        public long N60All { get; set; }

        [Column(ColumnType.Long)]
        public long P100All { get; set; }

        [Column(ColumnType.Long)]
        public long inhouseNumAll { get; set; }

        [Column(ColumnType.Long)]
        public long M10 { get; set; }

        [Column(ColumnType.Long)]
        public long M15 { get; set; }

        [Column(ColumnType.Long)]
        public long N30 { get; set; }

        [Column(ColumnType.Long)]
        public long HEL { get; set; }

        [Column(ColumnType.Long)]
        public long M45 { get; set; }

        [Column(ColumnType.Long)]
        public long N60 { get; set; }

        [Column(ColumnType.Long)]
        public long P100 { get; set; }

        [Column(ColumnType.Long)]
        public long inhouseNum { get; set; }
    }
}
