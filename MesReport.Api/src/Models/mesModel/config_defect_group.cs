/*
 * Defines a defect group by a numeric id, with a required name and description and a byte
 * active_flag.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class config_defect_group
    {
        /// <summary>
        /// config_defect_type rows hold this value in their own defect_group_id field.
        /// </summary>
        [Key]
        public int defect_group_id { get; set; }

        [Required]
        [StringLength(20)]
        public string defect_group_name { get; set; }

        [Required]
        [StringLength(45)]
        public string defect_group_desc { get; set; }

        public byte active_flag { get; set; }
    }
}
