/*
 * Stores named attributes per wks_id. Each row may carry a string_code, string_value or int_value,
 * all optional, so readers must check which one is set.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_workstation_attribute
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string wks_id { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(30)]
        public string attribute_name { get; set; }

        [StringLength(100)]
        public string attribute_desc { get; set; }

        [StringLength(30)]
        public string string_code { get; set; }

        [StringLength(45)]
        public string string_value { get; set; }

        /// <summary>
        /// int_value is nullable, so a missing number reads as null rather than zero.
        /// </summary>
        public int? int_value { get; set; }
    }
}
