/*
 * Holds a per-process count of defective modules, counting each serial number once.
 */
namespace One.MesReport.Statistics
{
    /// <summary>
    /// 按工序统计的不良组件数量（按序列号去重）。
    /// </summary>
    public sealed class DefectSerial
    {
        public long Count { get; set; }

        public string ProcCode { get; set; }

        public string ProcDesc { get; set; }
    }
}
