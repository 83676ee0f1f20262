/*
 * Maps one row of the shift table in the mes_factory schema through Apewer column attributes, on
 * top of whatever FactoryRecord supplies.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>班次：MES 中配置的班次及其起止时间。</summary>
    [Serializable]
    [Table("shift", "mes_factory")]
    public class Shift : FactoryRecord
    {

        [Column("enabled", ColumnType.Long)]
        public long Enabled { get; set; }

        [Column("shift_type", ColumnType.NVarChar, 191)]
        public string ShiftType { get; set; }

        [Column("shift_desc", ColumnType.NVarChar, 191)]
        public string ShiftDesc { get; set; }

        /// <summary>
        /// StartTime and EndTime are text columns of up to 191 characters, so nothing here parses
        /// or validates them as times.
        /// </summary>
        [Column("start_time", ColumnType.NVarChar, 191)]
        public string StartTime { get; set; }

        [Column("end_time", ColumnType.NVarChar, 191)]
        public string EndTime { get; set; }

        /// <summary>
        /// This is an Integer column on an int property, while Enabled maps to Long on a long
        /// property.
        /// </summary>
        [Column("is_nextday", ColumnType.Integer)]
        public int IsNextDay { get; set; }

    }

}
