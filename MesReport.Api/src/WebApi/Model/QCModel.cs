/*
 * Three QC query inputs: QCModel takes one work order, QCNewModel the same six fields with a
 * work-order list instead, and QCVisitModel a line-based filter with no validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model 
{   
    /// <summary>
    /// Every property is required, so any blank string fails validation.
    /// </summary>
    public class QCModel
    {
        [Required]
        public string WorkOrder { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string SerialNum { get; set; }
        [Required]
        public string Station { get; set; }
    }

    /// <summary>
    /// The work-order list passes when empty; only null fails.
    /// </summary>
    public class QCNewModel
    {
        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string TestTimeBegin { get; set; }

        [Required]
        public string TestTimeEnd { get; set; }

        [Required]
        public string WorkShop { get; set; }

        [Required]
        public string SerialNum { get; set; }
        [Required]
        public string Station { get; set; }
    }

    /// <summary>
    /// All five strings are optional and may arrive null.
    /// </summary>
    public class QCVisitModel
    {

        public string WorkShop { get; set; }

        public string Line { get; set; }


        public string WorkOrder { get; set; }


        public string TestTimeBegin { get; set; }


        public string TestTimeEnd { get; set; }

    }
}
