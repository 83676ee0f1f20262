/*
 * Maps EquipmentAlarm table rows to objects holding an integer ID, the equipment and alarm codes
 * as text, the alarm time, an integer handled flag and the handle time.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.Laminator
{
    /// <summary>
    /// 层压机的报警记录（EquipmentAlarm 表）。
    /// </summary>
    [Serializable]
    [Table("EquipmentAlarm")]
    public class EquipmentAlarm
    {
        [Column(ColumnType.Integer)]
        public int ID { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string AlarmCode { get; set; }

        [Column]
        public DateTime AlarmTime { get; set; }

        [Column(ColumnType.Integer)]
        public int IsHandled { get; set; }

        /// <summary>
        /// Non-nullable DateTime, so the property itself can never be null; if no value is set it
        /// stays at DateTime.MinValue.
        /// </summary>
        [Column]
        public DateTime HandleTime { get; set; }
    }
}
