using System;

namespace One.MesGroup.Custom
{
    /// <summary>
    /// AGV call for a line and workstation. Signal defaults to LACK, so a caller that leaves it
    /// unset sends a shortage call.
    /// </summary>
    [Serializable]
    public class AgvCallModel
    {
        /// <summary>
        /// 生产线号
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// 工位号
        /// </summary>
        public string WksId { get; set; }

        /// <summary>
        /// AGV编号
        /// </summary>
        public string AgvCode { get; set; }

        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubBatchNumber { get; set; }

        /// <summary>
        /// 信号类型： LACK
        /// </summary>
        public string Signal { get; set; } = "LACK";
    }
}
