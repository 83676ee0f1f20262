/*
 * Maps Shift table rows to objects with a shift value, start and end times, and an overday flag,
 * all stored as text.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.Laminator
{
    /// <summary>
    /// 层压机的班次（Shift 表）：开始、结束时间为 "HH:mm" 或 "HH:mm:ss"，IsOverday 表示跨天。
    /// </summary>
    [Serializable]
    [Table("Shift")]
    public class Shift
    {
        [Column(ColumnType.NVarChar191)]
        public string ShiftValue { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string StartTime { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string EndTime { get; set; }

        /// <summary>
        /// Text, not bool. For a shift such as 20:00 to 08:00 the end time is earlier than the
        /// start, so this flag is what marks the crossing into the next day.
        /// </summary>
        [Column(ColumnType.NVarChar191)]
        public string IsOverday { get; set; }
    }
}
