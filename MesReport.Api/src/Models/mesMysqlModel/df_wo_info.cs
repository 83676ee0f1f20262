/*
 * Maps one row of the js_mes.df_wo_info table to an object. The attributes do two jobs: they shape
 * the column definitions a mapper derives, and they drive DataAnnotations validation. Most
 * descriptive codes come as a pair: a required short code of 20 or 40 characters and an optional
 * *_desc text of up to 45 characters. Product numbers, sale order and customer fields are
 * optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_wo_info")]
    public class df_wo_info
    {
        /// <summary>
        /// workorder_id is the primary key, so each work order occurs once; it holds at most 40
        /// characters.
        /// </summary>
        [Key]
        [StringLength(40)]
        public string workorder_id { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only strings during validation, and
        /// StringLength rejects anything over 20 characters.
        /// </summary>
        [Required]
        [StringLength(20)]
        public string workshop { get; set; }

        [Required]
        [StringLength(20)]
        public string workorder_seq { get; set; }

        [Required]
        [StringLength(20)]
        public string flow_id { get; set; }

        /// <summary>
        /// qty is a non-nullable int, so it always has a value (0 on a new instance), unlike the
        /// nullable A_Qty and Alert_A_Qty below.
        /// </summary>
        public int qty { get; set; }

        public int? A_Qty { get; set; }

        public int? Alert_A_Qty { get; set; }

        [Required]
        [StringLength(20)]
        public string workorder_type { get; set; }

        [Required]
        [StringLength(20)]
        public string module_type { get; set; }

        [StringLength(45)]
        public string module_type_desc { get; set; }

        [Required]
        [StringLength(20)]
        public string pid_type { get; set; }

        [StringLength(45)]
        public string pid_type_desc { get; set; }

        [Required]
        [StringLength(20)]
        public string module_color { get; set; }

        [StringLength(45)]
        public string module_color_desc { get; set; }

        [Required]
        [StringLength(40)]
        public string cristal_type { get; set; }

        [StringLength(45)]
        public string cristal_type_desc { get; set; }

        [Required]
        [StringLength(40)]
        public string cell_size { get; set; }

        /// <summary>
        /// sbyte only holds -128 to 127, so cell_consumption values must stay within that range.
        /// </summary>
        public sbyte cell_consumption { get; set; }

        [Required]
        [StringLength(20)]
        public string cell_type { get; set; }

        [StringLength(45)]
        public string cell_type_desc { get; set; }

        [StringLength(40)]
        public string product_no1 { get; set; }

        [StringLength(40)]
        public string product_no2 { get; set; }

        [StringLength(40)]
        public string sale_order { get; set; }

        [StringLength(40)]
        public string customer { get; set; }

        /// <summary>
        /// Create_Date is non-nullable while LastUpdate_Date may be null, so a row that was never
        /// updated can leave the latter empty.
        /// </summary>
        public DateTime Create_Date { get; set; }

        public DateTime? LastUpdate_Date { get; set; }

        [StringLength(40)]
        public string OP_ID { get; set; }

        [StringLength(40)]
        public string UOP_ID { get; set; }

        [StringLength(10)]
        public string State { get; set; }

        [StringLength(45)]
        public string sys_workorder { get; set; }

        /// <summary>
        /// pack_count is a nullable sbyte: either null or a value from -128 to 127.
        /// </summary>
        public sbyte? pack_count { get; set; }

        public int? OEMMakeCodeRuleID { get; set; }

        [StringLength(45)]
        public string BOMID { get; set; }

        [StringLength(40)]
        public string customercode { get; set; }
    }
}
