/*
 * Describes a monthly CTM summary row for an order and work order. It holds the materials as
 * supplier description and spec pairs, cell efficiency and uop, theoretical and average power,
 * standard and low-power counts, and the CTM with its standard deviation. Only Year and Month give
 * their columns explicit names; every other property passes just type and length.
 */
using Apewer;
using Apewer.Source;

namespace One.MesReport
{
    [Table("ctm_monthly", "mes_report")]
    public class CtmMonthly : OneRecord
    {


        /// <summary>
        /// Year and Month are ints mapped to NVarChar columns of length 191, and the same holds for
        /// every numeric property in this class.
        /// </summary>
        [Column("_year", ColumnType.NVarChar, 191)]
        public int Year { get; set; }

        [Column("_month", ColumnType.NVarChar, 191)]
        public int Month { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string OrderCode { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string WoCode { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string Date { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string GlassSupDesc { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string GlassSpec { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string BackSupDesc { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string BackSpec { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string HulianSupDesc { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string HulianSpec { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string HignEvaSupDesc { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string HignEvaSpec { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string EvaSupDesc { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string EvaSpec { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string CellSupDesc { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string CellSpec { get; set; }



        /// <summary>
        /// Numeric values such as this are plain doubles, so an unset value reads as 0 and cannot
        /// be told apart from a measured zero.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public double CellEff { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public double CellUop { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string ModuleSpec { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public double TheoryPower { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public double AvgFRPower { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string Power { get; set; }


        /// <summary>
        /// The counts are longs and default to 0 on a new record, so a row that was never filled in
        /// shows zero modules rather than an empty value.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public long StandardCount { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public long LowPowerCount { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public double CTM { get; set; }


        [Column(ColumnType.NVarChar, 191)]
        public double StandardDeviation { get; set; }


    }
}
