/*
 * Maps a row of wh_undo_delivery_log in schema wh onto a WhRecord subclass, and each added column
 * is NVarChar with length 191 and has no explicit name in its attribute.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_undo_delivery_log; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_undo_delivery_log", "wh")]
    public class WhUndoDeliveryLog : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string bill_code { get; set; }

        /// <summary>
        /// The bill date is stored as text, so the column enforces no date type or format.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string container_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string container_nbr { get; set; }
    }
}
