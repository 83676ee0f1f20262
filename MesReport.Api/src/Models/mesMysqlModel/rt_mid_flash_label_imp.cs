/*
 * Maps rows of js_mes.rt_mid_flash_label_imp. id is the key by naming convention, and the Required
 * strings must be non-null to pass validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel {
    [Table("js_mes.rt_mid_flash_label_imp")]
    public class rt_mid_flash_label_imp
    {
        public int id { get; set; }

        [StringLength(40)]
        public string ProductType { get; set; }

        /// <summary>
        /// Pmax is text here, up to 40 characters, so comparing it with the double PMAX of the
        /// flash classes needs a parse first.
        /// </summary>
        [Required]
        [StringLength(40)]
        public string Pmax { get; set; }

        [Required]
        [StringLength(20)]
        public string IType { get; set; }

        [Required]
        [StringLength(20)]
        public string IGrade { get; set; }

        /// <summary>
        /// UPPER and LOWER are non-nullable, so a bound that is never set is stored as 0.
        /// </summary>
        public double UPPER { get; set; }

        public double LOWER { get; set; }

        [Required]
        [StringLength(45)]
        public string createuser { get; set; }

        public DateTime? createtime { get; set; }
    }
}
