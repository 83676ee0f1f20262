using System;

namespace One.MesGroup.Custom
{
    /// <summary>
    /// Status of a sub-batch at a workstation. Status is DONE unless the caller sets another value.
    /// </summary>
    [Serializable]
    public class SubBatchStatus
    {
        /// <summary>
        /// 工位编号
        /// </summary>
        public string WksId { get; set; }

        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubBatchNumber { get; set; }

        /// <summary>
        /// 状态： DONE完成，CALL呼叫，DISTANCE距离 CONSEQUENCE排序
        /// </summary>
        public string Status { get; set; } = "DONE";
    }
}
