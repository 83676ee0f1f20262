/*
 * Maps one pack_pallets row, keyed by pallet_nbr of up to 30 characters. Most descriptive columns
 * are [Required] strings with fixed maximum lengths. Several small numeric fields are non-nullable
 * bytes or shorts, so a new instance saves 0 for any of them left unset. container_nbr and
 * check_nbr are plain columns with no foreign key declared in this class.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pack_pallets
    {
        [Key]
        [StringLength(30)]
        public string pallet_nbr { get; set; }
        [Required]
        [StringLength(20)]
        public string wks_id { get; set; }
        /// <summary>
        /// A byte, so a pallet holds at most 255 in this count.
        /// </summary>
        public byte pallet_qty { get; set; }
        /// <summary>
        /// Non-nullable; if it is not set, the value saved is DateTime.MinValue rather than null.
        /// </summary>
        public System.DateTime pack_date { get; set; }
        [Required]
        [StringLength(20)]
        public string product_code { get; set; }
        [Required]
        [StringLength(45)]
        public string workorder { get; set; }
        [Required]
        [StringLength(20)]
        public string mark_label { get; set; }
        /// <summary>
        /// Required numerically: unlike pack_containers.power_grade, this short cannot be null, and
        /// an unset value saves as 0.
        /// </summary>
        public short power_grade { get; set; }
        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }
        [StringLength(10)]
        public string current_grade { get; set; }
        [StringLength(45)]
        public string cell_color { get; set; }
        public Nullable<short> tpt_type { get; set; }
        /// <summary>
        /// Nullable byte, so three states are possible: null, 0, or another value up to 255.
        /// </summary>
        public Nullable<byte> is_bond { get; set; }
        [StringLength(20)]
        public string bonded_code { get; set; }
        [StringLength(20)]
        public string pitch_hole { get; set; }
        [StringLength(20)]
        public string jbox_type { get; set; }
        [StringLength(45)]
        public string cell_crys_type_id { get; set; }
        public byte pallet_status { get; set; }
        /// <summary>
        /// Same length (20) as pack_containers.container_nbr, but no relationship is declared, so
        /// consistency between the tables is not enforced here.
        /// </summary>
        [StringLength(20)]
        public string container_nbr { get; set; }
        [StringLength(20)]
        public string shelve_code { get; set; }
        [StringLength(45)]
        public string workorder_original { get; set; }
        /// <summary>
        /// Required with the largest limit in this class (100); saving an empty or null value fails
        /// validation.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string packrule_string { get; set; }
        [StringLength(20)]
        public string product_code_original { get; set; }
        public Nullable<byte> shift_type { get; set; }
        public Nullable<short> power_grade_group_id { get; set; }
        [StringLength(20)]
        public string mod_color { get; set; }
        public Nullable<System.DateTime> end_time { get; set; }
        /// <summary>
        /// Same length (50) as the pallets_check key; it is optional, so a pallet may have no check
        /// number.
        /// </summary>
        [StringLength(50)]
        public string check_nbr { get; set; }
        /// <summary>
        /// This field and the two below are non-nullable bytes that default to 0 when left unset.
        /// </summary>
        public byte pallet_station { get; set; }
        public byte frame_length_desc { get; set; }
        public byte oba_spot_check { get; set; }
    }
}
