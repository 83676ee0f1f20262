/*
 * Carries one QEL pass record, the first visit of each serial. Its properties copy query column
 * names, and every value, dates included, stays a string.
 */
namespace One.MesReport.Statistics
{
    /// <summary>
    /// 一条 QEL 过站记录（每个序列号的首次过站），字段名与查询的列名相同。
    /// </summary>
    public sealed class LPELHist
    {
        public string serial_nbr { get; set; }

        public string wks_visit_date { get; set; }

        public string date_reg { get; set; }

        public string area_code { get; set; }

        public string line_id { get; set; }

        public string workorder { get; set; }
    }
}
