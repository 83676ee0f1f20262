/*
 * Defines a defect type with a numeric id, a required name and description, the defect_group_id of
 * its group and a byte active_flag.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class config_defect_type
    {
        [Key]
        public int defect_type_id { get; set; }

        [Required]
        [StringLength(20)]
        public string defect_type_name { get; set; }

        [Required]
        [StringLength(45)]
        public string defect_type_desc { get; set; }

        /// <summary>
        /// This is a plain int with no navigation property, so the link to config_defect_group
        /// exists only through matching values.
        /// </summary>
        public int defect_group_id { get; set; }

        public byte active_flag { get; set; }
    }
}
