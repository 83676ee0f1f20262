/*
 * Maps one record per serial number, holding workstation id, visit date, pmax, power grade, area
 * code and line id. LineModel keeps these records in its Ivs list, and PeriodModel keeps them in
 * Ivs and Top3Ivs.
 */
using Apewer;
using Apewer.Source;
using System;

namespace Warehouse.Models.Dashboard.WorkshopPower
{
    [Independent]
    [Table]
    public class IvModel : Record
    {
        [Column("serial_nbr", ColumnType.String, 191)]
        public string SerialNbr { get; set; }

        [Column("wks_id", ColumnType.String, 191)]
        public string WksId { get; set; }

        [Column("wks_visit_date", ColumnType.String, 191)]
        public DateTime WksVisitDate { get; set; }

        [Column("pmax", ColumnType.String, 191)]
        public decimal Pmax { get; set; }

        [Column("power_grade", ColumnType.String, 191)]
        public int PowerGrade { get; set; }

        [Column("area_code", ColumnType.String, 191)]
        public int AreaCode { get; set; }

        [Column("line_id", ColumnType.String, 191)]
        public int LineId { get; set; }

    }
}
