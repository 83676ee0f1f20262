/*
 * Carries one classification row with a serial_nbr string and a nullable decimal Pmax that stays
 * null when no value is present. The descriptive, efficiency, cell and area fields are all held as
 * text.
 */
using Apewer;
using Apewer.Source;

namespace One.MesReport
{
    [Table("", null, AllProperties = true)]
    public class ClassificationData
    {

        public string serial_nbr { get; set; }

        public decimal? Pmax { get; set; }

        public string descriptions { get; set; }

        public string effvalue { get; set; }
        public string uopvalue { get; set; }
        public string cell_qty { get; set; }
        public string area_code { get; set; }
        public string crys_type { get; set; }
        public string workorder_type { get; set; }
    }
}
