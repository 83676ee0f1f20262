/*
 * Maps one row of wh_rework_accept: a rework acceptance bill with its operator, acceptance time,
 * source, work order, order number and integer status.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_rework_accept; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_rework_accept", "wh")]
    public class WhReworkAccept : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string accept_operator { get; set; }

        /// <summary>
        /// accept_time is text, not a date or a long stamp, so ordering by it follows string order.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string accept_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_no { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string source { get; set; }

        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string workorder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ord_no { get; set; }
    }
}
