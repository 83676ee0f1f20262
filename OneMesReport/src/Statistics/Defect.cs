/*
 * Holds one defect count, grouped by defect type, defect group and process, along with that
 * process's code and description.
 */
namespace One.MesReport.Statistics
{
    /// <summary>
    /// 按不良类型、不良分组和工序统计的不良数量。
    /// </summary>
    public sealed class Defect
    {
        public string TypeDesc { get; set; }

        public string GroupDesc { get; set; }

        public long Count { get; set; }

        public string ProcCode { get; set; }

        public string ProcDesc { get; set; }
    }
}
