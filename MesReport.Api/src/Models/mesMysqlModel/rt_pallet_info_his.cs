/*
 * Maps one row of js_mes.rt_pallet_info_his for Entity Framework. The long ID is the key by naming
 * convention. Most descriptive columns carry Required and StringLength, which EF6 checks on
 * SaveChanges and which also shape any columns it generates.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_pallet_info_his")]
    public class rt_pallet_info_his
    {
        public long ID { get; set; }

        /// <summary>
        /// Required rejects null and, by default, an empty string when EF validates on save.
        /// </summary>
        [Required]
        [StringLength(45)]
        public string pallet_no { get; set; }

        [Required]
        [StringLength(20)]
        public string state { get; set; }

        [Required]
        [StringLength(20)]
        public string final_grade { get; set; }

        [StringLength(45)]
        public string ProductType { get; set; }

        [Required]
        [StringLength(20)]
        public string power_grade { get; set; }

        /// <summary>
        /// Nullable, so a row can be saved without a power value.
        /// </summary>
        public double? avg_power { get; set; }

        [Required]
        [StringLength(20)]
        public string imp_grade { get; set; }

        [StringLength(45)]
        public string Color { get; set; }

        [Required]
        [StringLength(45)]
        public string cell_type { get; set; }

        /// <summary>
        /// sbyte holds only -128 to 127, so a count above 127 does not fit this property.
        /// </summary>
        public sbyte cell_qty { get; set; }

        [Required]
        [StringLength(45)]
        public string jbox_spec { get; set; }

        [Required]
        [StringLength(45)]
        public string frame_spec { get; set; }

        [Required]
        [StringLength(20)]
        public string bus_bar_type { get; set; }

        public DateTime? unpack_date { get; set; }

        [StringLength(20)]
        public string unpack_op { get; set; }

        [StringLength(45)]
        public string product_no1 { get; set; }

        [StringLength(45)]
        public string product_no2 { get; set; }

        [StringLength(20)]
        public string packState { get; set; }

        [StringLength(20)]
        public string lowPower { get; set; }

        [StringLength(20)]
        public string upPower { get; set; }

        public DateTime? finished_time { get; set; }

        [StringLength(20)]
        public string workshop { get; set; }

        /// <summary>
        /// Nullable sbyte with the same -128 to 127 range as cell_qty.
        /// </summary>
        public sbyte? pack_count { get; set; }

        [StringLength(10)]
        public string power_grade_type { get; set; }

        /// <summary>
        /// At 545 characters, this is the longest string limit in this entity.
        /// </summary>
        [StringLength(545)]
        public string PackPatten { get; set; }
    }
}
