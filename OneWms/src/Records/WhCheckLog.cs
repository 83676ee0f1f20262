/*
 * Maps a row of the wh_checklog table in schema wh onto a WhRecord subclass through Table and
 * Column attributes, and all four added columns are NVarChar with length 191.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_checklog; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_checklog", "wh")]
    public class WhCheckLog : WhRecord
    {
        /// <summary>
        /// The creation time is held as text rather than as a date column, and its column name is
        /// given explicitly, as it is for PlanMessageKey.
        /// </summary>
        [Column("create_time", ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Operator { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Pallet_Nbr { get; set; }

        [Column("plan_messagekey", ColumnType.NVarChar, 191)]
        public string PlanMessageKey { get; set; }
    }
}
