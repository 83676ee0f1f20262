/*
 * Request model for looking up codes by work orders, a test time range and serial numbers, given
 * either as one SerialNum or as the SerialNums array.
 */
using System.Collections.Generic;
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class SecurityCodeNewModel {

        /// <summary>
        /// 查询条件——工单号集合
        /// </summary>
        [Required]
        public List<string> WorkOrder { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [Required]
        public string TestTimeEnd { get; set; }
        /// <summary>
        /// 查询条件——序列号
        /// </summary>
        [Required]
        public string SerialNum { get; set; }
        /// <summary>
        /// true为查询已下线过的巡检码（FtpDetail表的巡检码），false为查询未下线过的巡检码（不在FtpDetail表的巡检码）
        /// </summary>
        public bool WithDownloaded { get; set; }

        /// <summary>
        /// WorkShop has no Required attribute, and WithDownloaded is a bool, so an absent value
        /// reads as false.
        /// </summary>
        public string WorkShop { get; set; }
        /// <summary>
        /// 条码列表
        /// </summary>
        [Required]
        public string[] SerialNums { get; set; }
    }
}
