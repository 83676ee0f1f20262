/*
 * Maps js_mes.df_bom_basic, one row per BOMID. Each row describes product type, module power and
 * model, grade, cell count and an enabled flag.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_bom_basic")]
    public class df_bom_basic {

        [Key]
        [StringLength(45)]
        public string BOMID { get; set; }

        [StringLength(45)]
        public string ProductType { get; set; }

        [StringLength(45)]
        public string ModulePower { get; set; }

        [StringLength(45)]
        public string ModuleModel { get; set; }

        [StringLength(45)]
        public string QulitlyGrade { get; set; }

        public int? CellQty { get; set; }

        [StringLength(145)]
        public string Description { get; set; }

        /// <summary>
        /// A single-character flag stored as a string, not a bool.
        /// </summary>
        [StringLength(1)]
        public string Enabled { get; set; }

        /// <summary>
        /// With no DatabaseGenerated attribute, Entity Framework writes whatever value the entity
        /// holds, including null.
        /// </summary>
        public DateTime? CreateTime { get; set; }
    }
}
