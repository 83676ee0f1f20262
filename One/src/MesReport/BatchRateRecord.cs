/*
 * Describes one row of batch progress: time coordinates down to the hour, area, workorder, status,
 * begin and end values, total and plan, and eight stage counters from Welding to Delivery. Every
 * mapped property is declared as an NVarChar column of length 191, whether it holds a number or
 * text.
 */
using System;
using Apewer;
using Apewer.Source;



namespace One.MesReport
{
    [Table("batch_rate", "mes_report")]
    public class BatchRateRecord : OneRecord, IRecordStamp
    {

        /// <summary>
        /// This is a plain public field with no Column attribute, unlike the mapped properties
        /// below, and nothing in this class reads or writes it.
        /// </summary>
        public bool Saved;



        /// <summary>
        /// Created and Updated are declared with new rather than override. Code that holds the
        /// record through a base-class reference therefore does not see these two properties.
        /// </summary>
        [Column("_created", ColumnType.NVarChar, 191)]
        public new long Created { get; set; }
        [Column("_updated", ColumnType.NVarChar, 191)]
        public new long Updated { get; set; }
        public long GenerateStamp()
            => Extensions.Stamp(DateTime.Now);


        [Column("_year", ColumnType.NVarChar, 191)]
        public long Year { get; set; }
        [Column("_month", ColumnType.NVarChar, 191)]
        public long Month { get; set; }
        [Column("_day", ColumnType.NVarChar, 191)]
        public long Day { get; set; }
        [Column("_hour", ColumnType.NVarChar, 191)]
        public long Hour { get; set; }
        [Column("_area", ColumnType.NVarChar, 191)]
        public string Area { get; set; }
        [Column("_workorder", ColumnType.NVarChar, 191)]
        public string Workorder { get; set; }
        [Column("_status", ColumnType.NVarChar, 191)]
        public long Status { get; set; }
        [Column("_begin", ColumnType.NVarChar, 191)]
        public long Begin { get; set; }
        [Column("_end", ColumnType.NVarChar, 191)]
        public long End { get; set; }
        [Column("_total", ColumnType.NVarChar, 191)]
        public long Total { get; set; }
        [Column("_plan", ColumnType.NVarChar, 191)]
        public long Plan { get; set; }

        [Column("_welding", ColumnType.NVarChar, 191)]
        public long Welding { get; set; }
        [Column("_overlay", ColumnType.NVarChar, 191)]
        public long Overlay { get; set; }
        [Column("_extrusion", ColumnType.NVarChar, 191)]
        public long Extrusion { get; set; }
        [Column("_surround", ColumnType.NVarChar, 191)]
        public long Surround { get; set; }
        [Column("_iv", ColumnType.NVarChar, 191)]
        public long Iv { get; set; }
        [Column("_pack", ColumnType.NVarChar, 191)]
        public long Pack { get; set; }
        [Column("_stock", ColumnType.NVarChar, 191)]
        public long Stock { get; set; }
        [Column("_delivery", ColumnType.NVarChar, 191)]
        public long Delivery { get; set; }

        /// <summary>
        /// Only the eight stage counters are set to zero. For example, a record with Welding 120,
        /// Pack 80 and Total 500 ends with Welding 0, Pack 0 and Total still 500. Time coordinates,
        /// area, workorder, status, begin, end and plan keep their values.
        /// </summary>
        public void ResetCount()
        {
            Welding = 0;
            Overlay = 0;
            Extrusion = 0;
            Surround = 0;
            Iv = 0;
            Pack = 0;
            Stock = 0;
            Delivery = 0;
        }



    }
}
