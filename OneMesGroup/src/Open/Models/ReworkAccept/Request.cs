using System;
using System.ComponentModel.DataAnnotations;
using One;

namespace One.MesGroup.Open.Models.ReworkAccept
{
    // ---------- [Request/Response] ----------

    /// <summary>
    /// 断点续传
    /// </summary>
    [Serializable]
    public class Request : RequestBase
    {
        /// <summary>
        /// 单号。
        /// </summary>
        public string billNo { get; set; }

        /// <summary>
        /// 接收时间。
        /// </summary>
        public DateTime acceptTime { get; set; }

        /// <summary>
        /// 验收人。
        /// </summary>
        public string acceptOperator { get; set; }

        /// <summary>
        /// 工单。
        /// </summary>
        public string? workorder { get; set; }

        /// <summary>
        /// 状态（整数值）:
        ///     1 合格。
        ///     -1 未合格。
        /// </summary>
        public Int32 Status { get; set; }

        /// <summary>
        /// 批次单号数组。
        /// </summary>
        public string[] Batches { get; set; }
    }

}
