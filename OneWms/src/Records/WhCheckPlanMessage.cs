/*
 * Maps wh_checkplan_message rows, each tying a check plan (PlanKey, PlanName) to a stock and a
 * location, with actual begin and end times. Each name is stored as its own column beside its key
 * rather than being looked up through it.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_checkplan_message; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_checkplan_message", "wh")]
    public class WhCheckPlanMessage : WhRecord
    {
        [Column("location_key", ColumnType.NVarChar, 191)]
        public string LocationKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LocationName { get; set; }

        [Column("plan_key", ColumnType.NVarChar, 191)]
        public string PlanKey { get; set; }

        [Column("plan_name", ColumnType.NVarChar, 191)]
        public string PlanName { get; set; }

        [Column("stock_key", ColumnType.NVarChar, 191)]
        public string StockKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string StockName { get; set; }

        /// <summary>
        /// TrueBeginTime and TrueEndTime are NVarChar(191) text, just like PlanBeginTime and
        /// PlanEndTime on WhCheckPlan.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string TrueBeginTime { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string TrueEndTime { get; set; }
    }
}
