/*
 * Describes one measured module in a monthly CTM detail set. It holds a ParentKey string, the
 * serial number, IvWksId and IvLucid strings, the final grade and a power label, followed by the
 * readings as doubles.
 */
using Apewer;
using Apewer.Source;

namespace One.MesReport
{
    [Table("ctm_monthly_data", "mes_report")]
    public class CtmMonthlyDetail : OneRecord
    {

        [Column(ColumnType.NVarChar, 191)]
        public string ParentKey { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string SerialNbr { get; set; }


        [Column(ColumnType.NVarChar, 191)]
        public string IvWksId { get; set; }


        [Column(ColumnType.NVarChar, 191)]
        public string IvLucid { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string FinalGrade { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public string Power { get; set; }



        /// <summary>
        /// The readings from Voc to SunRef are non-nullable doubles declared as NVarChar columns of
        /// length 191. A reading that was never set on a record holds 0 rather than staying empty.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public double Voc { get; set; }



        [Column(ColumnType.NVarChar, 191)]
        public double Isc { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double Pmax { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double Vpm { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double Ipm { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double Ff { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double Rs { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double Rsh { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double Eff { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double Tmod { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public double SunRef { get; set; }

    }

}
