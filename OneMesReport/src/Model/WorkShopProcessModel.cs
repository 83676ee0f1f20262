using System.Collections.Generic;

namespace One.MesReport.Model
{
    /// <summary>
    /// 车间工艺流程
    /// </summary>
    public class ProcessData
    {
        /// <summary>
        /// 工艺名字
        /// </summary>
        public string processName { get; set; }

        /// <summary>
        /// 缓存数量
        /// </summary>
        public long num { get; set; }
    }
    /// <summary>
    /// One entry per shift, each listing the buffered quantity per process.
    /// </summary>
    public class ShiftDayProcess
    {
        /// <summary>
        /// 班次
        /// </summary>
        public string shiftName { get; set; }

        /// <summary>
        /// 各工艺流程的缓存数量
        /// </summary>
        public List<ProcessData> list { get; set; }
    }
}
