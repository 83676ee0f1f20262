/*
 * Maps one row of js_mes.df_wo_bom_issue_basic, keyed by WorkOrder, BOMID and ProduceNotice in
 * that order. Each row holds quantity, prefix, postfix, start and end codes, dates and workshop
 * fields.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_wo_bom_issue_basic")]
    public class df_wo_bom_issue_basic
    {
        /// <summary>
        /// Not part of the key despite its name. As far as this mapping goes, the same ID value may
        /// appear on more than one row.
        /// </summary>
        [StringLength(45)]
        public string ID { get; set; }

        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string WorkOrder { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string BOMID { get; set; }

        [Key]
        [Column(Order = 2)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ProduceNotice { get; set; }

        public int? Qty { get; set; }

        [StringLength(45)]
        public string PreFix { get; set; }

        [StringLength(5)]
        public string Postfix { get; set; }

        [StringLength(4)]
        public string StartCode { get; set; }

        [StringLength(4)]
        public string EndCode { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        [StringLength(45)]
        public string ProduceTask { get; set; }

        [StringLength(45)]
        public string Custom { get; set; }

        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// TypeName text maps the column to MySQL's text type. The 65535 length check matches that
        /// type's limit.
        /// </summary>
        [StringLength(65535)]
        [Column(TypeName = "text")]
        public string Remark { get; set; }

        [StringLength(45)]
        public string PlanWorkShop { get; set; }
    }
}
