/*
 * Maps one row of js_mes.df_material_basic, with one record per MaterialID. Each record holds
 * descriptive text, a SupplierList string of up to 500 characters, and timing settings.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_material_basic")]
    public class df_material_basic
    {
        [Key]
        [StringLength(20)]
        public string MaterialID { get; set; }

        [StringLength(45)]
        public string Type { get; set; }

        [StringLength(45)]
        public string Name { get; set; }

        [StringLength(145)]
        public string Description { get; set; }

        [StringLength(45)]
        public string Unit { get; set; }

        [StringLength(500)]
        public string SupplierList { get; set; }

        [StringLength(1)]
        public string Enabled { get; set; }

        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// Nullable int that sits beside the one-character TimingControlFlg string. Either one may
        /// be null when the row stores no value.
        /// </summary>
        public int? TimingControl { get; set; }

        [StringLength(1)]
        public string TimingControlFlg { get; set; }
    }
}
