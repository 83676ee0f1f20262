/*
 * Maps rows of velvetor_device_fault (mes_group) onto a record. It holds the text columns profile,
 * area_desc, line_desc, process_desc, wks_desc, shift_id and question, plus three dates. Every
 * column is text up to 191 characters. Unlike most record types here, it defines no implicit bool
 * conversion, so null checks must be written out.
 */
using Apewer.Source;

namespace One.MesGroup.Report
{

    /// <summary>每日设备异常登记（一条设备故障）。</summary>
    [Table("velvetor_device_fault", "mes_group")]
    public class VelvetorDeviceFault : RecordBase
    {
        [Column("profile", ColumnType.NVarChar, 191)]
        public string profile { get; set; }

        [Column("area_desc", ColumnType.NVarChar, 191)]
        public string area_desc { get; set; }

        [Column("line_desc", ColumnType.NVarChar, 191)]
        public string line_desc { get; set; }

        [Column("process_desc", ColumnType.NVarChar, 191)]
        public string process_desc { get; set; }

        [Column("wks_desc", ColumnType.NVarChar, 191)]
        public string wks_desc { get; set; }

        [Column("shift_id", ColumnType.NVarChar, 191)]
        public string shift_id { get; set; }

        [Column("question", ColumnType.NVarChar, 191)]
        public string question { get; set; }

        /// <summary>
        /// stop_date, firing_date and maintenance_date are strings, so queries order and compare
        /// them as text. A shared fixed-width format is needed for that to follow time order.
        /// </summary>
        [Column("stop_date", ColumnType.NVarChar, 191)]
        public string stop_date { get; set; }

        [Column("firing_date", ColumnType.NVarChar, 191)]
        public string firing_date { get; set; }

        [Column("maintenance_date", ColumnType.NVarChar, 191)]
        public string maintenance_date { get; set; }
    }

}
