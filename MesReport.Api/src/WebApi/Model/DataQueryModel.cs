/*
 * Data-query input where every property carries [Required], so a request fails validation unless
 * each string is non-blank and the work-order list is non-null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    /// <summary>
    /// 数据查询入参
    /// </summary>
    public class DataQueryModel
    {
        /// <summary>
        /// An empty work-order list still passes, because the attribute checks only for null on
        /// values that are not strings.
        /// </summary>
        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string WorkTime { get; set; }

        [Required]
        public string BeginSerialNum { get; set; }

        [Required]
        public string EndSerialNum { get; set; }
        [Required]
        public string SerialNum { get; set; }

        [Required]
        public string PalletNum { get; set; } = "";

        [Required]
        public string SerialStatus { get; set; }
        [Required]
        public string TestTimeBegin { get; set; }


        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string Station { get; set; }
    }
}
