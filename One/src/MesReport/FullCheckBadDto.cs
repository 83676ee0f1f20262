/*
 * Carries a sale order, product code, shift, line, two totals and a rate, all as strings, with
 * AllProperties set on its Table attribute.
 */
using Apewer.Source;

namespace One.MesReport
{
    [Table(AllProperties = true)]
    // ReSharper disable once InconsistentNaming
    public class FullCheckBadDto
    {
        public string SaleOrder { get; set; }
        public string ProductCode { get; set; }
        public string ShiftType { get; set; }
        public string LineDesc { get; set; }
        public string VisitTotal { get; set; }
        public string QcTotal { get; set; }
        public string rate { get; set; }
    }
}
