/*
 * Maps js_mes.df_eqp_info, one row per machine within a line. Each row holds workshop, name,
 * manufacturer, type, worksite, operator and time, plus optional status, type, department,
 * maintenance cycle and dates, price, charger, and start and end dates.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_eqp_info")]
    public class df_eqp_info {

        /// <summary>
        /// The key is (line_id, machine_id), so the same machine_id can appear under different
        /// lines.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string line_id { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string machine_id { get; set; }

        [Required]
        [StringLength(20)]
        public string workshop { get; set; }

        [Required]
        [StringLength(50)]
        public string machine_name { get; set; }

        [StringLength(45)]
        public string manufacturer { get; set; }

        [StringLength(20)]
        public string machine_type { get; set; }

        [Required]
        [StringLength(10)]
        public string actived { get; set; }

        [Required]
        [StringLength(45)]
        public string worksite_id { get; set; }

        [StringLength(100)]
        public string remark { get; set; }

        /// <summary>
        /// operator is a C# keyword, so the property is named _operator and the Column attribute
        /// maps it back to the operator column.
        /// </summary>
        [Column("operator")]
        [Required]
        [StringLength(45)]
        public string _operator { get; set; }

        /// <summary>
        /// Not nullable, so an entity created without setting op_time carries DateTime's default
        /// value, and that value is what gets written.
        /// </summary>
        public DateTime op_time { get; set; }

        public int? Status { get; set; }

        public int? EqpType { get; set; }

        public int? DeptID { get; set; }

        public int? Cycle { get; set; }

        public DateTime? LastMaintainTime { get; set; }

        public DateTime? NextMaintainTime { get; set; }

        public decimal? Price { get; set; }

        [StringLength(45)]
        public string Charger { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        
    }
}
