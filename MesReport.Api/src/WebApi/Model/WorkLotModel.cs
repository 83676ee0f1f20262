/*
 * Four required non-blank strings (sales, workshop and a time window) plus a required work-order
 * list that fails only when null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class WorkLotModel
    {
        [Required]
        public string Sales { get; set; }//销售料号

        [Required]
        public List<string> WorkOrder { get; set; }//工单

        [Required]
        public string WorkShop { get; set; }//车间

        [Required]
        public string TestTimeBegin { get; set; }//开始时间

        [Required]
        public string TestTimeEnd { get; set; }//结束时间
    }
}
