/*
 * Maps one row of the pack_containers table to an entity keyed by container_nbr. The attributes
 * set the primary key, the string lengths checked on save, and which columns must be filled.
 * Nullable<> members are the columns that may hold no value.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pack_containers
    {
        [Key]
        [StringLength(20)]
        public string container_nbr { get; set; }
        /// <summary>
        /// A byte, so the container quantity can only be 0 through 255.
        /// </summary>
        public byte pack_qty { get; set; }
        public System.DateTime pack_date { get; set; }
        [Required]
        [StringLength(20)]
        public string product_code { get; set; }
        [StringLength(45)]
        public string workorder { get; set; }
        [StringLength(20)]
        public string mark_label { get; set; }
        /// <summary>
        /// Nullable here, while the matching pack_pallets.power_grade is not, so code that reads
        /// both must handle a missing grade on the container side.
        /// </summary>
        public Nullable<short> power_grade { get; set; }
        [StringLength(10)]
        public string final_grade { get; set; }
        [StringLength(10)]
        public string current_grade { get; set; }
        [StringLength(20)]
        public string mod_color { get; set; }
        public Nullable<byte> container_status { get; set; }
        public Nullable<byte> shift_type { get; set; }
        /// <summary>
        /// operator is a C# keyword, so the property takes a leading underscore and this attribute
        /// maps it back to the operator column.
        /// </summary>
        [Column("operator")]
        [StringLength(45)]
        public string _operator { get; set; }
        [StringLength(45)]
        public string workorder_original { get; set; }
    }
}
