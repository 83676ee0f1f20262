/*
 * Maps wh_checkplan rows holding a plan's name, its operator and its planned window. All four
 * columns are NVarChar(191), so the begin and end times are stored as text, and any date parsing
 * or ordering is left to the code that reads them.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_checkplan; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_checkplan", "wh")]
    public class WhCheckPlan : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string Operator { get; set; }

        [Column("plan_begin_time", ColumnType.NVarChar, 191)]
        public string PlanBeginTime { get; set; }

        [Column("plan_end_time", ColumnType.NVarChar, 191)]
        public string PlanEndTime { get; set; }

        [Column("plan_name", ColumnType.NVarChar, 191)]
        public string PlanName { get; set; }
    }
}
