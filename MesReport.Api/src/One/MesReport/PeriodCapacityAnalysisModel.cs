/*
 * Request model for period capacity analysis. Workshop, station, test date and test time are
 * required strings. xdata and Intervalhour carry no Required attribute, so they default to null
 * and 0 when absent.
 */
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    public class PeriodCapacityAnalysisModel {

        /// <summary>
        /// 车间编码
        /// </summary>
        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string Station { get; set; }
        /// <summary>
        /// 测试日期
        /// </summary>
        [Required]
        public string TestDateBegin { get; set; }
        /// <summary>
        /// 测试时间 0000~2359
        /// </summary>
        [Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 要查询的时间段---现在必传
        /// </summary>
        public string[] xdata { get; set; }
        /// <summary>
        /// 加多少小时
        /// </summary>
        public int Intervalhour { get; set; }

    }
}
