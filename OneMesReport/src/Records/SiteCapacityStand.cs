/*
 * Maps a row of mes_report's SiteCapacityStand table holding, for one workshop and line, each
 * process step's daily theoretical output as a long count. Nothing here picks the current row.
 * Readers must order by createtime themselves to take the newest one.
 */
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 生产点（车间、产线）的产量标准：各工序每天的理论产量，按 createtime 取最新的一行。
    /// </summary>
    [Serializable]
    [Table("SiteCapacityStand", "mes_report")]
    public class SiteCapacityStand : OneRecord
    {
        [Column("id", ColumnType.Long)]
        public long Id { get; set; }

        [Column("workshop", ColumnType.NVarChar191)]
        public string Workshop { get; set; }

        [Column("line", ColumnType.NVarChar191)]
        public string Line { get; set; }

        /// <summary>
        /// Each column from Weld through Pack is one step's output per day.
        /// </summary>
        [Column("weld", ColumnType.Long)]
        public long Weld { get; set; }

        [Column("lamination", ColumnType.Long)]
        public long Lamination { get; set; }

        [Column("eltest", ColumnType.Long)]
        public long ElTest { get; set; }

        [Column("heltest", ColumnType.Long)]
        public long HelTest { get; set; }

        [Column("laminate", ColumnType.Long)]
        public long Laminate { get; set; }

        [Column("laminatedInspection", ColumnType.Long)]
        public long LaminatedInspection { get; set; }

        [Column("frame", ColumnType.Long)]
        public long Frame { get; set; }

        [Column("rinse", ColumnType.Long)]
        public long Rinse { get; set; }

        [Column("ivtest", ColumnType.Long)]
        public long IvTest { get; set; }

        [Column("complete", ColumnType.Long)]
        public long Complete { get; set; }

        [Column("pack", ColumnType.Long)]
        public long Pack { get; set; }

        /// <summary>
        /// CreateTime is the only column here declared without an explicit type, and it decides
        /// which row is current.
        /// </summary>
        [Column("createtime")]
        public DateTime CreateTime { get; set; }
    }
}
