/*
 * Carries one QEL defect row whose property names copy the query's column names, so renaming one
 * breaks the match. ProcDesc alone is PascalCase.
 */
namespace One.MesReport.Statistics
{
    /// <summary>
    /// QEL 工序的一条不良明细，字段名与查询的列名相同。
    /// </summary>
    public sealed class LPDefect
    {
        public string serial_nbr { get; set; }

        public string process_code { get; set; }

        public string defect_type_desc { get; set; }

        public string defect_group_desc { get; set; }

        public string create_date { get; set; }

        public string date_reg { get; set; }

        public string line_id { get; set; }

        public string workorder { get; set; }

        public string ProcDesc { get; set; }
    }
}
