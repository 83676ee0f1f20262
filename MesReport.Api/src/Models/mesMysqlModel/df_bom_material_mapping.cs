/*
 * Maps js_mes.df_bom_material_mapping, which lists the main and sub materials for each BOMID along
 * with station, per-piece quantity, Ullage and a need flag.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_bom_material_mapping")]
    public class df_bom_material_mapping {

        /// <summary>
        /// The three-part key (BOMID, MainMaterialID, SubMaterialID) allows one row per sub
        /// material under each main material of a BOM. No navigation property ties BOMID to
        /// df_bom_basic.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string BOMID { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string MainMaterialID { get; set; }

        [Key]
        [Column(Order = 2)]
        [StringLength(45)]
        public string SubMaterialID { get; set; }

        [StringLength(45)]
        public string Station { get; set; }

        public decimal? PieceQty { get; set; }

        public decimal? Ullage { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(5)]
        public string NeedFlag { get; set; }
    }
}
