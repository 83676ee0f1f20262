/*
 * Carries one quality statistic: its type, date, sale order, product, shift, line and value, all
 * as strings, with AllProperties set on its Table attribute.
 */
using Apewer.Source;

namespace One.MesReport
{
    [Table(AllProperties = true)]
    public class QualityRecordAddModel
    {
        public string Type { get; set; }
        public string StatisticsDate { get; set; }
        public string SaleOrder { get; set; }
        public string ProductCode { get; set; }
        public string ShiftType { get; set; }
        public string LineDesc { get; set; }
        public string StatisticsValue { get; set; }
    }
}
