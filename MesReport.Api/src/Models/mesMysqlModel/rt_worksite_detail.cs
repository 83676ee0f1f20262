/*
 * Maps js_mes.rt_worksite_detail with a key of lotserial and create_time, so a lot may hold
 * several material rows as long as their times differ.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_worksite_detail")]
    public class rt_worksite_detail
    {
        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 0)]
        [StringLength(80)]
        public string lotserial { get; set; }

        [Required]
        [StringLength(20)]
        public string worksite { get; set; }

        [Required]
        [StringLength(20)]
        public string material_id { get; set; }

        [Required]
        [StringLength(45)]
        public string material_desc { get; set; }

        [StringLength(40)]
        public string material_lot_id { get; set; }

        /// <summary>
        /// Required, and allows 120 characters, more than any other column here.
        /// </summary>
        [Required]
        [StringLength(120)]
        public string supplier_id { get; set; }

        [Required]
        [StringLength(20)]
        public string op { get; set; }

        /// <summary>
        /// Key order 1, after lotserial. Find expects key values in that order: lotserial first,
        /// then this time.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 1)]
        public DateTime create_time { get; set; }
    }
}
