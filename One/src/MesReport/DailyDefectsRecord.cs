/*
 * Describes a daily defect tally row: date and time as text, a quantity, defect type and group
 * descriptions, process code and description, area code and shift type. Every column is declared
 * NVarChar of length 191.
 */
using System;
using Apewer;
using Apewer.Source;

namespace One.MesReport
{
    [Table("daily_defects_record", "mes_report")]
    public class DailyDefectsRecord : OneRecord, IRecordStamp
    {
        /// <summary>
        /// GenerateStamp, Created and Updated are declared with new, so a call through a base-class
        /// reference does not reach them. The stamp comes from the current local time.
        /// </summary>
        public new long GenerateStamp() => DateTime.Now.Stamp();

        [Column("_created", ColumnType.NVarChar, 191)]
        public new long Created { get; set; }
        [Column("_updated", ColumnType.NVarChar, 191)]
        public new long Updated { get; set; }
        [Column("_date", ColumnType.NVarChar, 191)]
        public string Date { get; set; }
        [Column("_time", ColumnType.NVarChar, 191)]
        public string Time { get; set; }
        [Column("_qty", ColumnType.NVarChar, 191)]
        public long Qty { get; set; }
        [Column("_defect_type_desc", ColumnType.NVarChar, 191)]
        public string DefectTypeDesc { get; set; }
        [Column("_defect_group_desc", ColumnType.NVarChar, 191)]
        public string DefectGroupDesc { get; set; }
        [Column("_process_code", ColumnType.NVarChar, 191)]
        public string ProcessCode { get; set; }
        [Column("_process_code_desc", ColumnType.NVarChar, 191)]
        public string ProcessCodeDesc { get; set; }
        [Column("_areacode", ColumnType.NVarChar, 191)]
        public string AreaCode { get; set; }
        [Column("_shift_type", ColumnType.NVarChar, 191)]
        public string shift_type { get; set; }

    }
}
