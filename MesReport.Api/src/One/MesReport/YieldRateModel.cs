/*
 * Yield rate request with required station, workshop and test time range.
 */
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class YieldRateModel {

        /// <summary>
        /// 站点名
        /// </summary>
        [Required]
        public string Station { get; set; }

        /// <summary>
        /// 车间名
        /// </summary>
        [Required]
        public string WorkShop { get; set; }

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
        /// TimeBegin has no Required attribute and no summary, unlike TestTimeBegin; it stays null
        /// when not supplied.
        /// </summary>
        public string TimeBegin { get; set; }
    }
}
